/*
 * Carries an ad state and an optional description for ad status events, and formats them as the
 * status text that AdManager stores.
 */
using System;

namespace MatchWords.ViewModel
{
    internal sealed class AdEventArgs : EventArgs
    {
        public static readonly AdEventArgs Empty = new AdEventArgs(AdState.Uninitialized);

        public readonly AdState State;
        public readonly string Description;

        public AdEventArgs(AdState state, string description = null)
        {
            State = state;
            Description = description;
        }

        public override string ToString()
        {
            // A null or empty description prints the state alone, so no empty parentheses appear.
            if (string.IsNullOrEmpty(Description))
            {
                return $"{State}";
            }
            return $"{State} ({Description})";
        }
    }
}
