/*
 * Hands out blackboards for key prefixes and keeps a lock-guarded list of change-handler
 * registrations. A tracked board is chosen when the prefix starts with the configured
 * tracked-boards prefix. Get and GetTracked have a subclass build the board through Create or
 * CreateTracked. When any registration applies, they wrap the board in a k_ObservableBlackboard,
 * with each registration's prefix rewritten relative to the board.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.Serialization;

namespace Dralevio.Data.Collections.SpecializedT
{
	public abstract class k_BlackboardManagerBase : IBlackboardManager
	{
		/// <summary>
		/// Registrations of prefix, change types and handler; every access locks on the list
		/// itself.
		/// </summary>
		private List<r_BlackboardChangeHandlerInfo> mk_HandlerInfos;
		protected readonly DbProviderFactory mk_ProviderFactory;
		protected readonly string ms_ConnectionString;
		public readonly string TableName;
		protected readonly ISerializerFactory mk_SerializerFactory;

		protected readonly string ms_TrackedBoardsPrefix;

		public k_BlackboardManagerBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_TableName, ISerializerFactory ak_SerializerFactory, string as_TrackedBoardsPrefix)
		{
			if (ak_ProviderFactory == null)
				throw new ArgumentNullException("ak_ProviderFactory");
			if (String.IsNullOrEmpty(as_TableName))
				throw new ArgumentNullException("as_TableName");
			if (ak_SerializerFactory == null)
				throw new ArgumentNullException("ak_SerializerFactory");

			mk_ProviderFactory = ak_ProviderFactory;
			ms_ConnectionString = as_ConnectionString;
			TableName = as_TableName;
			mk_SerializerFactory = ak_SerializerFactory;
			mk_HandlerInfos = new List<r_BlackboardChangeHandlerInfo>();
			// An empty tracked prefix is stored as null, which turns tracked boards off in
			// NeedTracked and RemoveExpired.
			ms_TrackedBoardsPrefix = String.IsNullOrEmpty(as_TrackedBoardsPrefix) ? null : as_TrackedBoardsPrefix;
		}

		public k_BlackboardManagerBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_TableName, ISerializerFactory ak_SerializerFactory)
			: this(ak_ProviderFactory, as_ConnectionString, as_TableName, ak_SerializerFactory, null)
		{
		}

		/// <summary>
		/// Defaults to the tblBlackboard table and the shared binary-formatter serializer factory.
		/// </summary>
		public k_BlackboardManagerBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString, string as_TrackedBoardsPrefix)
			: this(ak_ProviderFactory, as_ConnectionString, "tblBlackboard", k_SerializerFactory<k_FormatterBinarySerializer>.Instance, as_TrackedBoardsPrefix)
		{
		}

		public k_BlackboardManagerBase(DbProviderFactory ak_ProviderFactory, string as_ConnectionString)
			: this(ak_ProviderFactory, as_ConnectionString, null)
		{
		}

		private List<r_BlackboardChangeHandlerInfo> GetMatchedInfos(string as_KeyPrefix)
		{
			lock (mk_HandlerInfos)
			{
				// With no registrations or no board prefix, the registration list itself is
				// returned unfiltered. A board for a null or empty prefix therefore sees every
				// handler with its prefix unchanged.
				if (mk_HandlerInfos.Count == 0 || String.IsNullOrEmpty(as_KeyPrefix))
					return mk_HandlerInfos;

				var lk_MatchedInfos = new List<r_BlackboardChangeHandlerInfo>(mk_HandlerInfos.Count);

				foreach (var lk_ChangeHandlerInfo in mk_HandlerInfos)
				{
					// If the handler prefix lies under the board prefix, the board prefix is
					// stripped: handler "app.user." on board "app." becomes "user.". If the board
					// lies under the handler prefix, the handler covers the whole board: handler
					// "app." on board "app.user." becomes "". Registrations matching neither way
					// are left out.
					if (lk_ChangeHandlerInfo.Prefix.StartsWith(as_KeyPrefix, StringComparison.Ordinal))
						lk_MatchedInfos.Add(new r_BlackboardChangeHandlerInfo(lk_ChangeHandlerInfo.Prefix.Substring(as_KeyPrefix.Length), lk_ChangeHandlerInfo.Types, lk_ChangeHandlerInfo.Handler));
					else if (as_KeyPrefix.StartsWith(lk_ChangeHandlerInfo.Prefix, StringComparison.Ordinal))
						lk_MatchedInfos.Add(new r_BlackboardChangeHandlerInfo(String.Empty, lk_ChangeHandlerInfo.Types, lk_ChangeHandlerInfo.Handler));
				}
				return lk_MatchedInfos;
			}
		}

		protected abstract IBlackboard Create(string as_KeyPrefix);
		protected abstract ITrackedBlackboard CreateTracked(string as_KeyPrefix);

		private bool NeedTracked(string as_KeyPrefix)
		{
			// False when no tracked prefix is set or the key prefix is null or empty; the
			// comparison is ordinal and case-sensitive.
			return ms_TrackedBoardsPrefix != null && !String.IsNullOrEmpty(as_KeyPrefix) && as_KeyPrefix.StartsWith(ms_TrackedBoardsPrefix, StringComparison.Ordinal);
		}

		public IBlackboard Get(string as_KeyPrefix)
		{
			var lk_Board = NeedTracked(as_KeyPrefix) ? (IBlackboard)CreateTracked(as_KeyPrefix) : Create(as_KeyPrefix);
			var lk_MatchedHandlers = GetMatchedInfos(as_KeyPrefix);
			// Boards that no registration matches are returned unwrapped.
			return (lk_MatchedHandlers.Count == 0) ? lk_Board : new k_ObservableBlackboard(lk_Board, lk_MatchedHandlers);
		}

		public ITrackedBlackboard GetTracked(string as_KeyPrefix)
		{
			// Always tracked, whatever the prefix, unlike Get.
			var lk_Board = CreateTracked(as_KeyPrefix);
			var lk_MatchedHandlers = GetMatchedInfos(as_KeyPrefix);
			return (lk_MatchedHandlers.Count == 0) ? lk_Board : new k_ObservableBlackboard(lk_Board, lk_MatchedHandlers);
		}

		public void AddChangeHandler(string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler)
		{
			var lk_ChangeHandlerInfo = new r_BlackboardChangeHandlerInfo(as_KeyPrefix, ae_ChangeTypes, ak_Handler);
			// A registration equal to one already present is not added again.
			lock (mk_HandlerInfos)
				if (!mk_HandlerInfos.Contains(lk_ChangeHandlerInfo))
					mk_HandlerInfos.Add(lk_ChangeHandlerInfo);
		}

		public void RemoveChangeHandler(string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler)
		{
			var lk_ChangeHandlerInfo = new r_BlackboardChangeHandlerInfo(as_KeyPrefix, ae_ChangeTypes, ak_Handler);
			lock (mk_HandlerInfos)
			{
				// Removes only the first equal registration, so the prefix and types must match
				// those it was added with.
				var li_Index = mk_HandlerInfos.IndexOf(lk_ChangeHandlerInfo);
				if (li_Index != -1)
					mk_HandlerInfos.RemoveAt(li_Index);
			}
		}

		public void RemoveChangeHandler(BlackboardChangeHandler ak_Handler)
		{
			// Drops every registration of this handler, whatever its prefix or types.
			lock (mk_HandlerInfos)
				mk_HandlerInfos.RemoveAll(ar_ChangeHandlerInfo => ar_ChangeHandlerInfo.Handler == ak_Handler);
		}

		public int RemoveExpired()
		{
			var li_Count = 0;
			if (ms_TrackedBoardsPrefix != null)
				li_Count = GetTracked(ms_TrackedBoardsPrefix).RemoveExpired();
			// Get(null) never picks the tracked board, so the two counts come from separate boards
			// and are summed.
			return li_Count + Get(null).RemoveExpired();
		}
	}
}
