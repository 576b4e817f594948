/*
 * Decides whether a work item may move to an open state.
 */
using System;

namespace XPlan {
	public class DatabaseLogic {

		public static bool CanWorkItemGoOpenState(
			bool isRecurrent, DateTime? startDate)
		{
			if (isRecurrent && startDate == null)
				return false;

			return true;
		}

	}
}
