/*
 * Maps each CardType to its card class and passes the id on unchanged; a type with no case here
 * throws ArgumentOutOfRangeException, so each new card type needs its own case.
 */
using System;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Creates the card class for each card type.
    /// </summary>
    public static class CardFactory
    {
        public static Card Create(CardType type, int id)
        {
            switch (type)
            {
                case CardType.MatchLength:
                    return new MatchLengthCard(id);
                case CardType.MatchExact:
                    return new MatchExactCard(id);
                case CardType.MatchAll:
                    return new MatchAllCard(id);
                case CardType.MatchCorners:
                    return new MatchCornersCard(id);
                case CardType.MatchSequence:
                    return new MatchSequenceCard(id);
                case CardType.MatchFirstAndLast:
                    return new MatchFirstAndLastCard(id);
                default:
                    // Also reached by undefined enum values, such as an arbitrary number cast to
                    // CardType.
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}
