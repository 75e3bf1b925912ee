/*
 * Loads the word dictionary asset once into a CompressedSet and answers membership, index and
 * index-to-word lookups against it. Initialize must run before any lookup, since _all stays null
 * until then.
 */
using System.Collections.Generic;
using NorreTo.Dictionary;
using NorreTo.Serialization.PortableBinary;
using MatchWords.View;

namespace MatchWords.ViewModel
{
    internal class WordLists
    {
        public static readonly WordLists Instance = new WordLists();

        CompressedSet _all;

        private WordLists()
        {
        }

        public void Initialize(GameMain game)
        {
            // Later calls keep the set already loaded and skip reading the asset.
            if (_all == null)
            {
                using (var stream = game.Assets.OpenContentStream(@"Data/dictionary.pbon"))
                {
                    var reader = new PortableBinaryObjectReader(stream);
                    _all = CompressedSet.ReadFrom(reader);
                }
            }
        }

        public bool IsValidWord(string word)
        {
            // Each UTF-16 char becomes one int, so a character outside the Basic Multilingual
            // Plane is passed as two surrogate values.
            return _all.Contains(GetCodePointEnumerator(word));
        }

        internal int IndexOf(string word)
        {
            return _all.IndexOf(GetCodePointEnumerator(word));
        }

        public string GetWordAt(int index)
        {
            return GetStringFromCodePoints(_all.GetWordAt(index));
        }

        static IEnumerable<int> GetCodePointEnumerator(string word)
        {
            using (var stream = word.GetEnumerator())
            {
                while (stream.MoveNext())
                {
                    yield return stream.Current;
                }
            }
        }

        static string GetStringFromCodePoints(IEnumerable<int> codepoints)
        {
            var builder = PooledStringBuilder.Acquire(true);
            foreach (var codepoint in codepoints)
            {
                // Reverses GetCodePointEnumerator by narrowing each int back to one char.
                builder.Append((char)codepoint);
            }
            return builder.ToString();
        }
    }
}
