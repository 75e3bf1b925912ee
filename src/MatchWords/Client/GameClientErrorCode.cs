namespace MatchWords.Client
{
    /// <summary>
    /// Codes that GameClient gives when no answer of the server's own was read. The server's codes
    /// are zero for success and negative for failure.
    /// </summary>
    static class GameClientErrorCode
    {
        public const int Success = 0;

        /// <summary>
        /// No server address is set, the server could not be reached, or its reply could not be read
        /// or did not carry a valid signature.
        /// </summary>
        public const int NetworkError = -1000;

        /// <summary>
        /// The server did not accept the player's credentials; they are dropped so that new ones are
        /// requested.
        /// </summary>
        public const int Unauthorized = -1001;

        /// <summary>
        /// The server needs a newer build of the game.
        /// </summary>
        public const int UpdateRequired = -1002;
    }
}
