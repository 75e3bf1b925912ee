/*
 * Serializes player progress and device-specific counters as one flat keyed object and reads it
 * back into two immutable records. WriteTo writes the player members and the device members only
 * for the records that are non-null, all under keys from SettingsKey. ReadFrom starts every value
 * at zero, fills those whose keys it meets, and always builds both records, so a missing record or
 * member comes back as zeros. The two reset numbers share the ResetNumber name in their records
 * but travel under separate keys, 21 and 22.
 */
using NorreTo.Serialization;

namespace MatchWords.Model;

static class StatisticsRecord
{
    /// <summary>
    /// Example: an object holding only LevelNumber = 5 and HintCount = 2 yields a PlayerStatistics
    /// with LevelNumber 5 and every other field 0, and a DeviceStatistics with HintCount 2 and the
    /// rest 0.
    /// </summary>
    public static void ReadFrom(IObjectReader reader, out PlayerStatistics playerStatistics, out DeviceStatistics deviceStatistics)
    {
        // Defaults for every member; a key absent from the input leaves its value at zero in the
        // built records.
        int levelNumber = 0;
        ulong totalScore = 0;
        int totalStars = 0;
        int totalTrophies = 0;
        int nextTrophyStarCount = 0;
        int dailyChallengeNumber = 0;
        int startDay = 0;
        int dayNumber = 0;
        int weekNumber = 0;
        int neighborhood = 0;
        int lockedNeighborhood = 0;
        int starQuotaBaseline = 0;
        int starQuotaDayNumber = 0;
        int starQuotaDays = 0;
        int starQuotaStreak = 0;
        ulong scoreMilestone = 0;
        int starBonusDayNumber = 0;
        int leagueId = 0;
        int leaguePeriod = 0;
        
        // syncVersion, hintCount, purchaseCount and deviceResetNumber go to DeviceStatistics;
        // resetNumber, though declared here, goes to PlayerStatistics.
        ulong syncVersion = 0;
        int hintCount = 0;
        int purchaseCount = 0;
        int resetNumber = 0;
        int deviceResetNumber = 0;

        // If ReadStartObject returns false, the loop is skipped and both records are built from
        // the zero defaults.
        if (reader.ReadStartObject())
        {
            while (reader.ReadNextMemberKey())
            {
                // Each case reads the value for one SettingsKey; a key with no case here reads
                // nothing in this method.
                switch (reader.MemberKey)
                {
                case SettingsKey.SyncVersion:
                    // SyncVersion, TotalScore and ScoreMilestone are read as 32-bit unsigned
                    // values and widened into the ulong locals.
                    syncVersion = reader.ReadValueAsUInt32();
                    break;
                case SettingsKey.LevelNumber:
                    levelNumber = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.TotalScore:
                    totalScore = reader.ReadValueAsUInt32();
                    break;
                case SettingsKey.HintCount:
                    hintCount = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.TotalStars:
                    totalStars = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.TotalTrophies:
                    totalTrophies = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.NextTrophyStarCount:
                    nextTrophyStarCount = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.PurchaseCount:
                    purchaseCount = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.DailyChallengeNumber:
                    dailyChallengeNumber = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.StartDay:
                    startDay = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.DayNumber:
                    dayNumber = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.WeekNumber:
                    weekNumber = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.Neighborhood:
                    neighborhood = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.LockedNeighborhood:
                    lockedNeighborhood = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.StarQuotaBaseline:
                    starQuotaBaseline = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.StarQuotaDayNumber:
                    starQuotaDayNumber = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.StarQuotaDays:
                    starQuotaDays = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.StarQuotaStreak:
                    starQuotaStreak = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.ScoreMilestone:
                    scoreMilestone = reader.ReadValueAsUInt32();
                    break;
                case SettingsKey.StarBonusDayNumber:
                    starBonusDayNumber = reader.ReadValueAsInt32();
                    break;
                // ResetNumber and DeviceResetNumber are separate keys, filling the player and the
                // device record respectively.
                case SettingsKey.ResetNumber:
                    resetNumber = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.DeviceResetNumber:
                    deviceResetNumber = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.LeagueId:
                    leagueId = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.LeaguePeriod:
                    leaguePeriod = reader.ReadValueAsInt32();
                    break;
                }
            }
            // Reached once ReadNextMemberKey reports no further member; closes the object opened
            // above.
            reader.ReadEndObject();
        }
        // Both out parameters are assigned on every path, including when no object was read.
        playerStatistics = new PlayerStatistics(
            levelNumber, 
            totalScore, 
            totalStars, 
            totalTrophies, 
            nextTrophyStarCount,
            dailyChallengeNumber, 
            startDay, 
            dayNumber, 
            weekNumber, 
            neighborhood, 
            lockedNeighborhood, 
            starQuotaBaseline, 
            starQuotaDayNumber, 
            starQuotaDays, 
            starQuotaStreak, 
            scoreMilestone, 
            starBonusDayNumber,
            resetNumber,
            leagueId,
            leaguePeriod);
        deviceStatistics = new DeviceStatistics(
            syncVersion, 
            hintCount, 
            purchaseCount, 
            deviceResetNumber);
    }
    
    /// <summary>
    /// Writes one object. A null record contributes no members, so passing two nulls writes an
    /// empty object, which ReadFrom still turns into two all-zero records.
    /// </summary>
    public static void WriteTo(IObjectWriter writer, PlayerStatistics playerStatistics, DeviceStatistics deviceStatistics)
    {
        writer.WriteStartObject();
        // With only the player record, the object holds keys 2, 3, 5 to 7, 9 to 21, 23 and 24; the
        // device keys 1, 4, 8 and 22 appear only when deviceStatistics is non-null.
        if (playerStatistics != null)
        {
            // Player members are written in field order, not key order; ReadFrom matches by key,
            // so the order does not matter to it.
            writer.WriteMember(SettingsKey.LevelNumber, playerStatistics.LevelNumber);
            writer.WriteMember(SettingsKey.TotalScore, playerStatistics.TotalScore);
            writer.WriteMember(SettingsKey.TotalStars, playerStatistics.TotalStars);
            writer.WriteMember(SettingsKey.TotalTrophies, playerStatistics.TotalTrophies);
            writer.WriteMember(SettingsKey.NextTrophyStarCount, playerStatistics.NextTrophyStarCount);
            writer.WriteMember(SettingsKey.DailyChallengeNumber, playerStatistics.DailyChallengeNumber);
            writer.WriteMember(SettingsKey.StartDay, playerStatistics.StartDay);
            writer.WriteMember(SettingsKey.DayNumber, playerStatistics.DayNumber);
            writer.WriteMember(SettingsKey.WeekNumber, playerStatistics.WeekNumber);
            writer.WriteMember(SettingsKey.Neighborhood, playerStatistics.Neighborhood);
            writer.WriteMember(SettingsKey.LockedNeighborhood, playerStatistics.LockedNeighborhood);
            writer.WriteMember(SettingsKey.StarQuotaBaseline, playerStatistics.StarQuotaBaseline);
            writer.WriteMember(SettingsKey.StarQuotaDayNumber, playerStatistics.StarQuotaDayNumber);
            writer.WriteMember(SettingsKey.StarQuotaDays, playerStatistics.StarQuotaDays);
            writer.WriteMember(SettingsKey.StarQuotaStreak, playerStatistics.StarQuotaStreak);
            writer.WriteMember(SettingsKey.ScoreMilestone, playerStatistics.ScoreMilestone);
            writer.WriteMember(SettingsKey.StarBonusDayNumber, playerStatistics.StarBonusDayNumber);
            writer.WriteMember(SettingsKey.ResetNumber, playerStatistics.ResetNumber);
            writer.WriteMember(SettingsKey.LeagueId, playerStatistics.LeagueId);
            writer.WriteMember(SettingsKey.LeaguePeriod, playerStatistics.LeaguePeriod);
        }
        if (deviceStatistics != null)
        {
            // Device members follow the player members in the same object, so the two records
            // share one key space.
            writer.WriteMember(SettingsKey.SyncVersion, deviceStatistics.SyncVersion);
            writer.WriteMember(SettingsKey.HintCount, deviceStatistics.HintCount);
            writer.WriteMember(SettingsKey.PurchaseCount, deviceStatistics.PurchaseCount);
            // The device record's ResetNumber goes under DeviceResetNumber (22), not ResetNumber
            // (21), which holds the player's value.
            writer.WriteMember(SettingsKey.DeviceResetNumber, deviceStatistics.ResetNumber);
        }
        writer.WriteEndObject();
    }
    
    /// <summary>
    /// Immutable player progress values. Only the parameterized constructor, reachable within the
    /// assembly, sets them; the private parameterless one backs Empty.
    /// </summary>
    public sealed class PlayerStatistics
    {
        PlayerStatistics()
        {
        }

        /// <summary>
        /// Takes its arguments in the order ReadFrom passes them. With twenty values, eighteen of
        /// them int, swapping two still compiles, so keep both lists aligned.
        /// </summary>
        internal PlayerStatistics(
            int levelNumber, 
            ulong totalScore, 
            int totalStars, 
            int totalTrophies, 
            int nextTrophyStarCount,
            int dailyChallengeNumber, 
            int startDay, 
            int dayNumber, 
            int weekNumber, 
            int neighborhood, 
            int lockedNeighborhood, 
            int starQuotaBaseline, 
            int starQuotaDayNumber, 
            int starQuotaDays, 
            int starQuotaStreak, 
            ulong scoreMilestone, 
            int starBonusDayNumber, 
            int resetNumber,
            int leagueId,
            int leaguePeriod)
        {
            // DailyChallengeNumber is assigned before NextTrophyStarCount; the order has no
            // effect, because each field is set once.
            LevelNumber = levelNumber;
            TotalScore = totalScore;
            TotalStars = totalStars;
            TotalTrophies = totalTrophies;
            DailyChallengeNumber = dailyChallengeNumber;
            NextTrophyStarCount = nextTrophyStarCount;
            StartDay = startDay;
            DayNumber = dayNumber;
            WeekNumber = weekNumber;
            Neighborhood = neighborhood;
            LockedNeighborhood = lockedNeighborhood;
            StarQuotaBaseline = starQuotaBaseline;
            StarQuotaDayNumber = starQuotaDayNumber;
            StarQuotaDays = starQuotaDays;
            StarQuotaStreak = starQuotaStreak;
            ScoreMilestone = scoreMilestone;
            StarBonusDayNumber = starBonusDayNumber;
            ResetNumber = resetNumber;
            LeagueId = leagueId;
            LeaguePeriod = leaguePeriod;
        }

        /// <summary>
        /// Shared instance with every field at its default of zero.
        /// </summary>
        internal static readonly PlayerStatistics Empty = new PlayerStatistics();

        public readonly int LevelNumber;
        public readonly ulong TotalScore;
        public readonly int TotalStars;
        public readonly int TotalTrophies;
        public readonly int NextTrophyStarCount;
        public readonly int DailyChallengeNumber;
        public readonly int StartDay;
        public readonly int DayNumber;
        public readonly int WeekNumber;
        public readonly int Neighborhood;
        public readonly int LockedNeighborhood;
        public readonly int StarQuotaBaseline;
        public readonly int StarQuotaDayNumber;
        public readonly int StarQuotaDays;
        public readonly int StarQuotaStreak;
        public readonly ulong ScoreMilestone;
        public readonly int StarBonusDayNumber;
        /// <summary>
        /// ResetNumber is internal, so only this assembly sees it, while the other values are
        /// public.
        /// </summary>
        internal readonly int ResetNumber;
        public readonly int LeagueId;
        public readonly int LeaguePeriod;
    }
    
    public sealed class DeviceStatistics
    {
        DeviceStatistics()
        {
        }

        /// <summary>
        /// Parameter order matches what ReadFrom passes: syncVersion, hintCount, purchaseCount,
        /// deviceResetNumber.
        /// </summary>
        internal DeviceStatistics(ulong syncVersion, int hintCount, int purchaseCount, int resetNumber)
        {
            SyncVersion = syncVersion;
            HintCount = hintCount;
            PurchaseCount = purchaseCount;
            ResetNumber = resetNumber;
        }
        
        /// <summary>
        /// Parameterless construction leaves every field at zero, so Empty is a single shared
        /// device record of zeros.
        /// </summary>
        internal static readonly DeviceStatistics Empty = new DeviceStatistics();

        public readonly ulong SyncVersion;
        public readonly int HintCount;
        public readonly int PurchaseCount;
        internal readonly int ResetNumber;
    }

    /// <summary>
    /// Integer keys for the record's members in serialized form; changing any of them breaks
    /// reading of records written with the old numbers. Values run from 1 to 24 with no duplicates,
    /// and player and device keys are interleaved.
    /// </summary>
    static class SettingsKey
    {
        internal const int SyncVersion = 1;
        internal const int LevelNumber = 2;
        internal const int TotalScore = 3;
        internal const int HintCount = 4;
        internal const int TotalStars = 5;
        internal const int TotalTrophies = 6;
        internal const int NextTrophyStarCount = 7;
        internal const int PurchaseCount = 8;
        internal const int DailyChallengeNumber = 9;
        internal const int StartDay = 10;
        internal const int DayNumber = 11;
        internal const int Neighborhood = 12;
        internal const int StarQuotaBaseline = 13;
        internal const int StarQuotaDayNumber = 14;
        internal const int StarQuotaDays = 15;
        internal const int StarQuotaStreak = 16;
        internal const int WeekNumber = 17;
        internal const int LockedNeighborhood = 18;
        internal const int ScoreMilestone = 19;
        internal const int StarBonusDayNumber = 20;
        internal const int ResetNumber = 21;
        internal const int DeviceResetNumber = 22;
        internal const int LeagueId = 23;
        internal const int LeaguePeriod = 24;
    }
}
