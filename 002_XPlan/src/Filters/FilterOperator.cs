using System;


namespace XPlan.Filters
{
    // Names of the operators that can be applied to filtered fields
    public enum FilterOperator
    {
        /// <summary>
        /// One operator at a time; FilterOperators below holds the same names as flag bits.
        /// </summary>
        Equal, Different, Less, LessEqual, Greater, GreaterEqual
    }

    /// <summary>
    /// Each member is its own power of two, so a set of allowed operators fits in one value and
    /// tests with a bitwise AND.
    /// </summary>
    [Flags]
    public enum FilterOperators
    {
        /// <summary>
        /// No operator.
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Operator of equality.
        /// </summary>
        Equal = 1,

        /// <summary>
        /// Operator of inequality.
        /// </summary>
        Different = 2,

        /// <summary>
        /// Less than operator.
        /// </summary>
        Less = 4,

        /// <summary>
        /// Less than or equal operator.
        /// </summary>
        LessEqual = 8,

        /// <summary>
        /// Greater than operator.
        /// </summary>
        Greater = 16,

        /// <summary>
        /// Greater than or equal operator.
        /// </summary>
        GreaterEqual = 32,

        /// <summary>
        /// Equality tests only; value 3.
        /// </summary>
        IdentityOperators =
            Equal | Different,

        /// <summary>
        /// All six operators; value 63 (1+2+4+8+16+32).
        /// </summary>
        ComparisonOperators =
            Equal | Different | Less | LessEqual | Greater | GreaterEqual
    }
}
