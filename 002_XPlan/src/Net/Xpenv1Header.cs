using System;
using System.Buffers.Binary;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;

namespace XPlan.Net
{
    /// <summary>
    /// A class holding encoded/decoded xpenv-1 header information.
    /// </summary>
    public class Xpenv1Header
    {
        /// <summary>
        /// The same ASCII tag as xpenv1TagBytes in Xpenv1Codec.
        /// </summary>
        public const string Xpenv1Tag = "xpenv-1:";
        public byte SenderRole;
        public long SenderId;
        public byte RecipientRole;
        public long RecipientId;
        /// <summary>
        /// 8 tag bytes, then sender role at 8, sender id at 9 to 16, recipient role at 17 and
        /// recipient id at 18 to 25: 26 bytes in all.
        /// </summary>
        public static int Length = 18 + Xpenv1Tag.Length;

        /// <summary>
        /// Encodes header information to an array of bytes.
        /// </summary>
        /// <returns></returns>
        public byte[] Encode()
        {
            byte[] tag = Encoding.ASCII.GetBytes(Xpenv1Tag);
            Common.ByteLong converter;
            int tagLen = tag.Length;
            // 8 + 16 + 2 = 26, which must stay equal to Length.
            byte[] msg = new byte[tagLen + 8 * 2 + 2];
            Common.Common.Copy(tag, msg, 0, 0, tagLen);
            msg[tagLen] = SenderRole;
            converter = new Common.ByteLong(SenderId);
            // Decode reads these 8 bytes as big-endian, so CopyToBytes must write that order for a
            // round trip.
            converter.CopyToBytes(msg, tagLen + 1);
            msg[tagLen + 8 + 1] = RecipientRole;
            converter = new Common.ByteLong(RecipientId);
            converter.CopyToBytes(msg, tagLen + 8 + 2);
            return msg;
        }
        /// <summary>
        /// Decodes header information from a byte array.
        /// </summary>
        /// <param name="packet">The packet to be decoded.</param>
        public void Decode(byte[] packet)
        {
            if (packet.Length < Length)
                throw new FormatException();
            // Non-ASCII bytes decode as '?', so they also fail the tag comparison.
            if (Encoding.ASCII.GetString(packet, 0, Xpenv1Tag.Length) != Xpenv1Tag)
                throw new FormatException();
            SenderRole = packet[Xpenv1Tag.Length];
            // Offsets 9 and 18 must match the positions written by Encode.
            SenderId = BinaryPrimitives.ReadInt64BigEndian(new ReadOnlySpan<byte>(packet, Xpenv1Tag.Length + 1, 8));
            RecipientRole = packet[Xpenv1Tag.Length + 8 + 1];
            RecipientId = BinaryPrimitives.ReadInt64BigEndian(new ReadOnlySpan<byte>(packet, Xpenv1Tag.Length + 8 + 2, 8));
        }

        /// <summary>
        /// Determines wheather the packet is intended for a server.
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        public bool IsToServer(long serverId)
        {
            // Role 1 marks a server and role 2 a client. RecipientId 0 addresses any server.
            if (RecipientRole != 1)
                return false;
            if (RecipientId != 0 && RecipientId != serverId)
                return false;
            return true;
        }

        /// <summary>
        /// Determines wheather the packet is intended for a client.
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public bool IsToClient(long clientId)
        {
            // A RecipientId of 0 accepts every client id.
            if (RecipientRole != 2)
                return false;
            if (RecipientId != 0 && RecipientId != clientId)
                return false;
            return true;
        }
    }
}
