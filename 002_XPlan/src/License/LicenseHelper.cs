using System;
using System.Text;

namespace License
{
  /// <summary>
  /// The bit codec of licence keys: key characters, scrambling, XOR pattern and random filler bits.
  /// </summary>
  public static class LicenseHelper
  {
    /// <summary>
    /// 32 key characters, 5 bits each. Letters and digits that read alike (I, 1, O, 0) are left out.
    /// </summary>
    private const string KeyChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    public static string BitsToKey(bool[] bits)
    {
      StringBuilder key = new StringBuilder();
      for (int n = 0; n < bits.Length; n += 5)
        key.Append(KeyChars[(int)Common.Common.ToUInt(Common.Common.Extract(bits, n, 5))]);
      return key.ToString();
    }

    public static bool[] KeyToBits(string key)
    {
      bool[] bits = new bool[key.Length * 5];
      for (int n = 0; n < key.Length; n++)
      {
        int value = KeyChars.IndexOf(char.ToUpperInvariant(key[n]));
        if (value < 0)
          throw new Exception("Invalid key.");
        Common.Common.Copy(Common.Common.ToBoolArray((uint)value), bits, 27, n * 5, 5);
      }
      return bits;
    }

    /// <summary>
    /// Moves the bits by a fixed permutation of their length, one for each scramble type;
    /// inverse moves them back.
    /// </summary>
    public static bool[] Scramble(bool[] bits, ScrambleType type, bool inverse)
    {
      int[] order = Permutation(type, bits.Length);
      bool[] result = new bool[bits.Length];
      for (int n = 0; n < bits.Length; n++)
      {
        if (inverse)
          result[n] = bits[order[n]];
        else
          result[order[n]] = bits[n];
      }
      return result;
    }

    /// <summary>
    /// A fixed pattern: the same bits for the same length.
    /// </summary>
    public static bool[] XorPattern(int length)
    {
      uint state = 0x5A17C3E1u;
      bool[] pattern = new bool[length];
      for (int n = 0; n < length; n++)
        pattern[n] = (Next(ref state) >> 31) == 1;
      return pattern;
    }

    /// <summary>
    /// Puts one random bit after each group of groupSize bits.
    /// </summary>
    public static bool[] InsertRandomBits(bool[] bits, int groupSize, int groupCount, Random random)
    {
      bool[] result = new bool[groupCount * (groupSize + 1)];
      for (int n = 0; n < groupCount; n++)
      {
        Common.Common.Copy(bits, result, n * groupSize, n * (groupSize + 1), groupSize);
        result[n * (groupSize + 1) + groupSize] = random.Next(0, 2) == 1;
      }
      return result;
    }

    private static int[] Permutation(ScrambleType type, int length)
    {
      int[] order = new int[length];
      for (int n = 0; n < length; n++)
        order[n] = n;

      uint state = 0x9E3779B9u * (uint)((int)type + 1) ^ (uint)length;
      for (int n = length - 1; n > 0; n--)
      {
        int k = (int)(Next(ref state) % (uint)(n + 1));
        int swap = order[n];
        order[n] = order[k];
        order[k] = swap;
      }
      return order;
    }

    private static uint Next(ref uint state)
    {
      state = state * 1664525u + 1013904223u;
      return state;
    }
  }
}
