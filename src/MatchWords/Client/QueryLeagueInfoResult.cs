/*
 * League query result carrying an error code and both current and previous league info.
 */
using MatchWords.Model;
using MatchWords.Model.PlayFab;

namespace MatchWords.Client
{
    struct QueryLeagueInfoResult
    {
        public ErrorCode ErrorCode;
        public LeagueInfo CurrentLeagueInfo;
        public LeagueInfo PreviousLeagueInfo;
    }
}
