using System;
using System.Globalization;
using System.Text;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Writes a number with a Verhoeff check digit appended, grouped as the player types it
    /// ("1-2345-6789"), and reads it back, refusing any text whose check digit does not match.
    /// </summary>
    internal static class VerhoeffCheckDigitEncoding
    {
        static readonly byte[,] Multiplication =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 2, 3, 4, 0, 6, 7, 8, 9, 5 },
            { 2, 3, 4, 0, 1, 7, 8, 9, 5, 6 },
            { 3, 4, 0, 1, 2, 8, 9, 5, 6, 7 },
            { 4, 0, 1, 2, 3, 9, 5, 6, 7, 8 },
            { 5, 9, 8, 7, 6, 0, 4, 3, 2, 1 },
            { 6, 5, 9, 8, 7, 1, 0, 4, 3, 2 },
            { 7, 6, 5, 9, 8, 2, 1, 0, 4, 3 },
            { 8, 7, 6, 5, 9, 3, 2, 1, 0, 4 },
            { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 },
        };

        static readonly byte[,] Permutation =
        {
            { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 },
            { 1, 5, 7, 6, 2, 8, 3, 0, 9, 4 },
            { 5, 8, 0, 3, 7, 9, 6, 1, 4, 2 },
            { 8, 9, 1, 6, 0, 4, 3, 5, 2, 7 },
            { 9, 4, 5, 8, 1, 7, 6, 2, 0, 3 },
            { 4, 2, 8, 9, 3, 5, 7, 0, 6, 1 },
            { 2, 7, 9, 3, 8, 0, 6, 4, 1, 5 },
            { 7, 0, 4, 2, 6, 5, 3, 1, 8, 9 },
        };

        static readonly byte[] Inverse = { 0, 4, 3, 2, 1, 5, 6, 7, 8, 9 };

        public static string EncodeValueWithCheckDigit(ulong value)
        {
            var digits = value.ToString(CultureInfo.InvariantCulture);
            var check = Inverse[GetChecksum(digits, 1)];
            var text = new StringBuilder(digits + (char)('0' + check));

            // A dash after the first digit, then after every four.
            for (int i = 1; i < text.Length; i += 5)
            {
                text.Insert(i, '-');
            }

            return text.ToString();
        }

        public static bool TryDecodeValueWithCheckDigit(string text, out ulong value)
        {
            value = 0;
            var digits = text?.Replace("-", string.Empty).Trim();

            if (string.IsNullOrEmpty(digits) || digits.Length < 2)
            {
                return false;
            }

            foreach (var c in digits)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return GetChecksum(digits, 0) == 0
                && ulong.TryParse(digits.AsSpan(0, digits.Length - 1), NumberStyles.None, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Runs the Verhoeff checksum over the digits from the right, starting at position
        /// <paramref name="offset"/> (1 when the check digit is still to be appended).
        /// </summary>
        static int GetChecksum(string digits, int offset)
        {
            var c = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                var digit = digits[digits.Length - 1 - i] - '0';
                c = Multiplication[c, Permutation[(i + offset) % 8, digit]];
            }

            return c;
        }
    }
}
