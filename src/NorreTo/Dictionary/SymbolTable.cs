namespace NorreTo.Dictionary
{
    using NorreTo.Serialization;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A collection of unique positive integral values that are each associated with a bit string.
    /// </summary>
    internal sealed class SymbolTable
    {
        /// <summary>
        /// The maximum number of bytes read for a single encoded symbol.
        /// </summary>
        private const int MaxSymbolBytesLength = 128;

        /// <summary>
        /// The encoding table of bit sequences keyed by value.
        /// </summary>
        private Dictionary<int, BitString> _encodingDictionary;

        /// <summary>
        /// The decoding tree of symbol values accessed via encoded bits.
        /// </summary>
        private SymbolNode _decodingTree;

        /// <summary>
        /// Initializes a new instance of this type with the specified encode and decode structures.
        /// </summary>
        private SymbolTable(Dictionary<int, BitString> encodingDictionary, SymbolNode decodingTree)
        {
            if (encodingDictionary == null)
            {
                throw new ArgumentNullException(nameof(encodingDictionary));
            }

            if (decodingTree == null)
            {
                throw new ArgumentNullException(nameof(decodingTree));
            }

            _encodingDictionary = encodingDictionary;
            _decodingTree = decodingTree;
        }

        /// <summary>
        /// Creates and initializes a new instance with the specified encoding.
        /// </summary>
        /// <param name="encodingDictionary">The table to use to encode symbols as bit sequences.</param>
        internal static SymbolTable Create(Dictionary<int, BitString> encodingDictionary)
        {
            if (encodingDictionary == null)
            {
                throw new ArgumentNullException(nameof(encodingDictionary));
            }

            // Populate a decoding tree.
            var root = new SymbolNode();
            // Each code is walked bit by bit from the root, with true going right and false going
            // left, and the symbol is placed at the node where the code ends.
            foreach (var pair in encodingDictionary)
            {
                var current = root;
                foreach (var bit in pair.Value.EnumerateBits())
                {
                    if (bit == true)
                    {
                        if (current.RightChild == null)
                        {
                            current.RightChild = new SymbolNode();
                        }

                        current = current.RightChild;
                    }
                    else
                    {
                        if (current.LeftChild == null)
                        {
                            current.LeftChild = new SymbolNode();
                        }

                        current = current.LeftChild;
                    }
                }

                // Reaching a node that already has children, or a leaf that already holds a symbol
                // via a duplicate path, is not detected by the leaf check alone. A code that is a
                // prefix of another throws here only when the longer code was added first.
                if (!current.IsLeaf)
                {
                    // The node should be empty when we reach the end of an encoded string.
                    throw new Exception();
                }

                current.Value = pair.Key;
            }

            return new SymbolTable(encodingDictionary, root);
        }

        /// <summary>
        /// Encodes the specified symbol values into a stream of bits and writes it to the specified bit string buffer.
        /// </summary>
        /// <param name="symbols">The values to encode.</param>
        /// <param name="buffer">The buffer to store the encoded values. This buffer is cleared and reset to length zero.</param>
        internal void Encode(IEnumerable<int> symbols, BitString buffer)
        {
            if (symbols == null)
            {
                throw new ArgumentNullException(nameof(symbols));
            }

            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // The buffer is cleared first, so any earlier contents are discarded rather than
            // appended to.
            buffer.Clear();

            foreach (var value in symbols)
            {
                BitString encodedValue;
                if (!_encodingDictionary.TryGetValue(value, out encodedValue))
                {
                    throw new ArgumentException(String.Format("Symbol not found. ({0})", value));
                }

                buffer.Append(encodedValue);
            }
        }

        /// <summary>
        /// Decodes the provided encoded symbol values into a sequence of integral values.
        /// </summary>
        /// <param name="encoded">The encoded bits.</param>
        /// <returns>A sequence of decoded symbol values.</returns>
        internal IEnumerable<int> Decode(BitString encoded)
        {
            if (encoded == null)
            {
                yield break;
            }

            var current = _decodingTree;
            foreach (var bit in encoded.EnumerateBits())
            {
                if (bit == true)
                {
                    // A bit path that leaves the tree makes current null, and the IsLeaf access
                    // then throws NullReferenceException.
                    current = current.RightChild;
                }
                else
                {
                    current = current.LeftChild;
                }

                if (current.IsLeaf)
                {
                    var result = current.Value;
                    // Decoding restarts at the root after each symbol, because no code is a prefix
                    // of another.
                    current = _decodingTree;
                    yield return result;
                }
            }

            // Leftover bits that stop partway through a code throw. Because this method is an
            // iterator, the exception surfaces only when enumeration reaches the end.
            if (current != _decodingTree)
            {
                // Something's wrong, not all symbols were decoded to empty leaves.
                throw new Exception();
            }
        }

        /// <summary>
        /// Reads an instance of this type from the provided reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public static SymbolTable ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var dictionary = new Dictionary<int, BitString>();
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    if (reader.MemberKey == MemberKeys.SymbolArray)
                    {
                        if (reader.ReadStartArray())
                        {
                            while (reader.MoveToNextArrayValue())
                            {
                                var key = reader.ReadValueAsInt32();
                                // The array alternates key and code pairs. A key with no following
                                // code is dropped.
                                if (reader.MoveToNextArrayValue())
                                {
                                    var bytes = reader.ReadValueAsBytes(MaxSymbolBytesLength);
                                    // A repeated key overwrites the earlier code.
                                    dictionary[key] = BitString.FromByteArray(bytes);
                                }
                            }

                            reader.ReadEndArray();
                        }
                    }
                }

                reader.ReadEndObject();
            }

            return SymbolTable.Create(dictionary);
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
            writer.WriteStartMember(MemberKeys.SymbolArray);
            writer.WriteStartArray();
            foreach (var pair in _encodingDictionary)
            {
                writer.WriteValue(pair.Key);
                writer.WriteValue(pair.Value.ToByteArray());
            }

            writer.WriteEndArray();
            writer.WriteEndMember();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Provides keys for members that are read and written to a stream.
        /// </summary>
        private static class MemberKeys
        {
            public const int SymbolArray = 0x00000001;
        }

        /// <summary>
        /// A symbol value contained in a decoding tree.
        /// </summary>
        private sealed class SymbolNode
        {
            /// <summary>
            /// The left child of this node or <c>null</c>.
            /// </summary>
            public SymbolNode LeftChild;

            /// <summary>
            /// The right child of this node or <c>null</c>.
            /// </summary>
            public SymbolNode RightChild;

            /// <summary>
            /// The value stored in this node.
            /// </summary>
            public int Value;

            /// <summary>
            /// Gets a value that indicates whether this node is a leaf (has no children).
            /// </summary>
            public bool IsLeaf => LeftChild == null && RightChild == null;
        }
    }
}
