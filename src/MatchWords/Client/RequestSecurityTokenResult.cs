namespace MatchWords.Client
{
    /// <summary>
    /// Result of a security token request, with an error code and the player's credentials.
    /// </summary>
    struct RequestSecurityTokenResult
    {
        public ErrorCode ErrorCode;
        public byte[] AccessToken;
        public byte[] ProofKey;
        public string UserId;
        public ulong LinkCode;
    }
}
