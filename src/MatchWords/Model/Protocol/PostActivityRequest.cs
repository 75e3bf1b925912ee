/*
 * Message body posting an activity entry: sender id and display name, an activity message id sent
 * as its int value, and one integer of message data. All four members are always written, and the
 * two strings are read with a limit of 64.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;
using MatchWords.Model.PlayFab;

namespace MatchWords.Model.Protocol;

sealed class PostActivityRequest : MessageBody
{
    public string FromPlayFabId;
    public string FromDisplayName;
    public ActivityMessageId MessageId;
    public int MessageData;

    protected override void InitializeMembers()
    {
        FromPlayFabId = null;
        FromDisplayName = null;
        // GenericMessage0 is the id kept when the message id member is absent, and MessageData
        // then stays 0.
        MessageId = ActivityMessageId.GenericMessage0;
        MessageData = 0;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.FromPlayFabId, FromPlayFabId);
        writer.WriteMember(MemberKey.FromDisplayName, FromDisplayName);
        writer.WriteMember(MemberKey.MessageId, (int)MessageId);
        writer.WriteMember(MemberKey.MessageData, MessageData);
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
        case MemberKey.MessageId:
            // Any int read is cast to ActivityMessageId, whether or not it names a defined member.
            MessageId = (ActivityMessageId)reader.ReadValueAsInt32();
            break;
        case MemberKey.MessageData:
            MessageData = reader.ReadValueAsInt32();
            break;
        }   
    }

    static class MemberKey
    {
        public const int FromPlayFabId = 1;
        public const int FromDisplayName = 2;
        public const int MessageId = 3;
        public const int MessageData = 4;
    }
}
