/*
 * Unary filter that passes a work item when the chosen field is strictly above the stored value.
 * Evaluate branches on Field, with separate handling for numeric scores, state, daily time
 * windows, efforts and dates. The date branches share DoesDateTimeMatch, which resolves relative
 * constants such as Today or Tomorrow against the current clock on every call. A null value has
 * its own meaning for each field, and a field with no branch throws NotSupportedException.
 */
using System;
using XPlan.Entities;


namespace XPlan.Filters
{
    public class GreaterFilter : UnaryFilter
    {
        public GreaterFilter(FilterField identifier, object value) {
            Field = identifier;
            Value = value;
        }

        /// <summary>
        /// Two greater filters are equal when they test the same field against equal values.
        /// Object.Equals compares boxed values by content, so two separately boxed 2.5f values
        /// match.
        /// </summary>
        public override bool Equals(object obj) {
            if (null == obj || !(obj is GreaterFilter))
                return false;

            GreaterFilter filter = (GreaterFilter)obj;
            return (Field == filter.Field && Object.Equals(Value, filter.Value));
        }

        /// <summary>
        /// Reports only its own field; the operator-and-value overloads are inherited from
        /// UnaryFilter.
        /// </summary>
        public override bool Contains(FilterField id) {
            return this.Field == id;
        }

        public override string ToString() {
            // Produces text such as duedate>today through UnaryFilter.ToStringImpl.
            return this.ToStringImpl(">");
        }

        public override FilterOperator Operator => FilterOperator.Greater;

        /// <summary>
        /// Returns from the first branch whose field matches. For the score, effort and date
        /// fields, an item whose field has no value fails the test instead of throwing. The Effort
        /// field is tested through EffortMin, so an item passes when its lower effort bound exceeds
        /// the value.
        /// </summary>
        public override bool Evaluate(IWorkItem t, FieldCache cache = null) {
            // Both sides are rounded to one decimal before comparing, so a priority of 2.34
            // against a value of 2.3 becomes 2.3 > 2.3, which is false. The (float) casts unbox
            // Value, so a value boxed as a double rather than a float throws InvalidCastException.
            if (this.Field == FilterField.Priority)
                return Math.Round((double)t.GetPriority(cache), 1) > 
                    Math.Round((float)this.Value, 1);
            else if (this.Field == FilterField.Need)
                return ((this.Value != null && t.Need.HasValue) ? 
                    (Common.MathEx.Compare(t.Need.Value, (float)this.Value, 3) > 0) : false);
            else if (this.Field == FilterField.Urgency)
                return ((this.Value != null && t.Urgency.HasValue) ? 
                    (Common.MathEx.Compare(t.Urgency.Value, (float)this.Value, 3) > 0) : false);
            else if (this.Field == FilterField.Importance)
                return ((this.Value != null && t.Importance.HasValue) ?
                    (Common.MathEx.Compare(t.Importance.Value, (float)this.Value, 3) > 0) : false);
            else if (this.Field == FilterField.State)
                return (t.CompareToState((string)this.Value) > 0);
            // Time filter operations
            else if (this.Field == FilterField.DailyWindow) {
                // With a null value, greater-than-null means the item has any daily window, start
                // or end. With Now, the window start is compared to the current time of day.
                // Otherwise Value must be a boxed TimeSpan, or the cast throws.
                if (this.IsValueNull()) 
                    return t.DailyWindowStart.HasValue || t.DailyWindowEnd.HasValue;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value > DateTime.Now.TimeOfDay : false);
                else
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value > (TimeSpan)this.Value : false);
            }
            else if (this.Field == FilterField.DailyWindowStart) {
                // A null value passes every item here, whether or not it has a start;
                // DailyWindowEnd below behaves the same way.
                if (this.IsValueNull()) 
                    return true;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value > DateTime.Now.TimeOfDay : false);
                else
                    return (t.DailyWindowStart.HasValue ? t.DailyWindowStart.Value > (TimeSpan)this.Value : false);
            }
            else if (this.Field == FilterField.DailyWindowEnd) { 
                if (this.IsValueNull()) 
                    return true;
                else if (this.Contains(FilterConstValue.Now))
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value > DateTime.Now.TimeOfDay : false);
                else
                    return (t.DailyWindowEnd.HasValue ? t.DailyWindowEnd.Value > (TimeSpan)this.Value : false);
            }
            // Effort filer operations
            else if (this.Field == FilterField.EffortMin)
                return ((this.Value != null && t.EffortMin.HasValue && !this.IsValueNull()) ?
                    (Logic.Effort.Compare(t.EffortMin.Value, this.ValueToEffort()) > 0) : false);
            else if (this.Field == FilterField.EffortMax)
                return ((this.Value != null && t.EffortMax.HasValue && !this.IsValueNull()) ? 
                    (Logic.Effort.Compare(t.EffortMax.Value, this.ValueToEffort()) > 0) : false);
            else if (this.Field == FilterField.Effort)
                return ((this.Value != null && t.EffortMin.HasValue && !this.IsValueNull()) ?
                    (Logic.Effort.Compare(t.EffortMin.Value, this.ValueToEffort()) > 0) : false);
            // DataTime filter operations
            else if (this.Field == FilterField.StartDate)
                return DoesDateTimeMatch(t.BindingStartDate);
            else if (this.Field == FilterField.EndDate)
                return DoesDateTimeMatch(t.BindingEndDate);
            else if (this.Field == FilterField.DueDate)
                return DoesDateTimeMatch(t.BindingDueDate);
            else if (this.Field == FilterField.CreationDate) {
                // Creation and edit stamps are cut to midnight with .Date, so only the calendar
                // day takes part in the comparison.
                return DoesDateTimeMatch((DateTime?)t.RecordCreationDate.Date);
            }
            else if (this.Field == FilterField.EditDate) {
                return DoesDateTimeMatch((DateTime?)t.RecordEditDate.Date);
            }
            // Any field not handled above, such as FilterField.Find, throws rather than matching
            // silently.
            throw new NotSupportedException("Invalid filter syntax.");
        }

        /// <summary>
        /// A null value asks only whether the date is set, and a DateTime value is compared
        /// directly. Now, Today, Tomorrow, AfterTomorrow and Yesterday become midnight of today or
        /// of the day one or two away, so Now and Today give the same result. An item without the
        /// date fails every non-null case.
        /// </summary>
        protected bool DoesDateTimeMatch(DateTime? dateTime) {
            if (this.IsValueNull())
                return dateTime.HasValue;
            else if (this.Value is DateTime)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, (DateTime)this.Value) > 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Now)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) > 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Today)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) > 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Tomorrow)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(1).Date) > 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.AfterTomorrow)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(2).Date) > 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Yesterday)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.AddDays(-1).Date) > 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Past)
                return (dateTime.HasValue ? Common.Common.Compare(dateTime.Value, DateTime.Now.Date) >= 0 : false);
            else if (this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Future)
                return false;
            // Reached when Value is neither null, a DateTime nor one of the listed constants, for
            // example a string or a TimeSpan.
            throw new System.NotSupportedException("Invalid filter value for '" + Field.ToString() + "'.");
        }
    }
}
