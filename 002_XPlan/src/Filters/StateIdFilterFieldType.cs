/*
 * Defines the stateid field, hidden from the user, which accepts only numbers and only identity
 * operators; FilterHelper.AllowsStateId casts such values to int when checking a state.
 */
namespace XPlan.Filters
{
	public class StateIdFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.StateId;
			}
		}

        public override bool ToUser
        {
            get
            {
                return false;
            }
        }

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "stateid" };
            }
        }

		public StateIdFilterFieldType()
		{
            valueTypeOperators.Add(FilterValueType.Number, FilterOperators.IdentityOperators);
		}
	}
}
