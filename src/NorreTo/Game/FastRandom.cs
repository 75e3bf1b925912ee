namespace NorreTo.Game
{
    /// <summary>
    /// A small, fast random source for visual effects (xorshift64); not for game rules.
    /// </summary>
    public sealed class FastRandom
    {
        private ulong _state;

        public FastRandom(ulong seed)
        {
            _state = seed == 0 ? 0x9E3779B97F4A7C15UL : seed;
        }

        /// <summary>
        /// Returns a value from 0 up to, but not including, 1.
        /// </summary>
        public float NextSingle()
        {
            _state ^= _state << 13;
            _state ^= _state >> 7;
            _state ^= _state << 17;
            // 24 bits fit a float exactly, so the result never rounds up to 1.
            return (_state >> 40) * (1f / (1 << 24));
        }
    }
}
