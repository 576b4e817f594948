/*
 * Defines the state filter field, reached through the syntax name state, whose string operators
 * are set by the base helper AddStringOperators with ComparisonOperators and None.
 */
namespace XPlan.Filters
{
	public class StateFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.State;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "state" };
            }
        }

		public StateFilterFieldType()
		{
			AddStringOperators(FilterOperators.ComparisonOperators, FilterOperators.None);
		}
	}
}
