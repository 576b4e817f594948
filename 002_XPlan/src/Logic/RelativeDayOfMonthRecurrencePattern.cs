/*
 * Matches a date that falls on a chosen weekday in a given week of its month. First through Fourth
 * mean days 1–7, 8–14, 15–21 and 22–28, and Last means the final seven days of the month. The
 * weekday test goes through ToDayOfWeek, so DayOfWeek uses that method's numbering.
 */
using System;

namespace XPlan.Logic
{
    public class RelativeDayOfMonthRecurrencePattern : RecurrencePattern
    {
        public RelativeDayOfMonth RelativeDay;
        public int DayOfWeek;

        public override bool Matches(DateTime date)
        {

            if (RelativeDay == RelativeDayOfMonth.First)
            {
                if (date.Day >= 1 && date.Day <= 7 && ToDayOfWeek(date.DayOfWeek) == DayOfWeek)
                {
                    return true;
                }

            }

            if (RelativeDay == RelativeDayOfMonth.Second)
            {
                if (date.Day >= 8 && date.Day <= 14 && ToDayOfWeek(date.DayOfWeek) == DayOfWeek)
                {
                    return true;
                }

            }

            if (RelativeDay == RelativeDayOfMonth.Third)
            {
                if (date.Day >= 15 && date.Day <= 21 && ToDayOfWeek(date.DayOfWeek) == DayOfWeek)
                {
                    return true;
                }

            }

            if (RelativeDay == RelativeDayOfMonth.Fourth)
            {
                if (date.Day >= 22 && date.Day <= 28 && ToDayOfWeek(date.DayOfWeek) == DayOfWeek)
                {
                    return true;
                }

            }

            if (RelativeDay == RelativeDayOfMonth.Last)
            {
                // The date is in the last week when 7 days later lands in days 1 to 7: 25 January
                // gives 1 February and matches, 24 January gives 31 January and does not. In a
                // 28-day February, days 22 to 28 count as both Fourth and Last.
                if (date.AddDays(7).Day >= 1)
                {
                    if (date.AddDays(7).Day <= 7 && ToDayOfWeek(date.DayOfWeek) == DayOfWeek)
                    {
                        return true;
                    }

                }

            }

            return false;
        }




    }
}
