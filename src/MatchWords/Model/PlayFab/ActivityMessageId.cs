namespace MatchWords.Model.PlayFab
{
    /// <summary>
    /// Activity message kinds; GenericMessage0 is the default, and the kinds start at 1.
    /// </summary>
    enum ActivityMessageId
    {
        GenericMessage0 = 0,
        ScoreMilestone = 1,
        DailyLeaderboard = 2,
        HighFive = 3,
        HighFiveBack = 4
    }
}
