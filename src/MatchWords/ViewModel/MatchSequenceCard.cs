using NorreTo.PlatformServices;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// "PAIR CARD": collected by a word containing its title, two neighbouring letters of its
    /// word, in that order.
    /// </summary>
    public sealed class MatchSequenceCard : Card
    {
        public MatchSequenceCard(int id)
            : base(id)
        {
        }

        public override CardType CardType => CardType.MatchSequence;

        protected override bool IsMatch(string word) => word.Contains(Title);

        protected override void OnWordSet(RandomSequenceGenerator random)
        {
            Title = Word.Substring(random.Next(0, Word.Length - 1), 2);
        }
    }
}
