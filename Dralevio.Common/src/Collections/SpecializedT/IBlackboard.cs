using System;
using System.Collections.Generic;
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
	/// <summary>
	/// Key/value store whose values expire. Keys are relative to the board's prefix; patterns use * and ?.
	/// </summary>
	public interface IBlackboard : IDictionary<string, r_Expirable>
	{
		string GetPrefix();
		void Set(string as_Key, r_Expirable ar_Item);
		IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_KeySearchPattern);
		int RemoveAll(string as_KeySearchPattern);
		IEnumerable<KeyValuePair<string, r_Expirable>> FindExpired();
		int RemoveExpired();
	}

	/// <summary>
	/// Board that versions its changes and keeps deletion markers, so peers can synchronize.
	/// </summary>
	public interface ITrackedBlackboard : IBlackboard
	{
		bool TryGetChanges(long? al_MinVersion, out long al_Version, out IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs);
		void ApplyChanges(long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs);
		bool TryGetAppliedVersion(out long al_Version);
		bool RemoveAppliedVersion();
		int RemoveDeletionChanges(long? al_MaxVersion);
	}

	/// <summary>
	/// Board that holds values for several ids.
	/// </summary>
	public interface IMultiBlackboard
	{
		int Id { get; }
		IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> GetMultiple(IEnumerable<int> ak_Ids, string as_Key);
		IEnumerable<KeyValuePair<int, KeyValuePair<string, r_Expirable>>> FindAllMultiple(IEnumerable<int> ak_Ids, string as_KeySearchPattern);
		void SetMultiple(IEnumerable<int> ak_Ids, string as_Key, r_Expirable ar_Item);
		int RemoveMultiple(IEnumerable<int> ak_Ids, string as_Key);
		int RemoveAllMultiple(IEnumerable<int> ak_Ids, string as_KeySearchPattern);
	}

	public interface IBlackboardManager
	{
		IBlackboard Get(string as_KeyPrefix);
		ITrackedBlackboard GetTracked(string as_KeyPrefix);
		void AddChangeHandler(string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler);
		void RemoveChangeHandler(string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler);
		void RemoveChangeHandler(BlackboardChangeHandler ak_Handler);
		int RemoveExpired();
	}

	[Flags]
	public enum e_BlackboardChangeType
	{
		Set = 1,
		Removed = 2,
		All = Set | Removed,
	}

	/// <summary>
	/// Called after a key (relative to the board's prefix) was set or removed.
	/// </summary>
	public delegate void BlackboardChangeHandler(IBlackboard ak_Blackboard, string as_Key, e_BlackboardChangeType ae_ChangeType);

	public struct r_BlackboardChangeHandlerInfo
	{
		public readonly string Prefix;
		public readonly e_BlackboardChangeType Types;
		public readonly BlackboardChangeHandler Handler;

		public r_BlackboardChangeHandlerInfo(string as_Prefix, e_BlackboardChangeType ae_Types, BlackboardChangeHandler ak_Handler)
		{
			Prefix = as_Prefix ?? String.Empty;
			Types = ae_Types;
			Handler = ak_Handler;
		}
	}
}
