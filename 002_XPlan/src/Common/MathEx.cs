using System;

namespace Common
{
    public static class MathEx
    {
        public static float Clip(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static int Clip(int value, int min, int max)
        {
            return Math.Clamp(value, min, max);
        }

        /// <summary>
        /// Compares the two values rounded to the given fractional digits.
        /// </summary>
        public static int Compare(float a, float b, int digits)
        {
            return Math.Round(a, digits).CompareTo(Math.Round(b, digits));
        }

        public static bool AreEqual(float a, float b, int digits)
        {
            return Compare(a, b, digits) == 0;
        }

        /// <summary>
        /// Two nulls are equal; a null never equals a value.
        /// </summary>
        public static bool AreEqual(float? a, float? b, int digits)
        {
            if (!a.HasValue || !b.HasValue)
                return a.HasValue == b.HasValue;
            return AreEqual(a.Value, b.Value, digits);
        }
    }
}
