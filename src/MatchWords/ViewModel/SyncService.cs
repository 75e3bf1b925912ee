/*
 * Throttles and runs a two-way sync of player progress with the game server. SyncAsync sends the
 * shared and device statistics and merges the server's copies back. It also handles a server-side
 * reset, updates league data, and posts a score milestone when it has changed. When sync is
 * disabled in Settings, only the league sync runs.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using MatchWords.Client;
using MatchWords.Model;
using MatchWords.Model.PlayFab;
using MatchWords.Model.Protocol;
using MatchWords.View;

namespace MatchWords.ViewModel
{
    internal sealed class SyncService
    {
        public static readonly SyncService Instance = new SyncService();

        static readonly TimeSpan SyncInterval = TimeSpan.FromSeconds(60);

        DateTime NextSyncTime = DateTime.MinValue;
        readonly object _syncObject = new object();

        private SyncService()
        {
        }

        public async Task SyncAsync(bool force = false)
        {
            // The lock makes the NextSyncTime check and update atomic. The time advances before
            // any network call, so a failed sync also waits 60 seconds unless forced. Example:
            // after a sync at t, an unforced call at t+30s returns and one at t+61s proceeds.
            lock (_syncObject)
            {
                if (!force)
                {
                    if (DateTime.UtcNow < NextSyncTime)
                    {
                        return;
                    }
                }
                NextSyncTime = DateTime.UtcNow + SyncInterval;
            }

            if (!Settings.Instance.IsSyncEnabled)
            {
                await LeagueService.Instance.SyncAsync();
                return;
            }

            var request = new SyncProgressRequest();
            request.PlayerStatistics = PlayerStatistics.Shared;
            request.DeviceStatistics = PlayerStatistics.Device;

            try
            {
                var response = await GameClient.Instance.SyncProgressAsync(request);
                if (response.ErrorCode == 0)
                {
                    await GameMain.Instance.ContinueOnGameThreadAsync();

                    // When the reset numbers differ, local statistics, saves and the feed are
                    // wiped before the server values are merged in.
                    if (response.PlayerStatistics.ResetNumber != response.DeviceStatistics.ResetNumber)
                    {
                        Trace.Write($"Player reset {response.PlayerStatistics.ResetNumber}");
                        PlayerStatistics.Clear();
                        SaveManager.Instance.RemoveAll();
                        MasterFeed.Instance.Reset();
                    }

                    PlayerStatistics.Sync(PlayerStatistics.Shared, response.PlayerStatistics);
                    PlayerStatistics.Sync(PlayerStatistics.Device, response.DeviceStatistics, response.PlayerStatistics.ResetNumber);

                    await LeagueService.Instance.SyncAsync(response.CurrentLeagueInfo, response.PreviousLeagueInfo);

                    var scoreMilestone = StatisticsManager.Instance.GetScoreMilestone();
                    // The milestone is recorded locally only after a successful post, so a failed
                    // post is retried on a later sync.
                    if (PlayerStatistics.Shared.ScoreMilestone != scoreMilestone)
                    {
                        if (await PlayFabClient.Instance.PostPlayerActivity(ActivityMessageId.ScoreMilestone, (int)scoreMilestone))
                        {
                            PlayerStatistics.SetMinValue(PlayerStatistics.Shared, null, scoreMilestone);
                        }
                        else
                        {
                            Trace.Write("Failed to sync score milestone");
                        }
                    }
                }
                else
                {
                    Trace.Write($"{response.ErrorCode}");
                }
            }
            catch (Exception x)
            {
                Trace.Write(x);
            }
        }
    }
}
