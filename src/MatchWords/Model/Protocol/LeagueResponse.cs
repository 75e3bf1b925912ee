/*
 * Message body returning an error code plus optional current and previous league info. The error
 * code is always written. Each LeagueInfo is written as a nested member only when it is non-null,
 * so a reader leaves a missing one at the null set by InitializeMembers.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

sealed class LeagueResponse : MessageBody
{
    public int ErrorCode;
    public LeagueInfo CurrentLeagueInfo;
    public LeagueInfo PreviousLeagueInfo;
    
    protected override void InitializeMembers()
    {
        base.InitializeMembers();
        
        ErrorCode = 0;
        CurrentLeagueInfo = null;
        PreviousLeagueInfo = null;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
        
        // WriteStartMember and WriteEndMember wrap the nested object that LeagueInfo.WriteTo
        // produces, so ReadMember can hand the reader straight to LeagueInfo.ReadFrom.
        if (CurrentLeagueInfo != null)
        {
            writer.WriteStartMember(MemberKey.CurrentLeagueInfo);
            
            CurrentLeagueInfo.WriteTo(writer);
            
            writer.WriteEndMember();
        }
        
        if (PreviousLeagueInfo != null)
        {
            writer.WriteStartMember(MemberKey.PreviousLeagueInfo);
            
            PreviousLeagueInfo.WriteTo(writer);
            
            writer.WriteEndMember();
        }
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.ErrorCode:
            ErrorCode = reader.ReadValueAsInt32();
            break;
        
        case MemberKey.CurrentLeagueInfo:
            // A new instance is filled and only then assigned, so the field is replaced rather
            // than merged with an earlier value.
            var currentLeagueInfo = new LeagueInfo();
            currentLeagueInfo.ReadFrom(reader);
            CurrentLeagueInfo = currentLeagueInfo;
            break;

        case MemberKey.PreviousLeagueInfo:
            var previousLeagueInfo = new LeagueInfo();
            previousLeagueInfo.ReadFrom(reader);
            PreviousLeagueInfo = previousLeagueInfo;
            break;
        }   
    }
    
    static class MemberKey
    {
        public const int ErrorCode = 1;
        public const int CurrentLeagueInfo = 2;
        public const int PreviousLeagueInfo = 3;
    }
}
