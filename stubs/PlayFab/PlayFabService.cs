// Stand-in for the PlayFab service: players, names, statistics with versions, friends and user data, saved in a folder; leaderboards computed from them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;

namespace PlayFab.Service
{
    public sealed class PlayFabServiceException : Exception
    {
        public PlayFabServiceException(string error, string message) : base(message)
        {
            Error = error;
        }

        public string Error { get; }
    }

    /// <summary>
    /// One title's state for this process, shared by the client SDK and the game's server. Once
    /// given a folder, it is saved there whenever it changes.
    /// </summary>
    public sealed class PlayFabService
    {
        public static readonly PlayFabService Instance = new PlayFabService();

        /// <summary>
        /// Statistics whose submitted values add up; every other statistic keeps the last value.
        /// </summary>
        static readonly string[] SumStatisticPrefixes = { "WeeklyScore_", "League_" };
        const int MinDisplayNameLength = 3;
        const int MaxDisplayNameLength = 25;

        readonly object _sync = new object();
        readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        readonly Dictionary<string, string> _playFabIdsByCustomId = new Dictionary<string, string>();
        readonly Dictionary<string, int> _statisticVersions = new Dictionary<string, int>();
        long _submissionCount;
        string _path;

        sealed class Player
        {
            public string PlayFabId;
            public string DisplayName;
            public readonly HashSet<string> Friends = new HashSet<string>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
            public readonly Dictionary<(string Name, int Version), (int Value, long Order)> Statistics = new Dictionary<(string, int), (int, long)>();
        }

        /// <summary>
        /// The state as it is saved; a player's statistics are listed, each with its version.
        /// </summary>
        sealed record Saved(List<SavedPlayer> Players, Dictionary<string, string> PlayFabIdsByCustomId, Dictionary<string, int> StatisticVersions, long SubmissionCount);
        sealed record SavedPlayer(string PlayFabId, string DisplayName, HashSet<string> Friends, Dictionary<string, string> Data, List<SavedStatistic> Statistics);
        sealed record SavedStatistic(string Name, int Version, int Value, long Order);

        /// <summary>
        /// Loads the state saved in the folder, if any, and saves it there from then on.
        /// </summary>
        public void Open(string folder)
        {
            lock (_sync)
            {
                _path = Path.Combine(folder, "PlayFab.json");
                if (!File.Exists(_path))
                    return;
                var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(_path));
                foreach (var savedPlayer in saved.Players)
                {
                    var player = new Player { PlayFabId = savedPlayer.PlayFabId, DisplayName = savedPlayer.DisplayName };
                    player.Friends.UnionWith(savedPlayer.Friends);
                    foreach (var item in savedPlayer.Data)
                        player.Data.Add(item.Key, item.Value);
                    foreach (var statistic in savedPlayer.Statistics)
                        player.Statistics.Add((statistic.Name, statistic.Version), (statistic.Value, statistic.Order));
                    _players.Add(player.PlayFabId, player);
                }
                foreach (var item in saved.PlayFabIdsByCustomId)
                    _playFabIdsByCustomId.Add(item.Key, item.Value);
                foreach (var item in saved.StatisticVersions)
                    _statisticVersions.Add(item.Key, item.Value);
                _submissionCount = saved.SubmissionCount;
            }
        }

        public LoginResult LoginWithCustomId(string customId, bool createAccount)
        {
            if (string.IsNullOrEmpty(customId))
                throw new PlayFabServiceException("InvalidParams", "CustomId is required");
            lock (_sync)
            {
                // The result carries only the PlayFab ID in this stub, for a found or a new
                // account alike. PlayFab's LoginResult also brings a session ticket and
                // NewlyCreated, which stay unset here.
                if (_playFabIdsByCustomId.TryGetValue(customId, out var playFabId))
                    return new LoginResult { PlayFabId = playFabId };
                if (!createAccount)
                    throw new PlayFabServiceException("AccountNotFound", "User not found");
                var player = new Player { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
                _players.Add(player.PlayFabId, player);
                _playFabIdsByCustomId.Add(customId, player.PlayFabId);
                Save();
                return new LoginResult { PlayFabId = player.PlayFabId };
            }
        }

        public PlayerProfileModel GetPlayerProfile(string playFabId)
        {
            lock (_sync)
            {
                var player = GetPlayer(playFabId);
                // Only PlayerId and DisplayName are filled here. The other fields of PlayFab's
                // profile model stay unset.
                return new PlayerProfileModel { PlayerId = player.PlayFabId, DisplayName = player.DisplayName };
            }
        }

        /// <summary>
        /// A display name has 3 to 25 characters and belongs to one player only.
        /// </summary>
        public string UpdateDisplayName(string playFabId, string displayName)
        {
            if (displayName == null || displayName.Length < MinDisplayNameLength || displayName.Length > MaxDisplayNameLength)
                throw new PlayFabServiceException("InvalidParams", "DisplayName must be between 3 and 25 characters");
            lock (_sync)
            {
                var player = GetPlayer(playFabId);
                if (_players.Values.Any(p => p != player && string.Equals(p.DisplayName, displayName, StringComparison.OrdinalIgnoreCase)))
                    throw new PlayFabServiceException("NameNotAvailable", "Name not available");
                player.DisplayName = displayName;
                Save();
                return displayName;
            }
        }

        public List<StatisticValue> GetPlayerStatistics(string playFabId, List<string> statisticNames)
        {
            lock (_sync)
            {
                // Entries carry only the name and value in this stub. StatisticValue.Version,
                // which PlayFab fills, stays unset.
                return GetPlayer(playFabId).Statistics
                    .Where(s => s.Key.Version == GetVersion(s.Key.Name) && (statisticNames == null || statisticNames.Contains(s.Key.Name)))
                    .Select(s => new StatisticValue { StatisticName = s.Key.Name, Value = s.Value.Value })
                    .ToList();
            }
        }

        /// <summary>
        /// Writes go to the statistic's current version; naming any other version refuses the
        /// whole update.
        /// </summary>
        public void UpdatePlayerStatistics(string playFabId, List<StatisticUpdate> updates)
        {
            lock (_sync)
            {
                var player = GetPlayer(playFabId);
                if (updates.Any(u => u.Version != null && u.Version != (uint)GetVersion(u.StatisticName)))
                    throw new PlayFabServiceException("StatisticVersionClosedForWrites", "Statistic version closed for writes");
                foreach (var update in updates)
                {
                    var key = (update.StatisticName, GetVersion(update.StatisticName));
                    var value = update.Value;
                    // This stub picks summing by name prefix. PlayFab takes the aggregation method
                    // (Last, Min, Max or Sum) from the statistic's definition in the title.
                    if (player.Statistics.TryGetValue(key, out var old) && SumStatisticPrefixes.Any(p => update.StatisticName.StartsWith(p, StringComparison.Ordinal)))
                        value += old.Value;
                    player.Statistics[key] = (value, ++_submissionCount);
                }
                Save();
            }
        }

        /// <summary>
        /// The ranked board of a statistic version, among all players or, given a player, among that
        /// player and their friends. Higher values rank first; equal values in the order reached.
        /// </summary>
        public List<PlayerLeaderboardEntry> GetLeaderboard(string friendsOfPlayFabId, string statisticName, int? version, int startPosition, int maxResultsCount)
        {
            lock (_sync)
            {
                // This stub sets no cap on maxResultsCount. PlayFab returns at most 100 entries
                // per call.
                return Rank(friendsOfPlayFabId, statisticName, version).Skip(startPosition).Take(maxResultsCount).ToList();
            }
        }

        /// <summary>
        /// Up to maxResultsCount entries with the player among them; none when the player has no
        /// value for that version.
        /// </summary>
        public List<PlayerLeaderboardEntry> GetLeaderboardAroundPlayer(string playFabId, string statisticName, int? version, int maxResultsCount)
        {
            lock (_sync)
            {
                var board = Rank(null, statisticName, version);
                var index = board.FindIndex(e => e.PlayFabId == playFabId);
                if (index < 0)
                    return new List<PlayerLeaderboardEntry>();
                var start = Math.Max(0, Math.Min(index - (maxResultsCount - 1) / 2, board.Count - maxResultsCount));
                return board.Skip(start).Take(maxResultsCount).ToList();
            }
        }

        public void AddFriend(string playFabId, string friendPlayFabId)
        {
            lock (_sync)
            {
                var player = GetPlayer(playFabId);
                if (friendPlayFabId == playFabId)
                    throw new PlayFabServiceException("InvalidParams", "A player cannot befriend themselves");
                if (!player.Friends.Add(GetPlayer(friendPlayFabId).PlayFabId))
                    throw new PlayFabServiceException("UsersAlreadyFriends", "Users already friends");
                Save();
            }
        }

        public void RemoveFriend(string playFabId, string friendPlayFabId)
        {
            lock (_sync)
            {
                if (!GetPlayer(playFabId).Friends.Remove(friendPlayFabId ?? string.Empty))
                    throw new PlayFabServiceException("AccountNotFound", "Friend not found");
                Save();
            }
        }

        public List<string> GetFriendIds(string playFabId)
        {
            lock (_sync)
            {
                return GetPlayer(playFabId).Friends.ToList();
            }
        }

        public Dictionary<string, UserDataRecord> GetUserData(string playFabId)
        {
            lock (_sync)
            {
                // Records carry only Value in this stub. LastUpdated and Permission, which PlayFab
                // sets on each record, stay unset.
                return GetPlayer(playFabId).Data.ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value });
            }
        }

        /// <summary>
        /// Sets the given keys and removes the others named; a null value removes its key too. All
        /// data is private to its player.
        /// </summary>
        public void UpdateUserData(string playFabId, Dictionary<string, string> data, List<string> keysToRemove)
        {
            lock (_sync)
            {
                var player = GetPlayer(playFabId);
                foreach (var key in keysToRemove ?? new List<string>())
                    player.Data.Remove(key);
                foreach (var item in data ?? new Dictionary<string, string>())
                {
                    if (item.Value == null)
                        player.Data.Remove(item.Key);
                    else
                        player.Data[item.Key] = item.Value;
                }
                Save();
            }
        }

        /// <summary>
        /// Opens a new version of a statistic, as the title's reset schedule does; later writes and
        /// boards without a version use it.
        /// </summary>
        public void SetStatisticVersion(string statisticName, int version)
        {
            lock (_sync)
            {
                _statisticVersions[statisticName] = version;
                Save();
            }
        }

        /// <summary>
        /// Until it is given a folder, the state is kept in memory only.
        /// </summary>
        void Save()
        {
            if (_path == null)
                return;
            var saved = new Saved(
                _players.Values.Select(p => new SavedPlayer(p.PlayFabId, p.DisplayName, p.Friends, p.Data,
                    p.Statistics.Select(s => new SavedStatistic(s.Key.Name, s.Key.Version, s.Value.Value, s.Value.Order)).ToList())).ToList(),
                _playFabIdsByCustomId, _statisticVersions, _submissionCount);
            File.WriteAllText(_path, JsonSerializer.Serialize(saved));
        }

        int GetVersion(string statisticName)
            => _statisticVersions.TryGetValue(statisticName ?? string.Empty, out var version) ? version : 0;

        Player GetPlayer(string playFabId)
        {
            if (playFabId == null || !_players.TryGetValue(playFabId, out var player))
                throw new PlayFabServiceException("AccountNotFound", "User not found");
            return player;
        }

        List<PlayerLeaderboardEntry> Rank(string friendsOfPlayFabId, string statisticName, int? version)
        {
            var key = (statisticName, version ?? GetVersion(statisticName));
            IEnumerable<Player> players = _players.Values;
            if (friendsOfPlayFabId != null)
            {
                var self = GetPlayer(friendsOfPlayFabId);
                players = players.Where(p => p == self || self.Friends.Contains(p.PlayFabId));
            }
            return players
                .Where(p => p.Statistics.ContainsKey(key))
                .OrderByDescending(p => p.Statistics[key].Value)
                .ThenBy(p => p.Statistics[key].Order)
                .Select((p, i) => new PlayerLeaderboardEntry { PlayFabId = p.PlayFabId, DisplayName = p.DisplayName, Position = i, StatValue = p.Statistics[key].Value })
                .ToList();
        }
    }
}
