/*
 * Exercises the Xpenv1 envelope: a fixed-length header naming sender and recipient by role and id,
 * a codec that wraps a JSON message in a packet of a chosen data type, and a helper that encrypts
 * strings. Each test encodes, decodes and expects the input back. Corrupt packets must fail,
 * either with a nack code or with a crypto error.
 */
using System;
using System.Text;
using XPlan.Cryptography;
using XPlan.Net;
using Xunit;

namespace XPlan.Tests
{
    public class NetTests
    {
        /// <summary>
        /// Distinct byte values in SenderId let the test find it in the encoded bytes, and a
        /// negative RecipientId checks that the sign survives.
        /// </summary>
        static Xpenv1Header Header()
        {
            return new Xpenv1Header { SenderRole = (byte)Xpenv1Roles.Server, SenderId = 0x0102030405060708, RecipientRole = (byte)Xpenv1Roles.Client, RecipientId = -42 };
        }

        [Fact]
        public void HeaderDecodesWhatItEncodes()
        {
            byte[] bytes = Header().Encode();
            var decoded = new Xpenv1Header();
            decoded.Decode(bytes);

            Assert.Equal(Xpenv1Header.Length, bytes.Length);
            // SenderId occupies bytes 9 to 16, written with its most significant byte first.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, bytes[9..17]);
            Assert.Equal((byte)Xpenv1Roles.Client, decoded.RecipientRole);
            Assert.Equal(-42, decoded.RecipientId);
            Assert.True(decoded.IsToClient(-42));
        }

        [Theory]
        [InlineData(XpenvDataType.Xpcom1)]
        [InlineData(XpenvDataType.Xpcom1c_Xpc1b)]
        [InlineData(XpenvDataType.Xpcom1c_Xpc2b)]
        public void CodecDecodesWhatItEncodes(XpenvDataType dataType)
        {
            var codec = new Xpenv1Codec(new SystemKeyProvider());
            string message = "{\"MessageType\":\"Hello\"}";

            byte[] packet = codec.Encode(Header(), message, dataType);

            // Only the plain Xpcom1 type leaves the message readable in the packet; both other
            // types must hide it.
            Assert.Equal(dataType == XpenvDataType.Xpcom1, Encoding.ASCII.GetString(packet).Contains(message));
            Assert.Equal(message, codec.DecodeMessage(packet));
        }

        [Fact]
        public void CorruptPacketsAreRejected()
        {
            var codec = new Xpenv1Codec(new SystemKeyProvider());
            byte[] packet = codec.Encode(Header(), "{\"MessageType\":\"Hello\"}", XpenvDataType.Xpcom1c_Xpc2b);

            // A wrong first byte fails the format check with InvalidFormat, before any decryption.
            packet[0] = (byte)'X';
            Assert.Equal(NackCodes.InvalidFormat, Assert.Throws<NackException>(() => codec.DecodeMessage(packet)).Code);
            // With the first byte restored, the format check passes; flipping one bit 40 bytes
            // from the end must then fail in the crypto layer.
            packet[0] = (byte)'x';
            packet[packet.Length - 40] ^= 1;
            Assert.Throws<CryptoException>(() => codec.DecodeMessage(packet));
        }

        [Fact]
        public void CryptoHelperDecryptsWhatItEncrypts()
        {
            var helper = new CryptoHelper(new SystemKeyProvider());
            string secret = helper.EncryptToString("client key");

            Assert.NotEqual("client key", secret);
            Assert.Equal("client key", helper.DecryptToString(secret));
            // A binary packet as a string keeps every byte of its IV and cipher text.
            string binary = new CryptoCodec { PacketVersion = CipherPacketTypes.Xpc_1b, SystemKeyIndex = 1 }.EncryptToString("client key");
            // A string made by a separately configured CryptoCodec still decrypts through the
            // helper.
            Assert.Equal("client key", helper.DecryptToString(binary));
        }
    }
}
