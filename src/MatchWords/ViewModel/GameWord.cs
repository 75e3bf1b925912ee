/*
 * Holds one candidate word and the scoring state the game writes into its public fields, and
 * defines the order in which words are sorted for display.
 */
using System;

namespace MatchWords.ViewModel
{
    internal sealed class GameWord : IComparable<GameWord>
    {
        private readonly string _word;

        public int MatchCount;
        public int Score;
        public bool IsBingo;
        public bool IsExtra;

        public GameWord(string word)
        {
            if (word == null) throw new ArgumentNullException(nameof(word));

            _word = word;
        }

        /// <summary>
        /// Order: bingo words still scoring 0 come first, then higher score, then longer word, then
        /// case-insensitive alphabetical order. For example, "CART" and "CAT" both scoring 5 sort
        /// as CART, CAT.
        /// </summary>
        public int CompareTo(GameWord other)
        {
            int compare;

            var sortsLeft = IsBingo && (Score == 0);
            var otherSortsLeft = other.IsBingo && (other.Score == 0);

            if (sortsLeft != otherSortsLeft)
            {
                compare = sortsLeft ? -1 : +1;
            }
            else if (Score != other.Score)
            {
                compare = Score > other.Score ? -1 : +1;
            }
            else if (_word.Length != other._word.Length)
            {
                compare = _word.Length > other._word.Length ? -1 : +1;
            }
            else
            {
                compare = StringComparer.InvariantCultureIgnoreCase.Compare(_word, other._word);
            }

            return compare;
        }

        public override string ToString()
            => _word;
    }
}
