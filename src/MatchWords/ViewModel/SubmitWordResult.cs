/*
 * Word submission outcomes; NotAccepted is zero, so it is the default.
 */
namespace MatchWords.ViewModel
{
    public enum SubmitWordResult
    {
        NotAccepted,
        Accepted,
        NotValid,
        AlreadyUsed,
        TooShort
    }
}
