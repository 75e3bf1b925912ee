/*
 * Wraps the PlayFab client API for the game through one shared instance. It logs in lazily, using
 * the player ID from PlayerCredentials as an anonymous custom ID. Concurrent login requests share
 * one TaskCompletionSource under _syncObject, and a successful login is reused until
 * _loginExpiration. Most network operations first await TryLoginAsync and report failure by
 * returning false, null or an empty list. Display names are cached in fields whose use depends on
 * _isCacheValid. Score uploads rotate daily and weekly statistics through three names each, while
 * reports, messages and activity posts go through GameClient with the PlayFabId obtained at login.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NorreTo;
using NorreTo.Diagnostics;
using MatchWords.Client;
using MatchWords.Model;
using MatchWords.Model.PlayFab;
using MatchWords.Model.Protocol;
using PlayFab;
using PlayFab.ClientModels;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// The private constructor leaves Instance as the only object, so login state and the name
    /// cache are shared by every caller.
    /// </summary>
    sealed class PlayFabClient
    {
        public static readonly PlayFabClient Instance = new PlayFabClient();

        #region Login state

        /// <summary>
        /// Guards _loginTaskCompletionSource, so the check-and-create step in TryLoginAsync and the
        /// clear-and-complete step in CompleteLoginAsync cannot interleave.
        /// </summary>
        readonly Object _syncObject = new Object();
        /// <summary>
        /// Non-null only while a login is running; every caller that arrives in that window gets
        /// this same task.
        /// </summary>
        TaskCompletionSource<bool> _loginTaskCompletionSource;
        /// <summary>
        /// UTC time until which a finished login is reused; MinValue makes the next TryLoginAsync
        /// start a new login.
        /// </summary>
        DateTime _loginExpiration;

        PlayFabClient()
        {
            _loginExpiration = DateTime.MinValue;
        }

        /// <summary>
        /// Returns a task that is true once a login succeeded. The cases are checked in order: a
        /// running login is joined; a still-valid session (before _loginExpiration and reported as
        /// logged in by the SDK) yields an already completed true task; otherwise a new login
        /// starts. Failed logins complete the task with false rather than with an exception.
        /// </summary>
        public Task<bool> TryLoginAsync()
        {
            Task<bool> task;

            lock (_syncObject)
            {
                if (_loginTaskCompletionSource != null)
                {
                    task = _loginTaskCompletionSource.Task;
                    Trace.Write(TraceId.PlayFab, "Login in-progress");
                }
                else if (DateTime.UtcNow < _loginExpiration && PlayFabClientAPI.IsClientLoggedIn())
                {
                    task = Task.FromResult(true);
                    Trace.Write(TraceId.PlayFab, "Already logged in");
                }
                else
                {
                    Trace.Write(TraceId.PlayFab, "Initiating login");
                    _loginTaskCompletionSource = new TaskCompletionSource<bool>();
                    task = _loginTaskCompletionSource.Task;
                    // Called inside the lock after the completion source is stored, so a caller
                    // arriving right afterwards sees a login in progress; the async void method
                    // runs synchronously up to its first await.
                    CompleteLoginAsync();
                }
            }

            return task;
        }

        /// <summary>
        /// Declared async void because its outcome flows through _loginTaskCompletionSource, not a
        /// returned task; exceptions from the login steps are caught so that the shared task is
        /// still completed.
        /// </summary>
        private async void CompleteLoginAsync()
        {
            bool success = false;

            Trace.Write(TraceId.PlayFab, "Login started");

            try
            {
                // Get the anonymous player ID.
                var credentials = await PlayerCredentials.GetCurrentAsync();
                // The game's own player ID becomes the PlayFab CustomId, so one device identity
                // always maps to the same PlayFab account, which CreateAccount creates on first
                // use.
                var playerId = credentials.PlayerId;

                // Configure the PlayFab client to connect to the correct title.
                PlayFabSettings.staticSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";

                // Attempt to anonymously log into PlayFab.
                var playFabResult = await PlayFabClientAPI.LoginWithCustomIDAsync(
                    new LoginWithCustomIDRequest
                    {
                        CustomId = playerId,
                        CreateAccount = true
                    });

                // Success needs both a null Error and a non-null Result; on any other response
                // PlayFabId and _loginExpiration keep their previous values and the task completes
                // with false.
                if (playFabResult.Error == null && playFabResult.Result != null)
                {
                    PlayFabId = playFabResult.Result.PlayFabId;
                    // Counted from this moment, so TryLoginAsync starts a new login eight hours
                    // later even if the SDK still reports a login.
                    _loginExpiration = DateTime.UtcNow + TimeSpan.FromHours(8); // sessions expire in 24 hours
                    success = true;
                }
                else
                {
                    // GenerateErrorReport supplies PlayFab's error text; the word error is used
                    // when the result or its Error is null.
                    Trace.Write(TraceId.PlayFab, "PlayFab login failed (" + (playFabResult?.Error?.GenerateErrorReport() ?? "error") + ")");
                }
            }
            catch (Exception ex)
            {
                // An exception clears the identity and expiry, so later calls cannot use a
                // PlayFabId from an earlier session.
                Trace.WriteException(TraceId.PlayFab, ex);
                PlayFabId = null;
                _loginExpiration = DateTime.MinValue;
            }
            finally
            {
                // Clearing the source and completing it under the same lock stops TryLoginAsync
                // from joining a login that has finished. Continuations of SetResult may run
                // inline while the lock is held.
                lock (_syncObject)
                {
                    Trace.Write(TraceId.PlayFab, string.Format("PlayFab Login: {0}", success));
                    var completionSource = _loginTaskCompletionSource;
                    _loginTaskCompletionSource = null;
                    completionSource.SetResult(success);
                }
            }
        }

        /// <summary>
        /// Resetting the cache flag and both name fields makes the next GetPlayerNameAsync fetch
        /// the profile again; the SDK's stored credentials are dropped last.
        /// </summary>
        public void Logout()
        {
            // The statistics will be refreshed.
            _isCacheValid = false;

            _playerName = null;
            _anonymousPlayerName = null;

            PlayFabClientAPI.ForgetAllCredentials();
        }

        #endregion Login state

        #region Player Name

        /// <summary>
        /// Runs the sends queued by QueuePlayerMessage in order.
        /// </summary>
        readonly AsyncJobQueue _jobQueue = new AsyncJobQueue();

        /// <summary>
        /// Set by a successful login and cleared when login throws; GameClient calls pass it as the
        /// local player's identity.
        /// </summary>
        public String PlayFabId;
        /// <summary>
        /// Display name from the profile or from TryUpdatePlayerNameAsync; null when the player has
        /// none.
        /// </summary>
        string _playerName;
        /// <summary>
        /// Name derived from the PlayFab ID when no display name exists; every path that sets
        /// _playerName nulls this field.
        /// </summary>
        string _anonymousPlayerName;
        /// <summary>
        /// When true, names are answered from the two fields above; when false, a profile request
        /// is made.
        /// </summary>
        bool _isCacheValid = false;

        /// <summary>
        /// Returns null if login fails or the profile request reports an error; the profile
        /// requested is the one for the PlayFabId stored at login.
        /// </summary>
        private async Task<PlayerProfileModel> GetPlayerProfileAsync()
        {
            PlayerProfileModel profile = null;

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.GetPlayerProfileAsync(
                    new GetPlayerProfileRequest
                    {
                        PlayFabId = PlayFabId
                    });

                if (playFabResult.Error == null && playFabResult.Result != null)
                {
                    profile = playFabResult.Result.PlayerProfile;
                }
            }

            return profile;
        }

        /// <summary>
        /// With a valid cache the result comes from memory; otherwise the profile is fetched and
        /// both name fields are refilled. A display name that is set wins. Without one, a name is
        /// derived from the profile's PlayerId and returned only when generateAnonymousName is
        /// true; otherwise null is returned. If the profile cannot be fetched, the cache stays
        /// invalid and null is returned, so the next call tries again.
        /// </summary>
        public async Task<String> GetPlayerNameAsync(bool generateAnonymousName = true)
        {
            // Note that if the title used when making the request is not configured to allow changing display names, Displayname returns null. 

            string displayName = null;

            if (_isCacheValid)
            {
                // NOTE The cached _displayName should never be blank. We check against empty strings just in case.

                if (!String.IsNullOrEmpty(_playerName))
                {
                    displayName = _playerName;
                }
                else if (generateAnonymousName)
                {
                    displayName = _anonymousPlayerName;
                }
                else
                {
                    // Callers that ask for no generated name get null when the player has never
                    // chosen one.
                    displayName = null;
                }
            }
            else
            {
                var profile = await GetPlayerProfileAsync();
                if (profile != null)
                {
                    if (!String.IsNullOrEmpty(profile.DisplayName))
                    {
                        _playerName = profile.DisplayName;
                        _anonymousPlayerName = null;
                        displayName = _playerName;
                    }
                    else
                    {
                        _playerName = null;
                        // Computed even when the caller did not ask for it, so a later call with
                        // generateAnonymousName true is answered from the cache.
                        _anonymousPlayerName = GenerateAnonymousPlayerName(profile.PlayerId);
                        if (generateAnonymousName)
                        {
                            displayName = _anonymousPlayerName;
                        }
                    }

                    // Ensure that the _playerName and _anonymousPlayerName values are
                    // visible on ARM processors with a weak memory model.
                    Thread.MemoryBarrier();
                    // Set after the barrier, so a thread that reads true also sees the name fields
                    // written above.
                    _isCacheValid = true;
                }
            }

            return displayName;
        }

        /// <summary>
        /// Blank or whitespace names, and names shorter than three characters, are rejected before
        /// any network call. Success requires the server to echo back exactly the requested name.
        /// The cache is then filled directly, so GetPlayerNameAsync returns the new name without a
        /// profile request.
        /// </summary>
        public async Task<bool> TryUpdatePlayerNameAsync(string name)
        {
            var success = false;

            if (String.IsNullOrWhiteSpace(name) || name.Length < 3)
            {
                // Disregard spaces and short names.
                return false;
            }

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.UpdateUserTitleDisplayNameAsync(
                    new UpdateUserTitleDisplayNameRequest
                    {
                        DisplayName = name
                    });

                success = playFabResult.Error == null && playFabResult.Result != null && playFabResult.Result.DisplayName == name;

                if (success)
                {
                    _anonymousPlayerName = null;
                    _playerName = name;
                    _isCacheValid = true;
                }
            }

            return success;
        }

        #endregion Player Name

        #region Statistics

        /// <summary>
        /// Returns null when login fails, and an empty dictionary when the request fails or returns
        /// no statistics, so callers can tell the two cases apart. Keys compare case-insensitively,
        /// so two statistic names that differ only by case would make Add throw.
        /// </summary>
        public async Task<Dictionary<string, StatisticValue>> GetPlayerStatisticsAsync()
        {
            Dictionary<string, StatisticValue> statistics = null;

            if (await TryLoginAsync())
            {
                statistics = new Dictionary<string, StatisticValue>(StringComparer.OrdinalIgnoreCase);

                var playFabResult = await PlayFabClientAPI.GetPlayerStatisticsAsync(
                    new GetPlayerStatisticsRequest
                    {
                        StatisticNames = null // retrieves all stats (the server seems to ignore this parameter, always returning all)
                    });

                if (playFabResult.Error == null && playFabResult.Result != null && playFabResult.Result.Statistics != null && playFabResult.Result.Statistics.Count > 0)
                {
                    foreach (var statistic in playFabResult?.Result?.Statistics)
                    {
                        statistics.Add(statistic.StatisticName, statistic);
                    }
                }
            }

            return statistics;
        }

        /// <summary>
        /// Daily and weekly scores reuse three statistic names each in rotation, so the name for a
        /// period is derived from that period's number.
        /// </summary>
        public string GetDailyStatisticName()
        {
            var challengeNumber = DailyChallengeSelector.GetChallengeNumberToday();
            return GetDailyStatisticName(challengeNumber);
        }

        public string GetYesterdayStatisticName()
        {
            var challengeNumber = DailyChallengeSelector.GetChallengeNumberYesterday();
            return GetDailyStatisticName(challengeNumber);
        }

        private string GetDailyStatisticName(int challengeNumber)
        {
            // Maps challenge numbers onto suffixes 0 to 2. For example, challenge 7 gives (7+2)%3
            // = 0, "DailyTotalScore_0", and challenge 8 gives 1, so consecutive days use different
            // names and a name recurs every third day.
            var statisticSequenceVersion = (challengeNumber + 2) % 3;

            return "DailyTotalScore_" + statisticSequenceVersion.ToString(CultureInfo.InvariantCulture);
        }

        public string GetWeeklyStatisticName()
        {
            return GetWeeklyStatisticName(DateTimeExtensions.GetGameWeekNumber());
        }

        /// <summary>
        /// Uses the week before the current game week; C# remainder keeps the sign, so a current
        /// week number of 0 yields "WeeklyScore_-1".
        /// </summary>
        public string GetPreviousWeeklyStatisticName()
        {
            return GetWeeklyStatisticName(DateTimeExtensions.GetGameWeekNumber() - 1);
        }

        private static string GetWeeklyStatisticName(int weekNumber)
        {
            // For example, week 10 gives 10 % 3 = 1, "WeeklyScore_1", and week 11 gives
            // "WeeklyScore_2".
            var statisticSequenceVersion = weekNumber % 3;

            return "WeeklyScore_" + statisticSequenceVersion.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns false at once when sync is disabled or login fails. Each positive value adds
        /// updates, all sent in one request. score goes to the current weekly name and, if a
        /// current league has not ended, also to the league's versioned statistic. totalScore goes
        /// to "TotalScore". dailyScore goes to the name for the given challenge number, which need
        /// not be today's. If no value is positive, the request is sent with an empty list.
        /// </summary>
        public async Task<bool> UpdateScoreAsync(int score, UInt64 totalScore, int dailyChallengeNumber, int dailyScore)
        {
            if (!Settings.Instance.IsSyncEnabled)
            {
                return false;
            }

            var success = false;

            if (await TryLoginAsync())
            {
                List<StatisticUpdate> statistics = new List<StatisticUpdate>();

                if (score > 0)
                {
                    string weeklyStatisticName = this.GetWeeklyStatisticName();
                    Trace.Write(TraceId.PlayFab, String.Format("WeeklyStatisticName: {0} Score: {1}", weeklyStatisticName, score));
                    statistics.Add(new StatisticUpdate { StatisticName = weeklyStatisticName, Value = score });
                }

                if (totalScore > 0)
                {
                    // The cast to int keeps only the low 32 bits in the default unchecked context,
                    // so a total above int.MaxValue is sent as a different value.
                    Trace.Write(TraceId.PlayFab, String.Format("TotalScore: {0}", (int)totalScore));
                    statistics.Add(new StatisticUpdate { StatisticName = "TotalScore", Value = (int)totalScore });
                }

                if (dailyScore > 0)
                {
                    string dailyName = GetDailyStatisticName(dailyChallengeNumber);
                    Trace.Write(TraceId.PlayFab, String.Format("DailyStatisticName: {0} DailyScore: {1}", dailyName, dailyScore));
                    statistics.Add(new StatisticUpdate { StatisticName = dailyName, Value = dailyScore });
                }

                // Scores count for **current** leagues only. They are not accepted for expired leagues.
                LeagueInfo leagueInfo;
                if (score > 0 && LeagueService.Instance.TryGetCurrentLeagueInfo(out leagueInfo))
                {
                    // The end time is inclusive: a score at exactly UtcEndTime still counts for
                    // the league.
                    if (DateTime.UtcNow <= leagueInfo.UtcEndTime)
                    {
                        Trace.Write(TraceId.PlayFab, String.Format("LeagueStatisticName: {0} LeagueStatisticVersion: {1} Score: {2}", leagueInfo.StatisticName, leagueInfo.StatisticVersion, score));
                        // Version ties the update to the league's statistic version rather than to
                        // whichever version is current on the server.
                        statistics.Add(new StatisticUpdate { StatisticName = leagueInfo.StatisticName, Version = (uint)leagueInfo.StatisticVersion, Value = score });
                    }
                    else
                    {
                        Trace.Write(TraceId.PlayFab, String.Format("Suppressing score for {0}", leagueInfo));
                    }
                }

                var playFabResult = await PlayFabClientAPI.UpdatePlayerStatisticsAsync(
                    new UpdatePlayerStatisticsRequest
                    {
                        Statistics = statistics
                    });

                // On success the league statistics cache is invalidated so later reads fetch the
                // new values; a failed request leaves the cache untouched.
                if (playFabResult.Error == null)
                {
                    LeagueService.Instance.InvalidateStatisticsCache();
                    success = true;
                }
            }

            return success;
        }

        #endregion Statistics

        #region Leaderboards

        // The parameters following statisticName should match for all overloads.
        // The default leaderboard characteristics should match for all overloads.
        public async Task<List<PlayerLeaderboardEntry>> GetLeaderboardAsync(string statisticName, int? version = null, int startPosition = 0, int maxResultsCount = 100)
        {
            // Starts as an empty list, so callers get an empty list rather than null when login or
            // the request fails.
            List<PlayerLeaderboardEntry> leaderboard = new List<PlayerLeaderboardEntry>();

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.GetLeaderboardAsync(
                    new GetLeaderboardRequest
                    {
                        StatisticName = statisticName,
                        Version = version,
                        StartPosition = startPosition,
                        MaxResultsCount = maxResultsCount
                    });

                if (playFabResult.Error == null)
                {
                    leaderboard = playFabResult.Result.Leaderboard;
                }
            }

            return leaderboard;
        }

        public async Task<List<PlayerLeaderboardEntry>> GetFriendsLeaderboardAsync(string statisticName, int? version = null)
        {
            // As in GetLeaderboardAsync, failures yield an empty list; this view is fixed to the
            // first 100 entries and includes Facebook and Steam friends.
            List<PlayerLeaderboardEntry> leaderboard = new List<PlayerLeaderboardEntry>();

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.GetFriendLeaderboardAsync(
                    new GetFriendLeaderboardRequest
                    {
                        StatisticName = statisticName,
                        Version = version,
                        StartPosition = 0,
                        MaxResultsCount = 100,
                        IncludeFacebookFriends = true,
                        IncludeSteamFriends = true
                    });

                if (playFabResult.Error == null)
                {
                    leaderboard = playFabResult.Result.Leaderboard;
                }
            }

            return leaderboard;
        }

        public async Task<List<PlayerLeaderboardEntry>> GetLeaderboardAroundPlayerAsync(string statisticName, int? version = null, int maxResultsCount = 10)
        {
            // As in GetLeaderboardAsync, failures yield an empty list; the entries are chosen
            // around the logged-in player's rank rather than from a start position.
            List<PlayerLeaderboardEntry> leaderboard = new List<PlayerLeaderboardEntry>();

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.GetLeaderboardAroundPlayerAsync(
                    new GetLeaderboardAroundPlayerRequest
                    {
                        StatisticName = statisticName,
                        Version = version,
                        MaxResultsCount = maxResultsCount
                    });

                if (playFabResult.Error == null)
                {
                    leaderboard = playFabResult.Result.Leaderboard;
                }
            }

            return leaderboard;
        }

        #endregion Leaderboards

        #region Friends

        /// <summary>
        /// True only when login succeeded and PlayFab reported no error.
        /// </summary>
        public async Task<bool> AddFriend(string playFabId)
        {
            var success = false;

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.AddFriendAsync(
                    new AddFriendRequest
                    {
                        FriendPlayFabId = playFabId
                    });

                if (playFabResult.Error == null)
                {
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Same success rule as AddFriend: login must succeed and the response must carry no error.
        /// </summary>
        public async Task<bool> RemoveFriend(string playFabId)
        {
            var success = false;

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.RemoveFriendAsync(
                    new RemoveFriendRequest
                    {
                        FriendPlayFabId = playFabId
                    });
                if (playFabResult.Error == null)
                {
                    success = true;
                }
            }

            return success;
        }

        #endregion Friends

        #region Moderation

        /// <summary>
        /// Attempts to report another player for inappropriate activity. Requires a logged-in local player.
        /// </summary>
        public async Task<bool> ReportPlayerAsync(string reportedPlayFabId, string reportedDisplayName, ModerationIssueType issueType)
        {
            // No explicit login step is needed: GetPlayerNameAsync logs in only when its cache is
            // invalid, and without a sender name nothing is reported. The report goes through
            // GameClient with PlayFabId as the reporter.
            var success = false;

            var senderName = await GetPlayerNameAsync(true);
            if (senderName != null)
            {
                var errorCode = await GameClient.Instance.TryReportPlayerAsync(PlayFabId, senderName, reportedPlayFabId, reportedDisplayName, issueType);
                // Only ErrorCode.Success counts; any other code yields false.
                success = errorCode == ErrorCode.Success;
            }

            return success;
        }

        #endregion Moderation

        #region Player Feed

        /// <summary>
        /// Reads all of the player's user data and passes it to PlayerFeed.GetFeed as key/value
        /// string pairs; returns null if login or the request fails.
        /// </summary>
        public async Task<PlayerFeed> GetPlayerFeed()
        {
            PlayerFeed playerFeed = null;

            if (await TryLoginAsync())
            {
                var playFabResult = await PlayFabClientAPI.GetUserDataAsync(
                    new GetUserDataRequest());

                if (playFabResult.Result != null && playFabResult.Error == null)
                {
                    playerFeed = PlayerFeed.GetFeed(EnumerateUserData(playFabResult.Result.Data));
                }
            }

            return playerFeed;
        }

        public async Task<bool> UpdatePlayerFeed(PlayerFeed feed)
        {
            bool response = false;

            if (await TryLoginAsync())
            {
                // Changed keys are written and feed.KeysToRemove are deleted in one request,
                // stored as private user data.
                var updateData = feed.GetUpdateData();

                var result = await PlayFabClientAPI.UpdateUserDataAsync(
                    new UpdateUserDataRequest
                    {
                        Data = updateData,
                        KeysToRemove = feed.KeysToRemove,
                        Permission = UserDataPermission.Private
                    });

                // Success is judged only by the presence of a Result.
                if (result != null)
                {
                    if (result.Result != null)
                    {
                        response = true;
                    }
                }
            }

            return response;
        }

        #endregion Player Feed

        #region Social

        /// <summary>
        /// Lazily flattens PlayFab records to their string values; a null record yields a null
        /// value for its key rather than skipping the key.
        /// </summary>
        static IEnumerable<KeyValuePair<string, string>> EnumerateUserData(Dictionary<string, UserDataRecord> userData)
        {
            foreach (var kvp in userData)
            {
                yield return new KeyValuePair<string, string>(kvp.Key, kvp.Value?.Value);
            }
        }

        /// <summary>
        /// Queues a message to another player.
        /// </summary>
        public async Task<bool> QueuePlayerMessage(string toPlayFabId, PlayerMessageId messageId)
        {
            // Queue the 'send' operation so that it completes in the correct order with respect to other pending 'send' operations.

            var task = new Task<bool>(state => SendPlayerMessage(toPlayFabId, messageId).ConfigureAwait(false).GetAwaiter().GetResult(), null);

            // The job created above blocks its thread on SendPlayerMessage through GetResult, so
            // the job ends only when the send has finished, and its bool is the send's result.
            return await _jobQueue.RunTaskAsync(task);
        }

        /// <summary>
        /// Sends a message directly to another player.
        /// </summary>
        public async Task<bool> SendPlayerMessage(string toPlayFabId, PlayerMessageId messageId)
        {
            var success = false;

            // As in ReportPlayerAsync, the sender name comes from the name cache or a profile
            // fetch, and no message is sent without one.
            var senderName = await GetPlayerNameAsync(true);
            if (senderName != null)
            {
                var errorCode = await GameClient.Instance.TrySendPlayerMessageAsync(PlayFabId, senderName, toPlayFabId, messageId);
                success = errorCode == ErrorCode.Success;
            }

            return success;
        }

        #endregion Social

        #region Activity

        /// <summary>
        /// Returns a default QueryActivityResult when login fails; otherwise returns whatever
        /// GameClient gives for this player's PlayFabId and the timestamp.
        /// </summary>
        public async Task<QueryActivityResult> TryQueryActivityAsync(long timestamp)
        {
            var result = new QueryActivityResult();

            if (await TryLoginAsync())
            {
                result = await GameClient.Instance.TryQueryActivityAsync(timestamp, PlayFabId);
            }

            return result;
        }

        /// <summary>
        /// Sends a message to the player's friends.
        /// </summary>
        public async Task<bool> PostPlayerActivity(ActivityMessageId messageId, int messageData)
        {
            // Traced before any check, so attempts that later fail are logged too.
            Trace.Write(TraceId.Network, FormattableString.Invariant($"{messageId}[{messageData}]"));

            var success = false;

            var senderName = await GetPlayerNameAsync(true);
            if (senderName != null)
            {
                // The message is stored in the local feed before the server call, so it stays
                // there even if posting fails.
                var message = new ActivityMessage()
                {
                    SenderId = PlayFabId,
                    SenderName = senderName,
                    MessageId = messageId,
                    MessageData = messageData
                };

                // save the message locally
                MasterFeed.Instance.PostMessage(message);

                // send the message to the server
                var errorCode = await GameClient.Instance.TryPostActivityAsync(PlayFabId, senderName, messageId, messageData);
                success = errorCode == ErrorCode.Success;
            }

            return success;
        }

        #endregion Activity

        /// <summary>
        /// Derives the name from the ID alone. The first two bytes of the MD5 hash of the UTF-8 ID
        /// are read as an unsigned 16-bit number in the machine's byte order, giving a suffix from
        /// 0 to 65535. The same ID therefore always maps to the same name on a given machine, and
        /// different players can share a name. A null or empty ID gives "Player0".
        /// </summary>
        internal static string GenerateAnonymousPlayerName(string playFabId)
        {
            if (string.IsNullOrEmpty(playFabId))
            {
                return "Player0";
            }

            byte[] hashcode;
            var suffix = string.Empty;
            using (var provider = MD5.Create())
            {
                hashcode = provider.ComputeHash(Encoding.UTF8.GetBytes(playFabId));
            }

            suffix = BitConverter.ToUInt16(hashcode, 0).ToString(CultureInfo.InvariantCulture);


            return "Player" + suffix;
        }
    }
}
