/*
 * Flat, primitive-only form of a work item for the net messages, listed under the collection name
 * "WorkItems". GetCollection and GetNextItems replies carry lists of NetItem types such as this
 * one.
 */
using System;
using XPlan.Entities;

namespace XPlan.Net
{
    /// <summary>
    /// A list view representation of the WorkItem within the net literature.
    /// Contains only primitive properties and is JSON serializable.
    /// </summary>
    public class NetWorkItem : NetItem
    {
        public static new string CollectionName
        {
            get { return "WorkItems"; }
        }
        public NetWorkItem() : base()
        {

        }
        public int Id { get; set; }   
        public int SequenceId { get; set; }
        public int Number { get; set; }
        public string ExternalCode { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int TypeId { get; set; }
        public int StateId { get; set; }
        /// <summary>
        /// The three tick values are nullable bytes, so each is either absent or within 0..255.
        /// </summary>
        public byte? NeedTicks { get; set; }                
        public byte? UrgencyTicks { get; set; }
        public byte? ImportanceTicks { get; set; }
        /// <summary>
        /// Own effort bounds in minutes; EffortHelper.GetTotalEffortMinutes can add the matching
        /// children's bounds to them, yielding null only when both are null.
        /// </summary>
        public int? EffortMinMinutes { get; set; }
        public int? EffortMaxMinutes { get; set; }
        public int? ChildrenEffortMinMinutes { get; set; }
        public int? ChildrenEffortMaxMinutes { get; set; }
        public RecurrenceReference RecurrenceReference { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DateTime? DueDate { get; set; }
        /// <summary>
        /// The Parents dates are separate values from the item's own StartDate, EndDate and
        /// DueDate.
        /// </summary>
        public DateTime? ParentsStartDate { get; set; }
        public DateTime? ParentsEndDate { get; set; }
        public DateTime? ParentsDueDate { get; set; }
        public DateTime? ToDate { get; set; }
        /// <summary>
        /// The record creation and edit dates are non-nullable, so a value is always sent for them.
        /// </summary>
        public DateTime RecordCreationDate { get; set; }
        public DateTime RecordEditDate { get; set; } 
    }

}
