/*
 * Card kinds numbered from one, so default(CardType) matches no member.
 */
namespace MatchWords.ViewModel
{
    public enum CardType
    {
        MatchLength = 1,
        MatchExact = 2,
        MatchAll = 3,
        MatchCorners = 4,
        MatchSequence = 5,
        MatchFirstAndLast = 6
    }

}
