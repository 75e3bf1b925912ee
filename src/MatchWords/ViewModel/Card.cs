using System;
using System.Diagnostics;
using NorreTo.PlatformServices;
using NorreTo.Serialization;
using MatchWords.View;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// One card of the deck. It gets a game word when it reaches the top of a stack and is
    /// collected by a word that meets its rule; the subclasses hold the rules.
    /// </summary>
    public abstract class Card
    {
        /// <summary>
        /// Index into <see cref="Corners"/>.
        /// </summary>
        public enum CardCorner
        {
            TopLeft = 0,
            TopRight = 1,
            BottomLeft = 2,
            BottomRight = 3,
        }

        /// <summary>
        /// Member keys of the saved card; stored in saves, so values must stay fixed.
        /// </summary>
        static class MemberKey
        {
            internal const int Word = 1;
            internal const int Title = 2;
            internal const int Hint = 3;
            internal const int Corners = 4;
            internal const int IsComplete = 5;
        }

        /// <summary>
        /// A hidden letter in <see cref="Hint"/>, and a removed corner in the saved corners.
        /// </summary>
        protected const char HiddenLetter = '-';

        long _bonusStartTimestamp;

        protected Card(int id)
        {
            Id = id;
            Corners = new string[4];
        }

        public int Id { get; }

        public abstract CardType CardType { get; }

        /// <summary>
        /// Index into the theme's card themes, which follow the order of <see cref="CardType"/>.
        /// </summary>
        public int CardThemeId => (int)CardType - 1;

        /// <summary>
        /// The game word the card holds; null until the card is visible.
        /// </summary>
        public string Word { get; private set; }

        public string Title { get; protected set; }

        /// <summary>
        /// Letters in the four corners; null where there is none.
        /// </summary>
        public string[] Corners { get; }

        /// <summary>
        /// The revealed letters of <see cref="Word"/>, with '-' for each hidden one; null before
        /// any hint.
        /// </summary>
        public string Hint { get; protected set; }

        public bool IsHintComplete => Hint != null && Hint.IndexOf(HiddenLetter) < 0;

        public bool IsComplete { get; private set; }

        public TimeSpan BonusDuration { get; set; }

        /// <summary>
        /// The share of the bonus timer left, from 1 down to 0; 0 when no timer runs.
        /// </summary>
        public float BonusPercentRemaining
        {
            get
            {
                if (_bonusStartTimestamp == 0 || BonusDuration <= TimeSpan.Zero)
                {
                    return 0;
                }

                var elapsed = Stopwatch.GetElapsedTime(_bonusStartTimestamp);
                return (float)Math.Max(0, 1 - (elapsed.TotalSeconds / BonusDuration.TotalSeconds));
            }
        }

        /// <summary>
        /// Raised on each move and when the card gets its word, so the view knows to sync.
        /// </summary>
        public int ChangeVersion { get; set; }

        public bool HasChangedStacks { get; set; }

        internal CardView View { get; set; }

        public void StartBonusTimer()
        {
            _bonusStartTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Gives the card its word; <paramref name="random"/> picks the letters the card shows.
        /// </summary>
        public void SetWord(string word, RandomSequenceGenerator random)
        {
            Word = word;
            OnWordSet(random);
            ChangeVersion++;
        }

        /// <summary>
        /// Reveals the first hidden letter of the word.
        /// </summary>
        public void NextHint()
        {
            if (Word == null || IsHintComplete)
            {
                return;
            }

            var hint = (Hint ?? new string(HiddenLetter, Word.Length)).ToCharArray();
            var index = Array.IndexOf(hint, HiddenLetter);
            hint[index] = Word[index];
            Hint = new string(hint);
        }

        /// <summary>
        /// Tests the word against the card's rule; a match collects the card.
        /// </summary>
        public bool SubmitMove(string word)
        {
            var accepted = !IsComplete && IsMatch(word);

            if (accepted)
            {
                IsComplete = true;
            }

            return accepted;
        }

        public bool PreviewSubmitMove(string word)
        {
            return !IsComplete && IsMatch(word);
        }

        /// <summary>
        /// Runs on every top card after a move that collected a card.
        /// </summary>
        public void CompleteMove(string word)
        {
            if (!IsComplete && OnOtherCardCollected())
            {
                IsComplete = true;
            }
        }

        /// <summary>
        /// Whether <see cref="CompleteMove"/> would collect this card.
        /// </summary>
        public bool PreviewCompleteMove(string word)
        {
            return !IsComplete && WillCompleteOnOtherCardCollected();
        }

        /// <summary>
        /// Collects the card whatever its rule, as a bingo does.
        /// </summary>
        public void CompleteCard(string word)
        {
            IsComplete = true;
        }

        protected abstract bool IsMatch(string word);

        /// <summary>
        /// Sets the title, corners or hint from <see cref="Word"/>.
        /// </summary>
        protected abstract void OnWordSet(RandomSequenceGenerator random);

        /// <summary>
        /// Called when another card is collected; returns true if that meets this card's rule.
        /// </summary>
        protected virtual bool OnOtherCardCollected()
        {
            return false;
        }

        protected virtual bool WillCompleteOnOtherCardCollected()
        {
            return false;
        }

        internal void WriteTo(ObjectWriter writer)
        {
            writer.WriteStartObject();

            if (Word != null)
            {
                writer.WriteMember(MemberKey.Word, Word);
            }

            if (Title != null)
            {
                writer.WriteMember(MemberKey.Title, Title);
            }

            if (Hint != null)
            {
                writer.WriteMember(MemberKey.Hint, Hint);
            }

            var corners = new char[Corners.Length];
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = Corners[i]?[0] ?? HiddenLetter;
            }

            writer.WriteMember(MemberKey.Corners, new string(corners));
            writer.WriteMember(MemberKey.IsComplete, IsComplete);
            writer.WriteEndObject();
        }

        internal void ReadFrom(ObjectReader reader)
        {
            if (reader.ReadStartObject())
            {
                while (reader.ReadNextMemberKey())
                {
                    switch (reader.MemberKey)
                    {
                        case MemberKey.Word:
                            Word = reader.ReadValueAsString(64);
                            break;

                        case MemberKey.Title:
                            Title = reader.ReadValueAsString(64);
                            break;

                        case MemberKey.Hint:
                            Hint = reader.ReadValueAsString(64);
                            break;

                        case MemberKey.Corners:
                            var corners = reader.ReadValueAsString(Corners.Length);
                            for (int i = 0; i < Corners.Length && i < corners.Length; i++)
                            {
                                Corners[i] = corners[i] == HiddenLetter ? null : corners.Substring(i, 1);
                            }
                            break;

                        case MemberKey.IsComplete:
                            IsComplete = reader.ReadValueAsBoolean();
                            break;
                    }
                }

                reader.ReadEndObject();
            }

            // The view shows the restored state as a first sync, without reveal effects.
            ChangeVersion = 1;
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"{CardType} {Id}: {Word}");
        }
    }
}
