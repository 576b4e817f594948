/*
 * Implements the positive (=) test of one work-item field against one operand. Text fields are
 * matched by case-insensitive containment, while Type and State use whole-value equality. Evaluate
 * picks a branch from Field; Find searches Title, Code, ExternalCode and tag names at once. Dates
 * go through DoesDateTimeMatch, which resolves relative constants against the local clock on each
 * call. DifferentFilter holds the negated form of each branch, so changing a branch here usually
 * calls for the matching change there.
 */
using System;
using System.Linq;
using XPlan.Logic;
using System.Windows;
using XPlan.Entities;

namespace XPlan.Filters
{
    public class EqualFilter : UnaryFilter  // Also called "Like": (Title = Family) matches items that contain "family" in their title.
    {
        public EqualFilter(FilterField identifier, object value)
        {
            Field = identifier;
            Value = value;
        }
        /// <summary>
        /// Equality needs the same concrete type, the same Field, and operands equal under
        /// object.Equals, which treats two null operands as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is EqualFilter))
                return false;
            EqualFilter f = (EqualFilter)obj;
            return (Field == f.Field && object.Equals(Value, f.Value));
        }
        public override bool Contains(FilterField id)
        {
            return (Field == id);
        }
        public override string ToString()
        {
            return ToStringImpl("=");
        }
        public override FilterOperator Operator
        {
            get
            {
                return FilterOperator.Equal;
            }
        }

        /// <summary>
        /// The optional cache is passed on unchanged to the tag, hierarchy and priority lookups of
        /// IWorkItem and is not used anywhere else here.
        /// </summary>
        public override bool Evaluate(IWorkItem t, FieldCache cache = null)
        {
            // Find reads t.TagNames directly, while the Tag branch below goes through
            // GetTagNames(cache).
            if (Field == FilterField.Find)    // all string or string-list (TagNames) fields
                return Common.Common.Contains(t.Title, (string)Value, StringComparison.CurrentCultureIgnoreCase) ||
                    Common.Common.Contains(t.Code, (string)Value, StringComparison.CurrentCultureIgnoreCase) ||
                    Common.Common.Contains(t.ExternalCode, (string)Value, StringComparison.CurrentCultureIgnoreCase) ||
                    Common.Common.Contains(t.TagNames, (string)Value, StringComparison.CurrentCultureIgnoreCase);

            else if (Field == FilterField.Title)
                return Common.Common.Contains(t.Title, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            else if (Field == FilterField.HierarchyTitle)
            {
                // A null operand selects items with no parent, that is, top-level items.
                if (IsValueNull())
                    return !t.HasParents();
                return t.IsThisOrAncestor((string)Value, cache);
            }
            else if (Field == FilterField.HierarchyCode)
                return Common.Common.Contains(t.Code, (string)Value, StringComparison.CurrentCultureIgnoreCase) || t.IsAncestorCode((string)Value, cache);
            else if (Field == FilterField.HierarchyExternalCode)
                return Common.Common.Contains(t.ExternalCode, (string)Value, StringComparison.CurrentCultureIgnoreCase) || t.IsAncestorExternalCode((string)Value, cache);

            else if (Field == FilterField.Tag)
            {
                // With a null operand, the Tag and TagId branches both match only untagged items.
                if (IsValueNull())
                    return t.GetTagCount(cache) == 0;
                return Common.Common.Contains(t.GetTagNames(cache), (string)Value, StringComparison.CurrentCultureIgnoreCase);
            }
            else if (Field == FilterField.TagId)
            {
                if (IsValueNull())
                    return t.GetTagCount(cache) == 0;
                // Value must be a boxed int for the unboxing cast. A non-negative index means the
                // id occurs among the item's tag ids.
                return Common.Common.IndexOf((int)Value, t.GetTagIds(cache)) >= 0;
            }
            else if (Field == FilterField.Type)
                return Common.Common.Equals(t.TypeName, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            else if (Field == FilterField.State)
                return Common.Common.Equals(t.StateName, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            else if (Field == FilterField.StateId)
                return t.StateId == (int)Value;
            else if (Field == FilterField.Code)
                return Common.Common.Contains(t.Code, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            else if (Field == FilterField.ExternalCode)
            {
                // When the operand is null, an empty ExternalCode counts the same as a missing
                // one.
                if (IsValueNull())
                    return String.IsNullOrEmpty(t.ExternalCode);
                return Common.Common.Contains(t.ExternalCode, (string)Value, StringComparison.CurrentCultureIgnoreCase);
            }
            else if (Field == FilterField.StateType)
                return t.StateTypeId == (byte)WorkItemStateHelper.ParseType((string)Value);
            else if (Field == FilterField.Priority)
                return Common.MathEx.AreEqual((float)t.GetPriority(cache), (float)Value, Filter.PriorityFractionalDigits);
            else if (Field == FilterField.Importance)    // importance
                return Common.MathEx.AreEqual(t.Importance, (float?)Value, 3);
            else if (Field == FilterField.Need)    // need
                return Common.MathEx.AreEqual(t.Need, (float?)Value, 3);
            else if (Field == FilterField.Urgency)    // urgency
                return Common.MathEx.AreEqual(t.Urgency, (float?)Value, 3);
            else if (Field == FilterField.DailyWindow)    // dailywindow
            {
                // An item matches when the reference time lies inside its window, and a missing
                // bound counts as open. Example with 09:00 to 17:00: 12:00 passes both tests,
                // while 18:00 fails the end test. A null operand matches only items with neither
                // bound set.
                bool res;
                if (IsValueNull())
                {
                    res = (t.DailyWindowStart != null);
                    if (res == false)
                        res = (t.DailyWindowEnd != null);
                    return !res;
                }
                else if (Contains(FilterConstValue.Now))
                {
                    // The end comparison runs only when the start test passed, so an item starting
                    // after now is rejected without checking its end.
                    res = (t.DailyWindowStart == null || t.DailyWindowStart <= DateTime.Now.TimeOfDay);
                    if (res)
                        res = (t.DailyWindowEnd == null || t.DailyWindowEnd >= DateTime.Now.TimeOfDay);
                    return res;
                }
                res = (t.DailyWindowStart == null || t.DailyWindowStart <= (TimeSpan)Value);
                if (res)
                    res = (t.DailyWindowEnd == null || t.DailyWindowEnd >= (TimeSpan)Value);
                return res;
            }
            else if (Field == FilterField.DailyWindowStart)    // dailywindowstart
                return false;
            else if (Field == FilterField.DailyWindowEnd)    // dailywindowend
                return false;
            else if (Field == FilterField.EffortMin)     // effortmin
                return Logic.Effort.AreEqual(t.EffortMin, ValueToNullableEffort());
            else if (Field == FilterField.EffortMax)     // effortmax
                return Logic.Effort.AreEqual(t.EffortMax, ValueToNullableEffort());
            else if (Field == FilterField.Effort)     // effort
            {
                // An item with no effort bounds matches only a null operand, and a null operand
                // matches nothing else. Otherwise only a fixed effort (min equal to max) can
                // match, by comparing EffortMin with ValueToEffort(). For example, min and max
                // both at 60 minutes match an operand equal to that effort, but a range of 30 to
                // 60 minutes never matches.
                if (!t.EffortMinMinutes.HasValue && !t.EffortMaxMinutes.HasValue)
                    return IsValueNull();
                else if (IsValueNull())
                    return false;
                else if (t.EffortMinMinutes.HasValue && t.EffortMaxMinutes.HasValue && t.EffortMinMinutes.Value == t.EffortMaxMinutes.Value)
                {
                    if (object.Equals(t.EffortMin.Value, ValueToEffort()))
                        return true;
                }
                return false;
            }
            else if (Field == FilterField.StartDate)
                return DoesDateTimeMatch(t.BindingStartDate);
            else if (Field == FilterField.EndDate)
            {
                // Recurrent as the operand turns the date test into a recurrence test: the item
                // matches when its recurrence is anchored on the end date.
                if (Contains(FilterConstValue.Recurrent))
                    return t.RecurrenceReference == RecurrenceReference.EndDate;
                return DoesDateTimeMatch(t.BindingEndDate);
            }
            else if (Field == FilterField.DueDate)   // due
            {
                // Same Recurrent rule, applied to the due date.
                if (Contains(FilterConstValue.Recurrent))
                    return t.RecurrenceReference == RecurrenceReference.DueDate;
                return DoesDateTimeMatch(t.BindingDueDate);
            }
            else if (Field == FilterField.RecurrenceReference)
            {
                // The Null constant maps to RecurrenceReference.None. A constant other than
                // DueDate, EndDate or Null, or an operand of any other type, matches nothing.
                if (Value is RecurrenceReference)
                    return t.RecurrenceReference == (RecurrenceReference)Value;
                else if (Value is FilterConstValue && Contains(FilterConstValue.DueDate) && t.RecurrenceReference == RecurrenceReference.DueDate)
                    return true;
                else if (Value is FilterConstValue && Contains(FilterConstValue.EndDate) && t.RecurrenceReference == RecurrenceReference.EndDate)
                    return true;
                else if (Value is FilterConstValue && Contains(FilterConstValue.Null) && t.RecurrenceReference == RecurrenceReference.None)
                    return true;
                return false;
            }
            else if (Field == FilterField.CreationDate)
                return DoesDateTimeMatch(t.RecordCreationDate.Date);
            else if (Field == FilterField.EditDate)
                return DoesDateTimeMatch(t.RecordEditDate.Date);
            // A FilterField value with no branch above reaches this throw, in this class and in
            // DifferentFilter alike.
            throw new NotSupportedException("Field name is not supported ('" + Field.ToString() + "').");
        }

        /// <summary>
        /// Matches a nullable date against the operand. A null operand matches only a missing date,
        /// and a missing date matches no other operand. Relative constants are computed from the
        /// local clock at each call; for example, Tomorrow is today's midnight plus one day.
        /// </summary>
        protected bool DoesDateTimeMatch(DateTime? dateTime)
        {
            if (IsValueNull())
                return !dateTime.HasValue;
            else if (Value is DateTime)
                return dateTime.HasValue && Common.Common.Compare(dateTime.Value, (DateTime)Value) == 0;
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Now)
            {
                // Now and Today both compare with today's midnight, through DateTime.Now.Date and
                // DateTime.Today, so the two constants behave alike here.
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Now.Date) == 0;
                return false;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Today)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today) == 0;
                return false;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Tomorrow)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today.AddDays(1)) == 0;
                return false;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.AfterTomorrow)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today.AddDays(2)) == 0;
                return false;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Yesterday)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Today.AddDays(-1)) == 0;
                return false;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Past)
            {
                // Example: a date of yesterday gives Compare below zero and matches Past; today
                // gives 0 and matches neither Past nor Future.
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Now.Date) < 0;   // less ---> past
                return false;
            }
            else if (Value is FilterConstValue && (FilterConstValue)Value == FilterConstValue.Future)
            {
                if (dateTime.HasValue)
                    return Common.Common.Compare(dateTime.Value, DateTime.Now.Date) > 0;   // bigger ---> future
                return false;
            }
            // Constants with no branch above throw here, such as Recurrent arriving through
            // StartDate, CreationDate or EditDate.
            throw new NotSupportedException("Invalid filter value for '" + Field.ToString() + "'.");
        }
    }
}
