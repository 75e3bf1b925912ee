/*
 * Authorization result codes: zero succeeds, negatives mean failure or no support, positives name
 * specific problems.
 */
namespace MatchWords.Model.Protocol
{
    public enum AuthorizationErrorCode
    {
        NotSupported = -2,
        Fail = -1,
        Success = 0,
        EmailConfirmationRequired = 1,
        InvalidEmail = 2,
        RegistrationNotFound = 3,
        InvalidPin = 4
    }
}
