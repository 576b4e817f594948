/*
 * Matches any date whose month and day equal Month and Day, whatever the year.
 */
using System;

namespace XPlan.Logic
{
    public class DayOfYearRecurrencePattern : RecurrencePattern
    {
        public int Month;
        public int Day;

        public override bool Matches(DateTime date)
        {
            return date.Month == Month && date.Day == Day;
        }

    }
}
