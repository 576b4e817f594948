/*
 * Hierarchy variants pair with their plain fields, and combined fields such as DailyWindow and
 * Effort sit just before their Start/End or Min/Max parts.
 */
namespace XPlan.Filters
{
    // Names of the fields that can be used in a filter

    public enum FilterField
    {
        Find,
        Type,
        Code,
        HierarchyCode,
        ExternalCode,
        HierarchyExternalCode,
        Priority,
        Need,
        Urgency,
        Importance,
        DailyWindow,
        DailyWindowStart,
        DailyWindowEnd,
        Effort,
        EffortMin,
        EffortMax,
        Title,
        HierarchyTitle,
        Tag,
        TagId,
        StartDate,
        EndDate,
        DueDate,
        CreationDate,
        EditDate,
        State,
        StateId,
        StateType,
        RecurrenceReference
    }
}
