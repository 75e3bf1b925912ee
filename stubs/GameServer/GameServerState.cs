// Stand-in for the game's own server: players, progress, leagues, activity, player messages and reports, saved in a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using MatchWords.Model;
using MatchWords.Model.PlayFab;
using MatchWords.Model.Protocol;
using NorreTo.Cloud;
using NorreTo.Messaging;
using PlayFab.Service;

namespace GameServer
{
    public sealed record ModerationReport(string FromPlayFabId, string FromDisplayName, string RegardingPlayFabId, string RegardingDisplayName, ModerationIssueType IssueType);

    /// <summary>
    /// Answers each message from the state it keeps. Players are known by their access tokens and
    /// link codes; a message from a player is signed with the app secret and the player's proof
    /// key. High fives are written into the receiver's PlayFab data, and activity goes to the
    /// sender's PlayFab friends. The state is saved after each message it answers.
    /// </summary>
    public sealed class GameServerState
    {
        static readonly byte[] AppSecret = Encoding.UTF8.GetBytes("MatchWords");
        static readonly MessageSignerService Signers = new MessageSignerService();
        static readonly JsonSerializerOptions SaveOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { SaveGameFields } }
        };

        public int LeagueSize = 50;
        public int PromotionRank = 10;
        public int DemotionRank = 41;
        public TimeSpan LeaguePeriodLength = TimeSpan.FromDays(7);

        readonly object _sync = new object();
        readonly Dictionary<string, Player> _playersByAccessToken = new Dictionary<string, Player>();
        readonly Dictionary<ulong, Player> _playersByLinkCode = new Dictionary<ulong, Player>();
        readonly List<ActivityMessage> _activity = new List<ActivityMessage>();
        readonly List<ModerationReport> _reports = new List<ModerationReport>();
        int _leaguePeriod = 1;
        DateTime _leaguePeriodEnd;
        string _path;

        sealed class Player
        {
            public string UserId;
            public ulong LinkCode;
            public byte[] ProofKey;
            public StatisticsRecord.PlayerStatistics Statistics;
            public Dictionary<string, StatisticsRecord.DeviceStatistics> Devices = new Dictionary<string, StatisticsRecord.DeviceStatistics>();
        }

        /// <summary>
        /// The state as it is saved; each access token names its player by user id.
        /// </summary>
        sealed class Saved
        {
            public List<Player> Players;
            public Dictionary<string, string> AccessTokens;
            public List<ActivityMessage> Activity;
            public List<ModerationReport> Reports;
            public int LeaguePeriod;
            public DateTime LeaguePeriodEnd;
        }

        internal GameServerState()
        {
            _leaguePeriodEnd = DateTime.UtcNow + LeaguePeriodLength;
        }

        public IReadOnlyList<ModerationReport> Reports
        {
            get { lock (_sync) return _reports.ToList(); }
        }

        /// <summary>
        /// Loads the state saved in the folder, if any, and saves it there from then on.
        /// </summary>
        internal void Open(string folder)
        {
            lock (_sync)
            {
                _path = Path.Combine(folder, "GameServer.json");
                if (!File.Exists(_path))
                    return;
                var saved = JsonSerializer.Deserialize<Saved>(File.ReadAllText(_path), SaveOptions);
                foreach (var player in saved.Players)
                    _playersByLinkCode.Add(player.LinkCode, player);
                foreach (var token in saved.AccessTokens)
                    _playersByAccessToken.Add(token.Key, saved.Players.Single(p => p.UserId == token.Value));
                _activity.AddRange(saved.Activity);
                _reports.AddRange(saved.Reports);
                _leaguePeriod = saved.LeaguePeriod;
                _leaguePeriodEnd = saved.LeaguePeriodEnd;
            }
        }

        /// <summary>
        /// Closes the current league period and opens the next, as the schedule does when a period
        /// runs out.
        /// </summary>
        public void EndLeaguePeriod()
        {
            lock (_sync)
            {
                _leaguePeriod++;
                _leaguePeriodEnd = DateTime.UtcNow + LeaguePeriodLength;
                Save();
            }
        }

        void Save()
        {
            var saved = new Saved
            {
                Players = _playersByLinkCode.Values.ToList(),
                AccessTokens = _playersByAccessToken.ToDictionary(t => t.Key, t => t.Value.UserId),
                Activity = _activity,
                Reports = _reports,
                LeaguePeriod = _leaguePeriod,
                LeaguePeriodEnd = _leaguePeriodEnd
            };
            File.WriteAllText(_path, JsonSerializer.Serialize(saved, SaveOptions));
        }

        /// <summary>
        /// The game's records keep their values in fields, some of them internal or readonly, and
        /// are saved and loaded field by field.
        /// </summary>
        static void SaveGameFields(JsonTypeInfo type)
        {
            if (type.Kind != JsonTypeInfoKind.Object || type.Type.Assembly != typeof(ActivityMessage).Assembly)
                return;
            type.CreateObject = () => RuntimeHelpers.GetUninitializedObject(type.Type);
            type.Properties.Clear();
            foreach (var field in type.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var property = type.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                type.Properties.Add(property);
            }
        }

        internal byte[] Answer(string message, Stream request)
        {
            switch (message)
            {
            case "RequestSecurityToken":
                return Answer<RequestSecurityTokenRequest, RequestSecurityTokenResponse>(request, false, IssueToken);
            case "SyncProgress":
                return Answer<SyncProgressRequest, SyncProgressResponse>(request, true, SyncProgress);
            case "League":
                return Answer<LeagueRequest, LeagueResponse>(request, true, (player, rq, rs) =>
                {
                    rs.CurrentLeagueInfo = GetLeagueInfo(rq.LeagueId, _leaguePeriod);
                    rs.PreviousLeagueInfo = GetLeagueInfo(rq.LeagueId, _leaguePeriod - 1);
                });
            case "Moderation":
                return Answer<ModerationRequest, ModerationResponse>(request, true, (player, rq, rs) =>
                    _reports.Add(new ModerationReport(rq.FromPlayFabId, rq.FromDisplayName, rq.RegardingPlayFabId, rq.RegardingDisplayName, rq.IssueType)));
            case "PostActivity":
                return Answer<PostActivityRequest, PostActivityResponse>(request, true, (player, rq, rs) =>
                    _activity.Add(new ActivityMessage { SenderId = rq.FromPlayFabId, SenderName = rq.FromDisplayName, MessageId = rq.MessageId, MessageData = rq.MessageData, Timestamp = DateTime.UtcNow.Ticks }));
            case "QueryActivity":
                return Answer<QueryActivityRequest, QueryActivityResponse>(request, true, (player, rq, rs) =>
                {
                    try
                    {
                        var friends = PlayFabService.Instance.GetFriendIds(rq.PlayFabId);
                        rs.Messages = _activity.Where(m => m.Timestamp > rq.Timestamp && friends.Contains(m.SenderId)).ToList();
                    }
                    catch (PlayFabServiceException)
                    {
                        rs.ErrorCode = (int)ProtocolErrorCode.Fail;
                    }
                });
            case "SendPlayerMessage":
                return Answer<SendPlayerMessageRequest, SendPlayerMessageResponse>(request, true, (player, rq, rs) =>
                {
                    // One record under a new key, in the form the receiver's PlayerFeed merges.
                    var feed = JsonSerializer.Serialize(new { feed = new[] { new { fr = rq.FromPlayFabId, nm = rq.FromDisplayName, tx = (int)rq.MessageId, ts = DateTime.UtcNow.Ticks } } });
                    var data = new Dictionary<string, string> { ["@" + Guid.NewGuid().ToString("N")] = feed };
                    try
                    {
                        PlayFabService.Instance.UpdateUserData(rq.ToPlayFabId, data, null);
                    }
                    catch (PlayFabServiceException)
                    {
                        rs.ErrorCode = (int)ProtocolErrorCode.Fail;
                    }
                });
            default:
                throw new NotSupportedException(message);
            }
        }

        /// <summary>
        /// Reads the request, checks its signature with the key of the player its access token
        /// names, answers it, and writes the response signed with the same key.
        /// </summary>
        byte[] Answer<TRequest, TResponse>(Stream stream, bool requiresPlayer, Action<Player, TRequest, TResponse> answer)
            where TRequest : MessageBody, new()
            where TResponse : MessageBody, new()
        {
            var header = new RequestHeader();
            var request = new TRequest();
            var response = new TResponse();
            Player player = null;
            IMessageSignerFactory signers = null;
            MessageClient.ReadMessage(stream, header, request, () =>
            {
                lock (_sync)
                {
                    var accessToken = header.Authorization?.GetBytes();
                    if (accessToken != null)
                        _playersByAccessToken.TryGetValue(Convert.ToHexString(accessToken), out player);
                }
                signers = player != null ? Signers.Create(AppSecret, player.ProofKey) : Signers.Create(AppSecret);
                return signers.CreateInstance();
            });
            if (requiresPlayer && player == null)
                throw new UnauthorizedAccessException();

            lock (_sync)
            {
                while (DateTime.UtcNow >= _leaguePeriodEnd)
                    EndLeaguePeriod();
                answer(player, request, response);
                Save();
            }

            var output = new MemoryStream();
            using (var signer = signers.CreateInstance())
                MessageClient.WriteMessage(output, new ResponseHeader(), response, signer);
            return output.ToArray();
        }

        /// <summary>
        /// A link code moves the device to the player who owns it. Otherwise a device that proves
        /// it is a player, and names that player or none, gets a new token for that player, and any
        /// other device a new player.
        /// </summary>
        void IssueToken(Player player, RequestSecurityTokenRequest request, RequestSecurityTokenResponse response)
        {
            if (request.LinkCode != 0)
            {
                if (!_playersByLinkCode.TryGetValue(request.LinkCode, out player))
                {
                    response.ErrorCode = AuthorizationErrorCode.RegistrationNotFound;
                    return;
                }
            }
            else if (player == null || (request.UserId != null && player.UserId != request.UserId))
            {
                player = new Player { UserId = Guid.NewGuid().ToString("N"), ProofKey = RandomNumberGenerator.GetBytes(32) };
                do
                    player.LinkCode = (ulong)Random.Shared.NextInt64(1_000_000_000_000_000, 10_000_000_000_000_000);
                while (!_playersByLinkCode.TryAdd(player.LinkCode, player));
            }

            var accessToken = RandomNumberGenerator.GetBytes(32);
            _playersByAccessToken.Add(Convert.ToHexString(accessToken), player);
            response.AccessToken = accessToken;
            response.ProofKey = player.ProofKey;
            response.UserId = player.UserId;
            response.LinkCode = player.LinkCode;
        }

        /// <summary>
        /// Keeps the player's statistics that are furthest along (by total score, then level) and
        /// each device's latest counters, and returns them with the player's league.
        /// </summary>
        void SyncProgress(Player player, SyncProgressRequest request, SyncProgressResponse response)
        {
            var statistics = request.PlayerStatistics;
            var stored = player.Statistics;
            if (stored == null || statistics.TotalScore > stored.TotalScore || (statistics.TotalScore == stored.TotalScore && statistics.LevelNumber >= stored.LevelNumber))
                player.Statistics = statistics;

            var deviceKey = Convert.ToHexString(request.DeviceId ?? Array.Empty<byte>());
            if (!player.Devices.TryGetValue(deviceKey, out var device) || request.DeviceStatistics.SyncVersion >= device.SyncVersion)
                player.Devices[deviceKey] = device = request.DeviceStatistics;

            response.PlayerStatistics = player.Statistics;
            response.DeviceStatistics = device;
            response.CurrentLeagueInfo = GetLeagueInfo(player.Statistics.LeagueId, _leaguePeriod);
            response.PreviousLeagueInfo = GetLeagueInfo(player.Statistics.LeagueId, _leaguePeriod - 1);
        }

        /// <summary>
        /// Each league has its own PlayFab statistic, whose version is the period number; giving out
        /// the current period opens its version for writes.
        /// </summary>
        LeagueInfo GetLeagueInfo(int leagueId, int period)
        {
            if (period < 1)
                return null;
            var statisticName = "League_" + leagueId;
            if (period == _leaguePeriod)
                PlayFabService.Instance.SetStatisticVersion(statisticName, period);
            return new LeagueInfo
            {
                LeagueId = leagueId,
                LeaguePeriod = period,
                StatisticName = statisticName,
                StatisticVersion = period,
                UtcEndTime = _leaguePeriodEnd - (_leaguePeriod - period) * LeaguePeriodLength,
                LeagueSize = LeagueSize,
                PromotionRank = PromotionRank,
                DemotionRank = DemotionRank
            };
        }
    }
}
