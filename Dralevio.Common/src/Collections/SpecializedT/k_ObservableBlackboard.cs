/*
 * Wraps a blackboard so that each change made through the wrapper calls the handlers whose type
 * flags include the change and whose prefix begins the changed key. Writes and removals go to the
 * inner board first, and events are raised only after that call returns, or for Remove only when
 * it returns true. Reads and version calls pass straight through. The tracked members cast the
 * inner board to ITrackedBlackboard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dralevio.Common;

namespace Dralevio.Collections.SpecializedT
{
	/// <summary>
	/// Forwards to a board and calls the change handlers whose prefix and types match a change.
	/// </summary>
	public class k_ObservableBlackboard : ITrackedBlackboard, IDisposable
	{
		private readonly IBlackboard mk_Board;
		private readonly List<r_BlackboardChangeHandlerInfo> mk_Handlers;

		public k_ObservableBlackboard(IBlackboard ak_Board, List<r_BlackboardChangeHandlerInfo> ak_Handlers)
		{
			mk_Board = ak_Board;
			// The handler list is copied, so later changes to the caller's list do not reach this
			// board.
			mk_Handlers = new List<r_BlackboardChangeHandlerInfo>(ak_Handlers);
		}

		private ITrackedBlackboard Tracked
		{
			get { return (ITrackedBlackboard)mk_Board; }
		}

		private bool IsObserved(e_BlackboardChangeType ae_Type)
		{
			// Lets bulk removals skip the key search when no handler listens for removals at all.
			return mk_Handlers.Any(ar_Info => (ar_Info.Types & ae_Type) != 0);
		}

		private void Raise(string as_Key, e_BlackboardChangeType ae_Type)
		{
			// A handler with an empty prefix matches every key, because the info constructor turns
			// a null prefix into an empty string and every string starts with it.
			foreach (var lr_Info in mk_Handlers)
				if ((lr_Info.Types & ae_Type) != 0 && as_Key.StartsWith(lr_Info.Prefix, StringComparison.Ordinal))
					lr_Info.Handler(this, as_Key, ae_Type);
		}

		private int RaiseRemoved(Func<IEnumerable<KeyValuePair<string, r_Expirable>>> ak_Find, Func<int> ak_Remove)
		{
			// Keys are gathered before the removal, because the finder can no longer see them
			// afterwards; ToList runs the lazy sequence now rather than after the removal.
			var lk_Keys = IsObserved(e_BlackboardChangeType.Removed) ? ak_Find().Select(ar_Pair => ar_Pair.Key).ToList() : null;
			int li_Count = ak_Remove();
			// When the removal reports zero, no events are raised even if keys were found.
			if (lk_Keys != null && li_Count > 0)
				foreach (var ls_Key in lk_Keys)
					Raise(ls_Key, e_BlackboardChangeType.Removed);
			return li_Count;
		}

		public void Set(string as_Key, r_Expirable ar_Item)
		{
			mk_Board.Set(as_Key, ar_Item);
			Raise(as_Key, e_BlackboardChangeType.Set);
		}

		public void Add(string as_Key, r_Expirable ar_Item)
		{
			mk_Board.Add(as_Key, ar_Item);
			Raise(as_Key, e_BlackboardChangeType.Set);
		}

		public void Add(KeyValuePair<string, r_Expirable> ar_Item)
		{
			Add(ar_Item.Key, ar_Item.Value);
		}

		public bool Remove(string as_Key)
		{
			if (!mk_Board.Remove(as_Key))
				return false;
			Raise(as_Key, e_BlackboardChangeType.Removed);
			return true;
		}

		public bool Remove(KeyValuePair<string, r_Expirable> ar_Item)
		{
			if (!mk_Board.Remove(ar_Item))
				return false;
			Raise(ar_Item.Key, e_BlackboardChangeType.Removed);
			return true;
		}

		public r_Expirable this[string as_Key]
		{
			get { return mk_Board[as_Key]; }
			// Writing through the indexer takes the Set path, so it raises a Set event.
			set { Set(as_Key, value); }
		}

		public int RemoveAll(string as_KeySearchPattern)
		{
			return RaiseRemoved(() => mk_Board.FindAll(as_KeySearchPattern), () => mk_Board.RemoveAll(as_KeySearchPattern));
		}

		public void Clear()
		{
			// Clearing goes through the * pattern so that each removed key raises its own event.
			RemoveAll("*");
		}

		public int RemoveExpired()
		{
			return RaiseRemoved(mk_Board.FindExpired, mk_Board.RemoveExpired);
		}

		public void ApplyChanges(long al_Version, IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs)
		{
			// The changes are buffered so the sequence is enumerated only once, for both applying
			// and raising.
			var lk_Pairs = ak_ChangedPairs.ToList();
			Tracked.ApplyChanges(al_Version, lk_Pairs);
			// A pair whose inner value is null counts as a deletion and raises Removed; any other
			// pair raises Set.
			foreach (var lk_Pair in lk_Pairs)
				Raise(lk_Pair.Key, lk_Pair.Value.Value == null ? e_BlackboardChangeType.Removed : e_BlackboardChangeType.Set);
		}

		public string GetPrefix() { return mk_Board.GetPrefix(); }
		public IEnumerable<KeyValuePair<string, r_Expirable>> FindAll(string as_KeySearchPattern) { return mk_Board.FindAll(as_KeySearchPattern); }
		public IEnumerable<KeyValuePair<string, r_Expirable>> FindExpired() { return mk_Board.FindExpired(); }
		public bool ContainsKey(string as_Key) { return mk_Board.ContainsKey(as_Key); }
		public bool TryGetValue(string as_Key, out r_Expirable ar_Item) { return mk_Board.TryGetValue(as_Key, out ar_Item); }
		public ICollection<string> Keys { get { return mk_Board.Keys; } }
		public ICollection<r_Expirable> Values { get { return mk_Board.Values; } }
		public bool Contains(KeyValuePair<string, r_Expirable> ar_Item) { return mk_Board.Contains(ar_Item); }
		public void CopyTo(KeyValuePair<string, r_Expirable>[] ak_Array, int ai_Index) { mk_Board.CopyTo(ak_Array, ai_Index); }
		public int Count { get { return mk_Board.Count; } }
		public bool IsReadOnly { get { return mk_Board.IsReadOnly; } }
		public IEnumerator<KeyValuePair<string, r_Expirable>> GetEnumerator() { return mk_Board.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		public bool TryGetChanges(long? al_MinVersion, out long al_Version, out IEnumerable<KeyValuePair<string, r_Expirable>> ak_ChangedPairs) { return Tracked.TryGetChanges(al_MinVersion, out al_Version, out ak_ChangedPairs); }
		public bool TryGetAppliedVersion(out long al_Version) { return Tracked.TryGetAppliedVersion(out al_Version); }
		public bool RemoveAppliedVersion() { return Tracked.RemoveAppliedVersion(); }
		public int RemoveDeletionChanges(long? al_MaxVersion) { return Tracked.RemoveDeletionChanges(al_MaxVersion); }

		public void Dispose()
		{
			var lk_Disposable = mk_Board as IDisposable;
			if (lk_Disposable != null)
				lk_Disposable.Dispose();
		}
	}
}
