namespace NorreTo.Dictionary
{
    using NorreTo.Serialization;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A collection of lists of non-negative integral values where each list is distinct and all lists are stored in a compressed format.
    /// </summary>
    /// <remarks>
    /// This type has a finite number of entries that is between zero and <see cref="Int32.MaxValue"/>.
    /// </remarks>
    public sealed class CompressedSet
    {
        /// <summary>
        /// The maximum length of any word in this collection.
        /// </summary>
        private const int MaxWordLength = 10;

        /// <summary>
        /// The initial bit capacity of a buffer used to encode a word.
        /// </summary>
        private const int EncodedWordCapacity = 127;

        /// <summary>
        /// The symbol table that all words in the collection are encoded with.
        /// </summary>
        private SymbolTable _symbolTable;

        /// <summary>
        /// The symbol encoding that all words in the collection are encoded with.
        /// </summary>
        private SymbolEncoding _encoding;

        /// <summary>
        /// The collection of encoded words.
        /// </summary>
        private List<ByteWordList> _wordLists;

        /// <summary>
        /// The number of words stored in this instance.
        /// </summary>
        private int _wordCount;

        /// <summary>
        /// Initializes a new instance of this type with the specified collection of words.
        /// </summary>
        internal CompressedSet(SymbolTable symbolTable, List<ByteWordList> wordLists)
        {
            if (symbolTable == null)
            {
                throw new ArgumentNullException(nameof(symbolTable));
            }

            if (wordLists == null)
            {
                throw new ArgumentNullException(nameof(wordLists));
            }

            _symbolTable = symbolTable;
            _encoding = new SymbolEncoding(symbolTable);
            _wordLists = wordLists;

            var count = 0;
            if (wordLists != null)
            {
                foreach (var list in wordLists)
                {
                    // The null check on wordLists above always passes here. Null lists inside it
                    // count as zero words.
                    count += list?.Count ?? 0;
                }
            }

            _wordCount = count;
        }

        /// <summary>
        /// Gets the number of words in this collection.
        /// </summary>
        public int Count => _wordCount;

        /// <summary>
        /// Gets the word stored at the specified index.
        /// </summary>
        /// <param name="index">The index of the word to return.</param>
        public IEnumerable<int> GetWordAt(int index)
        {
            if (index < 0 || index >= _wordCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            byte[] bytes = null;
            int localIndex = index;
            // Global indexes run through the lists in order. For example, lists of 5 and 3 words
            // map index 6 to local index 1 of the second list.
            foreach (var list in _wordLists)
            {
                if (localIndex >= list.Count)
                {
                    localIndex -= list.Count;
                    continue;
                }

                // Found the list the index resolves to.
                bytes = list.GetAt(localIndex);
                break;
            }

            if (bytes == null)
            {
                // This is reached only if null entries in the list make the total count exceed the
                // reachable words.
                return null;
            }

            BitString bits = BitString.FromByteArray(bytes);
            return _encoding.Decode(bits);
        }

        /// <summary>
        /// Gets a value that indicates whether the specified word is contained in this collection.
        /// </summary>
        /// <param name="word">The word to locate.</param>
        public bool Contains(IEnumerable<int> word)
        {
            // The buffer is created at 127 bits, roughly matching the maximum word length.
            var encodedWord = new BitString(EncodedWordCapacity);
            try
            {
                _encoding.EncodeTo(word, ref encodedWord);
            }
            catch (ArgumentException)
            {
                // A value with no code in the symbol table is in no word of this collection.
                return false;
            }

            var byteWord = encodedWord.ToByteArray();

            // Lists are selected by encoded byte length, so list i holds words whose encoding
            // takes i+1 bytes. A word encoding to 0 bytes is never found.
            var index = byteWord.Length - 1;
            if (index < 0 || index >= _wordLists.Count)
            {
                return false;
            }

            return _wordLists[index].Contains(byteWord);
        }

        /// <summary>
        /// Gets the index of the specified word contained in this instance.
        /// </summary>
        /// <param name="word">The word to find.</param>
        /// <returns>The index of the word if found; otherwise, -1.</returns>
        public int IndexOf(IEnumerable<int> word)
        {
            var result = -1;

            var encodedWord = new BitString(EncodedWordCapacity);
            try
            {
                _encoding.EncodeTo(word, ref encodedWord);
            }
            catch (ArgumentException)
            {
                // A value with no code in the symbol table is in no word of this collection.
                return result;
            }

            var byteWord = encodedWord.ToByteArray();

            var listIndex = byteWord.Length - 1;
            if (listIndex >= 0 && listIndex < _wordLists.Count)
            {
                var indexOffset = 0;
                // Adding up the counts of all shorter lists turns the local index into the same
                // global index that GetWordAt uses.
                for (int offset = 0; offset < listIndex; offset++)
                {
                    indexOffset += _wordLists[offset].Count;
                }

                var wordList = _wordLists[listIndex];
                var localIndex = wordList.IndexOf(byteWord);
                if (localIndex >= 0)
                {
                    result = indexOffset + localIndex;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads an instance of this type from the provided reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public static CompressedSet ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            SymbolTable table = null;
            // Lists keep their stream order, and that position is what ties each list to an
            // encoded byte length in Contains and IndexOf.
            var arrays = new List<ByteWordList>();
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    if (reader.MemberKey == MemberKeys.SymbolTable)
                    {
                        table = SymbolTable.ReadFrom(reader);
                    }
                    else if (reader.MemberKey == MemberKeys.WordArrays)
                    {
                        if (reader.ReadStartArray())
                        {
                            while (reader.MoveToNextArrayValue())
                            {
                                arrays.Add(ByteWordList.ReadFrom(reader));
                            }

                            reader.ReadEndArray();
                        }
                    }
                }

                reader.ReadEndObject();
            }

            return new CompressedSet(table, arrays);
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
            writer.WriteStartMember(MemberKeys.WordArrays);
            writer.WriteStartArray();
            foreach (var array in _wordLists)
            {
                array.WriteTo(writer);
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
            public const int SymbolTable = 0x00000001;
            public const int WordArrays = 0x00000002;
        }
    }
}
