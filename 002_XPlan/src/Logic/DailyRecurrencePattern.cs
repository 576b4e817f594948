/*
 * Weekday-based recurrence rule: seven flags choose the days of the week, and Matches tells
 * RecurrencePattern.GetNextDate, which walks forward one day at a time, whether a date qualifies.
 */
using System;

namespace XPlan.Logic
{
    public class DailyRecurrencePattern : RecurrencePattern
    {
        public bool Monday;
        public bool Tuesday;
        public bool Wednesday;
        public bool Thursday;
        public bool Friday;
        public bool Saturday;
        public bool Sunday;

        /// <summary>
        /// Returns true only when the flag for the date's weekday is set; with every flag false no
        /// date matches.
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
