// Stand-in for the PlayFab client SDK's request and result models: only the members the game uses.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest { public string CustomId; public bool? CreateAccount; }
    public class LoginResult { public string PlayFabId; }

    public class GetPlayerProfileRequest { public string PlayFabId; }
    public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }
    public class PlayerProfileModel { public string PlayerId; public string DisplayName; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

    public class GetPlayerStatisticsRequest { public List<string> StatisticNames; }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }
    public class StatisticValue { public string StatisticName; public int Value; }

    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }
    public class StatisticUpdate { public string StatisticName; public uint? Version; public int Value; }

    public class GetLeaderboardRequest { public string StatisticName; public int? Version; public int StartPosition; public int? MaxResultsCount; }
    public class GetFriendLeaderboardRequest { public string StatisticName; public int? Version; public int StartPosition; public int? MaxResultsCount; public bool? IncludeFacebookFriends; public bool? IncludeSteamFriends; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public int? Version; public int? MaxResultsCount; }
    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class PlayerLeaderboardEntry { public string PlayFabId; public string DisplayName; public int Position; public int StatValue; }

    public class AddFriendRequest { public string FriendPlayFabId; }
    public class AddFriendResult { }
    public class RemoveFriendRequest { public string FriendPlayFabId; }
    public class RemoveFriendResult { }

    /// <summary>
    /// Only Private exists here; the SDK's enum also has Public.
    /// </summary>
    public enum UserDataPermission { Private }
    public class GetUserDataRequest { }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; public List<string> KeysToRemove; public UserDataPermission? Permission; }
    public class UpdateUserDataResult { }
}
