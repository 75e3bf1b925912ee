/*
 * Message body carrying only an integer error code under key 1; InitializeMembers resets it to 0,
 * WriteMembers always writes it, and ReadMember reads it back when the key matches.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

sealed class ModerationResponse : MessageBody
{
    public int ErrorCode;
    
    protected override void InitializeMembers()
    {
        base.InitializeMembers();
        
        // Zero is the value left when the error code member is absent.
        ErrorCode = 0;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.ErrorCode:
            ErrorCode = reader.ReadValueAsInt32();
            break;
        }   
    }
    
    static class MemberKey
    {
        public const int ErrorCode = 1;
    }
}
