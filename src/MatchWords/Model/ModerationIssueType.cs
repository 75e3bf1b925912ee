/*
 * Moderation issue kinds with explicit values; zero is Unspecified.
 */
namespace MatchWords.Model
{
    public enum ModerationIssueType
    {
        Unspecified = 0,
        InappropriateName = 1,
        ExcessiveHighFiving = 2,
        Other = 3
    }
}
