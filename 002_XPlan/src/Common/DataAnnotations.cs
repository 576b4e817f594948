using System;
using System.ComponentModel.DataAnnotations;

namespace Common.ComponentModel.DataAnnotations
{
    /// <summary>
    /// The value, when present, must be at least the minimum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MinValueAttribute : ValidationAttribute
    {
        private int minimum;

        public MinValueAttribute(int minimum)
        {
            this.minimum = minimum;
        }

        public override bool IsValid(object value)
        {
            return value == null || Convert.ToInt64(value) >= minimum;
        }
    }

    /// <summary>
    /// The value, when present, must be at most the maximum.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class MaxValueAttribute : ValidationAttribute
    {
        private int maximum;

        public MaxValueAttribute(int maximum)
        {
            this.maximum = maximum;
        }

        public override bool IsValid(object value)
        {
            return value == null || Convert.ToInt64(value) <= maximum;
        }
    }
}
