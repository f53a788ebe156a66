/*
 * Base class that hands out blackboards for a numeric id and a key prefix. Subclasses build the
 * plain and the tracked boards, and Get picks the tracked kind when the prefix starts with the
 * configured tracked prefix.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Collections.SpecializedT
{
	/// <summary>
	/// Hands out boards per id; keys under the tracked prefix get tracked boards.
	/// </summary>
	public abstract class k_MultiBlackboardManagerBase
	{
		protected readonly string ms_TrackedBoardsPrefix;

		protected k_MultiBlackboardManagerBase(string as_TrackedBoardsPrefix)
		{
			// A null or empty tracked prefix is stored as null, which turns tracking off in Get;
			// an empty prefix would otherwise match every key.
			ms_TrackedBoardsPrefix = String.IsNullOrEmpty(as_TrackedBoardsPrefix) ? null : as_TrackedBoardsPrefix;
		}

		protected abstract IBlackboard Create(int ai_Id, string as_KeyPrefix);
		protected abstract ITrackedBlackboard CreateTracked(int ai_Id, string as_KeyPrefix);
		public abstract int GetId(IBlackboard ak_Blackboard);
		public abstract IEnumerable<int> GetUsedIds(int ai_MinId, int ai_MaxId);

		public IBlackboard Get(int ai_Id, string as_KeyPrefix)
		{
			if (ms_TrackedBoardsPrefix != null && !String.IsNullOrEmpty(as_KeyPrefix) && as_KeyPrefix.StartsWith(ms_TrackedBoardsPrefix, StringComparison.Ordinal))
				return CreateTracked(ai_Id, as_KeyPrefix);
			return Create(ai_Id, as_KeyPrefix);
		}

		public ITrackedBlackboard GetTracked(int ai_Id, string as_KeyPrefix)
		{
			return CreateTracked(ai_Id, as_KeyPrefix);
		}
	}
}
