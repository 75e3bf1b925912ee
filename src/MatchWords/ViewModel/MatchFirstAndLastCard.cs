using NorreTo.PlatformServices;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// "FIRST &amp; LAST CARD": collected by a word that starts and ends with the first and last
    /// letters of its word.
    /// </summary>
    public sealed class MatchFirstAndLastCard : Card
    {
        public MatchFirstAndLastCard(int id)
            : base(id)
        {
        }

        public override CardType CardType => CardType.MatchFirstAndLast;

        protected override bool IsMatch(string word)
            => word[0] == Word[0] && word[word.Length - 1] == Word[Word.Length - 1];

        protected override void OnWordSet(RandomSequenceGenerator random)
        {
            Title = Word[0] + ".." + Word[Word.Length - 1];
        }
    }
}
