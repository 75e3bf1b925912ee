/*
 * Message body syncing progress: a device id as bytes and one nested statistics record.
 * StatisticsRecord builds that record from the player and device statistics and splits it back
 * into them.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

sealed class SyncProgressRequest : MessageBody
{
    public StatisticsRecord.PlayerStatistics PlayerStatistics;
    
    public StatisticsRecord.DeviceStatistics DeviceStatistics;
    public byte[] DeviceId;

    protected override void InitializeMembers()
    {
        DeviceId = null;
        PlayerStatistics = null;
        DeviceStatistics = null;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.DeviceId, DeviceId);

        writer.WriteStartMember(MemberKey.StatisticsRecord);
        // Either statistics object may be null; StatisticsRecord.WriteTo then writes only the
        // other one's members inside the nested object.
        StatisticsRecord.WriteTo(writer, PlayerStatistics, DeviceStatistics);
        writer.WriteEndMember();
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.DeviceId:
            DeviceId = reader.ReadValueAsBytes(64);
            break;
        case MemberKey.StatisticsRecord:
            StatisticsRecord.ReadFrom(reader, out PlayerStatistics, out DeviceStatistics);
            break;
        }   
    }
    
    static class MemberKey
    {
        /// <summary>
        /// Keys 8 and 20 belong to this message; they are separate from the keys inside the
        /// statistics record.
        /// </summary>
        public const int DeviceId = 8;
        public const int StatisticsRecord = 20;
    }
}
