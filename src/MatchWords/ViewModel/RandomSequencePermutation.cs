using System;
using System.Numerics;
using NorreTo.PlatformServices;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Maps index i to (a + i * b) mod N, which goes through every index once when gcd(b, N) is 1.
    /// For example, N = 5, a = 2, b = 3 gives 2, 0, 3, 1, 4.
    /// </summary>
    class RandomSequencePermutation
    {
        int N;
        int a;
        int b;

        private RandomSequencePermutation(int N, int a, int b)
        {
            this.N = N;
            this.a = a;
            this.b = b;
        }

        public static RandomSequencePermutation Create(int sequenceLength, int seed)
        {
            // The step b is drawn again until it shares no factor with sequenceLength, so the
            // mapping covers all elements of the sequence; the sequenceLength must be odd.
            if ((sequenceLength & 1) == 0)
            {
                throw new ArgumentOutOfRangeException("sequenceLength");
            }

            var rsg = new RandomSequenceGenerator(seed, false);

            int a = rsg.Next(0, sequenceLength);
            // b starts at 1 so the step is never 0, which would map every index to a.
            int b;
            do
            {
                b = rsg.Next(1, sequenceLength);
            }
            while (!BigInteger.GreatestCommonDivisor(b, sequenceLength).IsOne);
            return new RandomSequencePermutation(sequenceLength, a, b);
        }

        /// <summary>
        /// Return the value of the element at index i for this RandomSequencePermutation
        /// </summary>
        /// <param name="i">must be between 0 and N - 1, inclusive</param>
        public int GetValueAt(int i)
        {
            if (i < 0 || i >= N)
            {
                throw new ArgumentOutOfRangeException("i");
            }
            // i * b can overflow int when N is large.
            return (a + i * b) % N;
        }
    }
}
