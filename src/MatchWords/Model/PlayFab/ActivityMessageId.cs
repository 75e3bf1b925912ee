namespace MatchWords.Model.PlayFab
{
    /// <summary>
    /// Activity message kinds; the numbering starts at 1, not 0.
    /// </summary>
    enum ActivityMessageId
    {
        ScoreMilestone = 1,
        DailyLeaderboard = 2,
        HighFive = 3,
        HighFiveBack = 4
    }
}
