/*
 * Two message bodies for getting a security token. The request sends a user id and a 64-bit link
 * code. The response carries an authorization error code, access token and proof key bytes, a user
 * id and a link code. The response writes each member only when it differs from its
 * InitializeMembers default, so a reader that meets no member for a field leaves that field at its
 * default.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol;

sealed class RequestSecurityTokenRequest : MessageBody
{
    public string UserId;
    public ulong LinkCode;
    
    protected override void InitializeMembers()
    {
        UserId = null;
        LinkCode = 0;
    }
    
    protected override void WriteMembers(IObjectWriter writer)
    {
        writer.WriteMember(MemberKey.UserId, UserId);
        writer.WriteMember(MemberKey.LinkCode, LinkCode);
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.UserId:
            UserId = reader.ReadValueAsString(64);
            break;
        case MemberKey.LinkCode:
            LinkCode = reader.ReadValueAsUInt64();
            break;
        }   
    }
    
    static class MemberKey
    {
        public const int UserId = 1;
        public const int LinkCode = 2;
    }

}

public sealed class RequestSecurityTokenResponse : MessageBody
{
    public AuthorizationErrorCode ErrorCode { get; set; }
    public byte[] AccessToken { get; set; }
    public byte[] ProofKey { get; set; }
    public string UserId { get; set; }
    public ulong LinkCode { get; set; }

    protected override void InitializeMembers()
    {
        ErrorCode = AuthorizationErrorCode.Success;
        AccessToken = null;
        ProofKey = null;
        UserId = null;
        LinkCode = 0;
    }

    protected override void WriteMembers(IObjectWriter writer)
    {
        // Success is the default, so it is left out, and a reader that finds no error code member
        // keeps Success.
        if (ErrorCode != AuthorizationErrorCode.Success)
            writer.WriteMember(MemberKey.ErrorCode, (int)ErrorCode);
        if (AccessToken != null)
            writer.WriteMember(MemberKey.AccessToken, AccessToken);
        if (ProofKey != null)
            writer.WriteMember(MemberKey.ProofKey, ProofKey);
        if (UserId != null)
            writer.WriteMember(MemberKey.UserId, UserId);
        // A link code of 0 is not written; reading the message back still gives 0, from
        // InitializeMembers.
        if (LinkCode != 0)
            writer.WriteMember(MemberKey.LinkCode, LinkCode);
    }

    protected override void ReadMember(IObjectReader reader)
    {
        switch (reader.MemberKey)
        {
        case MemberKey.ErrorCode:
            ErrorCode = (AuthorizationErrorCode)reader.ReadValueAsInt32();
            break;
        case MemberKey.AccessToken:
            // The token and the proof key are each read with a limit of 16 * 1024 = 16384.
            AccessToken = reader.ReadValueAsBytes(16 * 1024);
            break;
        case MemberKey.ProofKey:
            ProofKey = reader.ReadValueAsBytes(16 * 1024);
            break;
        case MemberKey.UserId:
            UserId = reader.ReadValueAsString(64);
            break;
        case MemberKey.LinkCode:
            LinkCode = reader.ReadValueAsUInt64();
            break;
        }
    }
    
    /// <summary>
    /// Request and response use separate key sets: key 1 is UserId in the request but ErrorCode
    /// here.
    /// </summary>
    static class MemberKey
    {
        public const int ErrorCode = 1;
        public const int AccessToken = 2;
        public const int ProofKey = 3;
        public const int UserId = 4;
        public const int LinkCode = 5;
    }
    
}
