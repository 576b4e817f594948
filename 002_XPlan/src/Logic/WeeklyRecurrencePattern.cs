/*
 * Recurrence rule that selects days of the week through seven flags. The base class's GetNextDate
 * and GetRemainingOccurrences call Matches on each day they step through, and RepeatInterval there
 * counts matching days.
 */
using System;

namespace XPlan.Logic
{
    public class WeeklyRecurrencePattern : RecurrencePattern
    {
        public bool Monday;
        public bool Tuesday;
        public bool Wednesday;
        public bool Thursday;
        public bool Friday;
        public bool Saturday;
        public bool Sunday;

        /// <summary>
        /// A date qualifies only if its weekday's flag is true, so a pattern with no flags set
        /// makes GetNextDate return null.
        /// </summary>
        public override bool Matches(DateTime date)
        {
            if (date.DayOfWeek == DayOfWeek.Monday && Monday) return true;
            if (date.DayOfWeek == DayOfWeek.Tuesday && Tuesday) return true;
            if (date.DayOfWeek == DayOfWeek.Wednesday && Wednesday) return true;
            if (date.DayOfWeek == DayOfWeek.Thursday && Thursday) return true;
            if (date.DayOfWeek == DayOfWeek.Friday && Friday) return true;
            if (date.DayOfWeek == DayOfWeek.Saturday && Saturday) return true;
            if (date.DayOfWeek == DayOfWeek.Sunday && Sunday) return true;
            return false;
        }

    }
}
