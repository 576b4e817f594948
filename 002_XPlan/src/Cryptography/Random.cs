/*
 * Draws random values from the system cryptographic generator: a positive nonzero long, or a byte
 * array of a given length.
 */
using System.Security.Cryptography;

namespace XPlan.Cryptography
{
  public class Random
  {
    public static long GetNonZeroLong()
    {
      var rng = new RNGCryptoServiceProvider();
      byte[] randomNumBytes = new byte[sizeof(long)];
      rng.GetBytes(randomNumBytes);

      long randomLong;
      while (true)
      {
        // Masking the first byte with 0x7F clears the sign bit, so the result is between 1 and
        // long.MaxValue. If all eight bytes give zero, nonzero bytes are drawn and the value is
        // assembled again.
        randomLong = randomNumBytes[0] & 0x7F;
        for (int i = 1; i < sizeof(long); i++)
        {
          randomLong = (randomLong << 8) | randomNumBytes[i];
        }

        if (randomLong != 0)
        {
          break;
        }

        rng.GetNonZeroBytes(randomNumBytes);
      }

      return randomLong;
    }

    public static byte[] GetRandomByteArray(int count)
    {
      var rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
      byte[] array = new byte[count];

      rng.GetBytes(array);
      return array;
    }
  }
}
