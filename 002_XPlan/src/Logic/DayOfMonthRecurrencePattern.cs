/*
 * Recurrence rule that matches a date whose day of month equals Day, so Day 31 skips every shorter
 * month.
 */
using System;

namespace XPlan.Logic
{
    public class DayOfMonthRecurrencePattern : RecurrencePattern
    {
        public int Day;

        public override bool Matches(DateTime date)
        {
            return date.Day == Day;
        }
    }
}
