/*
 * Describes, for each searchable field, which operators a filter may use with each kind of
 * operand. Each subclass fills two protected tables in its constructor: one keyed by value type
 * (String, Date, Const) and one keyed by a specific constant such as Today or Null. Operators
 * merges both tables, and the Allows overloads check that every requested flag is permitted,
 * either for the field overall or for one value type or constant. SyntaxNames lists the words that
 * select the field, and some fields have several aliases.
 */
using System;
using System.Collections.Generic;

namespace XPlan.Filters
{
    public abstract class FilterFieldType
    {
        /// <summary>
        /// The subclasses below build a new array on each read.
        /// </summary>
        public abstract string[] SyntaxNames {get;}
        public abstract FilterField Field {get;}
        /// <summary>
        /// True by default; none of the field types here overrides it.
        /// </summary>
        public virtual bool ToUser {get { return true; }}

        public FilterOperators Operators
        {
            get
            {
                // Union of every flag in both tables. For example, CreationDateFilterFieldType
                // contributes ComparisonOperators from its Date entry plus its Past and Future
                // sets.
                FilterOperators ops = FilterOperators.None;
                foreach (FilterOperators fo in valueTypeOperators.Values)
                    ops |= fo;
                foreach (FilterOperators fo in valueConstOperators.Values)
                    ops |= fo;
                return ops;
            }
        }
        public FilterOperators GetOperators(FilterValueType value)
        {
            // An unregistered value type, or an unregistered constant below, yields None, and
            // Allows then rejects any request with a flag set.
            if (valueTypeOperators.ContainsKey(value))
                return valueTypeOperators[value];
            return FilterOperators.None;
        }
        public FilterOperators GetOperators(FilterConstValue value)
        {
            if (valueConstOperators.ContainsKey(value))
                return valueConstOperators[value];
            return FilterOperators.None;
        }

        public bool Allows(FilterOperators operators)
        {
            // A subset test on flags: the request passes only if every requested bit is allowed.
            // Example: with Equal|Different allowed, a request for Equal|Less masks down to Equal,
            // which differs from the request, so the result is false.
            return (Operators & operators) == operators;
        }
        public bool Allows(FilterOperators operators, FilterValueType value)
        {
            return (GetOperators(value) & operators) == operators;
        }
        public bool Allows(FilterOperators operators, FilterConstValue value)
        {
            return (GetOperators(value) & operators) == operators;
        }

        /// <summary>
        /// Registers the string operand operators and, when nullOps is not None, also accepts the
        /// Null constant. Whatever non-None value nullOps has, the Const type and the Null constant
        /// both get IdentityOperators. Dictionary.Add throws ArgumentException on a repeated key,
        /// so each key may be registered only once per instance.
        /// </summary>
        protected void AddStringOperators(FilterOperators stringOps, FilterOperators nullOps)
        {
            valueTypeOperators.Add(FilterValueType.String, stringOps);
            if (nullOps != FilterOperators.None)
            {
                valueTypeOperators.Add(FilterValueType.Const, FilterOperators.IdentityOperators);
                valueConstOperators.Add(FilterConstValue.Null, FilterOperators.IdentityOperators);
            }
        }

        /// <summary>
        /// Filled by subclass constructors; a missing key means that value type is not accepted for
        /// the field.
        /// </summary>
        protected Dictionary<FilterValueType, FilterOperators> valueTypeOperators = new Dictionary<FilterValueType, FilterOperators>();
        /// <summary>
        /// Keyed by specific constants and read by the GetOperators and Allows overloads that take
        /// a FilterConstValue.
        /// </summary>
        protected Dictionary<FilterConstValue, FilterOperators> valueConstOperators = new Dictionary<FilterConstValue, FilterOperators>();
    }
    public class FindFilterFieldType : FilterFieldType
    {
        public FindFilterFieldType()
        {
            // Find accepts only Equal with a string operand and no Null constant, which fits
            // EqualFilter's Find branch; DifferentFilter has no Find branch.
            AddStringOperators(FilterOperators.Equal, FilterOperators.None);
        }
        public override FilterField Field{get { return FilterField.Find; }}
        public override string[] SyntaxNames {get { return new string[] {"find"}; }}
    }
    public class CodeFilterFieldType : FilterFieldType
    {
        public CodeFilterFieldType()
        {
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.None);
        }
        public override FilterField Field { get { return FilterField.Code; } }
        public override string[] SyntaxNames { get { return new string[] { "code" }; } }
    }
    public class HierarchyCodeFilterFieldType : FilterFieldType
    {
        public HierarchyCodeFilterFieldType()
        {
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.None);
        }
        public override FilterField Field { get { return FilterField.HierarchyCode; } }
        public override string[] SyntaxNames { get { return new string[] { "hierarchycode", "hcode" }; } }
    }
    public class ExternalCodeFilterFieldType : FilterFieldType
    {
        public ExternalCodeFilterFieldType()
        {
            // External codes accept the Null constant, which EqualFilter and DifferentFilter treat
            // as an empty or missing code.
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.IdentityOperators);
        }
        public override FilterField Field { get { return FilterField.ExternalCode; } }
        public override string[] SyntaxNames { get { return new string[] { "externalcode" }; } }
    }
    public class TitleFilterFieldType : FilterFieldType
    {
        public TitleFilterFieldType()
        {
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.None);
        }
        public override FilterField Field { get { return FilterField.Title; } }
        public override string[] SyntaxNames { get { return new string[] { "title" }; } }
    }
    public class HierarchyTitleFilterFieldType : FilterFieldType
    {
        public HierarchyTitleFilterFieldType()
        {
            // Null is accepted here too; for hierarchy titles, it selects items by whether they
            // have a parent.
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.IdentityOperators);
        }
        public override FilterField Field { get { return FilterField.HierarchyTitle; } }
        public override string[] SyntaxNames { get { return new string[] { "hierarchytitle", "htitle", "hierarchyname", "hname" }; } }
    }
    public class HierarchyExternalCodeFilterFieldType : FilterFieldType
    {
        public HierarchyExternalCodeFilterFieldType()
        {
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.None);
        }
        public override FilterField Field { get { return FilterField.HierarchyExternalCode; } }
        public override string[] SyntaxNames { get { return new string[] { "hierarchyexternalcode", "hexternalcode" }; } }
    }
    public class CreationDateFilterFieldType : FilterFieldType
    {
        public CreationDateFilterFieldType()
        {
            // Explicit dates and most constants accept the full comparison set. Past pairs only
            // with Equal, Different and Greater, and Future only with Equal, Different and Less.
            valueTypeOperators.Add(FilterValueType.Date, FilterOperators.ComparisonOperators);
            valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Today, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Tomorrow, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.AfterTomorrow, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Yesterday, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Past, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Greater);
            valueConstOperators.Add(FilterConstValue.Future, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Less);
        }
        public override FilterField Field { get { return FilterField.CreationDate; } }
        public override string[] SyntaxNames { get { return new string[] { "creationdate" }; } }
    }
    public class EditDateFilterFieldType : FilterFieldType
    {
        public EditDateFilterFieldType()
        {
            // Same operator table as CreationDateFilterFieldType.
            valueTypeOperators.Add(FilterValueType.Date, FilterOperators.ComparisonOperators);
            valueTypeOperators.Add(FilterValueType.Const, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Today, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Tomorrow, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.AfterTomorrow, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Yesterday, FilterOperators.ComparisonOperators);
            valueConstOperators.Add(FilterConstValue.Past, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Greater);
            valueConstOperators.Add(FilterConstValue.Future, FilterOperators.Equal | FilterOperators.Different | FilterOperators.Less);
        }
        public override FilterField Field { get { return FilterField.EditDate; } }
        public override string[] SyntaxNames { get { return new string[] { "editdate" }; } }
    }

    public class TypeFilterFieldType : FilterFieldType
    {
        public TypeFilterFieldType()
        {
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.None);
        }
        public override FilterField Field { get { return FilterField.Type; } }
        public override string[] SyntaxNames { get { return new string[] { "type" }; } }
    }
    public class StateTypeFilterFieldType : FilterFieldType
    {
        public StateTypeFilterFieldType()
        {
            // The string operand is a state type name, which the StateType filter branches pass to
            // WorkItemStateHelper.ParseType.
            AddStringOperators(FilterOperators.IdentityOperators, FilterOperators.None);
        }
        public override FilterField Field { get { return FilterField.StateType; } }
        public override string[] SyntaxNames { get { return new string[] { "statetype" }; } }
    }
}
