/*
 * Message body carrying a league id under key 1: InitializeMembers resets it to 0 after the base
 * reset, WriteMembers writes it, and ReadMember fills it when the current member key matches.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

sealed class LeagueRequest : MessageBody
{
    public int LeagueId;
    
    protected override void InitializeMembers()
    {
        base.InitializeMembers();
        
        LeagueId = 0;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.LeagueId, LeagueId);
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.LeagueId:
            LeagueId = reader.ReadValueAsInt32();
            break;
        }   
    }
    
    static class MemberKey
    {
        public const int LeagueId = 1;
    }
}
