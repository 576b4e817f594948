/*
 * Defines the tag field, whose string operators come from AddStringOperators with identity
 * operators for both arguments; FilterHelper checks tag tests against null.
 */
namespace XPlan.Filters
{
	public class TagFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.Tag;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "tag" };
            }
        }

		public TagFilterFieldType()
		{
			AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.IdentityOperators);
		}
	}
}
