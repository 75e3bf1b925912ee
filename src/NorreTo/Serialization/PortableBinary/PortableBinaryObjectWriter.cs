using System;
using System.IO;
using System.Numerics;
using System.Text;

namespace NorreTo.Serialization.PortableBinary
{
    /// <summary>
    /// Writes the portable binary form. Each item starts with a head, a zigzag varint: a negative
    /// head is a <see cref="PortableBinaryToken"/>, a member key is its own head, and any other value
    /// is its payload length followed by the payload (an integer as its shortest big-endian two's
    /// complement, a string as UTF-8, bytes as they are). Nothing is buffered: each item goes to
    /// the stream as it is written.
    /// </summary>
    public sealed class PortableBinaryObjectWriter : ObjectWriter
    {
        private readonly Stream _stream;

        public PortableBinaryObjectWriter(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            _stream = stream;
        }

        /// <summary>
        /// Receives every byte written, when set.
        /// </summary>
        public ISerializationInspector Inspector { get; set; }

        public override void WriteStartObject()
        {
            WriteHead(PortableBinaryToken.StartObjectToken, null);
        }

        public override void WriteEndObject()
        {
            WriteHead(PortableBinaryToken.EndObjectToken, null);
        }

        public override void WriteStartMember(int key)
        {
            if (key < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(key));
            }

            WriteHead(key, null);
        }

        public override void WriteEndMember()
        {
        }

        public override void WriteStartArray()
        {
            WriteHead(PortableBinaryToken.StartArrayToken, null);
        }

        public override void WriteEndArray()
        {
            WriteHead(PortableBinaryToken.EndArrayToken, null);
        }

        public override void WriteValue(long value)
        {
            WritePayload(new BigInteger(value).ToByteArray(false, true));
        }

        public override void WriteValue(ulong value)
        {
            WritePayload(new BigInteger(value).ToByteArray(false, true));
        }

        public override void WriteValue(bool value)
        {
            WriteHead(value ? PortableBinaryToken.TrueValueToken : PortableBinaryToken.FalseValueToken, null);
        }

        public override void WriteValue(string value)
        {
            WritePayload(value == null ? null : Encoding.UTF8.GetBytes(value));
        }

        public override void WriteValue(byte[] value)
        {
            WritePayload(value);
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        private void WritePayload(byte[] payload)
        {
            WriteHead(payload == null ? PortableBinaryToken.NullValueToken : payload.Length, payload);
        }

        private void WriteHead(long head, byte[] payload)
        {
            var count = payload == null ? 0 : payload.Length;
            var buffer = new byte[10 + count];
            var length = 0;
            var zigzag = (ulong)((head << 1) ^ (head >> 63));
            while (zigzag >= 0x80)
            {
                buffer[length++] = (byte)(zigzag | 0x80);
                zigzag >>= 7;
            }

            buffer[length++] = (byte)zigzag;
            if (count > 0)
            {
                Buffer.BlockCopy(payload, 0, buffer, length, count);
                length += count;
            }

            _stream.Write(buffer, 0, length);
            Inspector?.AddContent(buffer, 0, length);
        }
    }
}
