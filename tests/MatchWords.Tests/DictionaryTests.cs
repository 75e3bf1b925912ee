/*
 * Tests the dictionary's compressed word set and its bit strings. CreateSet encodes each test word
 * as 5-bit letter codes, packs them into byte keys and groups the keys by byte length into
 * ByteWordLists. It then builds a CompressedSet with a SymbolTable over the same codes. The main
 * test writes that set through the portable binary writer, reads it back, and checks lookups,
 * indexes and word recovery on the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorreTo.Dictionary;
using NorreTo.Serialization.PortableBinary;
using Xunit;

namespace MatchWords.Tests
{
    public class DictionaryTests
    {
        /// <summary>
        /// The test expects GetWordAt(i) to give Words[i], so this order must match the set's
        /// order: shorter keys first, then ascending key bytes. With A coded as 00000, that keeps
        /// the three-letter words alphabetical.
        /// </summary>
        static readonly string[] Words = { "ACT", "ATE", "BIG", "BIN", "BOG", "CAT", "EAT", "GIN", "ION", "NIB", "TEA", "BEAT", "BINGO" };

        /// <summary>
        /// Builds the set with a 5-bit code per letter, A = 00000: list i holds the words whose key
        /// takes i + 1 bytes, sorted as unsigned bytes, with the empty lists for unused sizes.
        /// </summary>
        static CompressedSet CreateSet()
        {
            var codes = new Dictionary<int, BitString>();
            for (var letter = 'A'; letter <= 'Z'; letter++)
            {
                // letter - 'A' gives A 0 through Z 25, which all fit in 5 bits.
                codes[letter] = Bits(letter - 'A', 5);
            }

            var keys = Words.Select(word =>
            {
                var key = new BitString();
                foreach (var letter in word)
                {
                    key.Append(codes[letter]);
                }

                return key.ToByteArray();
            }).ToList();
            var lists = new List<ByteWordList>();
            // Starting at 1 and running up to the longest key gives every byte length a list, even
            // an empty one, so a list's position is always its length minus one.
            for (var length = 1; length <= keys.Max(key => key.Length); length++)
            {
                // Keys are compared as unsigned bytes through SequenceCompareTo, then concatenated
                // into one array of fixed-width entries per length.
                var bytes = keys.Where(key => key.Length == length).OrderBy(key => key, Comparer<byte[]>.Create((a, b) => ((ReadOnlySpan<byte>)a).SequenceCompareTo(b))).SelectMany(key => key).ToArray();
                lists.Add(new ByteWordList(length, bytes));
            }

            return new CompressedSet(SymbolTable.Create(codes), lists);
        }

        static BitString Bits(int value, int count)
        {
            var bits = new BitString(count);
            // Bits go most significant first: Bits(2, 5) appends 0, 0, 0, 1, 0.
            for (var bit = count - 1; bit >= 0; bit--)
            {
                bits.Append((byte)((value >> bit) & 1));
            }

            return bits;
        }

        static IEnumerable<int> Symbols(string word) => word.Select(letter => (int)letter);

        [Fact]
        public void CompressedSetReadBackFindsWordsAndTheirIndexes()
        {
            var stream = new MemoryStream();
            CreateSet().WriteTo(new PortableBinaryObjectWriter(stream));
            // The stream must be rewound to the start, or the reader would begin at the end of
            // what was written.
            stream.Position = 0;
            var set = CompressedSet.ReadFrom(new PortableBinaryObjectReader(stream));

            Assert.Equal(Words.Length, set.Count);
            Assert.True(set.Contains(Symbols("CAT")));
            Assert.True(set.Contains(Symbols("BINGO")));
            Assert.False(set.Contains(Symbols("TAC")));
            Assert.False(set.Contains(Symbols("BINGOS")));
            Assert.False(set.Contains(Symbols("Cat")));
            Assert.Equal(5, set.IndexOf(Symbols("CAT")));
            Assert.Equal(12, set.IndexOf(Symbols("BINGO")));
            Assert.Equal(-1, set.IndexOf(Symbols("BEG")));
            // Lowercase letters have no codes in the table, so they are simply not found: Contains
            // gives false and IndexOf gives -1, with no exception.
            Assert.Equal(-1, set.IndexOf(Symbols("Cat")));
            for (var index = 0; index < Words.Length; index++)
            {
                Assert.Equal(Words[index], new string(set.GetWordAt(index).Select(symbol => (char)symbol).ToArray()));
            }

            // Only an index at or past Count throws; every index below it gives back a word.
            Assert.Throws<ArgumentOutOfRangeException>(() => set.GetWordAt(Words.Length));
        }

        [Fact]
        public void BitStringAppendedBitByBitStopsAtItsStorage()
        {
            var bits = Bits(0, 8);
            // Bits(0, 8) fills a BitString created for 8 bits, so a ninth bit overflows and the
            // content stays unchanged.
            Assert.Throws<OverflowException>(() => bits.Append(0));
            Assert.Equal("00000000", bits.ToString());
        }
    }
}
