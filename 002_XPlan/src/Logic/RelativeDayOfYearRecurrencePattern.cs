/*
 * Matches a chosen weekday in a given week of one month, in any year, using the same week ranges
 * as RelativeDayOfMonthRecurrencePattern.
 */
using System;

namespace XPlan.Logic
{
    public class RelativeDayOfYearRecurrencePattern : RecurrencePattern
    {
        public int Month;
        public RelativeDayOfMonth RelativeDay;
        public int DayOfWeek;

        public override bool Matches(DateTime date)
        {
            // Month and weekday are tested once up front, so each branch below only checks the day
            // range.
            if (date.Month == Month && ToDayOfWeek(date.DayOfWeek) == DayOfWeek)
            {

                if (RelativeDay == RelativeDayOfMonth.First)
                {
                    if (date.Day >= 1 && date.Day <= 7)
                        return true;
                }

                if (RelativeDay == RelativeDayOfMonth.Second)
                {
                    if (date.Day >= 8 && date.Day <= 14)
                        return true;
                }

                if (RelativeDay == RelativeDayOfMonth.Third)
                {
                    if (date.Day >= 15 && date.Day <= 21)
                        return true;
                }

                if (RelativeDay == RelativeDayOfMonth.Fourth)
                {
                    if (date.Day >= 22 && date.Day <= 28)
                        return true;
                }

                if (RelativeDay == RelativeDayOfMonth.Last)
                {
                    // Last week of the month: the date seven days later falls in days 1 to 7 of
                    // the next month. So 31 March qualifies (7 April), but 24 March does not (31
                    // March).
                    if (date.AddDays(7).Day >= 1)
                        if (date.AddDays(7).Day <= 7)
                            return true;
                }

                return false;
            }

            return false;
        }


    }
}
