/*
 * Message body sending a player message: sender id and display name, recipient id, and a
 * PlayerMessageId sent as its int value. InitializeMembers runs the base reset first, then clears
 * the strings and sets the id to Delete. All four members are always written, and the strings are
 * read with a limit of 64.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;
using MatchWords.Model.PlayFab;

namespace MatchWords.Model.Protocol;

sealed class SendPlayerMessageRequest : MessageBody
{
    public string FromPlayFabId;
    public string FromDisplayName;
    public string ToPlayFabId;
    public PlayerMessageId MessageId;

    protected override void InitializeMembers()
    {
        base.InitializeMembers();
        
        FromPlayFabId = null;
        FromDisplayName = null;
        ToPlayFabId = null;
        MessageId = PlayerMessageId.Delete;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.FromPlayFabId, FromPlayFabId);
        writer.WriteMember(MemberKey.FromDisplayName, FromDisplayName);
        writer.WriteMember(MemberKey.ToPlayFabId, ToPlayFabId);
        writer.WriteMember(MemberKey.MessageId, (int)MessageId);
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.FromPlayFabId:
            FromPlayFabId = reader.ReadValueAsString(64);
            break;
        case MemberKey.FromDisplayName:
            FromDisplayName = reader.ReadValueAsString(64);
            break;
        case MemberKey.ToPlayFabId:
            ToPlayFabId = reader.ReadValueAsString(64);
            break;
        case MemberKey.MessageId:
            // Any int is cast to PlayerMessageId as it is; an absent member leaves the Delete
            // default from InitializeMembers.
            MessageId = (PlayerMessageId)reader.ReadValueAsInt32();
            break;
        }   
    }

    static class MemberKey
    {
        public const int FromPlayFabId = 1;
        public const int FromDisplayName = 2;
        public const int ToPlayFabId = 3;
        public const int MessageId = 4;
    }
}
