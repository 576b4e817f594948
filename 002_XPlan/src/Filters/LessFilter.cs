/*
 * Unary filter that passes a work item when the chosen field is strictly below the stored value.
 * Its branches mirror the other comparison filters, with DoesDateTimeMatch resolving relative date
 * constants against the current clock. Here a null value never matches for daily windows or dates,
 * and an item lacking the field fails. Fields with no branch throw NotSupportedException.
 */
using System;
using XPlan.Entities;


namespace XPlan.Filters
{
    public class LessFilter : UnaryFilter
    {
        public LessFilter(FilterField identifier, object value) {
            Field = identifier;
            Value = value;
        }

        /// <summary>
        /// Equal when both field and boxed value match by content.
        /// </summary>
        public override bool Equals(object obj) {
            if (null == obj || !(obj is LessFilter))
                return false;

            LessFilter filter = (LessFilter)obj;
            return (Field == filter.Field && Object.Equals(Value, filter.Value));
        }

        public override bool Contains(FilterField id) {
            return this.Field == id;
        }

        public override string ToString() {
            // Produces text such as startdate<yesterday through UnaryFilter.ToStringImpl.
            return this.ToStringImpl("<");
        }

        public override FilterOperator Operator => FilterOperator.Less;

        /// <summary>
        /// The Effort field is tested through EffortMax, so an item passes only when its upper
        /// effort bound is below the value.
        /// </summary>
        public override bool Evaluate(IWorkItem t, FieldCache cache = null) {
            // Both sides are rounded to one decimal, so a priority of 2.26 against a value of 2.3
            // becomes 2.3 < 2.3 and fails, although 2.26 is smaller. The cast needs Value boxed as
            // a float.
            if (this.Field == FilterField.Priority)
                return Math.Round((double)t.GetPriority(cache), 1) < 
                    Math.Round((float)this.Value, 1);
            else if (this.Field == FilterField.Need)
                return ((this.Value != null && t.Need.HasValue) ? 
                    (Common.MathEx.Compare(t.Need.Value, (float)this.Value, 3) < 0) : false);
            else if (this.Field == FilterField.Urgency)
                return ((this.Value != null && t.Urgency.HasValue) ? 
                    (Common.MathEx.Compare(t.Urgency.Value, (float)this.Value, 3) < 0) : false);
            else if (this.Field == FilterField.Importance)
                return ((this.Value != null && t.Importance.HasValue) ?
                    (Common.MathEx.Compare(t.Importance.Value, (float)this.Value, 3) < 0) : false);
            else if (this.Field == FilterField.State)
                return (t.CompareToState((string)this.Value) < 0);
            // Time filter operations
            else if (this.Field == FilterField.DailyWindow) {
                // For the combined window, the end time is compared, so an item passes only if its
                // window end lies before the bound. A null bound matches nothing.
                if (this.IsValueNull()) 
                    return false;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value < DateTime.Now.TimeOfDay : false);
                else
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value < (TimeSpan)this.Value : false);
            }
            else if (this.Field == FilterField.DailyWindowStart) {
                // Compares the window start. An item without a start, or a null bound, fails.
                if (this.IsValueNull()) 
                    return false;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value < DateTime.Now.TimeOfDay : false);
                else
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value < (TimeSpan)this.Value : false);
            }
            else if (this.Field == FilterField.DailyWindowEnd) { 
                // Compares the window end, with the same missing-value and null rules as the
                // start.
                if (this.IsValueNull()) 
                    return false;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value < DateTime.Now.TimeOfDay : false);
                else
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value < (TimeSpan)this.Value : false);
            }
            // Effort filer operations
            else if (this.Field == FilterField.EffortMin)
                return ((this.Value != null && t.EffortMin.HasValue && !this.IsValueNull()) ?
                    (Logic.Effort.Compare(t.EffortMin.Value, this.ValueToEffort()) < 0) : false);
            else if (this.Field == FilterField.EffortMax)
                return ((this.Value != null && t.EffortMax.HasValue && !this.IsValueNull()) ? 
                    (Logic.Effort.Compare(t.EffortMax.Value, this.ValueToEffort()) < 0) : false);
            else if (this.Field == FilterField.Effort)
                return ((this.Value != null && t.EffortMax.HasValue && !this.IsValueNull()) ?
                    (Logic.Effort.Compare(t.EffortMax.Value, this.ValueToEffort()) < 0) : false);
            // DataTime filter operations
            else if (this.Field == FilterField.StartDate)
                return DoesDateTimeMatch(t.BindingStartDate);
            else if (this.Field == FilterField.EndDate)
                return DoesDateTimeMatch(t.BindingEndDate);
            else if (this.Field == FilterField.DueDate)
                return DoesDateTimeMatch(t.BindingDueDate);
            else if (this.Field == FilterField.CreationDate)
                return DoesDateTimeMatch((DateTime?)t.RecordCreationDate.Date);
            else if (this.Field == FilterField.EditDate)
                return DoesDateTimeMatch((DateTime?)t.RecordEditDate.Date);
            // Fields with no branch above, such as Find, throw instead of matching.
            throw new NotSupportedException("Invalid filter syntax.");
        }
        
        /// <summary>
        /// A null value matches no item. Relative constants become midnight of a nearby day: with
        /// Yesterday, only dates strictly before yesterday's midnight pass, so yesterday itself is
        /// excluded. An item without the date fails every case.
        /// </summary>
        protected bool DoesDateTimeMatch(DateTime? dateTime) {
            if (this.IsValueNull())
                return false;
            else if (this.Value is DateTime)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, (DateTime)this.Value) < 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Now)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) < 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Today)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) < 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Tomorrow)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(1).Date) < 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.AfterTomorrow)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(2).Date) < 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Yesterday)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(-1).Date) < 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Past)
                return false;
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Future)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) <= 0 : false);
            // Reached for values that are neither null, a DateTime nor one of the constants
            // checked above.
            throw new System.NotSupportedException("Invalid filter value for '" + Field.ToString() + "'.");
        }
    }
}
