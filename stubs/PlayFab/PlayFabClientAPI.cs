// Stand-in for the PlayFab client SDK: each call goes to the in-process PlayFabService as the signed-in player.
using System;
using System.Threading.Tasks;
using PlayFab.ClientModels;
using PlayFab.Service;

namespace PlayFab
{
    public class PlayFabApiSettings
    {
        public string TitleId;
    }

    public static class PlayFabSettings
    {
        public static readonly PlayFabApiSettings staticSettings = new PlayFabApiSettings();
    }

    public class PlayFabError
    {
        public string ErrorMessage;

        /// <summary>
        /// This stub returns only the message, while the SDK's report also lists the error details.
        /// </summary>
        public string GenerateErrorReport() => ErrorMessage;
    }

    public class PlayFabResult<T>
    {
        public PlayFabError Error;
        public T Result;
    }

    public static class PlayFabClientAPI
    {
        static volatile string _playFabId;

        static PlayFabService Service => PlayFabService.Instance;

        public static bool IsClientLoggedIn() => _playFabId != null;

        public static void ForgetAllCredentials() => _playFabId = null;

        public static Task<PlayFabResult<LoginResult>> LoginWithCustomIDAsync(LoginWithCustomIDRequest request)
            => Call(_ =>
            {
                if (string.IsNullOrEmpty(PlayFabSettings.staticSettings.TitleId))
                    throw new PlayFabServiceException("InvalidTitleId", "TitleId must be set before login");
                var result = Service.LoginWithCustomId(request.CustomId, request.CreateAccount == true);
                _playFabId = result.PlayFabId;
                return result;
            }, requiresLogin: false);

        public static Task<PlayFabResult<GetPlayerProfileResult>> GetPlayerProfileAsync(GetPlayerProfileRequest request)
            => Call(id => new GetPlayerProfileResult { PlayerProfile = Service.GetPlayerProfile(request.PlayFabId ?? id) });

        public static Task<PlayFabResult<UpdateUserTitleDisplayNameResult>> UpdateUserTitleDisplayNameAsync(UpdateUserTitleDisplayNameRequest request)
            => Call(id => new UpdateUserTitleDisplayNameResult { DisplayName = Service.UpdateDisplayName(id, request.DisplayName) });

        public static Task<PlayFabResult<GetPlayerStatisticsResult>> GetPlayerStatisticsAsync(GetPlayerStatisticsRequest request)
            => Call(id => new GetPlayerStatisticsResult { Statistics = Service.GetPlayerStatistics(id, request.StatisticNames) });

        public static Task<PlayFabResult<UpdatePlayerStatisticsResult>> UpdatePlayerStatisticsAsync(UpdatePlayerStatisticsRequest request)
            => Call(id => { Service.UpdatePlayerStatistics(id, request.Statistics); return new UpdatePlayerStatisticsResult(); });

        public static Task<PlayFabResult<GetLeaderboardResult>> GetLeaderboardAsync(GetLeaderboardRequest request)
            => Call(id => new GetLeaderboardResult { Leaderboard = Service.GetLeaderboard(null, request.StatisticName, request.Version, request.StartPosition, request.MaxResultsCount ?? 10) });

        public static Task<PlayFabResult<GetLeaderboardResult>> GetFriendLeaderboardAsync(GetFriendLeaderboardRequest request)
            => Call(id => new GetLeaderboardResult { Leaderboard = Service.GetLeaderboard(id, request.StatisticName, request.Version, request.StartPosition, request.MaxResultsCount ?? 10) });

        public static Task<PlayFabResult<GetLeaderboardAroundPlayerResult>> GetLeaderboardAroundPlayerAsync(GetLeaderboardAroundPlayerRequest request)
            => Call(id => new GetLeaderboardAroundPlayerResult { Leaderboard = Service.GetLeaderboardAroundPlayer(id, request.StatisticName, request.Version, request.MaxResultsCount ?? 10) });

        public static Task<PlayFabResult<AddFriendResult>> AddFriendAsync(AddFriendRequest request)
            => Call(id => { Service.AddFriend(id, request.FriendPlayFabId); return new AddFriendResult(); });

        public static Task<PlayFabResult<RemoveFriendResult>> RemoveFriendAsync(RemoveFriendRequest request)
            => Call(id => { Service.RemoveFriend(id, request.FriendPlayFabId); return new RemoveFriendResult(); });

        public static Task<PlayFabResult<GetUserDataResult>> GetUserDataAsync(GetUserDataRequest request)
            => Call(id => new GetUserDataResult { Data = Service.GetUserData(id) });

        public static Task<PlayFabResult<UpdateUserDataResult>> UpdateUserDataAsync(UpdateUserDataRequest request)
            => Call(id => { Service.UpdateUserData(id, request.Data, request.KeysToRemove); return new UpdateUserDataResult(); });

        /// <summary>
        /// Runs the call off the caller's thread, as a request over the network would, and turns a
        /// refusal of the service into an error result.
        /// </summary>
        static Task<PlayFabResult<T>> Call<T>(Func<string, T> call, bool requiresLogin = true)
        {
            return Task.Run(() =>
            {
                try
                {
                    var playFabId = _playFabId;
                    if (requiresLogin && playFabId == null)
                        throw new PlayFabServiceException("NotAuthenticated", "Must be logged in to call this method");
                    return new PlayFabResult<T> { Result = call(playFabId) };
                }
                catch (PlayFabServiceException x)
                {
                    return new PlayFabResult<T> { Error = new PlayFabError { ErrorMessage = x.Error + ": " + x.Message } };
                }
            });
        }
    }
}
