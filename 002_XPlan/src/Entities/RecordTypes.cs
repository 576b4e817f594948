/*
 * Declares the recurrence anchor date choices and the work item state kinds, numbered from one.
 */
using System;
using XPlan.Logic;

#pragma warning disable IDE1006
#pragma warning disable CS1591

namespace XPlan.Entities
{
    public enum RecurrenceReference
    {
        None = 0,
        EndDate,
        DueDate
    }

    public enum WorkItemStateType
    {
        Open = 1,
        Progress = 2,
        Closed = 3
    }
}
