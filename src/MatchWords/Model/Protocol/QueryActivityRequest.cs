/*
 * Message body carrying a 64-bit timestamp and a player id. Both members are always written and
 * read back by key, with the id read under a limit of 64.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

sealed class QueryActivityRequest : MessageBody
{
    internal long Timestamp;
    internal string PlayFabId;
    
    protected override void InitializeMembers()
    {
        Timestamp = 0;
        PlayFabId = null;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.Timestamp, Timestamp);
        writer.WriteMember(MemberKey.PlayFabId, PlayFabId);
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.Timestamp:
            // Read as Int64 to match the long that WriteMembers writes.
            Timestamp = reader.ReadValueAsInt64();
            break;
        case MemberKey.PlayFabId:
            PlayFabId = reader.ReadValueAsString(64);
            break;
        }   
    }
    
    static class MemberKey
    {
        public const int Timestamp = 1;
        public const int PlayFabId = 2;
    }

}
