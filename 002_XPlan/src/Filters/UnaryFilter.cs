/*
 * Base for filters that test one field of a work item against one stored value with a fixed
 * operator. It holds the field and the boxed value, and answers Contains queries by exact match on
 * field, operator and value. It also renders the filter as text and offers value helpers that
 * comparison subclasses call from Evaluate: IsValueNull, Contains for a constant, and conversion
 * to Effort.
 */
using System;
using XPlan.Entities;
using XPlan.Logic;


namespace XPlan.Filters
{
    public abstract class UnaryFilter : Filter
    {
        public FilterField Field;
        /// <summary>
        /// The boxed value may be a string, a number, a DateTime, a TimeSpan, a FilterConstValue,
        /// an Effort or null. Subclasses unbox it with casts that throw on any other type.
        /// </summary>
        public Object Value;

        public override int OperandCount => 1;

        public static bool IsIdentityOperator(FilterOperator op) {
            // Only Equal and Different count as identity operators; the comparison set below adds
            // the four ordering operators.
            return op == FilterOperator.Different || op == FilterOperator.Equal;
        }

        public static bool IsComparisonOperator(FilterOperator op) {
            return op == FilterOperator.Different || op == FilterOperator.Equal ||
                op == FilterOperator.Less || op == FilterOperator.LessEqual ||
                op == FilterOperator.Greater || op == FilterOperator.GreaterEqual;
        }

        public override bool Contains(FilterField id, FilterOperator op, FilterConstValue value) {
            return this.Field == id && this.Operator == op && this.Value is FilterConstValue && 
                (FilterConstValue)this.Value == value;
        }

        public override bool Contains(FilterField id, FilterOperator op, string value) {
            // String values match regardless of case, because both sides go through ToLower.
            return this.Field == id && this.Operator == op && this.Value is string &&
                ((string)this.Value).ToLower() == value.ToLower();
        }

        /// <summary>
        /// Builds field, operator and value in lowercase, so DueDate with a null value and "&gt;"
        /// prints duedate&gt;null. A string containing a space is quoted. Dates print as
        /// year-month-day and times as hours:minutes, both without zero padding, so 9:05 prints as
        /// 9:5. Any other value type throws.
        /// </summary>
        protected string ToStringImpl(string operand) {
            string s, v;
            if (this.IsValueNull())
                v = "null";
            else if (this.Value is string) {
                if (Value.ToString().Contains(" "))
                    v = "\"" + this.Value.ToString().ToLower() + "\"";
                else
                    v = this.Value.ToString().ToLower();
            }
            else if (this.Value is int || this.Value is byte || this.Value is long)
                v = this.Value.ToString();
            else if (this.Value is Single || this.Value is Double || this.Value is Decimal)
                v = this.Value.ToString();
            else if (this.Value is DateTime)
                v = ((DateTime)this.Value).Year.ToString() + "-" + ((DateTime)this.Value).Month.ToString() + "-" + ((DateTime)Value).Day.ToString();
            else if (this.Value is TimeSpan)
                v = ((TimeSpan)this.Value).Hours.ToString() + ":" + ((TimeSpan)Value).Minutes.ToString();
            else if (this.Value is FilterConstValue)
                v = ((FilterConstValue)this.Value).ToString().ToLower();
            else
                throw new System.InvalidOperationException("Invalid type of filter value.");
            // With FilterField.Find only the value is printed, with no field name or operator.
            if (Field == FilterField.Find)
                s = v;
            else
                s = Field.ToString().ToLower() + operand + v;
            return s;
        }

        public bool Contains(FilterConstValue value) {
            return this.Value != null && this.Value is FilterConstValue && 
                (FilterConstValue)this.Value == value;
        }

        /// <summary>
        /// Treats the FilterConstValue.Null constant the same as a C# null.
        /// </summary>
        public bool IsValueNull() {
            return this.Value == null || 
                this.Value is FilterConstValue && (FilterConstValue)this.Value == FilterConstValue.Null;
        }

        /// <summary>
        /// Accepts an Effort, or a boxed float that is wrapped in a new Effort. Any other type,
        /// including null, throws InvalidCastException.
        /// </summary>
        protected Effort ValueToEffort() {
            if (this.Value is Effort)
                return (Effort)this.Value;
            else if (this.Value is float)
                return new Effort((float)this.Value);
            throw new InvalidCastException("Invalid effort value.");
        }

        /// <summary>
        /// Works like ValueToEffort, but a null value or the Null constant yields null instead of
        /// throwing.
        /// </summary>
        protected Effort? ValueToNullableEffort() {
            if (this.IsValueNull())
                return null;
            else if (this.Value is Effort)
                return new Nullable<Effort>((Effort)this.Value);
            else if (this.Value is float)
                return new Nullable<Effort>(new Effort((float)this.Value));
            throw new InvalidCastException("Invalid effort value.");
        }

        /// <summary>
        /// Each subclass fixes its operator, which the Contains overloads compare against.
        /// </summary>
        public abstract FilterOperator Operator { get; }
    }
}
