/*
 * Postpone choices; NoDate is 0 and each later name counts up by one.
 */
namespace XPlan
{
    public enum PostponePeriod
    {
        NoDate = 0, Today, Tomorrow, NextMonday, NextMonth,
        NextQuarter, In2Days, In3Days, In5Days, In10Days,
        In15Days, In21Days, In30Days, In45Days, In60Days
    }
}
