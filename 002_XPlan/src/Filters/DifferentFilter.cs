/*
 * Implements the negated (<>) test of one work-item field against one operand. For most fields,
 * Evaluate returns the logical opposite of the matching branch in EqualFilter, so a Title or Code
 * test rejects items whose text contains the operand, ignoring case. Date fields go through
 * DoesDateTimeMatch, which resolves relative constants such as Today or Past against the local
 * clock on every call. The optional FieldCache is only passed on to the IWorkItem tag, hierarchy
 * and priority lookups. A Field or operand with no branch ends in NotSupportedException.
 */
using System;
using System.Linq;
using XPlan.Logic;
using System.Windows;
using XPlan.Entities;

namespace XPlan.Filters
{
    /// <summary>
    /// Field and Value belong to UnaryFilter; this class sets them once in the constructor and
    /// reads them in Evaluate.
    /// </summary>
    public class DifferentFilter : UnaryFilter
    {
        public DifferentFilter(FilterField identifier, object value)
        {
            Field = identifier;
            Value = value;
        }
        /// <summary>
        /// Two DifferentFilter instances are equal when they test the same field against operands
        /// that object.Equals considers equal, which includes two null operands. An EqualFilter
        /// with the same field and value is never equal to one of these.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is DifferentFilter))
                return false;
            DifferentFilter f = (DifferentFilter)obj;
            return (Field == f.Field && object.Equals(Value, f.Value));
        }
        public override bool Contains(FilterField id)
        {
            return (Field == id);
        }
        public override FilterOperator Operator
        {
            get
            {
                return FilterOperator.Different;
            }
        }

        public override string ToString()
        {
            return ToStringImpl("<>");
        }
        /// <summary>
        /// Each branch negates the positive test. Where the test joins two checks, the negation
        /// follows De Morgan: HierarchyCode passes only when neither the item's own Code nor any
        /// ancestor code contains the operand.
        /// </summary>
        public override bool Evaluate(IWorkItem t, FieldCache cache = null)
        {
            if (Field == FilterField.Title)
                return !Common.Common.Contains(t.Title, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            if (Field == FilterField.HierarchyTitle)
            {
                // With a null operand, only items that have a parent pass, the reverse of
                // EqualFilter's top-level rule.
                if (IsValueNull())
                    return t.HasParents();
                return !t.IsThisOrAncestor((string)Value, cache);
            }
            if (Field == FilterField.HierarchyCode)
                return !Common.Common.Contains(t.Code, (string)Value, StringComparison.CurrentCultureIgnoreCase) && !t.IsAncestorCode((string)Value, cache);
            if (Field == FilterField.HierarchyExternalCode)
                return !Common.Common.Contains(t.ExternalCode, (string)Value, StringComparison.CurrentCultureIgnoreCase) && !t.IsAncestorExternalCode((string)Value, cache);

            else if (Field == FilterField.Tag)
            {
                // A null operand reverses "has no tags", so any item with at least one tag passes;
                // TagId below does the same.
                if (IsValueNull())
                    return t.GetTagCount(cache) != 0;
                return !Common.Common.Contains(t.GetTagNames(cache), (string)Value, StringComparison.CurrentCultureIgnoreCase);
            }
            else if (Field == FilterField.TagId)
            {
                if (IsValueNull())
                    return t.GetTagCount(cache) != 0;
                // (int)Value is an unboxing cast, so Value must hold a boxed int or
                // InvalidCastException is thrown. An index below zero means the id is absent from
                // the item's tag ids.
                return Common.Common.IndexOf((int)Value, t.GetTagIds(cache)) < 0;
            }
            else if (Field == FilterField.Type)
                return !Common.Common.Equals(t.TypeName, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            else if (Field == FilterField.State)
                return !Common.Common.Equals(t.StateName, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            else if (Field == FilterField.StateId)
                return !(t.StateId == (int)Value);
            else if (Field == FilterField.Code)
                return !Common.Common.Contains(t.Code, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            else if (Field == FilterField.ExternalCode)
            {
                if (IsValueNull())
                    return !String.IsNullOrEmpty(t.ExternalCode);
                return !Common.Common.Contains(t.ExternalCode, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            }
            else if (Field == FilterField.StateType)
                return !(t.StateTypeId == (byte)WorkItemStateHelper.ParseType((string)Value));
            else if (Field == FilterField.Priority)
                return !Common.MathEx.AreEqual((float)t.GetPriority(cache), (float)Value, Filter.PriorityFractionalDigits);
            else if (Field == FilterField.Importance)    // importance
                return !Common.MathEx.AreEqual(t.Importance, (float?)Value, 3);
            else if (Field == FilterField.Need)    // need
                return !Common.MathEx.AreEqual(t.Need, (float?)Value, 3);
            else if (Field == FilterField.Urgency)    // urgency
                return !Common.MathEx.AreEqual(t.Urgency, (float?)Value, 3);
            else if (Field == FilterField.DailyWindow)    // dailywindow
            {
                // The item passes when the reference time lies outside its window: either its
                // start is later than the time or its end is earlier. Example with a window of
                // 09:00 to 17:00: at 08:00 the start test is true and the item passes; at 12:00
                // both tests fail and it is rejected. A missing bound never makes the item pass on
                // its own.
                bool res;
                if (IsValueNull())
                {
                    res = (t.DailyWindowStart != null);
                    if (res == false)
                        res = (t.DailyWindowEnd != null);
                    return res;
                }
                else if (Contains(FilterConstValue.Now))
                {
                    res = (t.DailyWindowStart != null && t.DailyWindowStart > DateTime.Now.TimeOfDay);
                    if (!res)
                        res = (t.DailyWindowEnd != null && t.DailyWindowEnd < DateTime.Now.TimeOfDay);
                    return res;
                }
                // (TimeSpan)Value needs a boxed TimeSpan operand; any other type throws
                // InvalidCastException.
                res = (t.DailyWindowStart != null && t.DailyWindowStart > (TimeSpan)Value);
                if (!res)
                    res = (t.DailyWindowEnd != null && t.DailyWindowEnd < (TimeSpan)Value);
                return res;
            }
            else if (Field == FilterField.DailyWindowStart)    // dailywindowstart
                return true;
            else if (Field == FilterField.DailyWindowEnd)    // dailywindowend
                return true;
            else if (Field == FilterField.EffortMin)     // effortmin
                return !Logic.Effort.AreEqual(t.EffortMin, ValueToNullableEffort());
            else if (Field == FilterField.EffortMax)     // effortmax
                return !Logic.Effort.AreEqual(t.EffortMax, ValueToNullableEffort());
            else if (Field == FilterField.Effort)     // effort
            {
                // An item with neither bound set passes unless the operand is null, and a null
                // operand passes every item that has some effort. Otherwise only a fixed effort
                // (min equal to max) whose EffortMin differs from the operand passes. An item with
                // a range, say min 30 and max 60 minutes, reaches the final false, as it also does
                // in EqualFilter.
                if (!t.EffortMinMinutes.HasValue && !t.EffortMaxMinutes.HasValue)
                    return !IsValueNull();
                else if (IsValueNull())
                    return true;
                else if (t.EffortMinMinutes.HasValue && t.EffortMaxMinutes.HasValue && t.EffortMinMinutes.Value == t.EffortMaxMinutes.Value)
                {
                    if (!object.Equals(t.EffortMin.Value, ValueToEffort()))
                        return true;
                }
                return false;
            }
            else if (Field == FilterField.StartDate)
                return DoesDateTimeMatch(t.BindingStartDate);
            else if (Field == FilterField.EndDate)
            {
                // The Recurrent constant turns the date test into a recurrence test: the item
                // passes when its recurrence is not anchored on the end date.
                if (Contains(FilterConstValue.Recurrent))
                    return t.RecurrenceReference != RecurrenceReference.EndDate;
                return DoesDateTimeMatch(t.BindingEndDate);
            }
            else if (Field == FilterField.DueDate)   // due
            {
                if (Contains(FilterConstValue.Recurrent))
                    return t.RecurrenceReference != RecurrenceReference.DueDate;
                return DoesDateTimeMatch(t.BindingDueDate);
            }
            else if (Field == FilterField.RecurrenceReference)
            {
                // A RecurrenceReference operand is compared directly. A FilterConstValue operand
                // is matched against the DueDate, EndDate or Null constants, with Null standing
                // for RecurrenceReference.None.
                if (Value is RecurrenceReference)
                    return t.RecurrenceReference != (RecurrenceReference)Value;
                else if (Value is FilterConstValue && Contains(FilterConstValue.DueDate) && t.RecurrenceReference != RecurrenceReference.DueDate)
                    return true;
                else if (Value is FilterConstValue && Contains(FilterConstValue.EndDate) && t.RecurrenceReference != RecurrenceReference.EndDate)
                    return true;
                else if (Value is FilterConstValue && Contains(FilterConstValue.Null) && t.RecurrenceReference != RecurrenceReference.None)
                    return true;
                // Reached when the operand is a constant other than those three, when the item's
                // reference equals the named one, or when the operand is of another type.
                return false;
            }
            else if (Field == FilterField.CreationDate)
                return DoesDateTimeMatch(t.RecordCreationDate.Date);
            else if (Field == FilterField.EditDate)
                return DoesDateTimeMatch(t.RecordEditDate.Date);
            // Any Field value without a branch above ends here instead of silently passing or
            // failing the item.
            throw new NotSupportedException("Field name is not supported ('"+Field.ToString()+"').");
        }

        /// <summary>
        /// Negated counterpart of EqualFilter.DoesDateTimeMatch. An item with no date passes for
        /// every non-null operand, and with a null operand only dated items pass. Now and Today
        /// both compare with today's midnight, read from the local clock on each call.
        /// </summary>
        protected bool DoesDateTimeMatch(DateTime? dateTime)
        {
            if (IsValueNull())
                return dateTime.HasValue;
            else if (Value is DateTime)
                return !dateTime.HasValue || Common.Common.Compare(dateTime.Value, (DateTime)Value) != 0;
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Now)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Now.Date) != 0;
                return true;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Today)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today) != 0;
                return true;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Tomorrow)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today.AddDays(1)) != 0;
                return true;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.AfterTomorrow)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today.AddDays(2)) != 0;
                return true;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Yesterday)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today.AddDays(-1)) != 0;
                return true;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Past)
            {
                // Example: if the item's date is today, Compare returns 0 and the item is kept as
                // not past; only dates before today are rejected.
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Now.Date) >= 0;  // bigger or equal ---> not past
                return true;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Future)
            {
                // Mirror of the Past case: today or earlier passes, and later dates are rejected.
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Now.Date) <= 0;  // less or equal ---> not future
                return true;
            }
            // Reached for a constant this method does not resolve, such as Recurrent; the EndDate
            // and DueDate branches handle Recurrent before calling here.
            throw new NotSupportedException("Invalid filter value for '" + Field.ToString() + "'.");
        }
    }
}
