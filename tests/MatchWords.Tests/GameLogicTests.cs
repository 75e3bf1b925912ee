/*
 * Checks the word-matching game's rules, and the level, daily challenge, statistics and link-code
 * helpers around it. A static GameMain is started once and initializes WordLists and LevelSelector
 * before any test runs, because CardGame, the level reads and the selectors all depend on those
 * singletons. Most tests build a CardGame from words, a seed and a stack count, give it a deck,
 * call Deal, and then drive it through SubmitWord or RequestHint before reading its score, stars
 * and stacks. The level tests compare what LevelSelector or DailyChallengeSelector returns with a
 * level read straight from the shipped .pbon data files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Firebase.RemoteConfig;
using MatchWords.View;
using MatchWords.ViewModel;
using NorreTo.PlatformServices;
using NorreTo.Serialization.PortableBinary;
using Xunit;

namespace MatchWords.Tests
{
    /// <summary>
    /// The rules of a game, played through CardGame on the shipped dictionary and levels.
    /// </summary>
    [Collection("Game")]
    public class GameLogicTests
    {
        /// <summary>
        /// Set by the type initializer before the class is first used, so WordLists and
        /// LevelSelector are ready before any test reads a level or builds a CardGame.
        /// </summary>
        static readonly GameMain Game = Start();

        static GameMain Start()
        {
            var game = RunningGame.Game;
            WordLists.Instance.Initialize(game);
            LevelSelector.Instance.Initialize(game);
            return game;
        }

        /// <summary>
        /// The game words for the length-card deals, used beside the single bingo word STARE.
        /// </summary>
        static readonly string[] GameWords = { "RATE", "STAR", "TEAR", "ARTS" };

        /// <summary>
        /// Two stacks of two length cards: the tops hold RATE and STAR, the bottoms come next.
        /// </summary>
        static CardGame DealLengthCards()
        {
            // SetDeck replaces a generated deck with four MatchLengthCards with ids 0 to 3. Deal
            // must follow it to lay them out.
            var game = new CardGame(new[] { "STARE" }, GameWords, 1, stackCount: 2);
            game.SetDeck(Enumerable.Range(0, 4).Select(id => (Card)new MatchLengthCard(id)));
            game.Deal();
            return game;
        }

        [Fact]
        public void WordCollectsTheCardsItMatchesWithComboBonusAndStars()
        {
            var game = DealLengthCards();
            Assert.Equal(new[] { "RATE", "STAR" }, game.TopCards.Select(card => card.Word));

            // TEAR has four letters, so it matches both four-letter length cards on top and
            // collects them in one move.
            Assert.Equal(SubmitWordResult.Accepted, game.SubmitWord("TEAR"));

            // Two 4-letter cards (100 each) and the two-card bonus of 100; thresholds are
            // 400 x 2/4 x 0.6, 1.2 and 1.6.
            Assert.Equal(300, game.Score);
            Assert.Equal((120, 240, 320), (game.OneStarScore, game.TwoStarScore, game.ThreeStarScore));
            // A score of 300 passes the two-star threshold of 240 but not the three-star one of
            // 320, so the count is 2.
            Assert.Equal(2, game.StarCount);
            // The ids show that the bottom cards 0 and 1 are now on top, and they hold RATE and
            // STAR as the first pair did.
            Assert.Equal(new[] { 0, 1 }, game.TopCards.Select(card => card.Id));
            Assert.Equal(new[] { "RATE", "STAR" }, game.TopCards.Select(card => card.Word));
        }

        [Fact]
        public void WordIsRejectedForEachReason()
        {
            var game = DealLengthCards();
            // Records TEAR as used, which the AlreadyUsed check below relies on.
            game.SubmitWord("TEAR");

            // Each of these words fails a different check, and the asserts below show that none of
            // the rejections changes the score or the move count.
            Assert.Equal(SubmitWordResult.TooShort, game.SubmitWord("AT"));
            Assert.Equal(SubmitWordResult.NotValid, game.SubmitWord("RTAE"));
            Assert.Equal(SubmitWordResult.AlreadyUsed, game.SubmitWord("TEAR"));

            // A word that matches no card is not recorded, so it stays open.
            Assert.Equal(SubmitWordResult.NotAccepted, game.SubmitWord("ART"));
            Assert.Equal(SubmitWordResult.NotAccepted, game.SubmitWord("ART"));
            Assert.Equal(300, game.Score);
            Assert.Equal(1, game.MoveCount);
        }

        [Fact]
        public void BingoCollectsEveryTopCardAndTheLastCardEndsTheGame()
        {
            var game = DealLengthCards();
            var gameOver = 0;
            // Counts the GameOver events, which tells whether the first bingo leaves the game
            // running and whether the second ends it exactly once.
            game.GameOver += (sender, e) => gameOver++;

            Assert.Equal(SubmitWordResult.Accepted, game.SubmitWord("STARE"));
            // Two five-letter cards at 125 each, plus 1000 for the bingo word, give 1250.
            Assert.Equal(2 * 125 + 1000, game.Score);
            Assert.Equal(0, gameOver);

            Assert.Equal(SubmitWordResult.Accepted, game.SubmitWord("ASTER"));
            // The second bingo collects the two bottom cards for another 1250, which doubles the
            // score to 2500, empties every stack and raises GameOver once.
            Assert.Equal(2 * (2 * 125 + 1000), game.Score);
            Assert.True(game.Stacks.All(stack => stack.IsEmpty));
            Assert.Equal(1, gameOver);
            Assert.Equal(3, game.StarCount);
        }

        [Fact]
        public void HintRevealsOneLetterAndTheFullHintIsPlayed()
        {
            var game = DealLengthCards();
            // Kept before the hints, because playing the full hint collects this card and changes
            // the stack's top.
            var card = game.Stacks[0].TopCard;

            game.RequestHint(game.Stacks[0]);
            // The first hint shows the first letter of RATE and a dash for each hidden letter.
            Assert.Equal("R---", card.Hint);

            for (int i = 0; i < 3; i++)
            {
                game.RequestHint(game.Stacks[0]);
            }

            // RATE collects both length cards.
            Assert.True(card.IsComplete);
            // The same 300 as submitting TEAR: two four-letter cards plus the two-card bonus.
            Assert.Equal(300, game.Score);
        }

        [Fact]
        public void EachCardKindCollectsByItsRule()
        {
            // The fixed seed makes the titles and corners that SetWord picks repeatable, yet the
            // asserts still read them from the cards.
            var random = new RandomSequenceGenerator(7, false);

            var plus = CardFactory.Create(CardType.MatchAll, 0);
            plus.SetWord("STARE", random);
            // Only the first and last letters of the MatchAll title are used, and Q, which STARE
            // lacks, pads the probe words.
            var (first, second) = (plus.Title[0], plus.Title[plus.Title.Length - 1]);
            // The two letters in reverse order are accepted, so their order does not matter; a
            // probe without the last letter is refused.
            Assert.True(plus.PreviewSubmitMove("Q" + second + first));
            Assert.False(plus.PreviewSubmitMove("Q" + first));

            var pair = CardFactory.Create(CardType.MatchSequence, 0);
            pair.SetWord("STARE", random);
            // The MatchSequence title is a run of letters taken from STARE, which must appear in
            // order in the word.
            Assert.Contains(pair.Title, "STARE");
            Assert.True(pair.PreviewSubmitMove("Q" + pair.Title));
            Assert.False(pair.PreviewSubmitMove(new string(pair.Title.Reverse().ToArray())));

            var firstLast = CardFactory.Create(CardType.MatchFirstAndLast, 0);
            firstLast.SetWord("STARE", random);
            // The card keeps STARE's S and E; SQE starts and ends with them, while SEQ ends with
            // Q.
            Assert.True(firstLast.PreviewSubmitMove("SQE"));
            Assert.False(firstLast.PreviewSubmitMove("SEQ"));

            // Corner letters are 2 to 4 of the word's; each other collection removes one, and
            // removing the last collects the card.
            var corners = CardFactory.Create(CardType.MatchCorners, 0);
            corners.SetWord("STARE", random);
            // Empty corners are null and add nothing when the letters are joined.
            var letters = string.Concat(corners.Corners.Where(corner => corner != null));
            Assert.InRange(letters.Length, 2, 4);
            Assert.True(corners.PreviewSubmitMove("Q" + letters));
            Assert.False(corners.PreviewSubmitMove("Q" + letters.Substring(1)));
            // With 3 corner letters the loop runs twice: each CompleteMove removes a corner while
            // at least two remain, and PreviewCompleteMove stays false until only one is left.
            for (int i = 1; i < letters.Length; i++)
            {
                Assert.False(corners.PreviewCompleteMove("ANY"));
                corners.CompleteMove("ANY");
            }

            Assert.True(corners.PreviewCompleteMove("ANY"));
            corners.CompleteMove("ANY");
            Assert.True(corners.IsComplete);

            // A quote card takes its word only; other collections reveal its letters.
            var quote = CardFactory.Create(CardType.MatchExact, 0);
            quote.SetWord("STARE", random);
            // The quote card starts with every letter hidden and refuses the anagram ASTER.
            Assert.Equal("-----", quote.Hint);
            Assert.False(quote.PreviewSubmitMove("ASTER"));
            // Collecting with TEAR reveals the letter S without completing the card.
            quote.CompleteMove("TEAR");
            Assert.Equal("S----", quote.Hint);
            Assert.True(quote.SubmitMove("STARE"));
        }

        [Fact]
        public void SavedGameRestoresTheSameCardsAndScore()
        {
            // The words, seed, stack count and deck type of level 300 build the game that is
            // saved.
            var level = LevelSelector.Instance.GetLevel(300);
            var game = new CardGame(level.GetBingoWords(), level.GetGameWords(), level.Seed, level.StackCount);
            game.GenerateDeck(level.DeckType);
            game.Deal();
            // A word move and a hint give the saved state a changed score, stack and hint to
            // restore.
            game.SubmitWord(game.Stacks[1].TopCard.Word);
            game.RequestHint(game.Stacks[0]);

            SaveManager.Instance.SaveGame("test", game);
            // The saved entry is restored into a game built from the same level values that has
            // never been dealt.
            var restored = new CardGame(level.GetBingoWords(), level.GetGameWords(), level.Seed, level.StackCount);
            Assert.True(SaveManager.Instance.TryRestoreGame("test", restored));
            // The entry is removed before the asserts, so a failing assert does not leave it
            // behind.
            SaveManager.Instance.RemoveGame("test");

            Assert.Equal(game.Score, restored.Score);
            // Describe covers every card in every stack, not just the tops.
            Assert.Equal(Describe(game), Describe(restored));

            // The random sequence continues where it was, so both deal the next cards alike.
            var word = game.TopCards.First().Word;
            game.SubmitWord(word);
            restored.SubmitWord(word);
            Assert.Equal(Describe(game), Describe(restored));
        }

        [Fact]
        public void NewGameShowsNoQuoteCardOnTop()
        {
            // The last cards dealt are the visible ones; levels from deck type 3 deal quote cards.
            foreach (var level in Enumerable.Range(1000, 40).Select(LevelSelector.Instance.GetLevel).Where(level => level.DeckType >= 3))
            {
                // Runs over levels 1000 to 1039, keeping those with deck type 3 or higher.
                var game = new CardGame(level.GetBingoWords(), level.GetGameWords(), level.Seed, level.StackCount);
                game.GenerateDeck(level.DeckType);
                game.Deal();
                Assert.DoesNotContain(game.TopCards, card => card.CardType == CardType.MatchExact);
            }
        }

        /// <summary>
        /// Writes each stack as its cards from index 0 to Count - 1 joined by commas, and joins the
        /// stacks with " | ". Each card gives its type, id, word, title, hint and corner letters.
        /// </summary>
        static string Describe(CardGame game)
            => string.Join(" | ", game.Stacks.Select(stack => string.Join(",", Enumerable.Range(0, stack.Count).Select(i => stack.GetAt(i)).Select(card =>
                $"{card.CardType}:{card.Id}:{card.Word}:{card.Title}:{card.Hint}:{string.Concat(card.Corners)}"))));

        /// <summary>
        /// Each row pairs a level number with the data file and index it must come from. 4500 is
        /// the highest such level, because the theory further down repeats the levels above it.
        /// </summary>
        [Theory]
        [InlineData(2, "levels_1", 1)]
        [InlineData(1234, "levels_2", 233)]
        [InlineData(4500, "levels_5", 499)]
        public void LevelNumberReadsItsFileAndIndex(int levelNumber, string file, int index)
        {
            AssertSameLevel(ReadLevel(file, index), LevelSelector.Instance.GetLevel(levelNumber));
        }

        [Fact]
        public void RemoteOnboardingOptionGivesANewPlayerTheAlternateFirstLevels()
        {
            var remoteConfig = FirebaseRemoteConfig.Instance;
            try
            {
                // Sets the remote value that the fetch below reads into Settings.
                remoteConfig.PutTestValue("onboarding_option", OnboardingOption.Alternate.ToString());
                FetchRemoteConfig(OnboardingOption.Alternate);
                AssertSameLevel(ReadLevel("levels-alt", 0), LevelSelector.Instance.GetLevel(1));
            }
            finally
            {
                // Clears the test value and fetches again, so the shared Settings go back to the
                // default option for the rest of the collection.
                remoteConfig.PutTestValue("onboarding_option", null);
                FetchRemoteConfig(OnboardingOption.Default);
            }
        }

        /// <summary>
        /// Starts the settings update on the game thread, then polls every 50 ms, up to 100 times
        /// (about 5 seconds), until Settings holds the expected option. It then asserts that a
        /// fetch was recorded.
        /// </summary>
        static void FetchRemoteConfig(int onboardingOption)
        {
            RunningGame.OnGameThread(() => RemoteConfigProvider.Instance.TryUpdateSettings());
            // The fetch completes on the main looper, after this call.
            for (int i = 0; i < 100 && Settings.Instance.OnboardingOption != onboardingOption; i++)
                Thread.Sleep(50);
            Assert.True(Settings.Instance.HasFetchedRemoteConfig);
        }

        [Theory]
        [InlineData(4501)]
        [InlineData(7000)]
        public void LevelAboveTheStoredOnesRepeatsAShuffledStoredLevel(int levelNumber)
        {
            // Rounds of 1999 levels; odd rounds take the stored levels after the first 1999.
            var round = (levelNumber - 4501) / 1999;
            // For level 7000, the 2499 levels past 4501 give round 1 and index 500, so the stored
            // level is 501 + 1999 + the round-1 permutation's value at 500. Round 0 starts at 501
            // and odd rounds start at 2500.
            var stored = 501 + (round & 1) * 1999 + RandomSequencePermutation.Create(1999, round).GetValueAt((levelNumber - 4501) % 1999);

            var level = LevelSelector.Instance.GetLevel(levelNumber);
            AssertSameLevel(LevelSelector.Instance.ReadLevel(stored), level);
            // The seed is the requested level number, not the number of the stored level it
            // repeats.
            Assert.Equal(levelNumber, level.Seed);
        }

        [Fact]
        public void ShuffledSequenceOfAnOddLengthHoldsEveryIndexOnce()
        {
            foreach (var length in new[] { 9, 15, 21 })
            {
                for (int seed = 0; seed < 20; seed++)
                {
                    var permutation = RandomSequencePermutation.Create(length, seed);
                    // Sorting the permuted indexes and finding 0 to length - 1 shows that each
                    // index appears exactly once.
                    Assert.Equal(Enumerable.Range(0, length), Enumerable.Range(0, length).Select(permutation.GetValueAt).OrderBy(i => i));
                }
            }
        }

        [Fact]
        public void DailyChallengeIsTheDaysLevelOncePerDay()
        {
            var challenge = DailyChallengeSelector.GetChallengeNumberToday();
            // Challenges run in cycles of 1747. Challenge 1750 is cycle 1, index 3, giving 1001 +
            // 2 × the permutation value + 1. Even cycles take levels 1001, 1003 and so on; odd
            // cycles take 1002, 1004 and so on.
            var stored = 1001 + 2 * RandomSequencePermutation.Create(1747, challenge / 1747).GetValueAt(challenge % 1747) + (challenge / 1747 & 1);

            var level = DailyChallengeSelector.Instance.GetLevelToday();
            AssertSameLevel(LevelSelector.Instance.ReadLevel(stored), level);
            Assert.Equal((challenge, challenge), (level.Seed, level.LevelNumber));

            PlayerStatistics.Clear();
            // With cleared statistics the challenge is not offered. At level number 2 it is
            // offered, and once today's challenge number is recorded it is not offered again.
            Assert.False(DailyChallengeSelector.Instance.IsAvailableToday);
            PlayerStatistics.SetValue(PlayerStatistics.Shared, levelNumber: 2);
            Assert.True(DailyChallengeSelector.Instance.IsAvailableToday);
            PlayerStatistics.SetValue(PlayerStatistics.Shared, dailyChallengeNumber: challenge);
            Assert.False(DailyChallengeSelector.Instance.IsAvailableToday);
        }

        static Level ReadLevel(string file, int index)
        {
            using (var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Content", "Data", file + ".pbon")))
            {
                return new LevelReader(new PortableBinaryObjectReader(stream)).ReadLevelAt(index);
            }
        }

        static void AssertSameLevel(Level expected, Level actual)
        {
            // Levels are matched only on their bingo words, game words, stack count and deck type;
            // the seed is not compared.
            Assert.Equal(expected.GetBingoWords(), actual.GetBingoWords());
            Assert.Equal(expected.GetGameWords(), actual.GetGameWords());
            Assert.Equal((expected.StackCount, expected.DeckType), (actual.StackCount, actual.DeckType));
        }

        [Fact]
        public void QuotaStreakAndOvertimeFollowTheDayRollover()
        {
            var today = DateTimeExtensions.GetGameDayNumber();
            var manager = StatisticsManager.Instance;

            // Yesterday met the quota with a streak of 1; today's first update starts a new day.
            PlayerStatistics.Clear();
            PlayerStatistics.InitValue(PlayerStatistics.Shared, today - 10);
            PlayerStatistics.AddValue(PlayerStatistics.Shared, oneStarCount: 100);
            PlayerStatistics.SetValue(PlayerStatistics.Shared, levelNumber: 30, dayNumber: today - 1, starQuotaDayNumber: today - 1, starQuotaStreak: 1);
            // The stored day is yesterday, so this Update rolls over to today and takes the
            // current one-star count of 100 as today's baseline.
            manager.Update();
            Assert.Equal((today, 100), (PlayerStatistics.Shared.DayNumber, PlayerStatistics.Shared.StarQuotaBaseline));
            Assert.Equal(9, manager.StarQuotaRemaining);
            Assert.False(manager.IsInOvertime);

            // Nine stars meet the quota: the streak grows and the bonus pays 5000 x 2.
            PlayerStatistics.AddValue(PlayerStatistics.Shared, oneStarCount: 9);
            manager.Update();
            // Reaching 109 stars leaves nothing remaining and puts the player in overtime.
            Assert.True(manager.IsInOvertime);
            Assert.Equal(2, PlayerStatistics.Shared.StarQuotaStreak);
            Assert.True(manager.TryClaimQuotaBonus(out var bonus, out _, out _));
            Assert.Equal(10000, bonus);
            // The bonus can be claimed only once.
            Assert.False(manager.TryClaimQuotaBonus(out _, out _, out _));

            // A missed day breaks the streak.
            PlayerStatistics.SetValue(PlayerStatistics.Shared, dayNumber: today - 1, starQuotaDayNumber: today - 3);
            // Setting the stored day to yesterday forces another rollover, and a quota day three
            // days back means a day passed without meeting the quota.
            manager.Update();
            PlayerStatistics.AddValue(PlayerStatistics.Shared, oneStarCount: 9);
            manager.Update();
            Assert.Equal(0, PlayerStatistics.Shared.StarQuotaStreak);
            Assert.True(manager.TryClaimQuotaBonus(out bonus, out _, out _));
            Assert.Equal(15000, bonus);
        }

        [Fact]
        public void LinkCodeWithAWrongCheckDigitIsRefused()
        {
            var text = VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(1234567890123456);
            // Digits are grouped in fours from the right, with the check digit ending the last
            // group: 16 digits plus one give 1-2345-6789-0123-456 and the check digit.
            Assert.Equal("1-2345-6789-0123-456" + text[^1], text);
            Assert.True(VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(text, out var value));
            Assert.Equal(1234567890123456UL, value);

            // Raises the check digit by one modulo 10, so 9 becomes 0.
            var wrong = text[..^1] + (char)('0' + (text[^1] - '0' + 1) % 10);
            Assert.False(VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(wrong, out _));
            // Swapping the adjacent 2 and 3 must be caught as well.
            Assert.False(VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(text.Replace("2345", "3245"), out _));
        }
    }
}
