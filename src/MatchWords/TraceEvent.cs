namespace MatchWords
{
    /// <summary>Ids for <see cref="NorreTo.Diagnostics.Trace"/> messages of the game's controls.</summary>
    public static class TraceEvent
    {
        public const uint Popover_Dismissed = 0x504F5001;
        public const uint Popover_NoMultipleTasks = 0x504F5002;
        public const uint Popover_NoMultipleShows = 0x504F5003;
        public const uint Popover_Text = 0x504F5004;
        public const uint Popover_Button = 0x504F5005;
    }
}
