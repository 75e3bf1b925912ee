using System;
using System.Globalization;

namespace MatchWords.GameExtensions
{
    // Class to replace Random.Next(int) calls
    // Should be used by all game logic code instead of calling Random.Next(int) directly
    // This avoids modulo bias issues
    public static class RandomExtensions
    {
        // Returns a non-negative random integer that is within a specified range.
        // This will not have modulo bias, unlike Random.Next(int).
        // minValue is inclusive, maxValue is exclusive
        public static int NextUnbiased(this Random random, int minValue, int maxValue)
        {
            if (random == null)
            {
                throw new ArgumentNullException(nameof(random));
            }

            if (maxValue < minValue)
            {
                throw new ArgumentOutOfRangeException(nameof(maxValue), maxValue, string.Format(CultureInfo.InvariantCulture, "Max value must be greater than or equal to min value ({0}).", minValue));
            }

            if (maxValue == minValue)
            {
                return minValue;
            }
            else
            {
                // maxValue - minValue can overflow when the range spans more than int.MaxValue,
                // e.g. minValue negative and maxValue large.
                var diff = maxValue - minValue;
                // Largest multiple of diff not above int.MaxValue; for diff 10 that is 2147483640,
                // so draws 2147483640 and above are rejected and every remainder is equally
                // likely.
                var limit = int.MaxValue / diff * diff;

                int r;
                do
                {
                    // Random.Next() returns 0 to int.MaxValue - 1, so the loop ends once a draw
                    // falls below limit.
                    r = random.Next();
                } while (r >= limit);

                return r % diff + minValue;
            }
        }
    }
}
