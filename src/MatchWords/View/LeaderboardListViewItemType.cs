/*
 * Leaderboard row kinds; Default is zero, and the zone kinds follow implicitly.
 */
namespace MatchWords.View
{
    enum LeaderboardListViewItemType
    {
        Default,
        PromotionZone,
        DemotionZone,
        BoardZone
    }
}
