using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;
using System.Text.Json;
using XPlan.Cryptography;

namespace XPlan.Net
{
    /// <summary>
    /// Encodes and decodes binary packets for all commiunications after initial pairing.
    /// The binary packet consists of a ASCII-encoded header, then a 1-byte tag wich defines packet type,
    /// followed by a tag-specific Encrypted or ASCII data.
    /// </summary>
    public class Xpenv1Codec
    {
        /// <summary>
        /// Must equal Xpenv1Header.Xpenv1Tag, because DecodeMessage checks the packet start against
        /// these bytes.
        /// </summary>
        private static byte[] xpenv1TagBytes = Encoding.ASCII.GetBytes("xpenv-1:");
        /// <summary>
        /// "xpcom-1:" is not a prefix of "xpcom-1c:" because the eighth characters differ, so the
        /// order of the checks in DecodeMessage does not matter.
        /// </summary>
        private static byte[] xpcom1cTagBytes = Encoding.ASCII.GetBytes("xpcom-1c:");
        private static byte[] xpcom1TagBytes = Encoding.ASCII.GetBytes("xpcom-1:");
        protected IKeyProvider customKeyProvider;
        public Xpenv1Codec(IKeyProvider customKeyProvider)
        {
            this.customKeyProvider = customKeyProvider;
        }

        /// <summary>
        /// Determines the appropriate data type for a message based on its content.
        /// </summary>
        /// <param name="message">The JSON message to analyze</param>
        /// <returns></returns>
        public XpenvDataType GetDataTypeByMessage(string message)
        {
            // Check for message types that require Xpc1b encryption (unauthenticated)
            if (message.Contains("\"MessageType\":\"" + HelloNetMessage.MessageTypeName + "\""))
                return XpenvDataType.Xpcom1c_Xpc1b;
            // Each pattern includes the closing quote, so "Hello" does not match "HelloReply". The
            // patterns assume no whitespace around the colon, as System.Text.Json writes by
            // default. Any other type falls through to Xpc2b.
            if (message.Contains("\"MessageType\":\"" + HelloReplyNetMessage.MessageTypeName + "\""))
                return XpenvDataType.Xpcom1c_Xpc1b;
            if (message.Contains("\"MessageType\":\"" + PairingRequestNetMessage.MessageTypeName + "\""))
                return XpenvDataType.Xpcom1c_Xpc1b;
            if (message.Contains("\"MessageType\":\"" + PairingRequestReplyNetMessage.MessageTypeName + "\""))
                return XpenvDataType.Xpcom1c_Xpc1b;
            if (message.Contains("\"MessageType\":\"" + PairingCommitNetMessage.MessageTypeName + "\""))
                return XpenvDataType.Xpcom1c_Xpc1b;
            if (message.Contains("\"MessageType\":\"" + PairingCommitReplyNetMessage.MessageTypeName + "\""))
                return XpenvDataType.Xpcom1c_Xpc1b;

            // All other messages use authenticated Xpc2b encryption
            return XpenvDataType.Xpcom1c_Xpc2b;
        }

        /// <summary>
        /// Encodes a packet to be sent.
        /// </summary>       
        /// <param name="message">The message to be encoded and sent.</param> 
        /// <param name="dataType">The encryption protocol to be used. Used by xpenv packet decoding and ignored for Xpcom1c data type.</param>
        /// <returns>An encoded packet to be sent.</returns>
        /// <exception cref="NackException"></exception>
        public byte[] Encode(Xpenv1Header header, string message, XpenvDataType dataType)
        {
            CryptoHelper helper = new CryptoHelper(customKeyProvider);
            byte[] messageBytes, fullPacket;
            // Both encrypted forms get the same xpcom-1c tag, and DecodeMessage passes either one
            // to a single DecryptToString call. In the plain branch, ASCII encoding turns each
            // non-ASCII character into '?'.
            if (dataType == XpenvDataType.Xpcom1c_Xpc1b)
                messageBytes = Common.Common.Concat(xpcom1cTagBytes, helper.EncryptToXpc1b(message, 1));
            else if (dataType == XpenvDataType.Xpcom1c_Xpc2b)
                messageBytes = Common.Common.Concat(xpcom1cTagBytes, helper.EncryptToXpc2b(message, 2, 2));
            else if (dataType == XpenvDataType.Xpcom1)
                messageBytes = Encoding.ASCII.GetBytes("xpcom-1:" + message);
            else
                throw new NackException(NackCodes.InvalidFormat);
            // The header comes first: DecodeMessage checks the xpenv-1 tag at offset 0 and the
            // payload tag at offset Xpenv1Header.Length.
            fullPacket = Common.Common.Concat(header.Encode(), messageBytes);
            return fullPacket;
        }

        /// <summary>
        /// Decodes the message.
        /// </summary>
        /// <param name="packet">The packet to be decoded.</param>
        /// <returns>Decoded message.</returns>
        /// <exception cref="NackException"></exception>
        public string DecodeMessage(byte[] packet)
        {            
            // The minimum is 26 header bytes plus 10, so 36. A plain packet needs at least 2
            // message characters (26 + 8 + 2), and an encrypted one at least 1 payload byte (26 +
            // 9 + 1).
            if (packet.Length < Xpenv1Header.Length + 10)
                throw new NackException(NackCodes.InvalidFormat);

            CryptoHelper helper = new CryptoHelper(customKeyProvider);
            // Only the leading tag is checked here; roles and ids are not read, and
            // Xpenv1Header.Decode is needed for them.
            if (!Common.Common.EqualsSlice(packet, xpenv1TagBytes, 0))
                throw new NackException(NackCodes.InvalidFormat);
            if (Common.Common.EqualsSlice(packet, xpcom1cTagBytes, Xpenv1Header.Length))
                return helper.DecryptToString(Common.Common.Slice(packet, Xpenv1Header.Length + xpcom1cTagBytes.Length));
            else if (Common.Common.EqualsSlice(packet, xpcom1TagBytes, Xpenv1Header.Length))
                return Encoding.ASCII.GetString(Common.Common.Slice(packet, Xpenv1Header.Length + xpcom1TagBytes.Length));
            else 
                throw new NackException(NackCodes.InvalidFormat);
        }
        
    }
}
