/*
 * Unary filter that passes a work item when the chosen field is at or below the stored value. It
 * branches on the field in the same order as GreaterFilter, and its date branches resolve the same
 * relative constants. A missing score, effort or date on the item fails the test, while an item
 * with no daily-window time passes any non-null bound. For dates and daily windows, a null value
 * matches exactly the items where that field is empty.
 */
using System;
using XPlan.Entities;


namespace XPlan.Filters
{
    public class LessEqualFilter : UnaryFilter
    {
        public LessEqualFilter(FilterField identifier, object value) {
            Field = identifier;
            Value = value;
        }

        /// <summary>
        /// Equal when field and value match; the boxed value is compared by content through
        /// Object.Equals.
        /// </summary>
        public override bool Equals(object obj) {
            if (null == obj || !(obj is LessEqualFilter))
                return false;

            LessEqualFilter filter = (LessEqualFilter)obj;
            return (Field == filter.Field && Object.Equals(Value, filter.Value));
        }

        public override bool Contains(FilterField id) {
            return this.Field == id;
        }

        public override string ToString() {
            // Produces text such as duedate<=tomorrow through UnaryFilter.ToStringImpl.
            return this.ToStringImpl("<=");
        }

        public override FilterOperator Operator => FilterOperator.LessEqual;

        /// <summary>
        /// Unlike the other comparison filters shown, cache has no default here, so every caller
        /// passes it explicitly, even as null. The Effort field is tested through EffortMax, so an
        /// item passes when its upper effort bound is at or below the value.
        /// </summary>
        public override bool Evaluate(IWorkItem t, FieldCache cache) {
            // Rounding to one decimal happens before the test, so a priority of 2.34 against a
            // value of 2.3 becomes 2.3 <= 2.3 and passes, even though 2.34 is larger. Value must
            // be a boxed float, or the unboxing cast throws.
            if (this.Field == FilterField.Priority)
                return Math.Round((double)t.GetPriority(cache), 1) <= 
                    Math.Round((float)this.Value, 1);
            else if (this.Field == FilterField.Need)
                return ((this.Value != null && t.Need.HasValue) ? 
                    (Common.MathEx.Compare(t.Need.Value, (float)this.Value, 3) <= 0) : false);
            else if (this.Field == FilterField.Urgency)
                return ((this.Value != null && t.Urgency.HasValue) ? 
                    (Common.MathEx.Compare(t.Urgency.Value, (float)this.Value, 3) <= 0) : false);
            else if (this.Field == FilterField.Importance)
                return ((this.Value != null && t.Importance.HasValue) ?
                    (Common.MathEx.Compare(t.Importance.Value, (float)this.Value, 3) <= 0) : false);
            else if (this.Field == FilterField.State)
                return (t.CompareToState((string)this.Value) <= 0);
            // Time filter operations
            else if (this.Field == FilterField.DailyWindow) { 
                // A null value matches items without a window start. With Now or a TimeSpan bound,
                // an item without a start also passes, because the missing case returns true.
                if (this.IsValueNull()) 
                    return !t.DailyWindowStart.HasValue;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value <= DateTime.Now.TimeOfDay : true);
                else
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value <= (TimeSpan)this.Value : true);
            }
            else if (this.Field == FilterField.DailyWindowStart) {
                // Same rule as the combined window: a null value passes only items without a
                // start, and a missing start passes any bound.
                if (this.IsValueNull())
                    return !t.DailyWindowStart.HasValue;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value <= DateTime.Now.TimeOfDay : true);
                else
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value <= (TimeSpan)this.Value : true);
            }
            else if (this.Field == FilterField.DailyWindowEnd) { 
                // The same rule applied to the window end instead of the start.
                if (this.IsValueNull())
                    return !t.DailyWindowEnd.HasValue;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value <= DateTime.Now.TimeOfDay : true);
                else
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value <= (TimeSpan)this.Value : true);
            }
            // Effort filer operations
            else if (this.Field == FilterField.EffortMin)
                return ((this.Value != null && t.EffortMin.HasValue && !this.IsValueNull()) ?
                    (Logic.Effort.Compare(t.EffortMin.Value, this.ValueToEffort()) <= 0) : false);
            else if (this.Field == FilterField.EffortMax)
                return ((this.Value != null && t.EffortMax.HasValue && !this.IsValueNull()) ? 
                    (Logic.Effort.Compare(t.EffortMax.Value, this.ValueToEffort()) <= 0) : false);
            else if (this.Field == FilterField.Effort)
                return ((this.Value != null && t.EffortMax.HasValue && !this.IsValueNull()) ?
                    (Logic.Effort.Compare(t.EffortMax.Value, this.ValueToEffort()) <= 0) : false);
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
            // Fields with no branch above, such as Find, throw here rather than matching silently.
            throw new NotSupportedException("Invalid filter syntax.");
        }
        
        /// <summary>
        /// Resolves Value like GreaterFilter's version, but a null value matches items with no
        /// date. The DateTime case is written as not-greater, which equals &lt;= 0. Past uses a
        /// strict &lt; against today's midnight, so a date of today does not pass.
        /// </summary>
        protected bool DoesDateTimeMatch(DateTime? dateTime) {
            if (this.IsValueNull())
                return !dateTime.HasValue;
            else if (this.Value is DateTime)
                return (dateTime.HasValue ? !(Common.Common.Compare(dateTime.Value, (DateTime)this.Value) > 0) : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Now)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) <= 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Today)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) <= 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Tomorrow)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(1).Date) <= 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.AfterTomorrow)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(2).Date) <= 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Yesterday)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(-1).Date) <= 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Past)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) < 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Future)
                return true;
            // Strings, TimeSpans and any other unexpected value type end up here.
            throw new System.NotSupportedException("Invalid filter value for '" + Field.ToString() + "'.");
        }
    }
}
