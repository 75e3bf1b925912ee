/*
 * Base for the format writers: a format implements the structure calls and the primitive value
 * writes, and this class adds the rest on top. Other value types are converted to those
 * primitives. Each WriteMember brackets one value between WriteStartMember and WriteEndMember, so
 * a member always reaches the format in that order.
 */
using System;
using System.Collections.Generic;

namespace NorreTo.Serialization
{
    /// <summary>
    /// Base of the writers: every member write is a member start, one value and a member end, so a
    /// format only writes the structure and the single values.
    /// </summary>
    public abstract class ObjectWriter : IObjectWriter
    {
        public abstract void WriteStartObject();

        public abstract void WriteEndObject();

        public abstract void WriteStartMember(int key);

        public abstract void WriteEndMember();

        public abstract void WriteStartArray();

        public abstract void WriteEndArray();

        public abstract void WriteValue(long value);

        public abstract void WriteValue(ulong value);

        public abstract void WriteValue(bool value);

        public abstract void WriteValue(string value);

        public abstract void WriteValue(byte[] value);

        public abstract void Flush();

        public void WriteValue(int value)
        {
            // Widened to long, so an int and a long with the same value are written alike.
            WriteValue((long)value);
        }

        /// <summary>
        /// A date is written as its 64-bit binary form, which keeps its kind.
        /// </summary>
        public void WriteValue(DateTime value)
        {
            WriteValue(value.ToBinary());
        }

        public void WriteValue(TimeSpan value)
        {
            // Ticks are 100 ns each, so 1.5 seconds is written as 15000000.
            WriteValue(value.Ticks);
        }

        /// <summary>
        /// Each element is widened to ulong; a null array throws NullReferenceException at the
        /// foreach.
        /// </summary>
        public void WriteArray(uint[] values)
        {
            WriteStartArray();
            foreach (var value in values)
            {
                WriteValue((ulong)value);
            }

            WriteEndArray();
        }

        /// <summary>
        /// Each helper below follows the same order: member start, one value, member end.
        /// </summary>
        public void WriteMember(int key, int value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int key, long value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int key, ulong value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int key, bool value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int key, string value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int key, byte[] value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int key, DateTime value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        public void WriteMember(int key, TimeSpan value)
        {
            WriteStartMember(key);
            WriteValue(value);
            WriteEndMember();
        }

        /// <summary>
        /// Writes the strings as an array, or null for a null list.
        /// </summary>
        public void WriteMember(int key, List<string> values)
        {
            WriteStartMember(key);
            // A null list writes a null string value and an empty list writes an empty array, so
            // readers can tell them apart.
            if (values == null)
            {
                // The cast chooses the string overload; a bare null would be ambiguous between
                // string and byte[].
                WriteValue((string)null);
            }
            else
            {
                WriteStartArray();
                foreach (var value in values)
                {
                    WriteValue(value);
                }

                WriteEndArray();
            }

            WriteEndMember();
        }
    }
}
