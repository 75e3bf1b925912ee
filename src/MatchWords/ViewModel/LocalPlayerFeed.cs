using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchWords.Model.PlayFab;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// The local player's own news: once a game day, the player's place on yesterday's coffee
    /// break leaderboard; a place in the top three also queues its reward.
    /// </summary>
    internal sealed class LocalPlayerFeed
    {
        public static readonly LocalPlayerFeed Instance = new LocalPlayerFeed();

        readonly object _syncObject = new object();
        bool _isUpdateTriggered;

        LocalPlayerFeed()
        {
        }

        /// <summary>
        /// Set on a new game day, so the next update looks up yesterday's place again.
        /// </summary>
        public void SetUpdateTrigger(bool isTriggered)
        {
            lock (_syncObject)
            {
                _isUpdateTriggered = isTriggered;
            }
        }

        public async Task<List<ActivityMessage>> GetMessages()
        {
            var messages = new List<ActivityMessage>();
            var today = DailyChallengeSelector.GetChallengeNumberToday();

            // Settings.LocalFeedTimestamp holds the challenge number of the day the last lookup
            // was made, so a day's lookup is repeated only when triggered or after a failure.
            lock (_syncObject)
            {
                if (!_isUpdateTriggered && Settings.Instance.LocalFeedTimestamp == today)
                {
                    return messages;
                }
            }

            var playFabId = PlayFabClient.Instance.PlayFabId;
            var entries = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync(PlayFabClient.Instance.GetYesterdayStatisticName(), maxResultsCount: 1);
            var entry = entries?.Find(e => e.PlayFabId == playFabId);

            if (entries == null || string.IsNullOrEmpty(playFabId))
            {
                return messages;
            }

            lock (_syncObject)
            {
                _isUpdateTriggered = false;
                Settings.Instance.LocalFeedTimestamp = today;
            }

            // Positions count from 0; only a player who scored yesterday has a place.
            if (entry != null && entry.StatValue > 0 && entry.Position < 3)
            {
                var place = entry.Position + 1;
                StatisticsManager.Instance.QueueDailyReward(place);
                messages.Add(new ActivityMessage
                {
                    SenderId = playFabId,
                    SenderName = entry.DisplayName,
                    MessageId = ActivityMessageId.DailyLeaderboard,
                    MessageData = place,
                    Timestamp = DateTime.UtcNow.Ticks,
                });
            }

            return messages;
        }

        public void Reset()
        {
            lock (_syncObject)
            {
                _isUpdateTriggered = false;
                Settings.Instance.LocalFeedTimestamp = 0;
            }
        }
    }
}
