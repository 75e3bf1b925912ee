namespace NorreTo.Dictionary
{
    using NorreTo.Serialization;
    using System;

    /// <summary>
    /// An immutable collection of binary words each with the same length.
    /// </summary>
    /// <remarks>
    /// This type has a finite number of entries that is between zero and <see cref="Int32.MaxValue"/>.
    /// </remarks>
    internal sealed class ByteWordList
    {
        /// <summary>
        /// The maximum number of word bytes read from a stream.
        /// </summary>
        private const int MaxWordBytesLength = 0x40000000;

        /// <summary>
        /// The length of each word in the collection.
        /// </summary>
        private int _wordLength;

        /// <summary>
        /// A buffer containing the list of bytes that make up all words in the collection without any padding between words. The length
        /// of this buffer must be an integer multiple of the word length. Words must be ordered lexicographically interpreting each
        /// byte as unsigned integer values.
        /// </summary>
        private byte[] _wordBytes;

        /// <summary>
        /// The number of words in this instance.
        /// </summary>
        private int _wordCount;

        /// <summary>
        /// Initializes a new instance of this type that stores words of the specified length with the specified collection of bytes.
        /// </summary>
        /// <param name="wordLength">The length of each individual word in the collection.</param>
        /// <param name="bytes">A buffer containing the list of bytes that make up all words in the collection without any padding between words.</param>
        public ByteWordList(int wordLength, byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            // Integer division floors the count, so a buffer with a partial trailing word gives a
            // product smaller than its length and is rejected below. For example, 10 bytes with
            // word length 3 gives a count of 3 and 9 != 10.
            _wordCount = bytes.Length / wordLength;
            if ((_wordCount * wordLength) != bytes.Length)
            {
                throw new ArgumentException("Word byte count must be an integer multiple of the word length.");
            }

            _wordLength = wordLength;
            _wordBytes = bytes;
        }

        /// <summary>
        /// Gets the number of words in this collection.
        /// </summary>
        public int Count => _wordCount;

        /// <summary>
        /// Gets a copy of the word at the specified index stored in this instance.
        /// </summary>
        /// <param name="index">The index of the word to return.</param>
        public byte[] GetAt(int index)
        {
            if (index < 0 || index >= _wordCount)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            // The start offset is index times word length, so with a word length of 4, index 2
            // begins at byte 8.
            var start = index * _wordLength;
            var word = new byte[_wordLength];
            // The word is copied so callers cannot alter the shared buffer through the returned
            // array.
            Array.Copy(_wordBytes, start, word, 0, word.Length);
            return word;
        }

        /// <summary>
        /// Gets a value that indicates whether the specified word is contained in this instance.
        /// </summary>
        /// <param name="word">The word to find.</param>
        /// <returns><c>true</c> if the word is contained in this instance; otherwise, <c>false</c>.</returns>
        public bool Contains(byte[] word)
        {
            return IndexOf(word) >= 0;
        }

        /// <summary>
        /// Gets the index of the specified word contained in this instance.
        /// </summary>
        /// <param name="word">The word to find.</param>
        /// <returns>The index of the word if found; otherwise, -1.</returns>
        public int IndexOf(byte[] word)
        {
            var result = -1;
            // An empty list skips the search and returns -1.
            if (_wordCount > 0)
            {
                var minIndex = 0;
                var maxIndex = _wordCount - 1;

                while (minIndex <= maxIndex)
                {
                    // The search relies on the words being sorted as unsigned bytes. A buffer out
                    // of that order can miss words that are present.
                    var index = (minIndex + maxIndex) / 2;
                    // A positive comparison means the sought word sorts after the midpoint word,
                    // so the search continues in the upper half.
                    var compare = Compare(word, index);
                    if (compare == 0)
                    {
                        result = index;
                        break;
                    }
                    else if (compare > 0)
                    {
                        minIndex = index + 1;
                    }
                    else
                    {
                        maxIndex = index - 1;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Compares the specified word to the word at the specified index.
        /// </summary>
        /// <param name="word">The word to compare.</param>
        /// <param name="index">The index of the word to compare.</param>
        /// <returns>A negative value if the specified word comes before the stored word. A positive value if it comes after the stored word. Zero if the words are the same.</returns>
        private int Compare(byte[] word, int index)
        {
            // An empty word never enters the loop, so it compares as less than every stored word
            // and is never found.
            var result = -1;

            var compareStart = index * _wordLength;
            // Only the sought word's length is compared, so callers must pass words of exactly
            // this list's word length. A longer word reads past the stored word.
            for (int offset = 0; offset < word.Length; offset++)
            {
                result = word[offset].CompareTo(_wordBytes[compareStart + offset]);
                if (result != 0)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads an instance of this type from the provided reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public static ByteWordList ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            ByteWordList result = null;
            if (reader.ReadStartObject())
            {
                // -1 marks a word length that was never read, and the list is built only when both
                // members are present. Otherwise the result is null.
                var wordLength = -1;
                byte[] wordBytes = null;
                while (reader.ReadNextMemberKey())
                {
                    if (reader.MemberKey == MemberKeys.WordLength)
                    {
                        wordLength = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKeys.WordBytes)
                    {
                        // The byte count read is capped at MaxWordBytesLength.
                        wordBytes = reader.ReadValueAsBytes(MaxWordBytesLength);
                    }
                }

                if (wordLength != -1 && wordBytes != null)
                {
                    result = new ByteWordList(wordLength, wordBytes);
                }

                // The end of the object is consumed even when no list is built, which keeps the
                // reader positioned for the next member.
                reader.ReadEndObject();
            }

            return result;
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
            // Member keys identify each field in the stream. Changing their values makes
            // previously written data unreadable.
            writer.WriteMember(MemberKeys.WordLength, _wordLength);
            writer.WriteMember(MemberKeys.WordBytes, _wordBytes);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Provides keys for members that are read and written to a stream.
        /// </summary>
        private static class MemberKeys
        {
            public const int WordLength = 0x00000001;
            public const int WordBytes = 0x00000002;
        }
    }
}
