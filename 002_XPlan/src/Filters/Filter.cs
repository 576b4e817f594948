/*
 * Abstract base for work-item filters. Evaluate tests an item, and the Contains overloads report
 * whether a field, or a field with an operator and value, appears in the filter. The static
 * helpers handle null filters and operator conversion.
 */
using XPlan.Entities;

namespace XPlan.Filters
{
    public abstract class Filter
    {
        public abstract bool Evaluate(IWorkItem t, FieldCache cache = null);
        public abstract bool Contains(FilterField id);
        public abstract bool Contains(FilterField id, FilterOperator op, FilterConstValue value);
        public abstract bool Contains(FilterField id, FilterOperator op, string value);
        public abstract override string ToString();

        /// <summary>
        /// A null filter counts as having no operands.
        /// </summary>
        public static int GetOperandCount(Filter f) {
            return f == null ? 0 : f.OperandCount;
        }
        /// <summary>
        /// Maps one FilterOperator to its FilterOperators flag; any other operator yields None.
        /// </summary>
        public static FilterOperators ToOperators(FilterOperator op)
        {
            if (op == FilterOperator.Equal) return FilterOperators.Equal;
            if (op == FilterOperator.Different) return FilterOperators.Different;
            if (op == FilterOperator.Less) return FilterOperators.Less;
            if (op == FilterOperator.LessEqual) return FilterOperators.LessEqual;
            if (op == FilterOperator.Greater) return FilterOperators.Greater;
            if (op == FilterOperator.GreaterEqual) return FilterOperators.GreaterEqual;
            return FilterOperators.None;
        }

        public const int PriorityFractionalDigits = 1;   // for rounding issues

        public abstract int OperandCount {get;}
    }
}
