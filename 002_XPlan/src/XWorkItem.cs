using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using Common;
using Common.ComponentModel.DataAnnotations;
using XPlan.Entities;
using XPlan.Filters;
using XPlan.Logic;
using XPlan.Net;
using Range = System.ComponentModel.DataAnnotations.RangeAttribute;

namespace XPlan
{
    /// <summary>
    /// Represents a work item (a task) entity.
    /// </summary>
    [Table("WorkItems")]
    public class XWorkItem : DbEntity, IWorkItem
    {
        /// <summary>
        /// Recurrence reference database code for recurrences by end date.
        /// </summary>
        public const string RecurrenceReferenceEndDateCode = "E";

        /// <summary>
        /// Recurrence reference database code for recurrences by due date.
        /// </summary>
        public const string RecurrenceReferenceDueDateCode = "D";

        /// <summary>
        /// Recurrence reference database code for non recurrences.
        /// </summary>
        public const string RecurrenceReferenceNoneCode = null;

        /// <summary>
        /// This is set to true when any propagated property is updated.
        /// </summary>
        public bool touched = false;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        [Required(ErrorMessage = "Title missing.")]
        [MinLength(1, ErrorMessage = "Title missing.")]
        [MaxLength(256, ErrorMessage = "Excessive title length.")]
        public string Title { get; set; }

        /// <summary>Gets or sets sequence reference.</summary>
        [Required]
        [ForeignKey("Sequence")]
        public int SequenceId { get; set; }

        /// <summary>
        /// Gets or sets the underlying sequence relation.
        /// </summary>
        /// <value>The underlying sequence relation.</value>
        public virtual XSequence Sequence { get; set; }

        /// <summary>Gets or sets the number.</summary>
        /// <value>The number.</value>
        [Required]
        public int Number { get; set; }

        /// <summary>Gets or sets type reference.</summary>
        [ForeignKey("Type")]
        [Required]
        public int TypeId { get; set; }

        /// <summary>
        /// Gets or sets the underlying type relation.
        /// </summary>
        /// <value>The underlying type relation.</value>
        public virtual XWorkItemType Type { get; set; }

        /// <summary>Gets or sets the description.</summary>
        /// <value>The description.</value>
        [MaxLength(1024, ErrorMessage = "Excessive description length.")]
        public string Description { get; set; }

        /// <summary>
        /// The value is stored in tenths: 10-50 in the column matches 1-5 on the Urgency property.
        /// </summary>
        [Column("Urgency")]
        [@Range(10, 50, ErrorMessage = "Urgency range must be 1-5.")]
        public byte? UrgencyTicks { get; set; }

        /// <summary>Gets or sets the urgency.</summary>
        /// <value>The urgency.</value>
        [NotMapped]
        [@Range(1, 5, ErrorMessage = "Urgency range must be 1-5.")]
        public float? Urgency
        {
            get
            {
                if (UrgencyTicks == null)
                    return null;
                // Ticks become a float with one decimal: 35 reads as 3.5.
                return (UrgencyTicks/10f);
            }
            set
            {
                // The value is rounded to the nearest tenth before being stored: 3.47 becomes 35.
                if (value == null)
                    UrgencyTicks = null;
                else
                    UrgencyTicks = (byte?) Math.Round((value*10).Value, 0);
            }
        }

        /// <summary>
        /// Stored in tenths like UrgencyTicks: 10-50 here matches 1-5 on Importance.
        /// </summary>
        [Column("Importance")]
        [@Range(10, 50, ErrorMessage = "Importance range must be 1-5.")]
        public byte? ImportanceTicks { get; set; }

        /// <summary>
        /// Gets or sets the importance.
        /// </summary>
        /// <value>The importance.</value>
        [NotMapped]
        [@Range(1, 5, ErrorMessage = "Importance range must be 1-5.")]
        public float? Importance
        {
            get
            {
                if (ImportanceTicks == null)
                    return null;
                return (ImportanceTicks/10f);
            }
            set
            {
                if (value == null)
                    ImportanceTicks = null;
                else
                    ImportanceTicks = (byte?) Math.Round((value*10).Value, 0);
            }
        }

        /// <summary>
        /// Stored in tenths like UrgencyTicks: 10-50 here matches 1-5 on Need.
        /// </summary>
        [Column("Need")]
        [@Range(10, 50, ErrorMessage = "Need range must be 1-5.")]
        public byte? NeedTicks { get; set; }

        [NotMapped]
        [@Range(1, 5, ErrorMessage = "Urgency range must be 1-5.")]
        public float? Need
        {
            get
            {
                if (NeedTicks == null)
                    return null;
                return NeedTicks/10f;
            }
            set
            {
                if (value == null)
                    NeedTicks = null;
                else
                    NeedTicks = (byte?) Math.Round((value*10).Value, 0);
            }
        }

        /// <summary>
        /// Effort is stored as a whole number of minutes, taken from TotalMinutes. The getter
        /// rebuilds the Effort from that minute count.
        /// </summary>
        [Column("EffortMin")]
        [MinValue(0, ErrorMessage = "Effort can't be negative.")]
        public int? EffortMinMinutes { get; set; }

        /// <summary>
        /// Gets or sets the effort minimum.
        /// </summary>
        /// <value>The effort minimum.</value>
        [NotMapped]
        public Effort? EffortMin
        {
            get { return EffortMinMinutes == null ? (Effort?) null : new Effort(0, 0, EffortMinMinutes.Value); }
            set
            {
                if (value == null)
                    EffortMinMinutes = null;
                else
                    EffortMinMinutes = value.Value.TotalMinutes;
            }
        }

        [Column("EffortMax")]
        [MinValue(0, ErrorMessage = "Effort can't be negative.")]
        public int? EffortMaxMinutes { get; set; }

        /// <summary>Gets or sets the effort maximum.</summary>
        /// <value>The effort maximum.</value>
        [NotMapped]
        public Effort? EffortMax
        {
            get { return EffortMaxMinutes == null ? (Effort?) null : new Effort(0, 0, EffortMaxMinutes.Value); }
            set
            {
                if (value == null)
                    EffortMaxMinutes = null;
                else
                    EffortMaxMinutes = value.Value.TotalMinutes;
            }
        }

        /// <summary>Gets or sets state reference.</summary>
        [ForeignKey("State")]
        [Required]
        public int StateId { get; set; }

        /// <summary>
        /// Gets or sets the underlying state relation.
        /// </summary>
        /// <value>The underlying state relation.</value>
        public virtual XWorkItemState State { get; set; }

        /// <summary>Gets or sets the start date.</summary>
        /// <value>The start date.</value>
        public DateTime? StartDate { get; set; }

        /// <summary>Gets or sets the end date.</summary>
        /// <value>The end date.</value>
        public DateTime? EndDate { get; set; }

        /// <summary>Gets or sets the due date.</summary>
        /// <value>The due date.</value>
        public DateTime? DueDate { get; set; }

        /// <summary>
        /// Gets or sets the expiry date.
        /// </summary>
        /// <value>The expiry date.</value>
        public DateTime? ToDate { get; set; }

        /// <summary>
        /// Gets or sets the start date as defined by the work item's parents.
        /// </summary>
        /// <value>The start date as defined by parent work items dates.</value>
        public DateTime? ParentsStartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date as defined by the work item's parents.
        /// </summary>
        /// <value>The end date as defined by parent work items dates.</value>
        public DateTime? ParentsEndDate { get; set; }

        /// <summary>
        /// Gets or sets the due date as defined by the work item's parents.
        /// </summary>
        /// <value>The due date as defined by parent work items dates.</value>
        public DateTime? ParentsDueDate { get; set; }

        /// <summary>
        /// Gets or sets the value specifying the minute of the day from which this work item can be undertaken.
        /// </summary>
        [Column("DailyWindowStart")]
        public short? DailyWindowStartMinutes { get; set; }

        /// <summary>Gets or sets the daily work window start.</summary>
        [NotMapped]
        public TimeSpan? DailyWindowStart
        {
            // The value is the minute of the day: 510 reads back as 08:30.
            get { return DailyWindowStartMinutes == null ? (TimeSpan?) null : new TimeSpan(0, DailyWindowStartMinutes.Value, 0); }
            set
            {
                // The cast to short drops seconds: 08:30:45 is 510.75 minutes and is stored as
                // 510.
                if (value == null)
                    DailyWindowStartMinutes = null;
                else
                    DailyWindowStartMinutes = (short) value.Value.TotalMinutes;
            }
        }

        /// <summary>
        /// Gets or sets the value specifying the minute of the day after which this work item is no longer appropriate to be undertaken.
        /// </summary>
        [Column("DailyWindowEnd")]
        public short? DailyWindowEndMinutes { get; set; }

        /// <summary>Gets or sets the daily work window end.</summary>
        [NotMapped]
        public TimeSpan? DailyWindowEnd
        {
            // Same minute-of-day encoding as DailyWindowStart.
            get { return DailyWindowEndMinutes == null ? (TimeSpan?) null : new TimeSpan(0, DailyWindowEndMinutes.Value, 0); }
            set
            {
                if (value == null)
                    DailyWindowEndMinutes = null;
                else
                    DailyWindowEndMinutes = (short) value.Value.TotalMinutes;
            }
        }

        /// <summary>Gets or sets the recurrence reference.</summary>
        [Column("RecurrenceReference")]
        [MaxLength(4, ErrorMessage = "Excessive recurrence reference length.")]
        public string RecurrenceReferenceCode { get; set; }

        /// <summary>Gets or sets the recurrence reference.</summary>
        [NotMapped]
        public RecurrenceReference RecurrenceReference
        {
            // Reading this on a row with an unknown code throws, through
            // CodeToRecurrenceReference.
            get { return CodeToRecurrenceReference(RecurrenceReferenceCode); }
            set { RecurrenceReferenceCode = RecurrenceReferenceToCode(value); }
        }

        /// <summary>Gets the recurrence reference date.</summary>
        [NotMapped]
        public DateTime? RecurrenceReferenceDate
        {
            get
            {
                // Picks which of the item's dates drives the recurrence. With no reference there
                // is no date.
                switch (RecurrenceReference)
                {
                    case RecurrenceReference.DueDate:
                        return DueDate;
                    case RecurrenceReference.EndDate:
                        return EndDate;
                    default:
                        return null;
                }
            }
        }

        /// <summary>Gets or sets the recurrence pattern.</summary>
        [MaxLength(256, ErrorMessage = "Excessive recurrence pattern length.")]
        public string RecurrencePattern { get; set; }

        /// <summary>
        /// Gets or sets the number of days between the recurrence reference date and the start date of the occurrence.
        /// </summary>
        public int? RecurrenceStartDateOffset { get; set; }

        /// <summary>Gets or sets the total occurrences.</summary>
        /// <value>The total occurrences.</value>
        public int? TotalOccurrences { get; set; }

        /// <summary>Gets or sets the completed occurrences.</summary>
        /// <value>The completed occurrences.</value>
        public int? CompletedOccurrences { get; set; }

        /// <summary>Gets or sets the skipped occurrences.</summary>
        /// <value>The skipped occurrences.</value>
        public int? SkippedOccurrences { get; set; }

        /// <summary>Gets or sets the remaining occurrences.</summary>
        /// <value>The remaining occurrences.</value>
        public int? RemainingOccurrences { get; set; }

        /// <summary>
        /// This is a stored sum kept by UpdateChildrenEffort, not entered by the user. It includes
        /// deeper levels through each child's own sums, and it stays stale until Propagate runs.
        /// </summary>
        [Column("ChildrenEffortMin")]
        public int? ChildrenEffortMinMinutes { get; set; }

        /// <summary>
        /// Gets or sets the children's sum of efforts' minimum.
        /// </summary>
        /// <value>The children's sum of efforts' minimum.</value>
        [NotMapped]
        public Effort? ChildrenEffortMin
        {
            get { return ChildrenEffortMinMinutes == null ? (Effort?) null : new Effort(0, 0, ChildrenEffortMinMinutes.Value); }
            set
            {
                if (value == null)
                    ChildrenEffortMinMinutes = null;
                else
                    ChildrenEffortMinMinutes = value.Value.TotalMinutes;
            }
        }

        [Column("ChildrenEffortMax")]
        public int? ChildrenEffortMaxMinutes { get; set; }

        /// <summary>Gets or sets the children's sum of efforts' maximum.</summary>
        [NotMapped]
        public Effort? ChildrenEffortMax
        {
            get { return ChildrenEffortMaxMinutes == null ? (Effort?) null : new Effort(0, 0, ChildrenEffortMaxMinutes.Value); }
            set
            {
                if (value == null)
                    ChildrenEffortMaxMinutes = null;
                else
                    ChildrenEffortMaxMinutes = value.Value.TotalMinutes;
            }
        }

        /// <summary>
        /// Gets or sets the record creation date.
        /// </summary>
        [Required]
        public DateTime RecordCreationDate { get; set; }

        /// <summary>
        /// Gets or sets the record edit date.
        /// </summary>
        [Required]
        public DateTime RecordEditDate { get; set; }

        /// <summary>
        /// Gets or sets the external code.
        /// </summary>
        /// <value>The external code.</value>
        [MaxLength(32, ErrorMessage = "Excessive external code length.")]
        public string ExternalCode { get; set; }

        // Navigation properties:

        /// <summary>Gets or sets the parent links.</summary>
        /// <value>The parent links.</value>
        [ForeignKey("ChildId")]
        public virtual ICollection<XWorkItemLink> ParentLinks { get; set; }

        /// <summary>Gets or sets the child links.</summary>
        /// <value>The child links.</value>
        [ForeignKey("ParentId")]
        public virtual ICollection<XWorkItemLink> ChildLinks { get; set; }

        /// <summary>Gets or sets the tag links.</summary>
        [ForeignKey("WorkItemId")]
        public virtual ICollection<XWorkItemTagLink> TagLinks { get; set; }

        /// <summary>Gets whether this is a recurring work item.</summary>
        /// <value>True if a recurrence reference and pattern are set.</value>
        public bool IsRecurrent
        {
            // Both a reference and a non-empty pattern are required. Either one alone doesn't make
            // the item recurring.
            get { return RecurrenceReference != RecurrenceReference.None && !string.IsNullOrEmpty(RecurrencePattern); }
        }

        /// <summary>Gets the name of the type.</summary>
        /// <value>The name of the type.</value>
        // Used as a substitute for the Type.Name property. Assumes that Type relation is loaded.
        public string TypeName
        {
            get { return Type.Name; }
        }

        /// <summary>Gets the type level.</summary>
        /// <value>The type level.</value>
        public byte TypeLevel
        {
            // Same loading precondition as TypeName: Type must be loaded.
            get { return Type.Level; }
        }

        /// <summary>Gets the name of the state.</summary>
        /// <value>The name of the state.</value>
        // Used as a substitute for the State.Name property. Assumes that State relation is loaded.
        public string StateName
        {
            get { return State.Name; }
        }

        /// <summary>Gets the state type identifier.</summary>
        /// <value>The state type identifier.</value>
        // Used as a substitute for the State.TypeId property. Assumes that State relation is loaded.
        public byte StateTypeId
        {
            get { return State.TypeId; }
        }

        /// <summary>Gets the state order.</summary>
        /// <value>The state order.</value>
        // Used as a substitute for the State.Order property. Assumes that State relation is loaded.
        public int StateOrder
        {
            get { return State.Order; }
        }

        #region Getting items

        /// <summary>Gets an item from the Db by its id.</summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The task item.</returns>
        public static XWorkItem GetItem(int id)
        {
            // Find method uses the primary local cache, so if the item is already loaded, it won't access the database.
            return Db.WorkItems.Find(id);
        }

        #endregion

        /// <summary>
        /// This holds the parents affected by the last WriteParents: both those that were unlinked
        /// and those that were kept or added. Propagate consumes and clears it.
        /// </summary>
        private List<int> affectedParentsIds = new List<int>();

        #region Recurrences and Effort calculation methods

        public RecurrenceType GetRecurrenceType()
        {
            return RecurrencePatternParser.GetRecurrenceType(RecurrencePattern);
        }

        public RecurrencePattern GetRecurrencePattern()
        {
            return RecurrencePatternParser.Parse(RecurrencePattern);
        }

        private DateTime? GetNewOccurrenceDate()
        {
            // Both dates fall back to today when unset, so an item with no reference date and no
            // binding start searches from tomorrow.
            var startingDate = Common.Common.Max(RecurrenceReferenceDate ?? DateTime.Now.Date, BindingStartDate ?? DateTime.Now.Date);
            var recurrenceProps = GetRecurrencePattern();
            // The search starts the day after startingDate, so the current occurrence is never
            // returned again. For example, a reference date of the 10th and a binding start of the
            // 12th give a search from the 13th. The remaining count is taken before the completed
            // or skipped counters are incremented. A result of zero remaining gives a null date,
            // which clears the reference date and with it RemainingOccurrences.
            return recurrenceProps.GetRemainingOccurrences(startingDate.AddDays(1), ToDate, TotalOccurrences, CompletedOccurrences) > 0
                       ? recurrenceProps.GetNextDate(startingDate.AddDays(1))
                       : null;
        }

        /// <summary>
        /// A recurrence needs a reference date. A null remaining count is read as 100, so it counts
        /// as doable.
        /// </summary>
        [NotMapped]
        public bool IsDoableOccurrence => RecurrenceReferenceDate != null && (RemainingOccurrences ?? 100) > 0;

        /// <summary>
        /// With no recurrence reference, nothing changes.
        /// </summary>
        private void SetOccurrenceDate(DateTime? date)
        {
            switch (RecurrenceReference)
            {
                case RecurrenceReference.DueDate:
                    DueDate = date;
                    break;
                case RecurrenceReference.EndDate:
                    EndDate = date;
                    break;
            }
        }

        /// <summary>Sets the next occurrence date of the recurrence and updates the related properties if required.</summary>
        /// <param name="setState">if set to <c>true</c> and the work item is recurring, the work item identifier is tested for StateIdOnClosed and StateIdOnPendingOccurrence settings to determine a new state if available.</param>
        public void SkipOccurrence(bool setState)
        {
            // The order of steps matters. The occurrence date moves first so that
            // UpdateRemainingOccurrences counts from the new reference date. The state change
            // reads the fresh RemainingOccurrences. StartDate comes last because it is derived
            // from the new reference date, and it becomes null when no offset is set or no next
            // date exists.
            SetOccurrenceDate(GetNewOccurrenceDate());
            // The counter only moves when the total is bounded or the store setting says Always. A
            // null counter starts from 0.
            if (TotalOccurrences != null || StoreSettings.OccurrenceCountTracking == OccurrenceCountTrackingMode.Always)
                SkippedOccurrences = (SkippedOccurrences ?? 0) + 1;
            UpdateRemainingOccurrences();
            if (setState)
                ProgressRecurrenceState();
            StartDate = GetOccurrenceStartDate();
        }

        /// <summary>Sets the next occurrence date of the recurrence and updates the related properties if required.</summary>
        /// <param name="setState">if set to <c>true</c> and the work item is recurring, the work item identifier is tested for StateIdOnClosed and StateIdOnPendingOccurrence settings to determine a new state if available.</param>
        public void CompleteOccurrence(bool setState)
        {
            SetOccurrenceDate(GetNewOccurrenceDate());
            if (TotalOccurrences != null || StoreSettings.OccurrenceCountTracking == OccurrenceCountTrackingMode.Always)
                CompletedOccurrences = (CompletedOccurrences ?? 0) + 1;
            UpdateRemainingOccurrences();
            if (setState)
                ProgressRecurrenceState();
            StartDate = GetOccurrenceStartDate();
        }

        /// <summary>Updates the remaining occurrences value.</summary>
        public void UpdateRemainingOccurrences()
        {
            var rp = GetRecurrencePattern();
            // A null pattern result or a missing reference date clears the remaining count instead
            // of guessing one.
            if (rp == null || RecurrenceReferenceDate == null)
                RemainingOccurrences = null;
            else
                RemainingOccurrences = rp.GetRemainingOccurrences(RecurrenceReferenceDate.Value, ToDate, TotalOccurrences, CompletedOccurrences);
        }

        private void ProgressRecurrenceState()
        {
            if (IsRecurrent)
            {
                // A null remaining count is read as 100, so it counts as pending. A setting that
                // is null or 0 leaves the state as it is.
                var newId = (RemainingOccurrences ?? 100) <= 0 ? (StoreSettings.StateIdOnClosedRecurrence ?? 0) : (StoreSettings.StateIdOnPendingOccurrence ?? 0);
                if (newId > 0)
                {
                    StateId = newId;
                }
            }
        }

        /// <summary>Sets the recurrence pattern using the given pattern properties to form a string.</summary>
        /// <param name="rp">The recurrence pattern properties.</param>
        public void SetRecurrencePattern(RecurrencePattern rp)
        {
            // An empty encoding is stored as null, so both IsRecurrent and the column see the
            // pattern as missing in the same way.
            var encodedRecurrence = RecurrencePatternParser.Encode(rp);
            RecurrencePattern = string.IsNullOrEmpty(encodedRecurrence) ? null : encodedRecurrence;
        }

        #endregion

        #region Editing methods

        /// <summary>Finalizes the edit process by doing null validations and record date keeping.</summary>
        public void FinalizeEdit()
        {
            RecordEditDate = DateTime.Now;

            // A record that was never saved still holds the default DateTime, which is
            // DateTime.MinValue.
            if (RecordCreationDate <= DateTime.MinValue)
                RecordCreationDate = DateTime.Now;

            // A number of zero or less marks an item not yet numbered. It then takes the sequence
            // of its type and the next free number in it.
            if (Number <= 0)
            {
                SequenceId = Db.WorkItemTypes.Find(TypeId).SequenceId;
                Number = GetNewNumber(SequenceId);
            }

            // A recurring item with no occurrence date gets its first one counted from today. The
            // start date is filled only if one can be derived from the offset.
            if (IsRecurrent)
            {
                var recurrenceProps = GetRecurrencePattern();

                switch (RecurrenceReference)
                {
                    case RecurrenceReference.DueDate:
                        if (DueDate == null)
                            DueDate = recurrenceProps.GetNextDate(DateTime.Now.Date);
                        if (StartDate == null)
                            StartDate = GetOccurrenceStartDate(DueDate, RecurrenceStartDateOffset);
                        break;
                    case RecurrenceReference.EndDate:
                        if (EndDate == null)
                            EndDate = recurrenceProps.GetNextDate(DateTime.Now.Date);
                        if (StartDate == null)
                            StartDate = GetOccurrenceStartDate(EndDate, RecurrenceStartDateOffset);
                        break;
                }
                UpdateRemainingOccurrences();
            }
            else
            {
                // A non-recurring item loses every recurrence field, so stale counters or a stale
                // expiry don't linger. RecurrenceStartDateOffset and the item's own dates are
                // kept.
                RecurrencePattern = null;
                RecurrenceReference = RecurrenceReference.None;
                TotalOccurrences = null;
                CompletedOccurrences = null;
                SkippedOccurrences = null;
                RemainingOccurrences = null;
                ToDate = null;
            }
        }

        /// <summary>Retrieves the appropriate recurrence reference enum value according to the given code.</summary>
        /// <param name="code">The code.</param>
        /// <returns>XPlan.RecurrenceReference.</returns>
        public static RecurrenceReference CodeToRecurrenceReference(string code)
        {
            // Codes are matched ignoring case, so "e" reads as EndDate. Null or empty means None,
            // and any other code throws.
            if (string.IsNullOrEmpty(code))
                return RecurrenceReference.None;
            if (code.ToUpper() == RecurrenceReferenceEndDateCode)
                return RecurrenceReference.EndDate;
            if (code.ToUpper() == RecurrenceReferenceDueDateCode)
                return RecurrenceReference.DueDate;
            throw new ArgumentException("Invalid recurrence reference code.");
        }

        /// <summary>Gets the appropriate recurrence reference code value according to the given recurrence reference enum.</summary>
        /// <param name="reference">The recurrence reference.</param>
        /// <returns>A String.</returns>
        public static string RecurrenceReferenceToCode(RecurrenceReference reference)
        {
            switch (reference)
            {
                case RecurrenceReference.DueDate:
                    return RecurrenceReferenceDueDateCode;
                case RecurrenceReference.EndDate:
                    return RecurrenceReferenceEndDateCode;
                default:
                    // None maps to a null code, so the column stays NULL.
                    return RecurrenceReferenceNoneCode;
            }
        }

        /// <summary>
        /// Propagates the effects of a change in the effort or date-related properties.
        /// </summary>
        /// <remarks>Any work item change can cause changes on the dates and effort sums of the related work items to be altered immediately. Use this method right after any change.</remarks>
        public void Propagate()
        {
            // Update the effort sums on the parents and the parent's parents as necessary.
            if (affectedParentsIds.Count > 0)
                UpdateChildrenEffortOnParents(affectedParentsIds.ToArray());
            else
                this.UpdateChildrenEffortOnParents();
            // The list is filled by WriteParents and cleared here, so a later Propagate uses the
            // current parent links through GetParentIds. Parents that lost this item as a child
            // are only reached through the list, since they no longer appear in ParentLinks.
            affectedParentsIds.Clear();

            // This item's inherited dates must be updated before its children's, because the
            // children read them.
            UpdateParentDates();
            UpdateParentDatesOnChildren();
        }

        /// <summary>Returns the start date to be considered for the current occurrence, using the RecurrenceReferenceDate and RecurrenceStartDateOffset properties.</summary>
        /// <returns>The start date. Null if there is no reference date (and no occurrence is doable) or when the offset property is unset and the StartDate needs to be read directly.</returns>
        public DateTime? GetOccurrenceStartDate()
        {
            var referenceDate = RecurrenceReferenceDate;
            // The offset is counted in days and must be zero or negative. The start date is the
            // reference date moved back by that many days: a due date of the 20th with offset -3
            // gives the 17th. A positive or missing offset gives null.
            return (referenceDate != null && RecurrenceStartDateOffset != null && RecurrenceStartDateOffset <= 0)
                       ? referenceDate.Value.Subtract(new TimeSpan(-RecurrenceStartDateOffset.Value, 0, 0, 0))
                       : (DateTime?) null;
        }

        /// <summary>Gets the start date to be considered for the current occurrence, using the specific given dates.</summary>
        /// <param name="date">The date.</param>
        /// <param name="startDateOffset">The offset.</param>
        /// <returns>The start date. Null if there is no reference date (and no occurrence is doable) or when the offset property is unset and the StartDate needs to be read directly.</returns>
        public static DateTime? GetOccurrenceStartDate(DateTime? date, int? startDateOffset)
        {
            // Same rule as the instance overload, applied to the given date and offset.
            return (date != null && startDateOffset != null && startDateOffset <= 0)
                       ? date.Value.Subtract(new TimeSpan(-startDateOffset.Value, 0, 0, 0))
                       : (DateTime?) null;
        }

        /// <summary>Gets the effort coefficient value for this work item. If effort data is missing, the given default value is returned.</summary>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The effort coefficient.</returns>
        public float GetEffortCoefficient(float defaultValue = 0)
        {
            return WorkItemHelper.GetEffortCoefficient(this, defaultValue);
        }

        /// <summary>
        /// Gets the total effort in days.
        /// </summary>
        /// <returns>The total effort in days.</returns>
        public float? GetTotalEffortDays()
        {
            return WorkItemHelper.GetTotalEffortDays(this);
        }

        /// <summary>
        /// Gets the priority. If the cache is given, a null result forces setting it to the current calculated value.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <returns>The priority.</returns>
        public float GetPriority(FieldCache cache = null)
        {
            if (cache == null)
                return Priority;

            // Values are keyed by name and Id and reused for as long as the cache lives, so they
            // don't follow later edits to the item.
            var retrievedPriority = cache.GetFloatValue("Priority", Id);
            if (retrievedPriority != null)
                return retrievedPriority.Value;

            var priority = Priority;
            cache.AddFloatValue("Priority", Id, priority);
            return priority;
        }

        /// <summary>
        /// Gets the priority, which is a coefficient of effort, amount of dates to pass, and gradual priority properties.
        /// </summary>
        /// <value>The priority.</value>
        public float Priority
        {
            // This is recomputed on every read. Callers that read it repeatedly can pass a
            // FieldCache to GetPriority.
            get { return WorkItemHelper.GetPriority(this); }
        }

        /// <summary>
        /// Returns the most inclusive due date including those that are affected by parent dates.
        /// </summary>
        /// <value>The upper date.</value>
        public DateTime? UpperDate
        {
            get
            {
                // Combines the binding end and due dates with the end-date binding rule.
                return WorkItemHelper.GetBindingEndDate(BindingEndDate, BindingDueDate);
            }
        }

        /// <summary>Gets the combined sum of the minimum own and children effort values in minutes count.</summary>
        public int? TotalEffortMinMinutes
        {
            get { return EffortHelper.GetTotalEffortMinutes(EffortMinMinutes, ChildrenEffortMinMinutes); }
        }

        /// <summary>Gets the combined sum of the maximum own and children effort values in minutes count.</summary>
        public int? TotalEffortMaxMinutes
        {
            get { return EffortHelper.GetTotalEffortMinutes(EffortMaxMinutes, ChildrenEffortMaxMinutes); }
        }

        /// <summary>
        /// Gets the effort.
        /// </summary>
        /// <returns>A Range.</returns>
        public Range<Effort> GetEffort()
        {
            return EffortHelper.GetEffortRange(EffortMin, EffortMax);
        }

        /// <summary>
        /// Gets the total effort.
        /// </summary>
        /// <returns>A Range.</returns>
        public Range<Effort> GetTotalEffort()
        {
            return WorkItemHelper.GetTotalEffort(this);
        }

        /// <summary>
        /// Gets the children effort.
        /// </summary>
        /// <returns>A Range.</returns>
        public Range<Effort> GetChildrenEffort()
        {
            return EffortHelper.GetEffortRange(ChildrenEffortMin, ChildrenEffortMax);
        }

        /// <summary>
        /// Returns true if this work item contains the given tag. Used to avoid attaching EF objects unnecessarily.
        /// </summary>
        /// <param name="tagName">Name of the tag.</param>
        /// <param name="fullCompare">if set to <c>true</c> the tag name is fully compared, otherwise only partially.</param>
        /// <returns>True if present.</returns>
        public bool ContainsTag(string tagName, bool fullCompare = false)
        {
            // A full compare ignores case across the whole name. A partial one lowercases both
            // sides, so "work" matches "Homework". Each call queries the tag table.
            foreach (var lowerCaseName in TagNames)
            {
                if (fullCompare)
                {
                    if (string.Compare(lowerCaseName, tagName, true) == 0)
                        return true;
                }
                else if (lowerCaseName.ToLower().Contains(tagName.ToLower()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines the most restrictive start date among the tasks direct task dates and the parent tasks task dates.
        /// </summary>
        /// <value>The binding start date.</value>
        public DateTime? BindingStartDate
        {
            get { return WorkItemHelper.GetBindingStartDate(StartDate, ParentsStartDate); }
        }

        /// <summary>
        /// Determines the most restrictive end date among the tasks direct task dates and the parent tasks task dates.
        /// </summary>
        /// <value>The binding end date.</value>
        public DateTime? BindingEndDate
        {
            get { return WorkItemHelper.GetBindingEndDate(EndDate, ParentsEndDate); }
        }

        /// <summary>
        /// Determines the most restrictive due date among the tasks direct task dates and the parent tasks task dates.
        /// </summary>
        /// <value>The binding due date.</value>
        public DateTime? BindingDueDate
        {
            get { return WorkItemHelper.GetBindingDueDate(DueDate, ParentsDueDate); }
        }

        /// <summary>
        /// Compares the priorities of the given tasks.
        /// </summary>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <returns>Zero if both args are null or if the priority is equal, -1 if t1 > t2 (or t1 is null), 1 if t1 < t2 (or t2 is null).</returns>
        public static int CompareByPriorityDesc(XWorkItem t1, XWorkItem t2)
        {
            // A null item orders before any item.
            if (t1 == null && t2 == null)
                return 0;
            if (t1 == null && t2 != null)
                return -1;
            if (t1 != null && t2 == null)
                return 1;

            // Priority is recomputed on each read and compared as an exact float.
            if (t1.Priority == t2.Priority)
                return 0;
            if (t1.Priority > t2.Priority)
                return -1;
            return 1;
        }

        /// <summary>
        /// Compares the priorities of the given tasks.
        /// </summary>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <returns>Zero if both args are null or if the priority is equal, -1 if t1 < t2 (or t1 is null), 1 if t1 > t2 (or t2 is null).</returns>
        public static int CompareByPriority(XWorkItem t1, XWorkItem t2)
        {
            if (t1 == null && t2 == null)
                return 0;
            if (t1 == null && t2 != null)
                return -1;
            if (t1 != null && t2 == null)
                return 1;

            if (t1.Priority == t2.Priority)
                return 0;
            if (t1.Priority < t2.Priority)
                return -1;
            return 1;
        }

        /// <summary>
        /// Compares the priorities of the given tasks, then if priorities are equal, also compares their Ids.
        /// </summary>
        /// <param name="t1">The t1.</param>
        /// <param name="t2">The t2.</param>
        /// <returns>Zero if both args are null, -1 if t1 < t2 (or t1 is null), 1 if t1 > t2 (or t2 is null).</returns>
        public static int CompareByPriorityAndId(XWorkItem t1, XWorkItem t2)
        {
            if (t1 == null && t2 == null)
                return 0;
            if (t1 == null && t2 != null)
                return -1;
            if (t1 != null && t2 == null)
                return 1;

            // Equal priorities are ordered by ascending Id. For two non-null items this method
            // never returns 0.
            if (t1.Priority == t2.Priority)
            {
                if (t1.Id < t2.Id)
                    return -1;
                return 1;
            }
            if (t1.Priority < t2.Priority)
                return -1;
            return 1;
        }

        #endregion

        /// <summary>
        /// Parses a work item code.
        /// </summary>
        /// <param name="s">The code.</param>
        /// <param name="sequenceId">The sequence identifier obtained from the code.</param>
        /// <param name="number">The number obtained from the code.</param>
        /// <exception cref="System.ArgumentException">Invalid code.</exception>
        public static void ParseCode(string s, out int sequenceId, out int number)
        {
            // The search goes from the longest prefix to the shortest, removing one character at a
            // time. The first prefix matched by exactly one sequence, ignoring case, wins. For
            // example, "AB12" with a sequence prefixed "AB" tries "AB12", then "AB1", then "AB",
            // and gives number 12. s must not be null.
            for (var len = s.Length;; len--)
            {
                var prefix = s.Substring(0, len);
                IQueryable<XSequence> sequences;
                // An empty prefix matches only a sequence whose Prefix is null.
                if (prefix.Length > 0)
                    sequences = Db.Sequences.Where(rec => rec.Prefix.ToLower() == prefix.ToLower());
                else
                    sequences = Db.Sequences.Where(rec => rec.Prefix == null);
                // A prefix shared by several sequences is treated as no match, and the search
                // moves on to a shorter prefix.
                if (sequences.Count() == 1)
                {
                    int parseNum;
                    // Once a prefix matches, the search stops. If the rest isn't an integer, the
                    // method throws rather than trying a shorter prefix. int.TryParse accepts a
                    // leading sign and surrounding white space, so "AB-5" gives -5.
                    if (int.TryParse(s.Substring(len, s.Length - len), out parseNum))
                        number = int.Parse(s.Substring(len, s.Length - len));
                    else
                        throw new ArgumentException("Invalid code.");
                    sequenceId = sequences.First().Id;
                    break;
                }
                // The empty prefix is the last attempt. If it fails, the code is rejected.
                if (len <= 0)
                    throw new ArgumentException("Invalid code.");
            }
        }

        /// <summary>Query the work items with the given sequence and number in their code.</summary>
        /// <param name="sequenceId">The sequence identifier to query.</param>
        /// <param name="number">The number to query.</param>
        /// <returns>IEnumerable&lt;XWorkItem&gt; with all the matching items.</returns>
        public static IEnumerable<XWorkItem> ItemsByNumber(int sequenceId, int number)
        {
            // This is a deferred query, and numbers aren't checked for uniqueness here, so it can
            // yield several items.
            return Db.WorkItems.Where(t => t.SequenceId == sequenceId && t.Number == number);
        }

        /// <summary>Queries whether the given state id is used in any working item.</summary>
        public static bool IsStateUsed(int stateId)
        {
            return Db.WorkItems.Where(t => t.StateId == stateId).Count() > 0;
        }

        /// <summary>Queries whether the given type id is used in any working item.</summary>
        public static bool IsTypeUsed(int typeId)
        {
            return Db.WorkItems.Where(t => t.TypeId == typeId).Count() > 0;
        }

        /// <summary>Queries whether the given sequence id is used in any working item.</summary>
        public static bool IsSequenceUsed(int sequenceId)
        {
            return Db.WorkItems.Where(t => t.SequenceId == sequenceId).Count() > 0;
        }

        /// <summary>Gets the work item's title.</summary>
        public static string GetTitle(int id)
        {
            var item = Db.WorkItems.Find(id);
            // Gives null for an unknown id.
            return item?.Title;
        }

        /// <summary>Gets the work item's code string.</summary>
        public string Code
        {
            get
            {
                // Careful, without explicit load, sequence may be null
                return Number > 0 ? Sequence.Prefix + Number.ToString().PadLeft(Sequence.Digits, '0') : "";
            }
        }

        /// <summary>Gets the new number.</summary>
        public static int GetNewNumber(int sequenceId)
        {
            // The next number is the highest number in the sequence plus one, and gaps aren't
            // reused: 1, 2 and 5 give 6. The count is checked first because Max over an empty set
            // fails. An empty sequence starts at 1.
            return Db.WorkItems.Where(n => n.SequenceId == sequenceId).Select(n => n.Id).Count() > 0 ? Db.WorkItems.Where(n => n.SequenceId == sequenceId).Select(n => n.Number).Max() + 1 : 1;
        }

        /// <summary>Gets the tag list.</summary>
        /// <value>The tags.</value>
        public IEnumerable<XTag> Tags
        {
            get
            {
                // This is a deferred query, so each enumeration goes to the database.
                return from tg in Db.Tags
                       join tt in Db.WorkItemTagLinks on tg.Id equals tt.TagId
                       where tt.WorkItemId == Id
                       select tg;
            }
        }

        /// <summary>Gets the tag names with optional filtering, separated by the specified string.
        /// </summary>
        /// <param name="filter">The highlight status filter.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="safe">if set to <c>true</c>, all tags' internal double-quotes are doubled.</param>
        /// <returns>The tag names string, separated by the specified string.</returns>
        public string GetTagsString(TagHighlight filter = TagHighlight.All, string separator = ", ", bool safe = false)
        {
            var strList = new List<string>();

            IEnumerable<XTag> tags;
            // An unrecognised filter value gives an empty string.
            if (filter == TagHighlight.Normal)
                tags = Tags.Where(t => !t.Highlight);
            else if (filter == TagHighlight.Highlighted)
                tags = Tags.Where(t => t.Highlight);
            else if (filter == TagHighlight.All)
                tags = Tags;
            else
                return "";
            foreach (var tag in tags)
            {
                // Doubling quotes turns a"b into a""b.
                if (safe)
                    strList.Add(tag.Name.Replace("\"", "\"\""));
                else
                    strList.Add(tag.Name);
            }

            return String.Join(separator, strList.ToArray());
        }

        /// <summary>
        /// Returns the number of tags on this task item. Used to avoid attaching EF objects unnecessarily.
        /// Gets the tag count. If the cache is given, a null result forces setting it to the current calculated value.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <returns>The tag count.</returns>
        public int GetTagCount(FieldCache cache = null)
        {
            if (cache == null)
                return TagCount;

            var retrievedObject = cache.GetObjectValue("TagCount", Id);
            // The type test keeps a cached 0 valid, because a boxed 0 is not null.
            if (retrievedObject != null && retrievedObject is int)
                return (int) retrievedObject;

            var count = TagCount;
            cache.AddObjectValue("TagCount", Id, count);
            return count;
        }

        /// <summary>
        /// Gets the number of tags on the work item
        /// </summary>
        public int TagCount
        {
            get { return Db.WorkItemTagLinks.Where(tt => tt.WorkItemId == Id).Select(tt => tt.Id).Count(); }
        }

        /// <summary>
        /// Gets the tag names. If the cache is given, a null result forces setting it to the current calculated value.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <returns>The tag names.</returns>
        public IEnumerable<string> GetTagNames(FieldCache cache = null)
        {
            if (cache == null)
                return TagNames;

            // What is cached is the deferred query from TagNames, so enumerating the cached value
            // still runs it against Db.
            var retrievedList = cache.GetObjectValue("TagNames", Id) as IEnumerable<string>;
            if (retrievedList != null)
                return retrievedList;

            var list = TagNames;
            cache.AddObjectValue("TagNames", Id, list);
            return list;
        }

        /// <summary>
        /// Gets the tag ids. If the cache is given, a null result forces setting it to the current calculated value.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <returns>The tag ids.</returns>
        public IEnumerable<int> GetTagIds(FieldCache cache = null)
        {
            if (cache == null)
                return TagIds;

            var retrievedList = cache.GetObjectValue("TagIds", Id) as IEnumerable<int>;
            if (retrievedList != null)
                return retrievedList;

            var list = TagIds;
            cache.AddObjectValue("TagIds", Id, list);
            return list;
        }

        /// <summary>
        /// Gets the tag ids.
        /// </summary>
        public IEnumerable<int> TagIds
        {
            get { return Db.WorkItemTagLinks.Where(tt => tt.WorkItemId == Id).Select(tt => tt.TagId); }
        }

        /// <summary>
        /// Gets the tag names.
        /// </summary>
        /// <value>The tag names.</value>
        public IEnumerable<string> TagNames
        {
            get
            {
                return from tg in Db.Tags
                       join tt in Db.WorkItemTagLinks on tg.Id equals tt.TagId
                       where tt.WorkItemId == Id
                       select tg.Name;
            }
        }

        /// <summary>
        /// Compares the work item's state order with the order of the given state.
        /// </summary>
        /// <param name="stateName">State name.</param>
        /// <returns>1 if the work item's state order is greater, 0 if equal, -1 otherwise.</returns>
        public int CompareToState(string stateName)
        {
            // The State relation must be loaded for StateOrder.
            var stateOrder = StateOrder;
            var providedStateOrder = XWorkItemState.GetOrderByName(stateName);
            if (stateOrder > providedStateOrder)
                return 1;
            return stateOrder == providedStateOrder ? 0 : -1;
        }

        /// <summary>Gets the parent titles separated by the specified string.</summary>
        /// <param name="separator">The separator.</param>
        /// <param name="safe">if set to <c>true</c>, all titles' internal double-quotes are doubled.</param>
        /// <returns>The names string, separated by the specified string.</returns>
        public string GetParentsString(string separator = ", ", bool safe = false)
        {
            var strList = new List<string>();

            // Null ParentLinks gives an empty string. Each Parent must be loadable for its Title.
            if (ParentLinks != null)
            {
                foreach (var parent in ParentLinks)
                {
                    if (safe)
                        strList.Add(parent.Parent.Title.Replace("\"", "\"\""));
                    else
                        strList.Add(parent.Parent.Title);
                }
            }

            return String.Join(separator, strList.ToArray());
        }

        /// <summary>Gets the parent ids separated by the specified string.</summary>
        /// <param name="separator">The separator.</param>
        /// <returns>The ids string, separated by the specified string.</returns>
        public string GetParentsIdsString(string separator = ", ")
        {
            // Note, this assumes that the Parents and its Parent are loaded.
            var strList = new List<string>();

            if (ParentLinks != null)
            {
                foreach (var parent in ParentLinks)
                {
                    strList.Add(parent.Parent.Id.ToString());
                }
            }

            return String.Join(separator, strList.ToArray());
        }

        /// <summary>Determines whether this work item has any parents.</summary>
        /// <returns>true or false.</returns>
        public bool HasParents()
        {
            return ParentLinks != null && ParentLinks.Count > 0;
        }

        /// <summary>Determines whether this instance has any children.</summary>
        /// <returns>true or false.</returns>
        public bool HasChildren()
        {
            return ChildLinks != null && ChildLinks.Count > 0;
        }

        /// <summary>Gets all parent titles in an array.</summary>
        /// <returns>The titles array.</returns>
        public string[] GetParentNames()
        {
            // Assumes that Parents are force loaded by the call
            var strList = new List<string>();

            foreach (var parent in ParentLinks)
                strList.Add(parent.Parent.Title);

            return strList.ToArray();
        }

        /// <summary>Gets all parent ids in an array.</summary>
        /// <returns>The ids array.</returns>
        public int[] GetParentIds()
        {
            var strList = new List<int>();

            // This reads parent.Parent.Id, so the Parent navigation must be loadable.
            if (ParentLinks != null)
                foreach (var parent in ParentLinks)
                    strList.Add(parent.Parent.Id);

            return strList.ToArray();
        }

        /// <summary>Removes all the tags associated to this item.</summary>
        public void RemoveTags()
        {
            // Removing a link from the set also removes it from TagLinks, which changes the
            // collection being enumerated. The loop therefore removes one link per pass and
            // restarts until a pass finds nothing.
            bool anyRemoved;
            do
            {
                anyRemoved = false;
                foreach (var tagLink in TagLinks)
                {
                    Db.WorkItemTagLinks.Remove(tagLink);

                    anyRemoved = true; // Triggers another pass at the collection
                    break;
                }
            } while (anyRemoved);
        }

        /// <summary>Add or remove tags associates to this work item so that they are exactly the given tags.</summary>
        /// <param name="tagIds">Tag identifiers to compare with that of the work item.</param>
        public void WriteTags(int[] tagIds)
        {
            if (TagLinks == null)
                TagLinks = new HashSet<XWorkItemTagLink>();

            bool anyRemoved;
            do
            {
                anyRemoved = false;
                // Same restart-per-removal pattern as RemoveTags: only links whose tag id is not
                // in tagIds are removed. tagIds must not be null.
                foreach (var tagLink in TagLinks)
                {
                    if (!tagIds.Contains(tagLink.TagId))
                    {
                        Db.WorkItemTagLinks.Remove(tagLink);

                        anyRemoved = true; // Triggers another pass at the collection
                        break;
                    }
                }
            } while (anyRemoved);

            foreach (var tId in tagIds)
            {
                var addNew = true;
                // An id repeated in tagIds finds the link added on its first occurrence, so no
                // duplicate link is created.
                foreach (var tagLink in TagLinks)
                    if (tagLink.TagId == tId)
                        addNew = false;
                if (addNew)
                {
                    var t = new XWorkItemTagLink();
                    t.SetNewId();
                    t.TagId = tId;
                    t.WorkItemId = Id;
                    TagLinks.Add(t);
                }
            }
        }

        /// <summary>Add or remove parents associates to this work item so that they are exactly the given ids.</summary>
        /// <param name="parentIds">Parent identifiers to compare with that of the work item.</param>
        public void WriteParents(int[] parentIds)
        {
            if (ParentLinks == null)
                ParentLinks = new HashSet<XWorkItemLink>();

            // The list is cleared first so it reflects only this call.
            affectedParentsIds.Clear();

            bool anyRemoved;
            do
            {
                anyRemoved = false;
                foreach (var parentLink in ParentLinks)
                {
                    if (!parentIds.Contains(parentLink.ParentId))
                    {
                        // A removed parent is recorded before its link goes, because after removal
                        // it no longer shows in ParentLinks and would otherwise keep a stale
                        // effort sum.
                        if (!affectedParentsIds.Contains(parentLink.ParentId))
                            affectedParentsIds.Add(parentLink.ParentId);
                        // Removing the link from the set also drops it from ParentLinks, so the
                        // foreach must stop and start over.
                        Db.WorkItemLinks.Remove(parentLink);

                        anyRemoved = true; // Triggers another pass at the collection
                        break;
                    }
                }
            } while (anyRemoved);

            foreach (var parId in parentIds)
            {
                // Every kept or new parent is recorded too, so Propagate recalculates all of them.
                if (!affectedParentsIds.Contains(parId))
                    affectedParentsIds.Add(parId);

                var addNew = true;
                // The scan runs to the end without breaking. An id listed twice in parentIds finds
                // the link added on its first occurrence, so no duplicate link is created.
                foreach (var parentLink in ParentLinks)
                {
                    if (parentLink.ParentId == parId)
                        addNew = false;
                }
                if (addNew)
                {
                    var t = new XWorkItemLink();
                    t.SetNewId();
                    t.ParentId = parId;
                    t.ChildId = Id;
                    t.Type = WorkItemLinkType.Hierarchy;
                    ParentLinks.Add(t);
                }
            }
        }

        /// <summary>
        /// Returns true if the full item title, or the title of any of its ancestors contain the given text.
        /// </summary>
        /// <param name="text">Text to search for.</param>
        /// <param name="cache">The cache.</param>
        /// <returns>True or false.</returns>
        public bool IsThisOrAncestor(string text, FieldCache cache)
        {
            // The cache key includes the text, so results for different searches don't mix. Each
            // item's answer is stored once, so an ancestor shared by many items is checked only
            // once.
            if (cache != null)
            {
                var valueFromCache = cache.GetBoolValue("IsThisOrAncestor_" + text, Id);
                if (valueFromCache != null)
                    return valueFromCache.Value;
                if (Title.Contains(text, StringComparison.CurrentCultureIgnoreCase))
                {
                    cache.SetBoolValue("IsThisOrAncestor_" + text, Id, true);
                    return true;
                }

                if (ParentLinks != null)
                {
                    foreach (var parent in ParentLinks)
                    {
                        // Only hierarchy links are followed. The Parent navigation must be
                        // loadable.
                        if (parent.Type == WorkItemLinkType.Hierarchy && parent.Parent.IsThisOrAncestor(text, cache))
                        {
                            cache.SetBoolValue("IsThisOrAncestor_" + text, Id, true);
                            return true;
                        }
                    }
                }
                cache.SetBoolValue("IsThisOrAncestor_" + text, Id, false);
                return false;
            }
            // Without a cache, the recursion passes on the null cache and repeats the check for
            // shared ancestors.
            if (Title.Contains(text, StringComparison.CurrentCultureIgnoreCase))
                return true;


            if (ParentLinks != null)
            {
                foreach (var parent in ParentLinks)
                {
                    if (parent.Type == WorkItemLinkType.Hierarchy && parent.Parent.IsThisOrAncestor(text, cache))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if any of the work item's ancestors contain the given text as part of their codes.
        /// </summary>
        /// <param name="text">Text to search for.</param>
        /// <param name="cache">The cache.</param>
        /// <returns>True or false.</returns>
        public bool IsAncestorCode(string text, FieldCache cache)
        {
            if (cache != null)
            {
                var valueFromCache = cache.GetBoolValue("IsAncestorCode_" + text, Id);
                if (valueFromCache != null)
                    return valueFromCache.Value;
                if (ParentLinks != null)
                {
                    foreach (var parent in ParentLinks)
                    {
                        // Only the parents' codes are tested, never this item's own. Every link
                        // type is followed, and each parent's Sequence must be loadable for Code.
                        if (parent.Parent.Code.Contains(text, StringComparison.CurrentCultureIgnoreCase) || parent.Parent.IsAncestorCode(text, cache))
                        {
                            cache.SetBoolValue("IsAncestorCode_" + text, Id, true);
                            return true;
                        }
                    }
                }
                cache.SetBoolValue("IsAncestorCode_" + text, Id, false);
                return false;
            }
            foreach (var parent in ParentLinks)
            {
                if (parent.Parent.Code.Contains(text, StringComparison.CurrentCultureIgnoreCase) || parent.Parent.IsAncestorCode(text, cache))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if any of the work item's ancestors contain the given text as part of their external codes.
        /// </summary>
        /// <param name="text">Text to search for.</param>
        /// <param name="cache">The cache.</param>
        /// <returns>True or false.</returns>
        public bool IsAncestorExternalCode(string text, FieldCache cache)
        {
            if (cache != null)
            {
                var valueFromCache = cache.GetBoolValue("IsAncestorExternalCode_" + text, Id);
                if (valueFromCache != null)
                    return valueFromCache.Value;
                if (ParentLinks != null)
                {
                    foreach (var parent in ParentLinks)
                    {
                        // A parent without an external code is passed over, but its own ancestors
                        // are still searched.
                        if ((parent.Parent.ExternalCode != null && parent.Parent.ExternalCode.Contains(text, StringComparison.CurrentCultureIgnoreCase)) || parent.Parent.IsAncestorExternalCode(text, cache))
                        {
                            cache.SetBoolValue("IsAncestorExternalCode_" + text, Id, true);
                            return true;
                        }
                    }
                }
                cache.SetBoolValue("IsAncestorExternalCode_" + text, Id, false);
                return false;
            }
            foreach (var parent in ParentLinks)
            {
                if ((parent.Parent.ExternalCode != null && parent.Parent.ExternalCode.Contains(text, StringComparison.CurrentCultureIgnoreCase)) || parent.Parent.IsAncestorExternalCode(text, cache))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether any ancestor of the given work item is a recurrence.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        public static bool HasRecurrentAncestors(int workItemId)
        {
            var parentLinks = XWorkItemLink.GetParentItems(workItemId);

            foreach (var link in parentLinks)
            {
                var parentId = link.ParentId;
                // GetItem goes through Find, so ancestors already loaded aren't read again. Each
                // parent id must exist.
                if (GetItem(parentId).IsRecurrent || HasRecurrentAncestors(parentId))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether any descendant of the given work item is a recurrence.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        public static bool HasRecurrentChildren(int workItemId)
        {
            var childLinks = XWorkItemLink.GetChildItems(workItemId);

            foreach (var link in childLinks)
            {
                var childId = link.ChildId;
                if (GetItem(childId).IsRecurrent || HasRecurrentChildren(childId))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether any of the given work items is a recurrence or has a recurrent ancestor.
        /// </summary>
        /// <param name="workItemIds">The work item identifiers.</param>
        public static bool HasUpperHierarchyRecurrentItems(int[] workItemIds)
        {
            foreach (var id in workItemIds)
            {
                // Each id must exist: Find gives null for an unknown id.
                if (GetItem(id).IsRecurrent || HasRecurrentAncestors(id))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the given work item is a recurrence or has a recurrent descendant.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        public static bool HasLowerHierarchyRecurrentItems(int workItemId)
        {
            if (GetItem(workItemId).IsRecurrent || HasRecurrentChildren(workItemId))
                return true;
            return false;
        }

        /// <summary>
        /// Returns true if the ancestorId XWorkItem is an ancestor of the workItemId object.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        /// <param name="ancestorId">The ancestor work item identifier.</param>
        public static bool IsAncestor(int workItemId, int ancestorId)
        {
            // Every link type is followed, and each level runs its own query, so the cost grows
            // with the depth of the hierarchy.
            foreach (var link in Db.WorkItemLinks.Where(t => t.ChildId == workItemId))
            {
                if (link.ParentId == ancestorId)
                    return true;
                if (IsAncestor(link.ParentId, ancestorId))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the ancestorId XWorkItem is an ancestor of this work item.
        /// </summary>
        /// <param name="ancestorId">The ancestor work item identifier.</param>
        public bool IsAncestor(int ancestorId)
        {
            // This uses the loaded ParentLinks and their Parent navigations, not a query.
            foreach (var parent in ParentLinks)
            {
                if (parent.ParentId == ancestorId)
                    return true;
                if (parent.Parent.IsAncestor(ancestorId))
                    return true;
            }
            return false;
        }

        #region Tasks dates propagation

        /// <summary>
        /// Updates the parents' dates that are defined by this work item's own member dates.
        /// </summary>
        /// <remarks>When a work item's dates are changed, this method must be called in order to update the child
        /// connected parent dates recursively. This method operates on the database directly, in order to
        /// postpone saving of all affected work items until necessary.</remarks>
        public void UpdateParentDatesOnChildren()
        {
            // Query all children from the database.
            var children = from c in Db.WorkItems
                           join l in Db.WorkItemLinks on c.Id equals l.ChildId
                           where l.ParentId == Id && l.TypeColumn == 1
                           select c;

            // Call each of them to update their upper dates.
            foreach (var c in children)
                c.UpdateParentDates();
            // The second pass runs only after every direct child has taken this item's dates. The
            // query runs again here, but the context hands back the same tracked instances, so the
            // values set in the first pass are kept. Each child then hands its new ParentsXDate
            // values down to its own children.
            foreach (var c in children)
                c.UpdateParentDatesOnChildren();
        }

        /// <summary>
        /// Updates the parents' dates that are defined by their parents.
        /// </summary>
        public void UpdateParentDates()
        {
            // The inherited dates are reset before folding, so the limits of a parent that is no
            // longer linked don't survive. With no parents all three stay null and touched is left
            // unchanged.
            ParentsStartDate = null;
            ParentsEndDate = null;
            ParentsDueDate = null;

            // Query all parents from the database.
            foreach (var parent in from parent in Db.WorkItems
                                   join l in Db.WorkItemLinks on parent.Id equals l.ParentId
                                   where l.ChildId == Id && l.TypeColumn == 1
                                   select parent)
            {
                // Each parent adds both its own date and the date it inherited itself. The running
                // value, the parent's date and its inherited date are folded with the helper's
                // binding rule. This only works if the parent's ParentsXDate values are already
                // current, which is why Propagate updates this item before its children.
                ParentsStartDate = WorkItemHelper.GetBindingStartDate(ParentsStartDate, parent.StartDate, parent.ParentsStartDate);
                ParentsEndDate = WorkItemHelper.GetBindingEndDate(ParentsEndDate, parent.EndDate, parent.ParentsEndDate);
                ParentsDueDate = WorkItemHelper.GetBindingDueDate(ParentsDueDate, parent.DueDate, parent.ParentsDueDate);
                touched = true;
            }
        }

        /// <summary>
        /// Gets the most restrictive start, end and due dates from the given tasks' Ids.
        /// </summary>
        /// <param name="parentIds">Array of tasks Ids.</param>
        /// <param name="startDate">The start date that results from the provided tasks.</param>
        /// <param name="endDate">The end date that results from the provided tasks.</param>
        /// <param name="dueDate">The due date that results from the provided tasks.</param>
        public static void GetParentDates(int[] parentIds, out DateTime? startDate, out DateTime? endDate, out DateTime? dueDate)
        {
            startDate = null;
            endDate = null;
            dueDate = null;

            foreach (var id in parentIds)
            {
                // First throws when an id has no row.
                var parent = Db.WorkItems.First(q => q.Id == id);
                if (parent != null)
                {
                    // This folds each parent's own and inherited dates with the same rule
                    // UpdateParentDates uses.
                    startDate = WorkItemHelper.GetBindingStartDate(startDate, parent.StartDate, parent.ParentsStartDate);
                    endDate = WorkItemHelper.GetBindingEndDate(endDate, parent.EndDate, parent.ParentsEndDate);
                    dueDate = WorkItemHelper.GetBindingDueDate(dueDate, parent.DueDate, parent.ParentsDueDate);
                }
            }
        }

        /// <summary>Updates the children effort.</summary>
        public void UpdateChildrenEffort()
        {
            // Only direct children are read. Each one contributes its own effort plus its stored
            // children sums, so deeper levels arrive through those sums and must already be up to
            // date. Children whose state type is 3 are left out. A null never counts as zero: if
            // no child has a value, the sum stays null. For example, a child with min 30 and no
            // max, plus a child with min 60, max 90 and children min 15, gives min 105 and max 90.
            int? minEffSum = null, maxEffSum = null;

            // Query all children from the database.
            foreach (var child in from c in Db.WorkItems
                                  join l in Db.WorkItemLinks on c.Id equals l.ChildId
                                  where l.ParentId == Id && l.TypeColumn == (int)WorkItemLinkType.Hierarchy && c.State.TypeId != (byte)WorkItemStateType.Closed
                                  select c)
            {
                if (child.EffortMinMinutes != null)
                    minEffSum = (minEffSum ?? 0) + child.EffortMinMinutes;
                if (child.EffortMaxMinutes != null)
                    maxEffSum = (maxEffSum ?? 0) + child.EffortMaxMinutes;
                if (child.ChildrenEffortMinMinutes != null)
                    minEffSum = (minEffSum ?? 0) + child.ChildrenEffortMinMinutes;
                if (child.ChildrenEffortMaxMinutes != null)
                    maxEffSum = (maxEffSum ?? 0) + child.ChildrenEffortMaxMinutes;
            }
            ChildrenEffortMinMinutes = minEffSum;
            ChildrenEffortMaxMinutes = maxEffSum;
            // This is set even when both sums end up null.
            touched = true;
        }

        /// <summary>
        /// Updates the children's effort data of the work items affected by a member value change and therefore require recalculation.
        /// </summary>
        /// <remarks>When a work item's effort properties are changed, this method must be called in order to update the connected parents' sum fields recursively. This method operates on the database directly, in order to postpone saving of all affected work items until necessary.</remarks>
        public void UpdateChildrenEffortOnParents()
        {
            // GetParentIds reads parent.Parent.Id, so the Parent navigation of every link must be
            // loadable.
            UpdateChildrenEffortOnParents(GetParentIds());
        }

        /// <summary>Updates the children's effort data of the work items affected by a member value change and therefore require recalculation.</summary>
        /// <param name="parentIds">The work item identifier array.</param>
        public static void UpdateChildrenEffortOnParents(int[] parentIds)
        {
            XWorkItem parent;
            // The recursion climbs from each parent to its parents, so each level is recalculated
            // before the level above reads it. A grandparent's query returns the tracked parent
            // instance, so it sees the freshly set sums. An ancestor reachable by two paths is
            // recalculated once per path. First throws when an id has no row.
            foreach (var id in parentIds)
            {
                parent = Db.WorkItems.First(q => q.Id == id);
                if (parent != null)
                {
                    parent.UpdateChildrenEffort();
                    parent.UpdateChildrenEffortOnParents();
                }
            }
        }

        #endregion

        /// <summary>Gets the work item child count.</summary>
        public static int GetChildCount(int id)
        {
            var item = Main.Db.WorkItems.Find(id);
            // The explicit load makes the count reflect the stored links, not just those already
            // tracked. An unknown id fails here.
            Main.Db.Entry(item).Collection(s => s.ChildLinks).Load();
            return item.ChildLinks.Count;
        }

        /// <summary>Removes the specified work item by identifier.</summary>
        /// <param name="id">The identifier.</param>
        /// <exception cref="System.InvalidOperationException">The work item cannot be removed because of n child work items.</exception>
        public static void Remove(int id)
        {
            var t = Db.WorkItems.First(q => q.Id == id);
            Db.Entry(t).Collection(s => s.ChildLinks).Load();
            // An item with children is never removed. The links are loaded explicitly so the count
            // reflects the stored rows.
            if (t.ChildLinks.Count > 0)
                throw new InvalidOperationException("The work item cannot be removed because of " + t.ChildLinks.Count + " child work items.");

            // Parent ids are captured before the item and its links are gone.
            var parentIds = t.GetParentIds();
            t.RemoveTags();
            // The delete is saved before the parents are recalculated, because
            // UpdateChildrenEffort queries the store and would still count this item. The parents'
            // new sums are then saved in a second call.
            Db.WorkItems.Remove(t);
            Db.SaveChanges();

            UpdateChildrenEffortOnParents(parentIds);
            Db.SaveChanges();

            // Now remove existing user settings.
            StoreSettings.RemoveWorkItemSettings(id);
            StoreSettings.SaveChanges();
        }

        /// <summary>
        /// Gets a TaskItem list.
        /// </summary>
        public static List<XWorkItem> GetItemList(Filter filter)
        {
            var matching = new List<XWorkItem>();
            // The cast makes the whole table load and be filtered in memory, so Evaluate runs on
            // every work item. No cache is passed.
            foreach (var item in (IEnumerable<XWorkItem>) Main.Db.WorkItems)
            {
                if (filter.Evaluate(item, null))
                    matching.Add(item);
            }
            return matching;
        }

        #region Web methods
        /// <summary>
        /// Returns a snapshot of this instance in a plain simple state.
        /// </summary>
        public NetWorkItem ToNetItem()
        {
            // Ratings and efforts are copied raw, as ticks and minutes. No navigation, pattern,
            // offset, occurrence counters, daily windows or tags are included.
            return new NetWorkItem
            {
                Id = this.Id,
                Title = this.Title,
                Description = this.Description,
                StateId = this.StateId,
                TypeId = this.TypeId,
                SequenceId = this.SequenceId,
                Number = this.Number,
                ExternalCode = this.ExternalCode,
                StartDate = this.StartDate,
                EndDate = this.EndDate,
                DueDate = this.DueDate,
                ParentsStartDate = this.ParentsStartDate,
                ParentsEndDate = this.ParentsEndDate,
                ParentsDueDate = this.ParentsDueDate,
                ImportanceTicks = this.ImportanceTicks,
                NeedTicks = this.NeedTicks,
                UrgencyTicks = this.UrgencyTicks,
                EffortMinMinutes = this.EffortMinMinutes,
                EffortMaxMinutes = this.EffortMaxMinutes,
                ChildrenEffortMinMinutes = this.ChildrenEffortMinMinutes,
                ChildrenEffortMaxMinutes = this.ChildrenEffortMaxMinutes,
                RecurrenceReference = this.RecurrenceReference,
                ToDate = this.ToDate,
                RecordCreationDate = this.RecordCreationDate,
                RecordEditDate = this.RecordEditDate
            };
        }
        #endregion
    }
}
