/*
 * Combines two child filters with logical AND, and a missing child drops out instead of counting
 * as false. Evaluate passes the same work item and field cache to both children. Equals compares
 * the pair position by position. ToString joins the children's text with " AND ", adding
 * parentheses only where a multi-operand child is not itself an AndFilter.
 */
using System;
using XPlan.Entities;

namespace XPlan.Filters
{
    public class AndFilter : BinaryFilter
    {

        /// <summary>
        /// Either argument may be null; Evaluate and ToString then fall back to the other operand.
        /// </summary>
        public AndFilter(Filter filter1, Filter filter2)
        {
            this.Filter1 = filter1;
            this.Filter2 = filter2;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AndFilter))
            {
                return false;
            }

            AndFilter f = (AndFilter)obj;
            // Operands are compared in order, so AND(a, b) and AND(b, a) are equal only when their
            // children also match pairwise.
            return object.Equals(Filter1, f.Filter1) && object.Equals(Filter2, f.Filter2);
        }

        public override bool Evaluate(IWorkItem t, FieldCache cache = null)
        {

            // AND operator
            if (Filter1 != null && Filter2 != null)
            {
                // Short-circuits: when Filter1 is false for this item, Filter2 is never evaluated.
                return Filter1.Evaluate(t, cache) && Filter2.Evaluate(t, cache);
            }
            else
                if (Filter1 != null)
            {
                return Filter1.Evaluate(t, cache);
            }
            else
                if (Filter2 != null)
            {
                return Filter2.Evaluate(t, cache);
            }

            // With both operands null the filter matches every work item.
            return true;

        }

        public override string ToString()
        {
            string text;

            // Counts from Filter.GetOperandCount decide the layout. An empty side is dropped, and
            // a side with a count of 2 gets parentheses unless it is an AndFilter, whose text can
            // join the chain unwrapped. A with an AndFilter of B and C gives "A AND B AND C",
            // while A with another two-operand filter X gives "A AND (X)".
            if (Filter.GetOperandCount(Filter1) == 0 && Filter.GetOperandCount(Filter2) == 0)
            {
                text = "";
            }
            else
                if (Filter.GetOperandCount(Filter1) > 0 && Filter.GetOperandCount(Filter2) == 0)
            {
                text = Filter1.ToString();
            }
            else
                if (Filter.GetOperandCount(Filter1) == 0 && Filter.GetOperandCount(Filter2) > 0)
            {
                text = Filter2.ToString();
            }
            else
                if (Filter.GetOperandCount(Filter1) == 1 && Filter.GetOperandCount(Filter2) == 1)
            {
                text = Filter1.ToString() + " AND " + Filter2.ToString();
            }
            else
                if (Filter.GetOperandCount(Filter1) == 1 && Filter.GetOperandCount(Filter2) == 2 && Filter2 is AndFilter)
            {
                text = Filter1.ToString() + " AND " + Filter2.ToString();
            }
            else
                if (Filter.GetOperandCount(Filter1) == 1 && Filter.GetOperandCount(Filter2) == 2)
            {
                text = Filter1.ToString() + " AND (" + Filter2.ToString() + ")";
            }
            else
                if (Filter.GetOperandCount(Filter1) == 2 && Filter1 is AndFilter && Filter.GetOperandCount(Filter2) == 1)
            {
                text = Filter1.ToString() + " AND " + Filter2.ToString();
            }
            else
                if (Filter.GetOperandCount(Filter1) == 2 && Filter.GetOperandCount(Filter2) == 1)
            {
                text = "(" + Filter1.ToString() + ") AND " + Filter2.ToString();
            }
            else
                if (Filter.GetOperandCount(Filter1) == 2 && Filter1 is AndFilter && Filter.GetOperandCount(Filter2) == 2 && Filter2 is AndFilter)
            {
                text = Filter1.ToString() + " AND " + Filter2.ToString();
            }
            else
            {
                // Reached for both counts 2 with at most one AndFilter, or any other pairing of
                // nonzero counts; both sides are wrapped.
                text = "(" + Filter1.ToString() + ") AND (" + Filter2.ToString() + ")";
            }


            return text;
        }




    }
}
