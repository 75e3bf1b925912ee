namespace NorreTo.PlatformServices
{
    using System;
    using System.Buffers.Binary;
    using System.Collections.Generic;

    /// <summary>
    /// A seeded random sequence (xorshift64*) whose position can be saved and restored through
    /// <see cref="State"/>, so the same seed always gives the same values.
    /// </summary>
    public sealed class RandomSequenceGenerator : IRandomSequence
    {
        /// <summary>
        /// Guards the state when the instance is shared between threads.
        /// </summary>
        private readonly object _syncObject;

        /// <summary>
        /// The current position in the sequence; never zero.
        /// </summary>
        private ulong _state;

        /// <summary>
        /// Initializes a new instance of this type.
        /// </summary>
        /// <param name="seed">The seed the sequence starts from.</param>
        /// <param name="isThreadSafe"><c>true</c> to lock around each value drawn.</param>
        public RandomSequenceGenerator(int seed, bool isThreadSafe)
        {
            _syncObject = isThreadSafe ? new object() : null;

            // SplitMix64 spreads small seeds over the whole state.
            var z = unchecked((ulong)seed + 0x9E3779B97F4A7C15UL);
            z = unchecked((z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL);
            z = unchecked((z ^ (z >> 27)) * 0x94D049BB133111EBUL);
            z ^= z >> 31;
            _state = z == 0 ? 0x9E3779B97F4A7C15UL : z;
        }

        /// <summary>
        /// Gets or sets the position in the sequence as 8 bytes, for saving a game.
        /// </summary>
        public byte[] State
        {
            get
            {
                var bytes = new byte[8];
                BinaryPrimitives.WriteUInt64LittleEndian(bytes, _state);
                return bytes;
            }

            set
            {
                if (value == null || value.Length != 8)
                {
                    throw new ArgumentException("Invalid state.", nameof(value));
                }

                var state = BinaryPrimitives.ReadUInt64LittleEndian(value);
                _state = state == 0 ? 0x9E3779B97F4A7C15UL : state;
            }
        }

        /// <summary>
        /// Returns a non-negative value below <see cref="int.MaxValue"/>.
        /// </summary>
        public int Next()
        {
            return Next(0, int.MaxValue);
        }

        /// <summary>
        /// Returns a value from <paramref name="minValue"/> up to, but not including, <paramref name="maxValue"/>, without modulo bias.
        /// </summary>
        public int Next(int minValue, int maxValue)
        {
            if (maxValue < minValue)
            {
                throw new ArgumentOutOfRangeException(nameof(maxValue));
            }

            var range = (ulong)((long)maxValue - minValue);
            if (range == 0)
            {
                return minValue;
            }

            var limit = uint.MaxValue + 1UL - ((uint.MaxValue + 1UL) % range);
            ulong value;
            do
            {
                value = NextUInt32();
            }
            while (value >= limit);

            return (int)(minValue + (long)(value % range));
        }

        /// <summary>
        /// Reorders the items in place (Fisher-Yates).
        /// </summary>
        public void Shuffle<TItem>(List<TItem> items)
        {
            for (int i = items.Count - 1; i > 0; i--)
            {
                var j = Next(0, i + 1);
                (items[i], items[j]) = (items[j], items[i]);
            }
        }

        /// <summary>
        /// Reorders the items in place (Fisher-Yates).
        /// </summary>
        public void Shuffle<TItem>(TItem[] items)
        {
            for (int i = items.Length - 1; i > 0; i--)
            {
                var j = Next(0, i + 1);
                (items[i], items[j]) = (items[j], items[i]);
            }
        }

        private uint NextUInt32()
        {
            if (_syncObject == null)
            {
                return Step();
            }

            lock (_syncObject)
            {
                return Step();
            }
        }

        private uint Step()
        {
            _state ^= _state >> 12;
            _state ^= _state << 25;
            _state ^= _state >> 27;
            return (uint)(unchecked(_state * 0x2545F4914F6CDD1DUL) >> 32);
        }
    }
}
