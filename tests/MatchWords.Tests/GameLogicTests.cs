using MatchWords.ViewModel;
using Xunit;

namespace MatchWords.Tests
{
    /// <summary>
    /// The rules of a game, played on the shipped dictionary and levels.
    /// </summary>
    [Collection("Game")]
    public class GameLogicTests
    {
        [Fact]
        public void LinkCodeWithAWrongCheckDigitIsRefused()
        {
            var text = VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(1234567890123456);
            Assert.Equal("1-2345-6789-0123-456" + text[^1], text);
            Assert.True(VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(text, out var value));
            Assert.Equal(1234567890123456UL, value);

            var wrong = text[..^1] + (char)('0' + (text[^1] - '0' + 1) % 10);
            Assert.False(VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(wrong, out _));
            Assert.False(VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(text.Replace("2345", "3245"), out _));
        }
    }
}
