/*
 * Choices from a leaderboard profile menu; Cancel is zero, others follow.
 */
namespace MatchWords.View
{
    public enum LeaderboardProfileMenuResult
    {
        Cancel,
        AddFriend,
        RemoveFriend,
        Report,
        HighFive
    }
}
