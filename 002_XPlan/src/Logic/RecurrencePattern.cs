/*
 * Abstract base for recurrence rules: subclasses supply Matches for a single date, and the base
 * class builds scheduling on it by stepping forward one day at a time. GetNextDate finds the
 * RepeatInterval-th matching day from a start date. GetRemainingOccurrences chains GetNextDate
 * calls to count occurrences up to an end date and caps the result by an optional occurrence
 * total.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XPlan.Logic
{
    public abstract class RecurrencePattern
    {
        /// <summary>
        /// Number of matching days that make one occurrence; 1 takes the first match, and any value
        /// of 1 or less behaves the same.
        /// </summary>
        public int RepeatInterval = 1;

        public abstract bool Matches(DateTime date);

        /// <summary>
        /// The start date itself counts when it matches, so with interval 1 a matching fromDate is
        /// returned unchanged; for a Monday-only rule with interval 2 starting on a Monday, the
        /// following Monday is returned.
        /// </summary>
        public DateTime? GetNextDate(DateTime fromDate)
        {
            // N recurrences of "every N'th appropriate day"
            int repeated = 0;
            int days = 0;

            DateTime nextDate = fromDate;
            while (true)
            {
                if (Matches(nextDate))
                {
                    repeated++;                    
                    if (repeated >= RepeatInterval)
                    {
                        return nextDate;
                    }
                }
                else
                {
                    // The cut-off is checked only on non-matching days, so a rule that never
                    // matches returns null after about 100000 days.
                    if (days > 100000)
                    {
                        return null; //Break If no matches.
                    }
                }
                days++;
                nextDate = nextDate.AddDays(1);
            }
        }
        /// <summary>
        /// Maps weekdays to a Monday-first 1..7 scale: Monday 1 through Saturday 6, and Sunday 7
        /// instead of DayOfWeek's 0.
        /// </summary>
        protected static int ToDayOfWeek(DayOfWeek d)
        {
            if (d == DayOfWeek.Sunday)
                return 7;
            return (int)d;
        }

        /// <summary>
        /// Gets how much occurrences are left from the sepcified date tills the end date.
        /// </summary>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <param name="totalOccurrences"></param>
        /// <param name="completedOccurrences"></param>
        /// <returns></returns>
        public int GetRemainingOccurrences(DateTime fromDate, DateTime? toDate, int? totalOccurrences, int? completedOccurrences)
        {
            int remainingByOccurrences;
            int remainingByDate;
            if (toDate != null)
            {
                DateTime? workDate = fromDate;
                int cnt = 0;
                do
                {                                        
                    workDate = GetNextDate(workDate.Value);
                    if (workDate == null) break;
                    if (workDate <= toDate)
                    {
                        // Moving one day past each counted occurrence stops the next GetNextDate
                        // call from returning the same date again; a Monday-only rule from a
                        // Monday to the Monday two weeks later counts 3.
                        workDate = workDate.Value.AddDays(1);
                        cnt++;
                    }
                    if (cnt >= 1000) break;
                } while (workDate <= toDate);
                remainingByDate = cnt;

            }
            else
                remainingByDate = int.MaxValue;
            if (totalOccurrences != null)
            {
                // A missing completed count is treated as 0; a missing toDate or total leaves
                // int.MaxValue, so the other limit decides.
                remainingByOccurrences = totalOccurrences.Value - completedOccurrences.GetValueOrDefault();
            }
            else
                remainingByOccurrences = int.MaxValue;
            return Math.Min(remainingByOccurrences, remainingByDate);
        }
    }
}
