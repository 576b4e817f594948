/*
 * Defines the filter field types for need, urgency, importance, priority and effort, plus the
 * effort bounds effortmin and effortmax. Each class maps one FilterField value to a single
 * lowercase syntax name. Its constructor fills the inherited valueTypeOperators and
 * valueConstOperators tables with the operator set paired with each value type and each constant.
 * FilterFieldTypes finds these classes by reflection and builds one instance of each through its
 * public parameterless constructor, keyed by Field, so two classes returning the same Field would
 * make that registration throw.
 */
namespace XPlan.Filters
{
	public class NeedFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.Need;
			}
		}

        /// <summary>
        /// SyntaxNames returns a new array on each read, and FilterFieldTypes matches a name
        /// against it ignoring case.
        /// </summary>
        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "need" };
            }
        }

		public NeedFilterFieldType()
		{
            // Numbers get the full comparison set, while a constant value gets only identity
            // operators; null is the one constant these four fields register.
            valueTypeOperators.Add(FilterValueType.Number, FilterOperators.ComparisonOperators);
            valueTypeOperators.Add(FilterValueType.Const, FilterOperators.IdentityOperators);
            valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
		}
	}

	public class UrgencyFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.Urgency;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "urgency" };
            }
        }

		public UrgencyFilterFieldType()
		{
            valueTypeOperators.Add(FilterValueType.Number, FilterOperators.ComparisonOperators);
            valueTypeOperators.Add(FilterValueType.Const, FilterOperators.IdentityOperators);
            valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
		}
	}

	public class ImportanceFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.Importance;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "importance" };
            }
        }

		public ImportanceFilterFieldType()
		{
            valueTypeOperators.Add(FilterValueType.Number, FilterOperators.ComparisonOperators);
            valueTypeOperators.Add(FilterValueType.Const, FilterOperators.IdentityOperators);
            valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
		}
	}

	public class PriorityFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.Priority;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "priority" };
            }
        }

		public PriorityFilterFieldType()
		{
            valueTypeOperators.Add(FilterValueType.Number, FilterOperators.ComparisonOperators);
            valueTypeOperators.Add(FilterValueType.Const, FilterOperators.IdentityOperators);
            valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
		}
	}

	public class EffortFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.Effort;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "effort" };
            }
        }

		public EffortFilterFieldType()
		{
			// Unlike the four fields above, effort also accepts an Effort-typed value with
			// comparison operators and has no Const entry in valueTypeOperators, while the null
			// constant is still listed with identity operators.
			valueTypeOperators.Add(FilterValueType.Number, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Effort, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
        }
	}

	public class EffortMinFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.EffortMin;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "effortmin" };
            }
        }

		public EffortMinFilterFieldType()
		{
			// The effort bounds take the same Number and Effort value types as effort but register
			// no constants at all, so null has no operator entry for these two fields.
			valueTypeOperators.Add(FilterValueType.Number, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Effort, FilterOperators.ComparisonOperators);
		}
	}

	public class EffortMaxFilterFieldType : FilterFieldType
	{
		public override FilterField Field
		{
			get
			{
                return FilterField.EffortMax;
			}
		}

        public override string[] SyntaxNames
        {
            get
            {
                return new[] { "effortmax" };
            }
        }

		public EffortMaxFilterFieldType()
		{
			valueTypeOperators.Add(FilterValueType.Number, FilterOperators.ComparisonOperators);
			valueTypeOperators.Add(FilterValueType.Effort, FilterOperators.ComparisonOperators);
		}
	}
}
