namespace NorreTo.Dictionary
{
    using NorreTo.Serialization;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A collection of lists of non-negative integral values where each list is distinct and all values are stored in a compressed format.
    /// </summary>
    /// <remarks>
    /// This type has a finite number of entries that is between zero and <see cref="Int32.MaxValue"/>.
    /// </remarks>
    public sealed class CompressedList
    {
        /// <summary>
        /// The maximum number of encoded value bytes read from a stream.
        /// </summary>
        private const int MaxValueBytesLength = 10485760;

        /// <summary>
        /// The symbol table that all lists in the collection are encoded with.
        /// </summary>
        private SymbolTable _symbolTable;

        /// <summary>
        /// The symbol encoding that all lists in the collection are encoded with.
        /// </summary>
        private SymbolEncoding _encoding;

        /// <summary>
        /// The index of every encoded value. These values are sorted in ascending order.
        /// </summary>
        private uint[] _compressedValuesIndex;

        /// <summary>
        /// The buffer that contains all encoded values. No padding is added between values.
        /// </summary>
        private byte[] _compressedValues;

        /// <summary>
        /// Initializes a new instance of this type with the specified collection of values.
        /// </summary>
        internal CompressedList(SymbolTable symbolTable, uint[] indexes, byte[] compressedValues)
        {
            if (symbolTable == null)
            {
                throw new ArgumentNullException(nameof(symbolTable));
            }

            if (indexes == null)
            {
                throw new ArgumentNullException(nameof(indexes));
            }

            if (compressedValues == null)
            {
                throw new ArgumentNullException(nameof(compressedValues));
            }

            _symbolTable = symbolTable;
            _encoding = new SymbolEncoding(symbolTable);
            _compressedValuesIndex = indexes;
            _compressedValues = compressedValues;
        }

        /// <summary>
        /// Gets the number of values in this collection.
        /// </summary>
        public int Count
        {
            get => _compressedValuesIndex.Length;
        }

        /// <summary>
        /// Gets the value stored at the specified index in this collection.
        /// </summary>
        /// <param name="index">The index to read.</param>
        public IEnumerable<int> GetValueAt(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // Offsets are stored as uint but cast to int. This holds because the value buffer read
            // from a stream is capped at about 10 MB.
            var start = (int)_compressedValuesIndex[index];
            int end;
            // Each value's bytes run up to the next value's offset, and the last one runs to the
            // end of the buffer. For example, offsets [0, 3, 7] over a 10-byte buffer give lengths
            // 3, 4 and 3.
            if (index < _compressedValuesIndex.Length - 1)
            {
                end = (int)_compressedValuesIndex[index + 1];
            }
            else
            {
                end = _compressedValues.Length;
            }

            var length = end - start;

            var bytes = new byte[length];
            Buffer.BlockCopy(_compressedValues, start, bytes, 0, length);

            // The slice is whole bytes, so any trailing pad bits must decode without ending on an
            // incomplete symbol, or Decode throws.
            BitString bits = BitString.FromByteArray(bytes);
            return _encoding.Decode(bits);
        }

        /// <summary>
        /// Reads an instance of this type from the provided reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public static CompressedList ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            SymbolTable table = null;
            byte[] valueBytes = null;
            // The index length must be read before the index array, because the array is allocated
            // from it. More array entries than this length throw IndexOutOfRangeException.
            var valuesIndexLength = 0;
            uint[] valuesIndex = null;
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    if (reader.MemberKey == MemberKeys.SymbolTable)
                    {
                        table = SymbolTable.ReadFrom(reader);
                    }
                    else if (reader.MemberKey == MemberKeys.Values)
                    {
                        valueBytes = reader.ReadValueAsBytes(MaxValueBytesLength);
                    }
                    else if (reader.MemberKey == MemberKeys.ValuesIndexLength)
                    {
                        valuesIndexLength = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKeys.ValuesIndex)
                    {
                        // If ValuesIndex comes before ValuesIndexLength, the array has length
                        // zero.
                        valuesIndex = new uint[valuesIndexLength];
                        if (reader.ReadStartArray())
                        {
                            var i = 0;
                            while (reader.MoveToNextArrayValue())
                            {
                                valuesIndex[i] = reader.ReadValueAsUInt32();
                                i++;
                            }

                            reader.ReadEndArray();
                        }
                    }
                }

                reader.ReadEndObject();
            }

            return new CompressedList(table, valuesIndex, valueBytes);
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
            writer.WriteStartMember(MemberKeys.SymbolTable);
            _symbolTable.WriteTo(writer);
            writer.WriteEndMember();
            writer.WriteStartMember(MemberKeys.Values);
            writer.WriteValue(_compressedValues);
            writer.WriteEndMember();
            // The length is written before the array so ReadFrom can size its buffer first.
            writer.WriteMember(MemberKeys.ValuesIndexLength, _compressedValuesIndex.Length);
            writer.WriteStartMember(MemberKeys.ValuesIndex);
            writer.WriteArray(_compressedValuesIndex);
            writer.WriteEndMember();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Provides keys for members that are read and written to a stream.
        /// </summary>
        private static class MemberKeys
        {
            public const int SymbolTable = 0x00000001;
            public const int Values = 0x00000002;
            public const int ValuesIndexLength = 0x00000003;
            public const int ValuesIndex = 0x00000004;
        }
    }
}
