/*
 * Encrypts text with AES-CBC and wraps the result in one of three packet layouts. Each layout
 * starts with an ASCII tag that names the layout and the key indices. Encryption uses the layout
 * set in PacketVersion. Decryption ignores that field and reads the layout and key indices from
 * the packet's own tag, so one codec can read all three layouts. Every layout carries a 16-byte IV
 * followed by the ciphertext, stored as Base64 text, as raw bytes, or as raw bytes with an
 * HMAC-SHA256 signature keyed from CustomKeys.
 */
using Common;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace XPlan.Cryptography
{
  public class CryptoCodec
  {
    /// <summary>
    /// Used only when building packets: it picks the tag and the way the AES content is wrapped.
    /// </summary>
    public CipherPacketTypes PacketVersion = CipherPacketTypes.Default;
    /// <summary>
    /// Supplies the HMAC key for the xpc-2b layout, both when signing and when verifying; the other
    /// layouts never read it.
    /// </summary>
    public IKeyProvider CustomKeys;
    /// <summary>
    /// Picks the AES key from SystemKeyProvider and is written into the tag so that decryption can
    /// fetch the same key.
    /// </summary>
    public int SystemKeyIndex;
    public int CustomKeyIndex;

    /// <summary>
    /// Builds the header that comes before the payload. For example, Xpc_1b with SystemKeyIndex 1
    /// gives xpc-1b:1:, and Xpc_2b with indices 1 and 2 gives xpc-2b:1:2:.
    /// </summary>
    protected string GetFullTag()
    {
      if (this.PacketVersion == CipherPacketTypes.Default)
      {
        return "xpc-1:" + SystemKeyIndex.ToString() + ":";
      }
      else if (this.PacketVersion == CipherPacketTypes.Xpc_1b)
      {
        return "xpc-1b:" + SystemKeyIndex.ToString() + ":";
      }
      else if (this.PacketVersion == CipherPacketTypes.Xpc_2b)
      {
        return "xpc-2b:" + SystemKeyIndex.ToString() + ":" + CustomKeyIndex.ToString() + ":";
      }
      else
      {
        throw new CryptoException(CryptoErrors.UnknownPacketType);
      }
    }

    /// <summary>
    /// "xpc-{version}:{SystemKeyIndex}:" is considered a minimal valid format tag.
    /// </summary>  
    protected int DecodePacketHeader(byte[] packet, out int packetVersion, out int systemKeyIndex, out int customKeyIndex)
    {
      if (packet.Length < 6)
      {
        throw new CryptoException(CryptoErrors.InvalidFormat);
      }

      // Only the first 16 bytes are decoded as ASCII, and the split yields at most four parts, so
      // payload bytes after the tag end up in the last part and are ignored.
      var format = Encoding.ASCII.GetString(packet, 0, Math.Min(packet.Length, 16)).Split(":".ToCharArray(), 4);
      if ((format.Length >= 2) && (format[0] == "xpc-1"))
      {
        // The version numbers returned here differ from CipherPacketTypes: xpc-1 maps to 2, xpc-1b
        // to 1 and xpc-2b to 3. DecryptToString branches on these integers.
        packetVersion = 2;
        if (format.Length > 1)
        {
          systemKeyIndex = int.Parse(format[1]);
        }
        else
        {
          throw new CryptoException(CryptoErrors.InvalidFormat);
        }
        customKeyIndex = 0;
        // The return value is the tag length including its colons, which is where the payload
        // starts; xpc-1b:1: gives 6 + 1 + 2 = 9.
        return format[0].Length + format[1].Length + 2;
      }
      else if ((format.Length >= 2) && (format[0] == "xpc-1b"))
      {
        packetVersion = 1;
        if (format.Length > 1)
        {
          systemKeyIndex = int.Parse(format[1]);
        }
        else
        {
          throw new CryptoException(CryptoErrors.InvalidFormat);
        }
        customKeyIndex = 0;
        return format[0].Length + format[1].Length + 2;
      }
      else if ((format.Length >= 3) && (format[0] == "xpc-2b"))
      {
        packetVersion = 3;
        if (format.Length > 2)
        {
          systemKeyIndex = int.Parse(format[1]);
          customKeyIndex = int.Parse(format[2]);
        }
        else
        {
          throw new CryptoException(CryptoErrors.InvalidFormat);
        }
        // For example, xpc-2b:1:2: gives 6 + 1 + 1 + 3 = 11.
        return format[0].Length + format[1].Length + format[2].Length + 3;
      }
      else
      {
        throw new CryptoException(CryptoErrors.InvalidFormat);
      }
    }

    public byte[] EncryptToByteArray(string plainText)
    {
      if (this.PacketVersion == CipherPacketTypes.Default)
      {
        var tag = this.GetFullTag();
        var xpc1b = this.EncryptXpc1bContentToByteArray(plainText);
        // In the Default layout the IV and ciphertext are stored as Base64 text, so the whole
        // packet is ASCII.
        return Common.Common.Concat(Encoding.ASCII.GetBytes(tag), Encoding.ASCII.GetBytes(System.Convert.ToBase64String(xpc1b.ToArray())));
      }
      else if (this.PacketVersion == CipherPacketTypes.Xpc_1b)
      {
        var tag = this.GetFullTag();
        var xpc1b = this.EncryptXpc1bContentToByteArray(plainText);
        return Common.Common.Concat(Encoding.ASCII.GetBytes(tag), xpc1b);
      }
      else if (this.PacketVersion == CipherPacketTypes.Xpc_2b)
      {
        var tag = this.GetFullTag();
        var xpc1b = this.EncryptXpc1bContentToByteArray(plainText);
        // The HMAC covers the IV and ciphertext but not the tag, and it is appended as the final
        // 32 bytes.
        var hmc = GetHMACSHA256Signature(xpc1b, CustomKeys.GetKey(CustomKeyIndex));
        return Common.Common.Concat(Encoding.ASCII.GetBytes(tag), xpc1b, hmc);
      }
      else
      {
        throw new CryptoException(CryptoErrors.UnknownPacketType);
      }
    }

    /// <summary>
    /// Aes.Create makes a new random IV on each call. That IV is stored as the first 16 bytes of
    /// the result so decryption can restore it.
    /// </summary>
    protected byte[] EncryptXpc1bContentToByteArray(string plainText)
    {
      Aes aes = Aes.Create();

      IKeyProvider systemKeys = new SystemKeyProvider();
      aes.Key = systemKeys.GetKey(SystemKeyIndex);

      aes.Mode = CipherMode.CBC;
      ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

      using (MemoryStream memoryStream = new MemoryStream())
      {
        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
        {
          using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
          {
            streamWriter.Write(plainText);
          }

          // This runs after the writer's using block has disposed the writer, which also disposes
          // the CryptoStream and flushes the final padded block. MemoryStream.ToArray still works
          // on a closed stream.
          var array = memoryStream.ToArray();
          return Common.Common.Concat(aes.IV, array);
        }
      }
    }

    public string EncryptToString(string plainText)
    {
      var encryptedData = this.EncryptToByteArray(plainText);
      // Latin1 maps each byte to exactly one char, so CryptoHelper gets the same bytes back with
      // Latin1.GetBytes.
      return Encoding.Latin1.GetString(encryptedData.ToArray());
    }


    public string DecryptToString(byte[] array)
    {
      int packetVersion;
      int systemKeyIndex;
      int customKeyIndex;
      var start = this.DecodePacketHeader(array, out packetVersion, out systemKeyIndex, out customKeyIndex);
      if (packetVersion == 2)
      {
        // This and the later length checks measure the whole packet, tag included.
        if (array.Length < 16 + 32 + 4)
        {
          throw new CryptoException(CryptoErrors.InvalidFormat);
        }

        // Everything after the tag is Base64 text. Once decoded, the first 16 bytes are the IV and
        // the rest is ciphertext.
        var packedArray = System.Convert.FromBase64String(Encoding.ASCII.GetString(array.Slice(start)));
        Aes aes = Aes.Create();

        IKeyProvider systemKeys = new SystemKeyProvider();
        aes.Key = systemKeys.GetKey(systemKeyIndex);

        aes.IV = packedArray.Slice(0, 16);
        aes.Mode = CipherMode.CBC;

        var cypherArray = packedArray.Slice(16);

        return this.DecryptToString(cypherArray, aes.CreateDecryptor());
      }
      else if (packetVersion == 1)
      {
        if (array.Length < 25)
        {
          throw new CryptoException(CryptoErrors.InvalidFormat);
        }

        Aes aes = Aes.Create();

        IKeyProvider systemKeys = new SystemKeyProvider();
        aes.Key = systemKeys.GetKey(systemKeyIndex);

        // In xpc-1b the raw IV follows the tag directly.
        aes.IV = array.Slice(start, 16);
        aes.Mode = CipherMode.CBC;

        var cypherArray = array.Slice(start + 16);
        return this.DecryptToString(cypherArray, aes.CreateDecryptor());
      }
      else if (packetVersion == 3)
      {
        if (array.Length < 59)
        {
          throw new CryptoException(CryptoErrors.InvalidFormat);
        }

        Aes aes = Aes.Create();

        IKeyProvider systemKeys = new SystemKeyProvider();
        aes.Key = systemKeys.GetKey(systemKeyIndex);

        aes.IV = array.Slice(start, 16);
        aes.Mode = CipherMode.CBC;

        // signedPacket holds the IV, the ciphertext and the trailing 32-byte HMAC. cypherArray
        // removes both the leading IV and the trailing HMAC.
        var signedPacket = array.Slice(start);
        var cypherArray = array.Slice(start + 16, array.Length - start - 16 - 32);

        // The signature is checked before decryption starts; a mismatch or an empty custom key is
        // reported as InvalidFormat.
        if (this.VerifyHMACSHA256(signedPacket, this.CustomKeys.GetKey(customKeyIndex)) == false)
        {
          throw new CryptoException(CryptoErrors.InvalidFormat);
        }

        return this.DecryptToString(cypherArray, aes.CreateDecryptor());
      }
      else
      {
        throw new CryptoException(CryptoErrors.UnknownPacketType);
      }
    }

    protected string DecryptToString(byte[] array, ICryptoTransform decryptor)
    {
      // StreamReader decodes UTF-8 by default, which matches the default encoding of the
      // StreamWriter used when encrypting.
      return new StreamReader(new CryptoStream(new MemoryStream(array), decryptor, CryptoStreamMode.Read)).ReadToEnd();
    }

    private byte[] GetHMACSHA256Signature(byte[] array, byte[] key)
    {
      using (HMACSHA256 hmac = new HMACSHA256(key))
      {
        return hmac.ComputeHash(array);
      }
    }

    /// <summary>
    /// Returns the data followed by its 32-byte HMAC-SHA256, the layout VerifyHMACSHA256 expects.
    /// </summary>
    public byte[] SignHMACSHA256(byte[] array, byte[] key)
    {
      using (HMACSHA256 hmac = new HMACSHA256(key))
      {
        var hash = hmac.ComputeHash(array);
        return array.Concat(hash).ToArray();
      }
    }

    /// <summary>
    /// Treats the last HashSize / 8 = 32 bytes as the signature and recomputes the HMAC over the
    /// bytes before them. An empty key or a too-short array returns false instead of throwing.
    /// </summary>
    public bool VerifyHMACSHA256(byte[] array, byte[] key)
    {
      if (key.Length == 0)
      {
        return false;
      }

      using (HMACSHA256 hmac = new HMACSHA256(key))
      {
        var hashSize = hmac.HashSize / 8;

        // not enough array length to have signature among data.
        if (array.Length < hashSize)
        {
          return false;
        }

        // get signature
        var signature = array.Slice(array.Length - hashSize, hashSize);

        // calculate data hash
        var dataHash = hmac.ComputeHash(array.Slice(0, array.Length - signature.Length));

        // compare hash with signature
        for (int i = 0; i < signature.Length; i++)
        {
          if (dataHash[i] != signature[i])
          {
            return false;
          }
        }

        return true;
      }
    }
  }
}
