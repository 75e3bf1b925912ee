/*
 * Player message kinds with explicit numeric values, zero being Delete.
 */
namespace MatchWords.Model.PlayFab
{
    enum PlayerMessageId
    {
        Delete = 0,
        HighFive = 1,
        HighFiveBack = 2
    }
}
