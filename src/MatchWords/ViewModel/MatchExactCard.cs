using NorreTo.PlatformServices;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// "QUOTE CARD": collected by its hidden word only. Each move that collects another card
    /// reveals one letter, and revealing the last one collects it.
    /// </summary>
    public sealed class MatchExactCard : Card
    {
        public MatchExactCard(int id)
            : base(id)
        {
        }

        public override CardType CardType => CardType.MatchExact;

        protected override bool IsMatch(string word) => word == Word;

        protected override void OnWordSet(RandomSequenceGenerator random)
        {
            Hint = new string(HiddenLetter, Word.Length);
        }

        protected override bool OnOtherCardCollected()
        {
            NextHint();
            return IsHintComplete;
        }

        protected override bool WillCompleteOnOtherCardCollected()
        {
            return Hint != null && Hint.IndexOf(HiddenLetter) == Hint.LastIndexOf(HiddenLetter);
        }
    }
}
