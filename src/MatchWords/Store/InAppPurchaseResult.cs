/*
 * Purchase outcomes with implicit values starting at zero, InProgress first.
 */
namespace MatchWords.Store
{
    public enum InAppPurchaseResult
    {
        InProgress,
        Canceled,
        Failed,
        AlreadyOwned
    }
}
