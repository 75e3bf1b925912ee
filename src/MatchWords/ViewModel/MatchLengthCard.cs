using System.Globalization;
using NorreTo.PlatformServices;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// "N CARD": collected by any word as long as its own.
    /// </summary>
    public sealed class MatchLengthCard : Card
    {
        public MatchLengthCard(int id)
            : base(id)
        {
        }

        public override CardType CardType => CardType.MatchLength;

        protected override bool IsMatch(string word) => word.Length == Word.Length;

        protected override void OnWordSet(RandomSequenceGenerator random)
        {
            Title = Word.Length.ToString(CultureInfo.InvariantCulture);
        }
    }
}
