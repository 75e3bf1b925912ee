using NorreTo.PlatformServices;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// "PLUS CARD": collected by a word containing both of two letters of its word, shown as
    /// the first and last characters of the title ("A+T").
    /// </summary>
    public sealed class MatchAllCard : Card
    {
        public MatchAllCard(int id)
            : base(id)
        {
        }

        public override CardType CardType => CardType.MatchAll;

        protected override bool IsMatch(string word)
            => word.IndexOf(Title[0]) >= 0 && word.IndexOf(Title[Title.Length - 1]) >= 0;

        protected override void OnWordSet(RandomSequenceGenerator random)
        {
            var first = Word[random.Next(0, Word.Length)];
            var others = Word.Replace(first.ToString(), string.Empty);

            // A word of one repeated letter asks for that letter twice.
            var second = others.Length > 0 ? others[random.Next(0, others.Length)] : first;
            Title = first + "+" + second;
        }
    }
}
