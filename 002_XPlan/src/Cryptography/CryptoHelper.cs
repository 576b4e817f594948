/*
 * Wraps CryptoCodec with fixed settings. Each call creates a new codec that shares the custom key
 * provider passed to the constructor. Text encryption uses the Base64 default layout with system
 * key 1, and binary encryption uses xpc-1b. Callers choose the key indices for xpc-1b and xpc-2b.
 * Decryption leaves the packet settings unset because the codec reads them from the tag.
 */
using System.Text;

namespace XPlan.Cryptography
{
  public class CryptoHelper
  {
    private IKeyProvider customKeys;

    public CryptoHelper(IKeyProvider customKeys)
    {
      this.customKeys = customKeys;
    }

    public string EncryptToString(string plainText)
    {
      var codec = new CryptoCodec() { PacketVersion = CipherPacketTypes.Default, SystemKeyIndex = 1, CustomKeys = this.customKeys };

      return codec.EncryptToString(plainText);
    }

    public string DecryptToString(string cipherText)
    {
      var codec = new CryptoCodec() { CustomKeys = this.customKeys };

      // Latin1 reverses the byte-to-char mapping done by EncryptToString, so this returns the
      // original packet bytes.
      return codec.DecryptToString(Encoding.Latin1.GetBytes(cipherText));
    }

    public string DecryptToString(byte[] cipherArray)
    {
      var codec = new CryptoCodec() { CustomKeys = this.customKeys };

      return codec.DecryptToString(cipherArray);
    }

    public byte[] EncryptToBinary(string plainText)
    {
      var codec = new CryptoCodec() { PacketVersion = CipherPacketTypes.Xpc_1b, SystemKeyIndex = 1, CustomKeys = this.customKeys };

      return codec.EncryptToByteArray(plainText);
    }

    public byte[] EncryptToXpc1b(string plainText, int systemKeyIndex)
    {
      var codec = new CryptoCodec() { PacketVersion = CipherPacketTypes.Xpc_1b, SystemKeyIndex = systemKeyIndex, CustomKeys = this.customKeys };

      return codec.EncryptToByteArray(plainText);
    }

    public byte[] EncryptToXpc2b(string plainText, int systemKeyIndex, int customKeyIndex)
    {
      var codec = new CryptoCodec() { PacketVersion = CipherPacketTypes.Xpc_2b, SystemKeyIndex = systemKeyIndex, CustomKeys = this.customKeys, CustomKeyIndex = customKeyIndex };

      return codec.EncryptToByteArray(plainText);
    }
  }
}
