/*
 * Picks up to four distinct letters of the card's word and places them in shuffled corner slots. A
 * word matches when it contains every letter still in a slot. Each time another card is collected,
 * the first filled slot is emptied, and the card completes once every slot is empty.
 */
using System;
using System.Collections.Generic;
using NorreTo.PlatformServices;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// "CORNER CARD": collected by a word containing every corner letter, two to four letters of
    /// its word. Each move that collects another card removes a corner letter, and removing the
    /// last one collects it.
    /// </summary>
    public sealed class MatchCornersCard : Card
    {
        public MatchCornersCard(int id)
            : base(id)
        {
        }

        public override CardType CardType => CardType.MatchCorners;

        protected override bool IsMatch(string word)
        {
            foreach (var corner in Corners)
            {
                // Emptied slots are skipped, so a word needs only the corners still left; with
                // every slot empty, any word matches.
                if (corner != null && !word.Contains(corner))
                {
                    return false;
                }
            }

            return true;
        }

        protected override void OnWordSet(RandomSequenceGenerator random)
        {
            var letters = new List<char>();
            foreach (var letter in Word)
            {
                if (!letters.Contains(letter))
                {
                    letters.Add(letter);
                }
            }

            random.Shuffle(letters);
            // For a word with three distinct letters the bounds are 2 and Min(4, 3) + 1 = 4. The
            // loop's letters.Count check caps the count when the word has fewer distinct letters
            // than that.
            var count = random.Next(2, Math.Min(4, letters.Count) + 1);

            var corners = new[] { 0, 1, 2, 3 };
            random.Shuffle(corners);

            for (int i = 0; i < count && i < letters.Count; i++)
            {
                Corners[corners[i]] = letters[i].ToString();
            }
        }

        protected override bool OnOtherCardCollected()
        {
            // Slots empty in index order, so the order in which letters disappear follows where
            // the shuffle placed them.
            var index = Array.FindIndex(Corners, corner => corner != null);
            if (index >= 0)
            {
                Corners[index] = null;
            }

            return Array.TrueForAll(Corners, corner => corner == null);
        }

        protected override bool WillCompleteOnOtherCardCollected()
        {
            // Exactly one filled slot left means the next collection empties the last one.
            return Array.FindAll(Corners, corner => corner != null).Length == 1;
        }
    }
}
