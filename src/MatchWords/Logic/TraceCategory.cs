namespace MatchWords.Logic
{
    /// <summary>Ids for <see cref="NorreTo.Diagnostics.Trace"/> messages, by the part of the game that writes them.</summary>
    public static class TraceCategory
    {
        public const uint UI = 0x55490000;
    }
}
