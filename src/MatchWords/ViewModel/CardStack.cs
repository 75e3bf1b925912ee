/*
 * Holds one pile of cards in a list, bottom first, with the last entry as the visible top card.
 * CardGame adds to the top when dealing, spreading or restoring, and removes completed cards by
 * reference.
 */
using System;
using System.Collections.Generic;

using MatchWords.View;

namespace MatchWords.ViewModel
{
    public sealed class CardStack
    {
        readonly List<Card> _cards;

        readonly int Id;

        internal CardStackView View;

        public CardStack (int id)
        {
            Id = id;
            _cards = new List<Card> ();
        }

        public bool IsEmpty
        {
            get
            {
                return _cards.Count == 0;
            }
        }

        /// <summary>
        /// Returns null for an empty stack, and callers check for null before using the card.
        /// </summary>
        public Card TopCard
        {
            get
            {
                if (_cards.Count == 0)
                {
                    return null;
                }

                return _cards[_cards.Count - 1];
            }
        }

        public int Count
        {
            get
            {
                return _cards.Count;
            }
        }

        public Card GetAt (int index)
        {
            return _cards[index];
        }

        public void Add (Card card)
        {
            _cards.Add (card);
        }

        /// <summary>
        /// Returns false for a null card or one not in this stack. The card can be removed from any
        /// position, not only the top.
        /// </summary>
        public bool Remove (Card card)
        {
            var removed = false;

            if (card != null)
            {
                removed = _cards.Remove (card);
            }

            return removed;
        }

        public override string ToString ()
        {
            return FormattableString.Invariant ($"Stack: {Id} Count: {Count} TopCard: {TopCard?.Word}");
        }
    }
}
