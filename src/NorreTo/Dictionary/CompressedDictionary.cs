namespace NorreTo.Dictionary
{
    using NorreTo.Serialization;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A collection of key to value mappings where unique keys and values are stored in a compressed format.
    /// </summary>
    /// <remarks>
    /// This type has a finite number of entries that is between zero and <see cref="Int32.MaxValue"/>.
    /// </remarks>
    public sealed class CompressedDictionary
    {
        /// <summary>
        /// The collection of unique keys.
        /// </summary>
        private CompressedSet _keys;

        /// <summary>
        /// The collection of values that correspond to each key.
        /// </summary>
        private CompressedList _values;

        /// <summary>
        /// Initializes a new instance of this type with the specified collection of keys and values.
        /// </summary>
        internal CompressedDictionary(CompressedSet keys, CompressedList values)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            _keys = keys;
            _values = values;
        }

        /// <summary>
        /// Gets the number of entries in this collection.
        /// </summary>
        public int Count => _keys.Count;

        /// <summary>
        /// Gets a value that indicates whether the specified key is contained in this collection.
        /// </summary>
        /// <param name="key">The key to locate.</param>
        public bool ContainsKey(IEnumerable<int> key)
        {
            return _keys.Contains(key);
        }

        /// <summary>
        /// Gets the key stored at the specified index in this collection.
        /// </summary>
        /// <param name="index">The index to read.</param>
        /// <returns>The key stored at the specified index.</returns>
        public IEnumerable<int> GetKeyAt(int index)
        {
            return _keys.GetWordAt(index);
        }

        /// <summary>
        /// Gets the value stored at the specified index in this collection.
        /// </summary>
        /// <param name="index">The index to read.</param>
        /// <returns>The value of the key-value pair at the specified index.</returns>
        public IEnumerable<int> GetValueAt(int index)
        {
            return _values.GetValueAt(index);
        }

        /// <summary>
        /// Reads an instance of this type from the provided reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public static CompressedDictionary ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // If either member is absent from the stream, the constructor call below throws
            // ArgumentNullException.
            CompressedSet keys = null;
            CompressedList values = null;
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    if (reader.MemberKey == MemberKeys.Keys)
                    {
                        keys = CompressedSet.ReadFrom(reader);
                    }
                    else if (reader.MemberKey == MemberKeys.Values)
                    {
                        values = CompressedList.ReadFrom(reader);
                    }
                }

                reader.ReadEndObject();
            }

            // This also runs when the start of the object was not read, in which case both parts
            // are null and construction throws.
            return new CompressedDictionary(keys, values);
        }

        /// <summary>
        /// Writes this instance to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartObject();
            // Each nested object is wrapped in its own member so the reader can dispatch on the
            // key before delegating to the nested ReadFrom.
            writer.WriteStartMember(MemberKeys.Keys);
            _keys.WriteTo(writer);
            writer.WriteEndMember();
            writer.WriteStartMember(MemberKeys.Values);
            _values.WriteTo(writer);
            writer.WriteEndMember();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Provides keys for members that are read and written to a stream.
        /// </summary>
        private static class MemberKeys
        {
            public const int Keys = 0x00000001;
            public const int Values = 0x00000002;
        }
    }
}
