/*
 * Keeps the player-wide and device records in two static fields, loaded from one isolated-storage
 * file on first use and guarded by one lock. Every local change builds a whole new record from the
 * one passed in, then goes through SetShared or SetDevice. Those raise the device SyncVersion by
 * one and rewrite the file with both records. The Sync methods instead take the server's records
 * as they are, without raising the version. Clear empties both records and deletes the file.
 */
using System;
using System.IO.IsolatedStorage;
using NorreTo.Diagnostics;
using NorreTo.Serialization.PortableBinary;
using MatchWords.Model;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Holds the player's and the device's statistics. The records are immutable: every change
    /// replaces a record and saves both to isolated storage, and each local change raises the
    /// device's sync version.
    /// </summary>
    internal static class PlayerStatistics
    {
        const string StatisticsPath = "statistics.pbon";

        /// <summary>
        /// Guards both fields and the file; the lock is re-entered when SetShared calls SetDevice,
        /// which Monitor allows on the same thread.
        /// </summary>
        static readonly object _syncObject = new object();

        /// <summary>
        /// Null only before the first load; EnsureLoaded uses that as its not-loaded marker.
        /// </summary>
        static StatisticsRecord.PlayerStatistics _shared;
        static StatisticsRecord.DeviceStatistics _device;

        /// <summary>
        /// Player-wide statistics, synced between the player's devices.
        /// </summary>
        public static StatisticsRecord.PlayerStatistics Shared
        {
            get
            {
                lock (_syncObject)
                {
                    // Loading inside the lock keeps two threads from reading the file at once.
                    EnsureLoaded();
                    return _shared;
                }
            }
        }

        /// <summary>
        /// Statistics kept for this device only.
        /// </summary>
        public static StatisticsRecord.DeviceStatistics Device
        {
            get
            {
                lock (_syncObject)
                {
                    EnsureLoaded();
                    return _device;
                }
            }
        }

        /// <summary>
        /// Replaces the given values of <paramref name="stats"/>; values left null are kept.
        /// </summary>
        public static void SetValue(
            StatisticsRecord.PlayerStatistics stats,
            int? levelNumber = null,
            int? totalTrophies = null,
            int? dailyChallengeNumber = null,
            int? dayNumber = null,
            int? neighborhood = null,
            int? lockedNeighborhood = null,
            int? starQuotaBaseline = null,
            int? starQuotaDayNumber = null,
            int? starQuotaDays = null,
            int? starQuotaStreak = null,
            ulong? scoreMilestone = null,
            int? starBonusDayNumber = null,
            int? leagueId = null,
            int? leaguePeriod = null)
        {
            // The new record is built from stats, not from the stored one, so pass the current
            // Shared or anything changed since it was read is lost. For example, SetValue(Shared,
            // dayNumber: 12) keeps every field but DayNumber. TotalScore, TotalStars,
            // NextTrophyStarCount, StartDay, WeekNumber and ResetNumber are always copied.
            SetShared(new StatisticsRecord.PlayerStatistics(
                levelNumber ?? stats.LevelNumber,
                stats.TotalScore,
                stats.TotalStars,
                totalTrophies ?? stats.TotalTrophies,
                stats.NextTrophyStarCount,
                dailyChallengeNumber ?? stats.DailyChallengeNumber,
                stats.StartDay,
                dayNumber ?? stats.DayNumber,
                stats.WeekNumber,
                neighborhood ?? stats.Neighborhood,
                lockedNeighborhood ?? stats.LockedNeighborhood,
                starQuotaBaseline ?? stats.StarQuotaBaseline,
                starQuotaDayNumber ?? stats.StarQuotaDayNumber,
                starQuotaDays ?? stats.StarQuotaDays,
                starQuotaStreak ?? stats.StarQuotaStreak,
                scoreMilestone ?? stats.ScoreMilestone,
                starBonusDayNumber ?? stats.StarBonusDayNumber,
                stats.ResetNumber,
                leagueId ?? stats.LeagueId,
                leaguePeriod ?? stats.LeaguePeriod));
        }

        /// <summary>
        /// Raises the level number and score milestone only; a lower value is ignored.
        /// </summary>
        public static void SetMinValue(StatisticsRecord.PlayerStatistics stats, int? levelNumber = null, ulong? scoreMilestone = null)
        {
            // With a stored level of 7, levelNumber 5 gives Max(5, 7) = 7 and null gives Max(0, 7)
            // = 7. The record is still rebuilt and saved, and the sync version still rises.
            SetValue(
                stats,
                levelNumber: Math.Max(levelNumber ?? 0, stats.LevelNumber),
                scoreMilestone: Math.Max(scoreMilestone ?? 0, stats.ScoreMilestone));
        }

        /// <summary>
        /// Adds to the total score and the total stars.
        /// </summary>
        public static void AddValue(StatisticsRecord.PlayerStatistics stats, int? score = null, int? oneStarCount = null)
        {
            SetShared(new StatisticsRecord.PlayerStatistics(
                stats.LevelNumber,
                (ulong)Math.Max(0, (long)stats.TotalScore + (score ?? 0)),
                stats.TotalStars + (oneStarCount ?? 0),
                stats.TotalTrophies,
                stats.NextTrophyStarCount,
                stats.DailyChallengeNumber,
                stats.StartDay,
                stats.DayNumber,
                stats.WeekNumber,
                stats.Neighborhood,
                stats.LockedNeighborhood,
                stats.StarQuotaBaseline,
                stats.StarQuotaDayNumber,
                stats.StarQuotaDays,
                stats.StarQuotaStreak,
                stats.ScoreMilestone,
                stats.StarBonusDayNumber,
                stats.ResetNumber,
                stats.LeagueId,
                stats.LeaguePeriod));
        }

        /// <summary>
        /// Adds to the hint and purchase counts; a negative hint count spends hints.
        /// </summary>
        public static void AddValue(StatisticsRecord.DeviceStatistics stats, int? hintCount = null, int? purchaseCount = null)
        {
            // Neither count has a floor: 3 hints with hintCount -1 gives 2, and -5 would give -2.
            SetDevice(stats.HintCount + (hintCount ?? 0), stats.PurchaseCount + (purchaseCount ?? 0));
        }

        /// <summary>
        /// Starts a new player's statistics on <paramref name="startDay"/>.
        /// </summary>
        public static void InitValue(StatisticsRecord.PlayerStatistics stats, int startDay)
        {
            // Only StartDay changes; every other field is copied from stats.
            SetShared(new StatisticsRecord.PlayerStatistics(
                stats.LevelNumber, stats.TotalScore, stats.TotalStars, stats.TotalTrophies, stats.NextTrophyStarCount,
                stats.DailyChallengeNumber, startDay, stats.DayNumber, stats.WeekNumber, stats.Neighborhood,
                stats.LockedNeighborhood, stats.StarQuotaBaseline, stats.StarQuotaDayNumber, stats.StarQuotaDays,
                stats.StarQuotaStreak, stats.ScoreMilestone, stats.StarBonusDayNumber, stats.ResetNumber,
                stats.LeagueId, stats.LeaguePeriod));
        }

        /// <summary>
        /// Gives a new device its starting hint count.
        /// </summary>
        public static void InitValue(StatisticsRecord.DeviceStatistics stats, int hintCount)
        {
            // Sets the hint count outright and keeps the purchase count; the version rises as with
            // any other change.
            SetDevice(hintCount, stats.PurchaseCount);
        }

        /// <summary>
        /// Takes the player statistics the server merged from this and the player's other devices.
        /// </summary>
        public static void Sync(StatisticsRecord.PlayerStatistics local, StatisticsRecord.PlayerStatistics server)
        {
            // A null server record changes nothing. Otherwise it replaces the stored one whole and
            // is saved, with no rise in the device version.
            if (server != null)
            {
                lock (_syncObject)
                {
                    _shared = server;
                    Write();
                }
            }
        }

        /// <summary>
        /// Takes the device statistics the server holds, tagged with the player's reset number.
        /// </summary>
        public static void Sync(StatisticsRecord.DeviceStatistics local, StatisticsRecord.DeviceStatistics server, int resetNumber)
        {
            if (server != null)
            {
                lock (_syncObject)
                {
                    // Keeps the server's version and counts but takes the reset number from the
                    // parameter, not from the server record.
                    _device = new StatisticsRecord.DeviceStatistics(server.SyncVersion, server.HintCount, server.PurchaseCount, resetNumber);
                    Write();
                }
            }
        }

        /// <summary>
        /// Forgets all statistics, in memory and in storage.
        /// </summary>
        public static void Clear()
        {
            lock (_syncObject)
            {
                // Set to Empty rather than null, so EnsureLoaded does not read storage again after
                // the file is deleted.
                _shared = StatisticsRecord.PlayerStatistics.Empty;
                _device = StatisticsRecord.DeviceStatistics.Empty;

                using (var file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(StatisticsPath))
                    {
                        file.DeleteFile(StatisticsPath);
                    }
                }
            }
        }

        static void SetShared(StatisticsRecord.PlayerStatistics stats)
        {
            lock (_syncObject)
            {
                // Loads first, so the device record read on the next line is the stored one.
                EnsureLoaded();
                _shared = stats;
                // Every player change is routed through SetDevice with the counts unchanged, so it
                // too raises the sync version, and the file is written once with both records.
                SetDevice(_device.HintCount, _device.PurchaseCount);
            }
        }

        static void SetDevice(int hintCount, int purchaseCount)
        {
            lock (_syncObject)
            {
                EnsureLoaded();
                // Each local change adds one, so 41 becomes 42; the reset number is carried over.
                _device = new StatisticsRecord.DeviceStatistics(_device.SyncVersion + 1, hintCount, purchaseCount, _device.ResetNumber);
                Write();
            }
        }

        /// <summary>
        /// Callers hold the lock. Empty records are set before reading, so a missing file leaves
        /// them empty; a read failure is traced and not rethrown.
        /// </summary>
        static void EnsureLoaded()
        {
            if (_shared != null)
            {
                return;
            }

            _shared = StatisticsRecord.PlayerStatistics.Empty;
            _device = StatisticsRecord.DeviceStatistics.Empty;

            try
            {
                using (var file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(StatisticsPath))
                    {
                        using (var stream = file.OpenFile(StatisticsPath, System.IO.FileMode.Open))
                        {
                            StatisticsRecord.ReadFrom(new PortableBinaryObjectReader(stream), out _shared, out _device);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex);
            }
        }

        /// <summary>
        /// Callers hold the lock. FileMode.Create truncates an existing file, so each write holds
        /// only the current pair. Unlike loading, a failure here is not caught and reaches whoever
        /// made the change.
        /// </summary>
        static void Write()
        {
            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                using (var stream = file.OpenFile(StatisticsPath, System.IO.FileMode.Create))
                {
                    var writer = new PortableBinaryObjectWriter(stream);
                    StatisticsRecord.WriteTo(writer, _shared, _device);
                    writer.Flush();
                }
            }
        }
    }
}
