using System;
using System.Collections.Generic;
using XPlan.Logic;

namespace XPlan.Entities
{
    /// <summary>
    /// Read-only view of a work item. A null in a nullable member means the value is unset, while
    /// Priority, state, record dates and tag count always carry a value. Need, Urgency and
    /// Importance each have a byte Ticks form, and each Effort has a Minutes form, so a caller can
    /// choose which scale to compare on.
    /// </summary>
    public interface IWorkItem
    {
        /// <summary>
        /// Gets title of the work item.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets code of the work item.
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Gets external code of the work item.
        /// </summary>
        string ExternalCode { get; }

        /// <summary>
        /// Gets need of the work item.
        /// </summary>
        float? Need { get; }

        /// <summary>
        /// Gets tickified need of the work item.
        /// </summary>
        byte? NeedTicks { get; }

        /// <summary>
        /// Gets urgency of the work item.
        /// </summary>
        float? Urgency { get; }

        /// <summary>
        /// Gets tickified urgency of the work item.
        /// </summary>
        byte? UrgencyTicks { get; }

        /// <summary>
        /// Gets importance of the work item.
        /// </summary>
        float? Importance { get; }

        /// <summary>
        /// Gets tickified importance of the work item.
        /// </summary>
        byte? ImportanceTicks { get; }

        /// <summary>
        /// Gets priority of the work item.
        /// </summary>
        float Priority { get; }

        /// <summary>
        /// Gets name of the work item's type.
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// Gets name of the work item's state.
        /// </summary>
        string StateName { get; }

        /// <summary>
        /// Gets id of the work item's state.
        /// </summary>
        int StateId { get; }

        /// <summary>
        /// Gets type id of the work item's state.
        /// </summary>
        byte StateTypeId { get; }

        /// <summary>
        /// Gets creation date and time of the task.
        /// </summary>
        DateTime RecordCreationDate { get; }

        /// <summary>
        /// Gets most recent editing date and time of the task.
        /// </summary>
        DateTime RecordEditDate { get; }
            
        /// <summary>
        /// Gets order of the work item's state.
        /// </summary>
        int StateOrder { get; }

        /// <summary>
        /// Gets count of tags associated to the work item.
        /// </summary>
        int TagCount { get; }

        /// <summary>
        /// Gets names of tags associated to the work item.
        /// </summary>
        IEnumerable<string> TagNames { get; }

        /// <summary>
        /// Gets start date of the work item.
        /// </summary>
        DateTime? StartDate { get; }

        /// <summary>
        /// Gets end date of the work item.
        /// </summary>
        DateTime? EndDate { get; }

        /// <summary>
        /// Gets due date of the work item.
        /// </summary>
        DateTime? DueDate { get; }

        /// <summary>
        /// Gets to date of the work item.
        /// </summary>
        DateTime? ToDate { get; }

        /// <summary>
        /// Gets binding start date of the work item.
        /// </summary>
        DateTime? BindingStartDate { get; }

        /// <summary>
        /// Gets binding end date of the work item.
        /// </summary>
        DateTime? BindingEndDate { get; }

        /// <summary>
        /// Gets binding due date of the work item.
        /// </summary>
        DateTime? BindingDueDate { get; }

        /// <summary>
        /// Gets daily window start time.
        /// </summary>
        TimeSpan? DailyWindowStart { get; }

        /// <summary>
        /// Gets daily window end time.
        /// </summary>
        TimeSpan? DailyWindowEnd { get; }

        /// <summary>
        /// Gets minimum effort of the work item.
        /// </summary>
        Effort? EffortMin { get; }

        /// <summary>
        /// Gets minimum effort of the work item, 
        /// in minutes.
        /// </summary>
        int? EffortMinMinutes { get; }

        /// <summary>
        /// Gets maximum effort of the work item.
        /// </summary>
        Effort? EffortMax { get; }

        /// <summary>
        /// Gets maximum effort of the work item, 
        /// in minutes.
        /// </summary>
        int? EffortMaxMinutes { get; }

        /// <summary>
        /// Gets cumulative minimum effort of child items.
        /// </summary>
        Effort? ChildrenEffortMin { get; }

        /// <summary>
        /// Gets cumulative minimum effort of child items,
        /// in minutes.
        /// </summary>
        int? ChildrenEffortMinMinutes { get; }

        /// <summary>
        /// Gets cumulative maximum effort of child items.
        /// </summary>
        Effort? ChildrenEffortMax { get; }

        /// <summary>
        /// Gets cumulative maximum effort of child items,
        /// in minutes.
        /// </summary>
        int? ChildrenEffortMaxMinutes { get; }

        /// <summary>
        /// Gets recurrence reference of the work item.
        /// </summary>
        RecurrenceReference RecurrenceReference { get; }

        /// <summary>
        /// Checks whether this item and/or one of its ancestors 
        /// in the parent hierarchy has a specified title.
        /// </summary>
        bool IsThisOrAncestor(string name, FieldCache cache);

        /// <summary>
        /// Checks whether an ancestor in the parent hierarchy 
        /// has a specified code.
        /// </summary>
        bool IsAncestorCode(string name, FieldCache cache);

        /// <summary>
        /// Checks whether an ancestor in the parent hierarchy 
        /// has a specified external code.
        /// </summary>
        bool IsAncestorExternalCode(string name, FieldCache cache);

        /// <summary>
        /// Checks whether the work item has at least one parent.
        /// </summary>
        bool HasParents();

        /// <summary>
        /// Priority resolved through a FieldCache, like the ancestor checks above; the Priority
        /// property takes no cache. The result is a plain float, never null.
        /// </summary>
        float GetPriority(FieldCache cache);

        /// <summary>
        /// Tag count through a FieldCache; TagCount is the form that takes no cache.
        /// </summary>
        int GetTagCount(FieldCache cache);

        /// <summary>
        /// Tag names through a FieldCache; pairs with TagNames.
        /// </summary>
        IEnumerable<string> GetTagNames(FieldCache cache);

        /// <summary>
        /// Only this member exposes tag ids; no property returns them.
        /// </summary>
        IEnumerable<int> GetTagIds(FieldCache cache);

        /// <summary>
        /// Takes a state name, not StateId; the int result orders this item's state against the
        /// named one.
        /// </summary>
        int CompareToState(string stateName);
    }
}
