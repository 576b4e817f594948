/*
 * Declares recurrence patterns and which week of the month a relative recurrence uses.
 */
using XPlan.Entities;

#pragma warning disable CS1591

namespace XPlan.Logic
{
    public enum RecurrenceType
    {
        None = 0,
        Daily = 1,
        Weekly = 2,
        DayOfMonth = 3,
        RelativeDayOfMonth = 4,
        DayOfYear = 5,
        RelativeDayOfYear = 6
    }

    public enum RelativeDayOfMonth
    {
        First = 1,
        Second = 2,
        Third = 3, 
        Fourth = 4,
        /// <summary>
        /// Last takes 9 rather than following Fourth as 5.
        /// </summary>
        Last = 9
    }
 }
