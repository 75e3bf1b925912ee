/*
 * Records the words already used, each with its match count and score. A dictionary gives lookup
 * by word, and a parallel list keeps the order in which words were added for enumeration and
 * Count. Add and Clear update both collections so they stay in step.
 */
using System.Collections;
using System.Collections.Generic;

namespace MatchWords.ViewModel
{
    internal sealed class UsedWordSet :
        IEnumerable<string>
    {
        private struct UsedWordProperties
        {
            internal int MatchCount;
            internal int Score;
        }

        /// <summary>
        /// Uses the default string comparer, so lookups are case-sensitive.
        /// </summary>
        private Dictionary<string, UsedWordProperties> _matchCountDictionary;
        private List<string> _wordList;

        public UsedWordSet()
        {
            _matchCountDictionary = new Dictionary<string, UsedWordProperties>();
            _wordList = new List<string>();
        }

        public int Count => _wordList.Count;

        public IEnumerator<string> GetEnumerator()
            => _wordList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => _wordList.GetEnumerator();

        internal void Add(string word, int matchCount, int score)
        {
            // Dictionary.Add throws on a duplicate word before the list is touched, so the two
            // collections stay in step.
            _matchCountDictionary.Add(word, new UsedWordProperties { MatchCount = matchCount, Score = score });
            _wordList.Add(word);
        }

        internal bool Contains(string word)
            => _matchCountDictionary.ContainsKey(word);

        /// <summary>
        /// An unknown word gives 0 for both values and returns false.
        /// </summary>
        internal bool TryGetProperties(string word, out int matchCount, out int score)
        {
            UsedWordProperties wordProperties;

            var existed = _matchCountDictionary.TryGetValue(word, out wordProperties);
            if (existed)
            {
                matchCount = wordProperties.MatchCount;
                score = wordProperties.Score;
                return existed;
            }

            matchCount = 0;
            score = 0;
            return existed;
        }

        internal void Clear()
        {
            _matchCountDictionary.Clear();
            _wordList.Clear();
        }
    }
}
