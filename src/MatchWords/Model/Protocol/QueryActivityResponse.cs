/*
 * Message body returning an error code and a list of activity messages. The list is written as an
 * array of nested objects, which ReadMember rebuilds one by one.
 */
using System.Collections.Generic;
using NorreTo.Messaging;
using NorreTo.Serialization;
using MatchWords.Model.PlayFab;

namespace MatchWords.Model.Protocol;

sealed class QueryActivityResponse : MessageBody
{
    public int ErrorCode;
    public List<ActivityMessage> Messages;
    
    protected override void InitializeMembers()
    {
        ErrorCode = 0;
        // Messages starts as the shared static empty list, so a response that never receives a
        // messages member still writes an empty array.
        Messages = EmptyMessagesList;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
        
        writer.WriteStartMember(MemberKey.Messages);
        writer.WriteStartArray();
        
        foreach (var message in Messages)
        {
            message.WriteTo(writer);
        }
        
        writer.WriteEndArray();
        writer.WriteEndMember();
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.ErrorCode:
            ErrorCode = reader.ReadValueAsInt32();
            break;
        case MemberKey.Messages:
            // When the array opens, a fresh list replaces Messages; otherwise Messages keeps its
            // current list.
            if (reader.ReadStartArray())
            {
                var list = new List<ActivityMessage>();
                // Each array value is read into a new ActivityMessage and appended in order.
                while (reader.MoveToNextArrayValue())
                {
                    var message = new ActivityMessage();
                    message.ReadFrom(reader);
                    list.Add(message);
                }
                reader.ReadEndArray();
                Messages = list;
            }
            break;
        }   
    }
    
    internal static readonly List<ActivityMessage> EmptyMessagesList = new List<ActivityMessage>();
    
    static class MemberKey
    {
        public const int ErrorCode = 1;
        public const int Messages = 2;
    }
}
