/*
 * Declares filter value kinds twice, once as a plain enum and once as combinable bit flags.
 */
using System;


namespace XPlan.Filters
{
    public enum FilterValueType
    {
        String,
        Number,
        Date,
        Time,
        Effort,
        Const
    }

    [Flags]
    public enum FilterValueTypes
    {
        /// <summary>
        /// Zero means no type; flags combine by OR, so String | Num gives 6.
        /// </summary>
        NoValue = 0,                          //  0

        Null = 1,

        String = 2,                           //  2
        Num = 4,                              //  4
        Date = 8,                             //  8
        Time = 16,                            // 16

        SpecialValue = 32                     // 32
    }
}
