/*
 * Decides whether a recurrence may still produce occurrences: a missing total or completed count
 * means unlimited, otherwise completed must stay below total, so 5 of 5 is closed.
 */
using XPlan.Entities;

namespace XPlan.Logic
{
    public class RecurrenceHelper
    {
        

        public static bool IsOccurrenceCountOpen(int? totalOccurrences, int? completedOccurrences)
        {
            if (totalOccurrences == null || completedOccurrences == null)
                return true; //Unlimited
            return completedOccurrences < totalOccurrences;
        }      

    }
}
