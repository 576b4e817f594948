using System;
using System.Collections.Generic;
using System.Globalization;

namespace Common
{
    /// <summary>
    /// General helpers for strings, dates, bit and byte arrays.
    /// </summary>
    public static class Common
    {
        #region Strings

        /// <summary>
        /// False when either text is null.
        /// </summary>
        public static bool Contains(string text, string part, StringComparison comparison)
        {
            return text != null && part != null && text.IndexOf(part, comparison) >= 0;
        }

        /// <summary>
        /// True when any of the items contains the part.
        /// </summary>
        public static bool Contains(IEnumerable<string> items, string part, StringComparison comparison)
        {
            foreach (string item in items)
            {
                if (Contains(item, part, comparison))
                    return true;
            }
            return false;
        }

        public static bool Equals(string a, string b, StringComparison comparison)
        {
            return string.Equals(a, b, comparison);
        }

        /// <summary>
        /// The index of the first item equal to the value, or -1.
        /// </summary>
        public static int IndexOf(string value, string[] items, StringComparison comparison)
        {
            return Array.FindIndex(items, item => string.Equals(item, value, comparison));
        }

        public static int IndexOf(int value, IEnumerable<int> items)
        {
            int index = 0;
            foreach (int item in items)
            {
                if (item == value)
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The position of the first of the characters in the text, or -1.
        /// </summary>
        public static int IndexOfNearest(string s, char[] chars)
        {
            return s.IndexOfAny(chars);
        }

        /// <summary>
        /// Turns a decimal point or comma into the current culture's separator, so "4.5" and "4,5"
        /// both parse.
        /// </summary>
        public static string ToCurrentDecimalSeparator(string s)
        {
            string separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            return s.Replace(".", separator).Replace(",", separator);
        }

        public static string ToHex(byte[] bytes)
        {
            return Convert.ToHexString(bytes);
        }

        public static byte[] HexToByteArray(string hex)
        {
            return Convert.FromHexString(hex);
        }

        #endregion

        #region Dates

        public static int Compare(DateTime a, DateTime b)
        {
            return DateTime.Compare(a, b);
        }

        public static DateTime Max(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }

        /// <summary>
        /// Days from today to the next given day of the week: 7 when today is that day.
        /// </summary>
        public static int DaysTo(DayOfWeek day)
        {
            int days = ((int)day - (int)DateTime.Today.DayOfWeek + 7) % 7;
            return days == 0 ? 7 : days;
        }

        /// <summary>
        /// Days from today to the next given day of the month, after today.
        /// </summary>
        public static int DaysTo(int dayOfMonth)
        {
            DateTime date = DateTime.Today.AddDays(1);
            while (date.Day != dayOfMonth)
                date = date.AddDays(1);
            return (int)(date - DateTime.Today).TotalDays;
        }

        public static DateTime FirstDayOfNextQuarter()
        {
            DateTime today = DateTime.Today;
            return new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1).AddMonths(3);
        }

        /// <summary>
        /// Reads the "yyyyMMdd" form.
        /// </summary>
        public static bool TryParseUniversalDateString(string s, out DateTime date)
        {
            return DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        #endregion

        #region Arrays

        /// <summary>
        /// Element by element; two nulls are equal.
        /// </summary>
        public static bool Equals(bool[] a, bool[] b)
        {
            if (a == null || b == null)
                return a == b;
            return ((ReadOnlySpan<bool>)a).SequenceEqual(b);
        }

        public static void Copy<T>(T[] source, T[] destination, int sourceIndex, int destinationIndex, int length)
        {
            Array.Copy(source, sourceIndex, destination, destinationIndex, length);
        }

        public static T[] Concat<T>(params T[][] parts)
        {
            int length = 0;
            foreach (T[] part in parts)
                length += part.Length;

            T[] result = new T[length];
            int index = 0;
            foreach (T[] part in parts)
            {
                Copy(part, result, 0, index, part.Length);
                index += part.Length;
            }
            return result;
        }

        public static T[] Extract<T>(T[] array, int start, int length)
        {
            T[] result = new T[length];
            Copy(array, result, start, 0, length);
            return result;
        }

        public static byte[] Slice(this byte[] array, int start)
        {
            return Extract(array, start, array.Length - start);
        }

        public static byte[] Slice(this byte[] array, int start, int length)
        {
            return Extract(array, start, length);
        }

        /// <summary>
        /// True when the data holds the pattern at the offset.
        /// </summary>
        public static bool EqualsSlice(byte[] data, byte[] pattern, int offset)
        {
            return data.Length >= offset + pattern.Length &&
                new ReadOnlySpan<byte>(data, offset, pattern.Length).SequenceEqual(pattern);
        }

        #endregion

        #region Bits

        /// <summary>
        /// 32 bits, the most significant first.
        /// </summary>
        public static bool[] ToBoolArray(uint value)
        {
            bool[] bits = new bool[32];
            for (int n = 0; n < 32; n++)
                bits[n] = (value & (1u << (31 - n))) != 0;
            return bits;
        }

        /// <summary>
        /// 8 bits a byte, the most significant first.
        /// </summary>
        public static bool[] ToBoolArray(byte[] bytes)
        {
            bool[] bits = new bool[bytes.Length * 8];
            for (int n = 0; n < bytes.Length; n++)
                Copy(ToBoolArray(bytes[n]), bits, 24, n * 8, 8);
            return bits;
        }

        /// <summary>
        /// Reads the bits with the most significant first.
        /// </summary>
        public static uint ToUInt(bool[] bits)
        {
            uint value = 0;
            foreach (bool bit in bits)
                value = (value << 1) | (bit ? 1u : 0u);
            return value;
        }

        public static bool[] Xor(bool[] a, bool[] b)
        {
            bool[] result = new bool[a.Length];
            for (int n = 0; n < a.Length; n++)
                result[n] = a[n] ^ b[n];
            return result;
        }

        /// <summary>
        /// Folds the bits into the given length by XOR, so false bits appended to the input do not
        /// change the result.
        /// </summary>
        public static bool[] GetChecksum(bool[] bits, int length)
        {
            bool[] checksum = new bool[length];
            for (int n = 0; n < bits.Length; n++)
                checksum[n % length] ^= bits[n];
            return checksum;
        }

        #endregion
    }
}
