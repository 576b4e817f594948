using System;
using System.Buffers.Binary;

namespace Common
{
    /// <summary>
    /// A long written as 8 bytes, the most significant first.
    /// </summary>
    public struct ByteLong
    {
        private long value;

        public ByteLong(long value)
        {
            this.value = value;
        }

        public void CopyToBytes(byte[] destination, int offset)
        {
            BinaryPrimitives.WriteInt64BigEndian(new Span<byte>(destination, offset, 8), value);
        }
    }
}
