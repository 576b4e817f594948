/*
 * Base for filters that combine two child filters. Its Contains queries return true when either
 * non-null child reports the requested field, or the requested field, operator and value triple,
 * and OperandCount reports how many children are set.
 */
using System;
using XPlan.Entities;


namespace XPlan.Filters
{
    public abstract class BinaryFilter : Filter
    {
        public Filter Filter1;
        public Filter Filter2;

        /// <summary>
        /// A null child counts as not containing anything, so a binary filter with no children
        /// contains no field at all.
        /// </summary>
        public override bool Contains(FilterField id) {
            return ((this.Filter1 == null ? false : this.Filter1.Contains(id)) ||
                (this.Filter2 == null ? false : this.Filter2.Contains(id)));
        }

        public override bool Contains(FilterField id, FilterOperator op, FilterConstValue value) {
            return ((this.Filter1 == null ? false : this.Filter1.Contains(id, op, value)) ||
                (this.Filter2 == null ? false : this.Filter2.Contains(id, op, value)));
        }

        public override bool Contains(FilterField id, FilterOperator op, string value) {
            return ((this.Filter1 == null ? false : this.Filter1.Contains(id, op, value)) ||
                (this.Filter2 == null ? false : this.Filter2.Contains(id, op, value)));
        }

        /// <summary>
        /// Counts only the children that are set: both gives 2, one gives 1, none gives 0.
        /// </summary>
        public override int OperandCount => 
            (Filter1 != null && Filter2 != null) ? 2 : ((Filter1 != null || Filter2 != null) ? 1 : 0);
    }
}
