/*
 * Defines the filter field types for start, end and due dates, plus a recurrence reference field
 * that returns false from ToUser. The three date fields accept Date values and constants with
 * comparison operators. They register today, tomorrow, the day after and yesterday with that same
 * set, while past and future get only equal, different and a single ordering operator. End and due
 * dates also accept the recurrent constant for identity tests.
 */
namespace XPlan.Filters
{
	public class StartDateFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.StartDate;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "startdate" };
            }
        }

		public StartDateFilterFieldType()
		{
			// Date literals and constants share the comparison set; the entries below then list
			// each constant's own operator set.
			valueTypeOperators.Add(FilterValueType.Date, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);

			valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
			valueConstOperators.Add(FilterConstValue.Today, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Tomorrow, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.AfterTomorrow, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Yesterday, FilterOperators.ComparisonOperators);
			// Past is paired with Greater and Future with Less, each together with Equal and
			// Different, so neither less-than past nor greater-than future has an entry.
			valueConstOperators.Add(FilterConstValue.Past, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Greater);
			valueConstOperators.Add(FilterConstValue.Future, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Less);
		}
	}

	public class EndDateFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.EndDate;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "enddate" };
            }
        }

		public EndDateFilterFieldType()
		{
			valueTypeOperators.Add(FilterValueType.Date, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);

			valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
			valueConstOperators.Add(FilterConstValue.Today, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Tomorrow, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.AfterTomorrow, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Yesterday, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Past, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Greater);
			valueConstOperators.Add(FilterConstValue.Future, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Less);
			// Recurrent is registered for end and due dates only, not for the start date, and only
			// with identity operators.
			valueConstOperators.Add(FilterConstValue.Recurrent, FilterOperators.IdentityOperators);
		}
	}

	public class DueDateFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.DueDate;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "duedate" };
            }
        }

		public DueDateFilterFieldType()
		{
			valueTypeOperators.Add(FilterValueType.Date, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);

			valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
			valueConstOperators.Add(FilterConstValue.Today, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Tomorrow, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.AfterTomorrow, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Yesterday, FilterOperators.ComparisonOperators);
			valueConstOperators.Add(FilterConstValue.Past, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Greater);
			valueConstOperators.Add(FilterConstValue.Future, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Less);
			valueConstOperators.Add(FilterConstValue.Recurrent, FilterOperators.IdentityOperators);
		}
	}

	/// <summary>
	/// The class name lacks the FilterFieldType suffix, but FilterFieldTypes still registers it
	/// because discovery checks only the base class name.
	/// </summary>
	public class RecurrenceReferenceIdentifierType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.RecurrenceReference;
			}
		}

        /// <summary>
        /// Hidden from the user in the same way as the daily window fields.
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
                return new[] { "recurrencereference" };
            }
        }

		public RecurrenceReferenceIdentifierType()
		{
			// Accepts constants only, with identity operators, so the reference can only be tested
			// against null, the end date or the due date.
			valueTypeOperators.Add(FilterValueType.Const, FilterOperators.IdentityOperators);

			valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
			valueConstOperators.Add(FilterConstValue.EndDate, FilterOperators.IdentityOperators);
			valueConstOperators.Add(FilterConstValue.DueDate, FilterOperators.IdentityOperators);
		}
	}
}
