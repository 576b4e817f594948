using System;

namespace Common
{
    /// <summary>
    /// A range whose bounds may each be missing. Min and Max are its only fields.
    /// </summary>
    public struct Range<T> where T : struct, IComparable<T>
    {
        public T? Min;
        public T? Max;

        /// <summary>
        /// Valid unless both bounds are set and Min is above Max.
        /// </summary>
        public bool IsValid()
        {
            return !Min.HasValue || !Max.HasValue || Min.Value.CompareTo(Max.Value) <= 0;
        }
    }
}
