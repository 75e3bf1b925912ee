/*
 * Message body for a moderation report: identifiers and display names of the sender and of the
 * player reported, plus an issue type. All five members are written every time. The strings are
 * read with a limit of 64, and the issue type travels as its int value.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

sealed class ModerationRequest : MessageBody
{
    public string FromPlayFabId;
    public string FromDisplayName;
    public string RegardingPlayFabId;
    public string RegardingDisplayName;
    public ModerationIssueType IssueType;

    protected override void InitializeMembers()
    {
        base.InitializeMembers();
        
        FromPlayFabId = null;
        FromDisplayName = null;
        RegardingPlayFabId = null;
        RegardingDisplayName = null;
        // Unspecified is the value a message keeps when the issue type member is absent.
        IssueType = ModerationIssueType.Unspecified;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.FromPlayFabId, FromPlayFabId);
        writer.WriteMember(MemberKey.FromDisplayName, FromDisplayName);
        writer.WriteMember(MemberKey.RegardingPlayFabId, RegardingPlayFabId);
        writer.WriteMember(MemberKey.RegardingDisplayName, RegardingDisplayName);
        writer.WriteMember(MemberKey.IssueType, (int)IssueType);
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
        case MemberKey.RegardingPlayFabId:
            RegardingPlayFabId = reader.ReadValueAsString(64);
            break;
        case MemberKey.RegardingDisplayName:
            RegardingDisplayName = reader.ReadValueAsString(64);
            break;
        case MemberKey.IssueType:
            // The cast keeps any int read, including values that no named member of
            // ModerationIssueType has.
            IssueType = (ModerationIssueType)reader.ReadValueAsInt32();
            break;
        }   
    }

    /// <summary>
    /// Keys 1 to 5 must stay the same in WriteMembers and ReadMember.
    /// </summary>
    static class MemberKey
    {
        public const int FromPlayFabId = 1;
        public const int FromDisplayName = 2;
        public const int RegardingPlayFabId = 3;
        public const int RegardingDisplayName = 4;
        public const int IssueType = 5;
    }
}
