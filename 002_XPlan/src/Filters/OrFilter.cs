/*
 * Logical OR of two child filters. Evaluate calls the second child only when the first rejects the
 * item, because || short-circuits. ToString rebuilds the text form, adding parentheses only around
 * two-operand children that are not themselves ORs.
 */
using System;
using XPlan.Entities;


namespace XPlan.Filters
{
    public class OrFilter : BinaryFilter
    {
        public OrFilter(Filter filter1, Filter filter2) {
            Filter1 = filter1;
            Filter2 = filter2;
        }

        public override bool Equals(object obj) {
            if (null == obj || !(obj is OrFilter))
                return false;

            OrFilter filter = (OrFilter)obj;
            // Equality is positional and recursive: a OR b does not equal b OR a, even though both
            // accept the same items.
            return (object.Equals(this.Filter1, filter.Filter1) && object.Equals(this.Filter2, filter.Filter2));
        }

        public override bool Evaluate(IWorkItem t, FieldCache cache) {
            return (Filter1 == null || Filter2 == null) ? true : 
                (Filter1.Evaluate(t, cache) || Filter2.Evaluate(t, cache));
        }

        public override string ToString() {
            string s = "";
            // A child with no operands is dropped, so a one-sided OR prints as its other child
            // alone, and two empty children print an empty string. A nested OrFilter needs no
            // parentheses because OR groups either way. A two-operand child of any other kind
            // keeps them, for example a OR (x), where x is some other binary filter.
            if (Filter.GetOperandCount(Filter1) == 0 && Filter.GetOperandCount(Filter2) == 0)
                s = "";
            else if (Filter.GetOperandCount(Filter1) > 0 && Filter.GetOperandCount(Filter2) == 0)
                s = Filter1.ToString();
            else if (Filter.GetOperandCount(Filter1) == 0 && Filter.GetOperandCount(Filter2) > 0)
                s = Filter2.ToString();
            else if (Filter.GetOperandCount(Filter1) == 1 && Filter.GetOperandCount(Filter2) == 1)
                s = Filter1.ToString() + " OR " + Filter2.ToString();
            else if (Filter.GetOperandCount(Filter1) == 1 && Filter.GetOperandCount(Filter2) == 2 && Filter2 is OrFilter)
                s = Filter1.ToString() + " OR " + Filter2.ToString();
            else if (Filter.GetOperandCount(Filter1) == 1 && Filter.GetOperandCount(Filter2) == 2)
                s = Filter1.ToString() + " OR (" + Filter2.ToString() + ")";
            else if (Filter.GetOperandCount(Filter1) == 2 && Filter1 is OrFilter && Filter.GetOperandCount(Filter2) == 1)
                s = Filter1.ToString() + " OR " + Filter2.ToString();
            else if (Filter.GetOperandCount(Filter1) == 2 && Filter.GetOperandCount(Filter2) == 1)
                s = "(" + Filter1.ToString() + ") OR " + Filter2.ToString();
            else if (Filter.GetOperandCount(Filter1) == 2 && Filter1 is OrFilter && Filter.GetOperandCount(Filter2) == 2 && Filter2 is OrFilter)
                s = Filter1.ToString() + " OR " + Filter2.ToString();
            else
                s = "(" + Filter1.ToString() + ") OR (" + Filter2.ToString() + ")";
            return s;
        }
    }
}
