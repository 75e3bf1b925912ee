/*
 * Response-level error codes, where None is zero and UpdateRequired is one.
 */
namespace MatchWords.Model.Protocol
{
    public enum ResponseErrorCode
    {
        None = 0,
        UpdateRequired = 1
    }
}
