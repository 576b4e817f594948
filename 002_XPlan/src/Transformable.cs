/*
 * Link kinds and state kinds, the latter matching the XPlan.Entities names and values.
 */
using System;

namespace XPlan
{
    public enum WorkItemLinkType
    {
        Hierarchy = 1
    }

    public enum WorkItemStateType
    {
        Open = 1,
        Progress = 2,
        Closed = 3
    }
}
