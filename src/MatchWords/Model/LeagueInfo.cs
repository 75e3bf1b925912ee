/*
 * Holds one league's settings and end time, maps a rank to a promotion, neutral or demotion zone,
 * and converts to and from a keyed object through the serialization reader and writer. ReadFrom
 * resets every field before reading, so absent members come back as zero, null or default. WriteTo
 * emits all eight members under the same integer keys that ReadFrom matches.
 */
using System;
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model;

public sealed class LeagueInfo
{
    public int LeagueId;
    public int LeaguePeriod;
    public string StatisticName;
    public int StatisticVersion;
    public DateTime UtcEndTime;
    public int LeagueSize;
    public int PromotionRank;
    public int DemotionRank;
    
    /// <summary>
    /// Returns 1 for the promotion zone, -1 for demotion and 0 otherwise; a limit of 0 or less
    /// turns that zone off. Example with PromotionRank 3 and DemotionRank 8: rank 2 gives 1, rank 8
    /// gives -1 and rank 5 gives 0. Promotion is tested first, so if the two ranges overlap, a rank
    /// in both counts as promoted.
    /// </summary>
    public int GetZone(int rank)
    {
        if (PromotionRank > 0 && rank <= PromotionRank)
            return 1;
        if (DemotionRank > 0 && rank >= DemotionRank)
            return -1;
        return 0;
    }

    public void ReadFrom(IObjectReader reader)
    {
        LeagueId = 0;
        LeaguePeriod = 0;
        StatisticName = null;
        StatisticVersion = 0;
        LeagueSize = 0;
        PromotionRank = 0;
        DemotionRank = 0;
        UtcEndTime = default;

        // If ReadStartObject returns false, nothing is read and the fields keep the reset values
        // above.
        if (reader.ReadStartObject())
        {
            while (reader.ReadNextMemberKey())
            {
                // A key with no case here reads no value in this method.
                switch (reader.MemberKey)
                {
                case MemberKey.LeagueId:
                    LeagueId = reader.ReadValueAsInt32();
                    break;
                case MemberKey.LeaguePeriod:
                    LeaguePeriod = reader.ReadValueAsInt32();
                    break;
                case MemberKey.StatisticName:
                    // The statistic name is read with a limit of 32.
                    StatisticName = reader.ReadValueAsString(32);
                    break;
                case MemberKey.StatisticVersion:
                    StatisticVersion = reader.ReadValueAsInt32();
                    break;
                case MemberKey.LeagueSize:
                    LeagueSize = reader.ReadValueAsInt32();
                    break;
                case MemberKey.PromotionRank:
                    PromotionRank = reader.ReadValueAsInt32();
                    break;
                case MemberKey.DemotionRank:
                    DemotionRank = reader.ReadValueAsInt32();
                    break;
                case MemberKey.UtcEndTime:
                    UtcEndTime = reader.ReadValueAsDateTime();
                    break;
                }
            }
            reader.ReadEndObject();
        }
    }

    public void WriteTo(IObjectWriter writer)
    {
        writer.WriteStartObject();
        
        writer.WriteMember(MemberKey.LeagueId, LeagueId);
        writer.WriteMember(MemberKey.LeaguePeriod, LeaguePeriod);
        writer.WriteMember(MemberKey.StatisticName, StatisticName);
        writer.WriteMember(MemberKey.StatisticVersion, StatisticVersion);
        writer.WriteMember(MemberKey.LeagueSize, LeagueSize);
        writer.WriteMember(MemberKey.PromotionRank, PromotionRank);
        writer.WriteMember(MemberKey.DemotionRank, DemotionRank);
        writer.WriteMember(MemberKey.UtcEndTime, UtcEndTime);
        writer.WriteEndObject();
    }

    public override string ToString()
    {
        return string.Format(
            "LeagueId: {0} LeaguePeriod: {1} StatisticName: {2} StatisticVersion: {3} UtcEndTime: {4} LeagueSize: {5} PromotionRank: {6} DemotionRank: {7}", 
            LeagueId, 
            LeaguePeriod, 
            StatisticName, 
            StatisticVersion,
            UtcEndTime,
            LeagueSize,
            PromotionRank,
            DemotionRank);
    }

    /// <summary>
    /// Integer keys shared by ReadFrom and WriteTo; changing a value breaks reading of data written
    /// under the old key.
    /// </summary>
    static class MemberKey
    {
        internal const int LeagueId = 1;
        internal const int LeaguePeriod = 2;
        internal const int StatisticName = 3;
        internal const int StatisticVersion = 4;
        internal const int LeagueSize = 5;
        internal const int PromotionRank = 6;
        internal const int DemotionRank = 7;
        internal const int UtcEndTime = 8;
    }
}
