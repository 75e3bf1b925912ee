/*
 * Decodes a stream of heads, each a zigzag variable-length integer: a head of zero or more is a
 * member key or the byte length of a payload that follows, and other heads are compared with
 * PortableBinaryToken values for object and array bounds, null, true and false. One head is held
 * ahead (_head, _hasHead) so that structure methods can look at the next item before taking it.
 * Moving to a member or array slot sets _valuePending, reading a value clears it, and the next
 * move skips whatever was left, nesting included. Inspector, when set, gets every byte taken.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Numerics;
using System.Text;

namespace NorreTo.Serialization.PortableBinary
{
    /// <summary>
    /// Reads the form that <see cref="PortableBinaryObjectWriter"/> writes. A value that the caller
    /// does not read after a member key or array position is skipped by the next move; integers
    /// are read at any width they fit. The stream is read no further than the items taken.
    /// </summary>
    public sealed class PortableBinaryObjectReader : ObjectReader
    {
        /// <summary>
        /// Never buffered: heads are read one byte at a time and payloads with ReadExactly, so the
        /// position sits just after the last head or payload consumed.
        /// </summary>
        private readonly Stream _stream;
        /// <summary>
        /// Raw bytes of the head being decoded, kept only to pass to Inspector; ten 7-bit groups
        /// cover all 64 bits, so an eleventh byte throws.
        /// </summary>
        private readonly byte[] _headBuffer = new byte[10];
        private long _head;
        /// <summary>
        /// Cleared to consume the peeked head; structure methods clear it themselves after PeekHead
        /// to take an end token or key without decoding again.
        /// </summary>
        private bool _hasHead;
        /// <summary>
        /// True from a member key or array move until a value is read through TakeValueHead; while
        /// true, the next move first skips that value.
        /// </summary>
        private bool _valuePending;
        private int _memberKey;

        public PortableBinaryObjectReader(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            _stream = stream;
        }

        public override ISerializationInspector Inspector { get; set; }

        public override int MemberKey
        {
            get { return _memberKey; }
        }

        /// <summary>
        /// Returns false, and reads nothing, at the end of the stream or for a value that is not an
        /// object; a null value is taken.
        /// </summary>
        public override bool ReadStartObject()
        {
            return ReadStart(PortableBinaryToken.StartObjectToken);
        }

        public override bool ReadNextMemberKey()
        {
            // Must come first, or the unread previous value's head would be taken as this key.
            SkipPendingValue();
            var head = PeekHead();
            if (head == PortableBinaryToken.EndObjectToken)
            {
                return false;
            }

            if (head < 0 || head > int.MaxValue)
            {
                throw new InvalidDataException("Member key expected.");
            }

            // Taking only the key leaves the value's head unread, for the caller's next
            // ReadValueAs call or for the next move to skip.
            _hasHead = false;
            _memberKey = (int)head;
            _valuePending = true;
            return true;
        }

        /// <summary>
        /// Skips the members not read, then takes the end of the object.
        /// </summary>
        public override void ReadEndObject()
        {
            // Each call skips the pending value and the next member; the loop stops with the end
            // token peeked but not yet taken.
            while (ReadNextMemberKey())
            {
            }

            _hasHead = false;
        }

        public override bool ReadStartArray()
        {
            return ReadStart(PortableBinaryToken.StartArrayToken);
        }

        public override bool MoveToNextArrayValue()
        {
            SkipPendingValue();
            // The element's head stays peeked, not taken, so a ReadValueAs call or a ReadStart
            // method can still read it as its own kind.
            if (PeekHead() == PortableBinaryToken.EndArrayToken)
            {
                return false;
            }

            _valuePending = true;
            return true;
        }

        public override void ReadEndArray()
        {
            while (MoveToNextArrayValue())
            {
            }

            _hasHead = false;
        }

        public override bool ReadValueAsBoolean()
        {
            var head = TakeValueHead();
            if (head == PortableBinaryToken.TrueValueToken)
            {
                return true;
            }

            if (head == PortableBinaryToken.FalseValueToken)
            {
                return false;
            }

            throw new InvalidDataException("Boolean expected.");
        }

        public override int ReadValueAsInt32()
        {
            // Explicit BigInteger conversions check range: a one-byte payload FF is -1, which
            // ReadValueAsInt32 returns and ReadValueAsUInt32 rejects with OverflowException.
            return (int)ReadInteger();
        }

        public override uint ReadValueAsUInt32()
        {
            return (uint)ReadInteger();
        }

        public override long ReadValueAsInt64()
        {
            return (long)ReadInteger();
        }

        public override ulong ReadValueAsUInt64()
        {
            return (ulong)ReadInteger();
        }

        public override float ReadValueAsSingle()
        {
            return (float)ReadValueAsDouble();
        }

        /// <summary>
        /// Reads a 4- or 8-byte big-endian IEEE value.
        /// </summary>
        public override double ReadValueAsDouble()
        {
            // A quota of 8 rejects longer payloads before reading them; lengths 0 to 3 and 5 to 7
            // are read off the stream first and only then rejected.
            var bytes = ReadPayload(TakeValueHead(), 8);
            if (bytes.Length == 4)
            {
                return BinaryPrimitives.ReadSingleBigEndian(bytes);
            }

            if (bytes.Length == 8)
            {
                return BinaryPrimitives.ReadDoubleBigEndian(bytes);
            }

            throw new InvalidDataException("Floating-point value expected.");
        }

        /// <summary>
        /// Returns null for a null value, and throws for a value longer than the quota.
        /// </summary>
        public override byte[] ReadValueAsBytes(int byteQuota)
        {
            var head = TakeValueHead();
            // The quota is checked against the length before any payload byte is read, so a length
            // of 100 with a quota of 64 throws with the payload still unread.
            return head == PortableBinaryToken.NullValueToken ? null : ReadPayload(head, byteQuota);
        }

        public override string ReadValueAsString(int byteQuota)
        {
            var bytes = ReadValueAsBytes(byteQuota);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        private bool ReadStart(int token)
        {
            long head;
            // TryPeekHead turns a clean end of stream into false; a head of another kind stays
            // peeked for the caller to read some other way.
            if (!TryPeekHead(out head) || (head != token && head != PortableBinaryToken.NullValueToken))
            {
                return false;
            }

            // A null is taken here too, so it counts as the value read while the caller gets
            // false.
            TakeValueHead();
            return head == token;
        }

        /// <summary>
        /// An integer is its shortest big-endian two's complement, at most 9 bytes; a conversion
        /// to a type it does not fit throws <see cref="OverflowException"/>.
        /// </summary>
        private BigInteger ReadInteger()
        {
            // Nine bytes are the most a 64-bit value needs: ulong.MaxValue is 00 then eight FF,
            // the leading zero keeping it positive.
            return new BigInteger(ReadPayload(TakeValueHead(), 9), false, true);
        }

        private byte[] ReadPayload(long length, int quota)
        {
            if (length < 0)
            {
                throw new InvalidDataException("Value expected.");
            }

            // Checked before allocating, so the length alone cannot size a huge buffer.
            if (length > quota)
            {
                throw new InvalidDataException("Value exceeds its quota.");
            }

            var bytes = new byte[length];
            _stream.ReadExactly(bytes);
            Inspector?.AddContent(bytes, 0, bytes.Length);
            return bytes;
        }

        private void SkipPendingValue()
        {
            if (_valuePending)
            {
                SkipValue(TakeValueHead());
            }
        }

        private void SkipValue(long head)
        {
            if (head >= 0)
            {
                ReadPayload(head, int.MaxValue);
            }
            else if (head == PortableBinaryToken.StartObjectToken)
            {
                while ((head = TakeHead()) != PortableBinaryToken.EndObjectToken)
                {
                    if (head < 0)
                    {
                        throw new InvalidDataException("Member key expected.");
                    }

                    SkipValue(TakeHead());
                }
            }
            else if (head == PortableBinaryToken.StartArrayToken)
            {
                while ((head = TakeHead()) != PortableBinaryToken.EndArrayToken)
                {
                    SkipValue(head);
                }
            }
            else if (head != PortableBinaryToken.NullValueToken && head != PortableBinaryToken.TrueValueToken && head != PortableBinaryToken.FalseValueToken)
            {
                throw new InvalidDataException("Value expected.");
            }
        }

        private long TakeValueHead()
        {
            // Every value read passes through here, which is what keeps the next move from
            // skipping it.
            _valuePending = false;
            return TakeHead();
        }

        private long TakeHead()
        {
            var head = PeekHead();
            _hasHead = false;
            return head;
        }

        private long PeekHead()
        {
            long head;
            if (!TryPeekHead(out head))
            {
                throw new EndOfStreamException();
            }

            return head;
        }

        /// <summary>
        /// Reads the next head once and keeps it until it is taken; false at the end of the stream.
        /// </summary>
        private bool TryPeekHead(out long head)
        {
            if (!_hasHead)
            {
                ulong zigzag = 0;
                var count = 0;
                int value;
                do
                {
                    value = _stream.ReadByte();
                    if (value < 0)
                    {
                        // A stream that ends between heads is a clean end; one that ends inside a
                        // head throws.
                        if (count == 0)
                        {
                            head = 0;
                            return false;
                        }

                        throw new EndOfStreamException();
                    }

                    if (count == _headBuffer.Length)
                    {
                        throw new InvalidDataException("Head too long.");
                    }

                    _headBuffer[count] = (byte)value;
                    // Groups of 7 bits arrive low first, and a byte of 0x80 or more means another
                    // follows, so 80 01 gives 128.
                    zigzag |= (ulong)(value & 0x7F) << (7 * count);
                    count++;
                }
                while (value >= 0x80);

                Inspector?.AddContent(_headBuffer, 0, count);
                // Undoes zigzag: even values map to zero and up, odd ones below zero, so 4 gives
                // 2, 3 gives -2 and 128 gives 64.
                _head = (long)(zigzag >> 1) ^ -(long)(zigzag & 1);
                _hasHead = true;
            }

            head = _head;
            return true;
        }
    }
}
