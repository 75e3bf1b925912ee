namespace MatchWords
{
    /// <summary>Ids for <see cref="NorreTo.Diagnostics.Trace"/> messages of the game's services.</summary>
    public static class TraceId
    {
        public const uint PlayFab = 0x50464142;
        public const uint Network = 0x4E455457;
    }
}
