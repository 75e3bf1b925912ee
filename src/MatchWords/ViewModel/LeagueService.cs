/*
 * Tracks the player's league tier, an id from 0 to 9, against server league data, and at each new
 * league period decides on promotion, demotion or a rank bonus. SyncAsync() fetches league info
 * for the stored league id, returns to the game thread, and passes the result to
 * SyncAsync(current, previous). That overload caches the info and, when the period has moved on,
 * computes the new league id from missed periods and the player's final rank in the previous
 * league. It saves the id and period to PlayerStatistics and refetches league info if the id
 * changed. The outcome and any bonus wait in fields until the UI takes them once through
 * TryClaimResult and TryClaimReward.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using MatchWords.Client;
using MatchWords.Model;
using MatchWords.View;
using PlayFab;
using PlayFab.ClientModels;

namespace MatchWords.ViewModel
{
    internal sealed class LeagueService
    {
        public static readonly LeagueService Instance
            = new LeagueService();

        private const int MinLeagueId = 0;
        private const int MaxLeagueId = 9;

        /// <summary>
        /// Guards only the paired writes of the current and previous league info; the other fields
        /// are not locked.
        /// </summary>
        private readonly object _syncObject = new object();
        private LeagueInfo _currentLeagueInfo;
        private LeagueInfo _previousLeagueInfo;
        private LeagueResult _leagueResult;
        /// <summary>
        /// Set once a current rank is fetched; InvalidateStatisticsCache clears it so the next
        /// SyncStatisticsAsync fetches again.
        /// </summary>
        private bool _isStatisticsCacheValid;
        private int? _currentRank;
        /// <summary>
        /// Pending bonus text and points, written by QueueReward and emptied by TryClaimReward.
        /// </summary>
        private string _rewardDescription;
        private int _rewardValue;

        private LeagueService()
        {
        }

        /// <summary>
        /// Returns false until a sync has stored info, and again while info is being refetched
        /// after a league change.
        /// </summary>
        public bool TryGetCurrentLeagueInfo(out LeagueInfo leagueInfo)
        {
            leagueInfo = _currentLeagueInfo;
            return (leagueInfo != null);
        }

        public bool TryGetPreviousLeagueInfo(out LeagueInfo leagueInfo)
        {
            leagueInfo = _previousLeagueInfo;
            return (leagueInfo != null);
        }

        /// <summary>
        /// Both names follow the league id saved in PlayerStatistics, not the cached league info.
        /// </summary>
        public string DisplayName
            => GetLeagueDisplayName(PlayerStatistics.Shared.LeagueId);

        public string ShortName
            => GetLeagueShortName(PlayerStatistics.Shared.LeagueId);

        public async Task SyncAsync()
        {
            // A failed query leaves all cached state unchanged.
            var response = await GameClient.Instance.TryQueryLeagueInfoAsync(PlayerStatistics.Shared.LeagueId);

            if (response.ErrorCode == GameClientErrorCode.Success)
            {
                // Resumes on the game thread before any shared state is changed.
                await GameMain.Instance.ContinueOnGameThreadAsync();

                await SyncAsync(response.CurrentLeagueInfo, response.PreviousLeagueInfo);
            }
        }

        /// <summary>
        /// A null current league leaves everything as it was, including the previous info.
        /// </summary>
        public async Task SyncAsync(LeagueInfo currentLeagueInfo, LeagueInfo previousLeagueInfo)
        {
            if (currentLeagueInfo == null) return;

            lock (_syncObject)
            {
                _currentLeagueInfo = currentLeagueInfo;
                _previousLeagueInfo = previousLeagueInfo;
            }

            var statistics = PlayerStatistics.Shared;
            // Only a period that has moved forward triggers league changes; a zero or negative
            // delta just refreshes the cached info.
            var deltaLeaguePeriod = currentLeagueInfo.LeaguePeriod - statistics.LeaguePeriod;
            if (deltaLeaguePeriod > 0)
            {
                Trace.Write(3064913973U, $"CurrentLeague: {currentLeagueInfo}");

                int leagueId;

                // A period of 0 or less means none was saved yet: the player starts at the lowest
                // league, and no result or reward is queued.
                if (statistics.LeaguePeriod <= 0)
                {
                    leagueId = MinLeagueId;
                }
                else
                {
                    // Each period missed beyond the one just finished drops one league, never
                    // below the lowest. Example: league 4 saved at period 10, now period 13: delta
                    // 3, missed 2, so league 2.
                    var missedPeriods = deltaLeaguePeriod - 1;
                    leagueId = Math.Max(MinLeagueId, statistics.LeagueId - missedPeriods);
                    Trace.Write(3504826675U, $"LeagueId: {statistics.LeagueId}->{leagueId} Period: {statistics.LeaguePeriod} DeltaPeriod: {deltaLeaguePeriod} MissedPeriods: {missedPeriods}");

                    // Rank-based changes apply only when the player played the period just before
                    // this one and its league info is known.
                    if ((missedPeriods == 0) && (previousLeagueInfo != null))
                    {
                        Trace.Write(4211754066U, $"PreviousLeague: {previousLeagueInfo}");

                        var leaderboardEntries = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync(previousLeagueInfo.StatisticName, previousLeagueInfo.StatisticVersion, 1);
                        // Any answer other than exactly one entry counts as not having played, so
                        // the league stays as computed and no bonus is queued.
                        if ((leaderboardEntries != null) && (leaderboardEntries.Count == 1))
                        {
                            Trace.Write(3506640522U);

                            var leaderboardEntry = leaderboardEntries[0];
                            if (leaderboardEntry != null)
                            {
                                // NOTE: PlayFab position is zero based!
                                var rank = leaderboardEntry.Position + 1;
                                // The rank is compared with the promotion and demotion limits
                                // below; a limit of 0 turns that check off.
                                Trace.Write(3506640523U, $"LeagueId: {leagueId} Rank: {rank} Score: {leaderboardEntry.StatValue} PromotionRank: {previousLeagueInfo.PromotionRank} DemotionRank: {previousLeagueInfo.DemotionRank}");

                                // Example: PromotionRank 5, rank 3, league 2 becomes 3. At the top
                                // league a qualifying rank is not promoted, falls to the
                                // maintained branch, and still earns the bonus.
                                if ((previousLeagueInfo.PromotionRank > 0) && (rank <= previousLeagueInfo.PromotionRank) && (leagueId < MaxLeagueId))
                                {
                                    leagueId++;

                                    Trace.Write(3882525505U, "Promoted");

                                    QueueReward(previousLeagueInfo.LeagueId, rank);
                                }
                                else if ((previousLeagueInfo.DemotionRank > 0) && (rank >= previousLeagueInfo.DemotionRank) && (leagueId > MinLeagueId))
                                {
                                    // Demotion only when rank is at or beyond DemotionRank and the
                                    // player is above the lowest league; demoted players get no
                                    // bonus.
                                    leagueId--;

                                    Trace.Write(1461456680U, "Demoted");
                                }
                                else
                                {
                                    Trace.Write(813596530U, "Maintained");

                                    QueueReward(previousLeagueInfo.LeagueId, rank);
                                }
                            }
                            else
                            {
                                Trace.Write(2862298034U, "Null leaderboard entry");

                                // The exception leaves SyncAsync after the new info is cached but
                                // before the league and period are saved, so the next sync sees
                                // the same period change.
                                throw new Exception("Null leaderboard entry");
                            }
                        }
                        else
                        {
                            // No entry for the player: the league is kept and no bonus is queued.
                            Trace.Write(297224743U, "Did not play");
                        }
                    }

                    // Compared with the saved league id: up is a promotion, down is a demotion,
                    // the same id above the lowest league gives a result with neither flag, and
                    // staying in the lowest league gives no result.
                    LeagueResult leagueResult;

                    if (leagueId > statistics.LeagueId)
                    {
                        leagueResult = new LeagueResult
                        {
                            IsPromotion = true,
                            NewLeagueId = leagueId
                        };
                    }
                    else if (leagueId < statistics.LeagueId)
                    {
                        leagueResult = new LeagueResult
                        {
                            IsDemotion = true,
                            NewLeagueId = leagueId
                        };
                    }
                    else if (leagueId > MinLeagueId)
                    {
                        leagueResult = new LeagueResult
                        {
                            NewLeagueId = leagueId
                        };
                    }
                    else
                    {
                        leagueResult = null;
                    }

                    if (leagueResult != null)
                    {
                        leagueResult.NewLeagueId = leagueId;
                        leagueResult.DisplayName = GetLeagueDisplayName(leagueId);

                        // Replaces any earlier result that has not been claimed yet.
                        _leagueResult = leagueResult;
                    }
                }

                Trace.Write(3506640524U, $"LeagueId: {leagueId} Period: {currentLeagueInfo.LeaguePeriod}");
                // Saving the new period makes a later sync for the same period see a delta of 0
                // and change nothing more.
                PlayerStatistics.SetValue(
                    PlayerStatistics.Shared,
                    leagueId: leagueId,
                    leaguePeriod: currentLeagueInfo.LeaguePeriod);

                // When the new league differs from the league the fetched info describes, the
                // cached info is cleared and fetched for the new league; if that fetch fails, it
                // stays null.
                if (leagueId != currentLeagueInfo.LeagueId)
                {
                    lock (_syncObject)
                    {
                        _currentLeagueInfo = null;
                        _previousLeagueInfo = null;
                    }

                    var response = await GameClient.Instance.TryQueryLeagueInfoAsync(leagueId);

                    if (response.ErrorCode == GameClientErrorCode.Success)
                    {
                        await GameMain.Instance.ContinueOnGameThreadAsync();

                        lock (_syncObject)
                        {
                            _currentLeagueInfo = response.CurrentLeagueInfo;
                            _previousLeagueInfo = response.PreviousLeagueInfo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-shot: reading the result clears it, so a second call returns false.
        /// </summary>
        public bool TryClaimResult(out LeagueResult result)
        {
            result = _leagueResult;
            _leagueResult = null;
            return result != null;
        }

        /// <summary>
        /// Finds the scores at the promotion and demotion rank limits by reading the single
        /// leaderboard entry at position limit − 1. For PromotionRank 10 it reads position 9, which
        /// is rank 10. A limit of 0, or an entry whose rank does not match, leaves that score 0.
        /// </summary>
        public async Task<LeagueZoneInfo> GetLeagueZoneInfoAsync(LeagueInfo leagueInfo)
        {
            if (leagueInfo == null) throw new ArgumentNullException(nameof(leagueInfo));

            var zoneInfo = new LeagueZoneInfo();

            if (leagueInfo.PromotionRank > 0)
            {
                var leaderboardEntries = await PlayFabClient.Instance.GetLeaderboardAsync(leagueInfo.StatisticName, leagueInfo.StatisticVersion, leagueInfo.PromotionRank - 1, 1);

                if ((leaderboardEntries != null) && (leaderboardEntries.Count == 1))
                {
                    // NOTE: PlayFab position is zero based!
                    var rank = leaderboardEntries[0].Position + 1;

                    if (rank == leagueInfo.PromotionRank)
                    {
                        zoneInfo.PromotionScore = leaderboardEntries[0].StatValue;
                    }
                }
            }

            if (leagueInfo.DemotionRank > 0)
            {
                var leaderboardEntries = await PlayFabClient.Instance.GetLeaderboardAsync(leagueInfo.StatisticName, leagueInfo.StatisticVersion, leagueInfo.DemotionRank - 1, 1);

                if ((leaderboardEntries != null) && (leaderboardEntries.Count == 1))
                {
                    // NOTE: PlayFab position is zero based!
                    var rank = leaderboardEntries[0].Position + 1;

                    if (rank == leagueInfo.DemotionRank)
                    {
                        zoneInfo.DemotionScore = leaderboardEntries[0].StatValue;
                    }
                }
            }

            return zoneInfo;
        }

        public int? CurrentRank => _currentRank;

        /// <summary>
        /// Returns early with no league info or with a valid cache; a failed fetch leaves the cache
        /// invalid so the next call tries again.
        /// </summary>
        public async Task SyncStatisticsAsync()
        {
            var leagueInfo = _currentLeagueInfo;
            if (leagueInfo == null) return;

            if (_isStatisticsCacheValid) return;

            var leaderboardEntries = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync(leagueInfo.StatisticName, leagueInfo.StatisticVersion, 1);
            if ((leaderboardEntries != null) && (leaderboardEntries.Count == 1))
            {
                _currentRank = leaderboardEntries[0].Position + 1;
                _isStatisticsCacheValid = true;
            }
        }

        public void InvalidateStatisticsCache()
            => _isStatisticsCacheValid = false;

        /// <summary>
        /// Only ranks 1 to 3 earn a bonus: 20000, 10000 or 5000, plus 5000 per league id. Rank 2 in
        /// league 3 gives 10000 + 15000 = 25000. Any other rank clears the pending bonus.
        /// </summary>
        private void QueueReward(int leagueId, int rank)
        {
            _rewardValue = 0;
            _rewardDescription = null;

            switch (rank)
            {
                case 1:
                    _rewardValue = 20000 + (5000 * leagueId);
                    break;

                case 2:
                    _rewardValue = 10000 + (5000 * leagueId);
                    break;

                case 3:
                    _rewardValue = 5000 + (5000 * leagueId);
                    break;
            }

            if (_rewardValue > 0)
            {
                // The "#,#" format groups thousands using the current translation culture, which
                // Formattable supplies.
                _rewardDescription = LocalizableString.Formattable($"YOU RANKED #{rank} ON THE {GetLeagueDisplayName(leagueId)} LADDER AND EARNED A {_rewardValue:#,#} POINT BONUS!");
            }
        }

        /// <summary>
        /// One-shot: the pending bonus is cleared even when it is 0, and the call returns true only
        /// for a positive bonus.
        /// </summary>
        public bool TryClaimReward(out int bonus, out string description)
        {
            var isClaimed = false;

            bonus = _rewardValue;
            description = _rewardDescription;
            _rewardValue = 0;
            _rewardDescription = null;

            if (bonus > 0)
            {
                isClaimed = true;
            }

            return isClaimed;
        }

        /// <summary>
        /// Ids 0 to 9 match the MinLeagueId to MaxLeagueId range; any other id gives "UNKNOWN".
        /// </summary>
        public static string GetLeagueDisplayName(int leagueId)
        {
            switch (leagueId)
            {
                case 0: return LocalizableString.Localize("JUNIOR COLLECTOR");
                case 1: return LocalizableString.Localize("SENIOR COLLECTOR");
                case 2: return LocalizableString.Localize("PRINCIPAL COLLECTOR");
                case 3: return LocalizableString.Localize("LEAD COLLECTOR");
                case 4: return LocalizableString.Localize("MANAGER");
                case 5: return LocalizableString.Localize("DIRECTOR");
                case 6: return LocalizableString.Localize("VICE PRESIDENT");
                case 7: return LocalizableString.Localize("SENIOR VICE PRESIDENT");
                case 8: return LocalizableString.Localize("EXECUTIVE VICE PRESIDENT");
                case 9: return LocalizableString.Localize("IMAGINATION OFFICER");

                default: return LocalizableString.Localize("UNKNOWN");
            }
        }

        /// <summary>
        /// Same id range as GetLeagueDisplayName; an unknown id gives "---".
        /// </summary>
        public static string GetLeagueShortName(int leagueId)
        {
            switch (leagueId)
            {
                case 0: return LocalizableString.Localize("JRC");
                case 1: return LocalizableString.Localize("SRC");
                case 2: return LocalizableString.Localize("PRC");
                case 3: return LocalizableString.Localize("LDC");
                case 4: return LocalizableString.Localize("MGR");
                case 5: return LocalizableString.Localize("DIR");
                case 6: return LocalizableString.Localize("VP");
                case 7: return LocalizableString.Localize("SVP");
                case 8: return LocalizableString.Localize("EVP");
                case 9: return LocalizableString.Localize("IO");

                default: return LocalizableString.Localize("---");
            }
        }
    }

    /// <summary>
    /// When neither flag is set, the player stayed in NewLeagueId.
    /// </summary>
    public sealed class LeagueResult
    {
        public int NewLeagueId;
        public bool IsPromotion;
        public bool IsDemotion;
        public string DisplayName;
    }

    /// <summary>
    /// Each score stays 0 when that zone is turned off or its boundary entry is not found.
    /// </summary>
    public sealed class LeagueZoneInfo
    {
        public int PromotionScore;
        public int DemotionScore;
    }
}
