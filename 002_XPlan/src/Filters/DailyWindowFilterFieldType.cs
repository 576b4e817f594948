/*
 * Defines three filter field types for a daily time window, its start and its end, all returning
 * false from ToUser. Each accepts Time values and constants with comparison operators. Among
 * constants, each allows null with identity operators and now with comparison operators. Apart
 * from Field and the syntax name, the three classes are identical.
 */
namespace XPlan.Filters
{
	public class DailyWindowFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.DailyWindow;
			}
		}

        /// <summary>
        /// Overrides ToUser to false, as do the state id and recurrence reference types; the other
        /// field types in these files keep the base value.
        /// </summary>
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
                return new[] { "dailywindow" };
            }
        }

		public DailyWindowFilterFieldType()
		{
			valueTypeOperators.Add(FilterValueType.Time, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);

			valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
			// Now is the only constant here paired with the full comparison set, so the window can
			// be ordered against now, whereas null only gets identity operators.
			valueConstOperators.Add(FilterConstValue.Now, FilterOperators.ComparisonOperators);
		}
	}

	public class DailyWindowStartFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.DailyWindowStart;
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
                return new[] { "dailywindowstart" };
            }
        }

        public DailyWindowStartFilterFieldType()
		{
			valueTypeOperators.Add(FilterValueType.Time, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);

			valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
			valueConstOperators.Add(FilterConstValue.Now, FilterOperators.ComparisonOperators);
		}
	}

	public class DailyWindowEndFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.DailyWindowEnd;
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
                return new[] { "dailywindowend" };
            }
        }

		public DailyWindowEndFilterFieldType()
		{
			valueTypeOperators.Add(FilterValueType.Time, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);

			valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
			valueConstOperators.Add(FilterConstValue.Now, FilterOperators.ComparisonOperators);
		}
	}
}
