using System;

namespace NorreTo.Serialization
{
    /// <summary>
    /// Writes objects as member keys with their values, and arrays as values in order; the reader
    /// reads them back through <see cref="IObjectReader"/>.
    /// </summary>
    public interface IObjectWriter
    {
        void WriteStartObject();

        void WriteEndObject();

        /// <summary>
        /// Starts a member whose value is written next, by a value, object or array write.
        /// </summary>
        void WriteStartMember(int key);

        void WriteEndMember();

        void WriteStartArray();

        void WriteEndArray();

        void WriteMember(int key, int value);

        void WriteMember(int key, long value);

        void WriteMember(int key, ulong value);

        void WriteMember(int key, bool value);

        /// <summary>
        /// A null string is written as null, which reads back apart from an empty one.
        /// </summary>
        void WriteMember(int key, string value);

        void WriteMember(int key, byte[] value);

        void WriteMember(int key, DateTime value);

        void WriteMember(int key, TimeSpan value);

        void WriteValue(int value);

        void WriteValue(byte[] value);

        /// <summary>
        /// Writes an array of the values, read back as an array of integers.
        /// </summary>
        void WriteArray(uint[] values);

        void Flush();
    }
}
