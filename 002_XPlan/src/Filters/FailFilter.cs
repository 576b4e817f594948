/*
 * A filter that never matches: Evaluate and every Contains overload return false, it has no
 * operands, and it prints as an empty string.
 */
using XPlan.Entities;

namespace XPlan.Filters
{
    public class FailFilter : Filter
    {
        /// <summary>
        /// Filter.GetOperandCount therefore reports 0 for it, the same as for a null filter.
        /// </summary>
        public override int OperandCount {
            get { return 0; }
        }
        public override bool Contains(FilterField id)
        {
            return false;
        }
        public override bool Contains(FilterField id, FilterOperator op, FilterConstValue value)
        {
            return false;
        }
        public override bool Contains(FilterField id, FilterOperator op, string value)
        {
            return false;
        }
        public override bool Evaluate(IWorkItem t, FieldCache cache = null)
        {
            return false;
        }
        public override string ToString()
        {
            return "";
        }
    }
}
