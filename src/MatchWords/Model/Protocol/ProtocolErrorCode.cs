/*
 * Protocol result code with only two values: Fail as -1 and Success as 0.
 */
namespace MatchWords.Model.Protocol
{
    public enum ProtocolErrorCode
    {
        Fail = -1,
        Success = 0
    }
}
