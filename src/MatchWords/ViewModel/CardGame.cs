/*
 * Runs one word-matching round. A deck of cards, one per game word, is dealt round-robin into a
 * fixed number of stacks, and each stack's top card is given an unused target word. Callers build
 * the deck with GenerateDeck or SetDeck, then call Deal, or call ReadFrom to restore a saved
 * round; both paths go through Initialize, which reseeds the random source, ranks preferred words
 * and sets the star thresholds. SubmitWord and RequestHint check a word against every top card,
 * score the cards it completes, record the word in the shared used-word set, then refill top-card
 * words and recheck that no two visible words clash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using NorreTo.Diagnostics;
using NorreTo.PlatformServices;
using NorreTo.Serialization;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Every move changes state in place. The same instance spans dealing, play and saving, and its
    /// events are raised directly from inside SubmitWord.
    /// </summary>
    public sealed class CardGame
    {
        /// <summary>
        /// The bingo word with its letters sorted, e.g. "STONE" becomes "ENOST". ReadFrom compares
        /// a save against it to refuse a round built from a different letter set.
        /// </summary>
        readonly string _normalizedBingoWord;
        readonly List<string> _originalLetters;

        /// <summary>
        /// Seeds both the deck order in GenerateDeck and _random in Initialize, so the same seed
        /// gives the same deck and the same opening word choices.
        /// </summary>
        readonly int _seed;
        readonly int _stackCount;

        Card[] _cards;
        CardStack[] _stacks;

        /// <summary>
        /// Recreated from _seed by Initialize and passed to Card.SetWord each time a top card gets
        /// its word. Its State is saved, so a restored round continues the same sequence.
        /// </summary>
        RandomSequenceGenerator _random;

        /// <summary>
        /// Accepted words with their match count and score. A word enters only when it completed at
        /// least one card; a used word can't be submitted again or become a top-card word.
        /// </summary>
        readonly UsedWordSet _usedWords = new UsedWordSet();
        /// <summary>
        /// Shorter submissions are rejected as TooShort before any dictionary lookup.
        /// </summary>
        int _minimumWordLength = 3;

        /// <summary>
        /// Only the first entry is normalized and defines the letter set; the others serve only to
        /// build the word list.
        /// </summary>
        readonly List<string> BingoWords;
        readonly List<string> GameWords;
        /// <summary>
        /// GameWords sorted longest first and rebuilt by each Initialize; MatchExact cards draw
        /// from it before the plain list.
        /// </summary>
        List<string> PreferredWords;

        /// <summary>
        /// bingoWords must hold at least one word, since its first entry is read at once. Both
        /// lists are copied into new List instances, so later changes to the caller's sequences
        /// have no effect here.
        /// </summary>
        public CardGame (IEnumerable<string> bingoWords, IEnumerable<string> gameWords, int seed, int stackCount)
        {
            this.BingoWords = new List<string> (bingoWords);
            this._normalizedBingoWord = GetNormalizedWord (this.BingoWords[0]);
            this.GameWords = new List<string> (gameWords);
            this._seed = seed;
            this._stackCount = stackCount;
            // Letters holds one string per letter, in sorted order, e.g. "ENOST" gives E, N, O, S,
            // T.
            _originalLetters = new List<string> (_normalizedBingoWord.Length);

            for (int i = 0; i < _normalizedBingoWord.Length; i++)
            {
                _originalLetters.Add (_normalizedBingoWord.Substring (i, 1));
            }

            Letters = _originalLetters.ToArray ();
            
            Trace.Write (
                1595777338u,
                FormattableString.Invariant ($"CardGame: {_normalizedBingoWord}:{seed}"));
        }

        public event EventHandler<Card> CardCompleted;
        public event EventHandler GameOver;
        public event EventHandler<ScoreChangedEventArgs> ScoreChanged;

        public int Score { get; private set; }

        /// <summary>
        /// Recomputed after each scoring move by comparing Score with the three thresholds set in
        /// Initialize.
        /// </summary>
        public int StarCount { get; private set; }

        public int OneStarScore { get; private set; }

        public int TwoStarScore { get; private set; }

        public int ThreeStarScore { get; private set; }

        /// <summary>
        /// Counts accepted words only. Rejected words, valid words that matched nothing and hint
        /// steps that don't finish a word add nothing.
        /// </summary>
        public int MoveCount
        {
            get
            {
                return _usedWords.Count;
            }
        }

        public string NormalizedBingoWord
        {
            get
            {
                return _normalizedBingoWord;
            }
        }

        public int BingoWordLength
        {
            get
            {
                return _normalizedBingoWord.Length;
            }
        }

        /// <summary>
        /// Set by OnGameOver when every stack is empty, and by ReadFrom when a save holds no
        /// stacked cards. SpreadFinalStacks does nothing once it is set.
        /// </summary>
        internal bool IsGameOver { get; private set; }

        /// <summary>
        /// Builds the end-of-round list in three passes: bingo words, then game words, then any
        /// accepted word found in neither list. Those last ones are flagged IsExtra and count as
        /// bingo when they have the bingo word's length. Match count and score come from
        /// _usedWords. SortedSet orders entries by GameWord's comparison and drops any entry its
        /// comparer treats as equal to one already added.
        /// </summary>
        internal IEnumerable<GameWord> GetGameWordsList ()
        {
            var list = new SortedSet<GameWord>();

            foreach (var word in BingoWords)
            {
                int matchCount;
                int score;

                _usedWords.TryGetProperties (word, out matchCount, out score);

                list.Add (
                    new GameWord (word)
                    {
                        IsBingo = true,
                        MatchCount = matchCount,
                        Score = score,
                        IsExtra = false,
                    });
            }

            foreach (var word in GameWords)
            {
                int matchCount;
                int score;

                _usedWords.TryGetProperties (word, out matchCount, out score);

                list.Add (
                    new GameWord (word)
                    {
                        IsBingo = false,
                        MatchCount = matchCount,
                        Score = score,
                        IsExtra = false,
                    });
            }

            foreach (var word in _usedWords)
            {
                if (!BingoWords.Contains (word) && !GameWords.Contains (word))
                {
                    int matchCount;
                    int score;

                    _usedWords.TryGetProperties (word, out matchCount, out score);

                    list.Add (
                        new GameWord (word)
                        {
                            IsBingo = word.Length == BingoWordLength,
                            MatchCount = matchCount,
                            Score = score,
                            IsExtra = true,
                        });
                }
            }

            // As an iterator, the method does no work until it is enumerated, so the list reflects
            // _usedWords at that moment rather than at the call.
            foreach (var gameWord in list)
            {
                yield return gameWord;
            }
        }

        public string[] Letters { get; private set; }

        public Card[] Cards
        {
            get
            {
                return _cards;
            }
        }

        public CardStack[] Stacks
        {
            get
            {
                return _stacks;
            }
        }

        /// <summary>
        /// Creates one card per game word, each type drawn by a ShuffleSelector over a fresh
        /// generator seeded with _seed, so the same seed and deckType give the same deck. deckType
        /// 101 yields only MatchAll cards. Otherwise each value from 1 to 5 adds more types, with
        /// weights 0.40, 0.20, 0.15, 0.15, then 0.10 for each of the last two; values above 5 other
        /// than 101 act like 5. The deck is then reordered so the cards Deal will put on top suit
        /// the opening.
        /// </summary>
        public void GenerateDeck (int deckType)
        {
            var random = new RandomSequenceGenerator (_seed, false);
            var gameWordsCount = GameWords.Count;

            // The second argument is 1.25 times the word count, truncated: 20 words give 25, 10
            // words give 12.
            var selector = new ShuffleSelector<CardType> (random, (int) (gameWordsCount * 1.25));

            if (deckType == 101)
            {
                selector.AddSelection (1.00, CardType.MatchAll);
            }
            else
            {
                if (deckType >= 1)
                {
                    selector.AddSelection (0.40, CardType.MatchLength);
                }

                if (deckType >= 2)
                {
                    selector.AddSelection (0.20, CardType.MatchAll);
                }

                if (deckType >= 3)
                {
                    selector.AddSelection (0.15, CardType.MatchExact);
                }

                if (deckType >= 4)
                {
                    selector.AddSelection (0.15, CardType.MatchCorners);
                }

                if (deckType >= 5)
                {
                    selector.AddSelection (0.10, CardType.MatchSequence);
                    selector.AddSelection (0.10, CardType.MatchFirstAndLast);
                }
            }

            var cards = new List<Card> ();

            // Card ids are the loop index, 0 to count - 1. The saved stacks in WriteTo and
            // ReadFrom refer back to cards by these ids.
            for (int i = 0; i < gameWordsCount; i++)
            {
                var card = CardFactory.Create (selector.Next (), i);
                cards.Add (card);
            }

            // With two stacks, the last two cards are the two opening top cards. If neither is
            // MatchLength, the first earlier MatchLength card is swapped into the last slot, so
            // one opening card is MatchLength. With no MatchLength card in the deck the order
            // stays as it is. The check reads cards[Count - 2], so it needs at least two game
            // words.
            if (_stackCount == 2 
                && cards[cards.Count - 1].CardType != CardType.MatchLength 
                && cards[cards.Count - 2].CardType != CardType.MatchLength)
            {
                for (int i = 0; i < cards.Count - 2; i++)
                {
                    if (cards[i].CardType == CardType.MatchLength)
                    {
                        var temp = cards[cards.Count - 1];
                        cards[cards.Count - 1] = cards[i];
                        cards[i] = temp;
                        break;
                    }
                }
            }

            // Cards in the last _stackCount slots start on top of each stack, so a MatchExact
            // card there is swapped with the nearest earlier card of another type.
            for (int i = cards.Count - 1; i >= cards.Count - _stackCount; i--)
            {
                if (cards[i].CardType == CardType.MatchExact)
                {
                    // The scan goes downward. A MatchExact card moved into another of the last
                    // slots is met again by the outer loop and pushed lower. If every earlier card
                    // is MatchExact, no swap happens and the card stays on top.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (cards[j].CardType != CardType.MatchExact)
                        {
                            var temp = cards[i];
                            cards[i] = cards[j];
                            cards[j] = temp;
                            break;
                        }
                    }
                }
            }

            _cards = cards.ToArray ();
        }

        /// <summary>
        /// Replaces the deck with a copy of the given cards in their given order. Deal then stacks
        /// them exactly so, without the reordering GenerateDeck applies.
        /// </summary>
        public void SetDeck (IEnumerable<Card> cards)
        {
            _cards = new List<Card> (cards).ToArray ();
        }

        /// <summary>
        /// Sorts characters by char value, so anagrams share one key: "TONES" and "STONE" both give
        /// "ENOST". The comparison is ordinal, so case matters.
        /// </summary>
        static string GetNormalizedWord (string word)
        {
            var letters = new List<char> (word);
            letters.Sort ();
            return new string (letters.ToArray ());
        }

        /// <summary>
        /// Must run before stacks are filled. Deal and ReadFrom both call it, and it replaces
        /// _stacks with empty stacks, so calling it again discards the current layout.
        /// </summary>
        void Initialize ()
        {
            Trace.Write (2136327773u, $"Initialize: {_seed}");

            _random = new RandomSequenceGenerator (_seed, false);

            // Preferred words are simply longer words
            PreferredWords = new List<string> (GameWords);
            // The comparator puts longer words first by returning 1 when a is shorter. List.Sort
            // is not stable, so words of equal length may come in any order.
            PreferredWords.Sort ((a, b) =>
                {
                    return a.Length < b.Length ? 1 : (a.Length > b.Length ? -1 : 0);
                });

            var score = 0;

            foreach (var preferredWord in PreferredWords)
            {
                score += GetWordScore (preferredWord);
            }

            // The thresholds scale the total score of all game words by the stack count over 4. A
            // total of 2000 with 4 stacks gives 1200, 2400 and 3200; with 2 stacks it gives 600,
            // 1200 and 1600.
            var factor = _stackCount / 4.0;

            OneStarScore = (int) (score * factor * 0.6);
            TwoStarScore = (int) (score * factor * 1.2);
            ThreeStarScore = (int) (score * factor * 1.6);

            _stacks = new CardStack[_stackCount];

            for (int i = 0; i < _stacks.Length; i++)
            {
                _stacks[i] = new CardStack (i);
            }
        }

        /// <summary>
        /// Must follow GenerateDeck or SetDeck, since it reads _cards. Card i goes onto stack i mod
        /// stack count, each new card on top, so the last stackCount cards start on top: 10 cards
        /// over 4 stacks leave cards 8, 9, 6 and 7 on top. Returns true on every path.
        /// </summary>
        public bool Deal (bool setBonusTimers = false)
        {
            Trace.Write (2144781167u, $"Deal: {_seed}");

            Initialize ();

            // Fill stacks from top to bottom
            int stackIndex = 0;

            for (int i = 0; i < _cards.Length; i++)
            {
                _stacks[stackIndex].Add (_cards[i]);

                if (++stackIndex >= _stacks.Length)
                {
                    stackIndex = 0;
                }
            }

            if (setBonusTimers)
            {
                // Durations grow toward the bottom: in a 3-card stack the top card gets 7.5 s, the
                // next 15 s and the bottom 22.5 s. Every timer starts here, at deal time, not when
                // its card becomes visible.
                foreach (var stack in _stacks)
                {
                    for (int j = 0; j < stack.Count; j++)
                    {
                        var card = stack.GetAt (j);
                        card.BonusDuration = TimeSpan.FromSeconds (7.5 * (stack.Count - j));
                        card.StartBonusTimer ();
                    }
                }
            }

            // Words are assigned only after all stacks are filled, so each assignment sees the
            // words already given to earlier stacks' top cards and picks a different one.
            SetTopCardWords ();
            ValidateHints (); 

            return true;
        }

        /// <summary>
        /// Generate a hint for all visible cards
        /// </summary>
        void SetTopCardWords ()
        {
            foreach (var stack in _stacks)
            {
                var card = stack.TopCard;

                // Cards that already carry a word are skipped, so this can run after every move
                // and only newly exposed top cards draw a word.
                if (card != null && card.Word == null)
                {
                    OnCardVisible (card, stack);
                }
            }
        }

        /// <summary>
        /// Enumerate all the visible cards
        /// </summary>
        public IEnumerable<Card> TopCards
        {
            get
            {
                // Yields in stack order and skips empty stacks. Being lazy, it reflects the stacks
                // as they are during each enumeration.
                foreach (var stack in _stacks)
                {
                    var card = stack.TopCard;

                    if (card != null)
                    {
                        yield return card;
                    }
                }
            }
        }

        /// <summary>
        /// MatchExact cards first try PreferredWords, longest first, then fall back to GameWords,
        /// which can yield the same words again. OnCardVisible takes only the first result.
        /// </summary>
        IEnumerable<string> EnumerateAvailableWords (CardType cardType)
        {
            if (cardType == CardType.MatchExact)
            {
                foreach (var word in EnumerateAvailableWords (PreferredWords))
                {
                    yield return word;
                }
            }

            foreach (var word in EnumerateAvailableWords (GameWords))
            {
                yield return word;
            }
        }

        /// <summary>
        /// Yields words in list order that are neither used nor already the word of a visible card.
        /// Each candidate rescans TopCards, so the check uses the top cards as they are when that
        /// word is reached.
        /// </summary>
        IEnumerable<string> EnumerateAvailableWords (List<string> wordList)
        {
            foreach (var word in wordList)
            {
                if (!_usedWords.Contains (word))
                {
                    var found = false;
                    
                    foreach (var card in TopCards)
                    {
                        if (card.Word == word)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        yield return word;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same checks as SubmitWord in the same order (length, reuse, dictionary), but
        /// changes only each top card's View.IsMatched flag. Cards without a View are ignored. A
        /// bingo-length word marks every card. When any card accepts, a second pass lets the
        /// unmarked cards accept through PreviewCompleteMove. On any other result, every flag is
        /// cleared.
        /// </summary>
        public SubmitWordResult PreviewWord (string word)
        {
            var result = SubmitWordResult.NotAccepted;

            if (word.Length >= _minimumWordLength)
            {
                if (!_usedWords.Contains (word))
                {
                    if (WordLists.Instance.IsValidWord (word))
                    {
                        var isBingo = word.Length == BingoWordLength;

                        foreach (var stack in _stacks)
                        {
                            var card = stack.TopCard;

                            if (card != null && card.View != null)
                            {
                                bool accepted;

                                if (isBingo)
                                {
                                    // Complete all the cards
                                    accepted = true;
                                }
                                else
                                {
                                    // Submit the word with partial matching
                                    accepted = card.PreviewSubmitMove (word);
                                }

                                // The flag is assigned only when its value differs, so flags that
                                // are already correct are not written again.
                                if (card.View.IsMatched != accepted)
                                {
                                    card.View.IsMatched = accepted;
                                }

                                if (accepted)
                                {
                                    result = SubmitWordResult.Accepted;
                                }
                            }
                        }

                        if (result == SubmitWordResult.Accepted)
                        {
                            foreach (var stack in _stacks)
                            {
                                var card = stack.TopCard;

                                if (card != null && card.View != null && !card.View.IsMatched)
                                {
                                    var accepted = card.PreviewCompleteMove (word);

                                    if (accepted)
                                    {
                                        card.View.IsMatched = accepted;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        result = SubmitWordResult.NotValid;
                    }
                }
                else
                {
                    result = SubmitWordResult.AlreadyUsed;
                }
            }
            else
            {
                result = SubmitWordResult.TooShort;
            }

            if (result != SubmitWordResult.Accepted)
            {
                foreach (var stack in _stacks)
                {
                    var card = stack.TopCard;

                    if (card != null && card.View != null)
                    {
                        card.View.IsMatched = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Submit a word to the game. Try to match all the cards.
        /// </summary>
        /// <returns><c>true</c>, if the word was accepted, <c>false</c> otherwise.</returns>
        public SubmitWordResult SubmitWord (string word)
        {
            Trace.Write (1768684705u, "SubmitWord: " + word);

            // Bumps ChangeVersion on the cards visible before the move, even if the word is then
            // rejected.
            OnMoveBegan ();

            var result = SubmitWordResult.NotAccepted;
            bool matched = false;

            if (word.Length >= _minimumWordLength)
            {
                if (!_usedWords.Contains (word))
                {
                    if (WordLists.Instance.IsValidWord (word))
                    {
                        // Any valid word as long as the bingo word counts as bingo, whatever its
                        // letters. It is Accepted outright and completes every top card.
                        var isBingo = word.Length == BingoWordLength;

                        if (isBingo)
                        {
                            Trace.Write (3015640448u, "Bingo");
                            result = SubmitWordResult.Accepted;
                        }

                        foreach (var stack in _stacks)
                        {
                            var card = stack.TopCard;

                            if (card != null)
                            {
                                if (isBingo)
                                {
                                    // Complete all the cards
                                    card.CompleteCard (word);
                                    matched = true;
                                }
                                else
                                {
                                    // Submit the word with partial matching
                                    var accepted = card.SubmitMove (word);

                                    // For a non-bingo word, a card must report acceptance exactly
                                    // when it became complete. Any mismatch throws before anything
                                    // is scored.
                                    if (accepted != card.IsComplete)
                                    {
                                        var exception = new Exception ("Word accepted without completing a card");
                                        Trace.Write (1835559874u, exception);
                                        throw exception;
                                    }

                                    Trace.Write (1659792051u, $"SubmitWord: Card: {card} Accepted: {accepted}");

                                    matched |= accepted;
                                }
                            }
                        }

                        // CompleteMove runs on every top card, complete or not, only after the
                        // whole SubmitMove pass and only when at least one card matched.
                        foreach (var stack in _stacks)
                        {
                            var card = stack.TopCard;

                            if (card != null)
                            {
                                if (matched)
                                {
                                    // We found at least one match so finish checking
                                    card.CompleteMove (word);
                                }
                            }
                        }

                        // Each completed card adds the word's base score; a non-bingo move is
                        // multiplied by 1 plus each completed card's remaining bonus. A 5-letter
                        // word completing 2 cards, one with 0.5 bonus left: base 2 × 125 = 250,
                        // combo bonus 100, multiplier 1.5, total 525. A 7-letter bingo clearing 4
                        // cards: 4 × 175 + 1000 = 1700.
                        if (matched)
                        {
                            // We found at least one match so finish the move 
                            var completeCount = 0;
                            var completeScore = 0;
                            var comboMultiplier = 1f;

                            foreach (var stack in _stacks)
                            {
                                var card = stack.TopCard;

                                if (card != null && card.IsComplete)
                                {
                                    completeCount++;
                                    completeScore += GetWordScore (word);

                                    var bonusPercentRemaining = card.BonusPercentRemaining;

                                    if (bonusPercentRemaining > 0 && !isBingo)
                                    {
                                        // Calculate the comboMultiplier
                                        comboMultiplier *= (1 + bonusPercentRemaining);
                                    }

                                    // Removing the card exposes the next card in that stack. That
                                    // card gets its word later, in OnMoveComplete, not in this
                                    // loop.
                                    stack.Remove (card);

                                    OnCardCompleted (card);
                                }
                            }

                            var bonusScore = 
                                isBingo ? 1000
                                    : completeCount >= 4 ? 500
                                    : completeCount >= 3 ? 250
                                    : completeCount >= 2 ? 100
                                    : 0;

                            var totalMoveScore = (int) ((completeScore + bonusScore) * comboMultiplier);

                            Score += totalMoveScore;

                            // With thresholds 1200/2400/3200, a total of 2500 gives 2 stars and
                            // 1199 gives 0.
                            if (Score >= ThreeStarScore)
                            {
                                StarCount = 3;
                            }
                            else if (Score >= TwoStarScore)
                            {
                                StarCount = 2;
                            }
                            else if (Score >= OneStarScore)
                            {
                                StarCount = 1;
                            }
                            else
                            {
                                StarCount = 0;
                            }

                            // The word is recorded in _usedWords only here, so a valid word that
                            // completes nothing can be tried again later.
                            OnWordAccepted (word, completeCount, isBingo, completeScore, bonusScore, comboMultiplier, totalMoveScore);
                            ScoreChanged?.Invoke (this, new ScoreChangedEventArgs (Score, completeScore, totalMoveScore, completeCount, word.Length, isBingo));
                        }

                        // A non-bingo word is Accepted only if some card matched. A valid word
                        // that matched nothing stays NotAccepted.
                        if (result == SubmitWordResult.NotAccepted && matched)
                        {
                            result = SubmitWordResult.Accepted;
                        }

                        // Runs for every dictionary-valid word, matched or not. Words rejected
                        // earlier skip it.
                        OnMoveComplete ();
                    }
                    else
                    {
                        result = SubmitWordResult.NotValid;
                    }
                }
                else
                {
                    result = SubmitWordResult.AlreadyUsed;
                }
            }
            else
            {
                result = SubmitWordResult.TooShort;
            }

            Trace.Write (3436719146u, $"SubmitWord: {result}");

            // Check for game over
            var gameOver = true;

            // This check runs after every call, including rejected words, and raises GameOver
            // whenever all stacks are empty.
            foreach (var stack in _stacks)
            {
                if (!stack.IsEmpty)
                {
                    gameOver = false;
                    break;
                }
            }

            if (gameOver)
            {
                OnGameOver ();
            }

            return result;
        }

        /// <summary>
        /// Requests the move a word forward
        /// </summary>
        /// <param name="stack">Stack.</param>
        public void RequestHint (CardStack stack)
        {
            // Advances the hint on the given stack's top card. Once the card reports
            // IsHintComplete, its Hint is sent through SubmitWord, which runs its own begin and
            // end steps, so OnMoveComplete then runs a second time here.
            Trace.Write (1441626408u, $"RequestHint: {stack}");
          
            OnMoveBegan ();

            var card = stack.TopCard;

            if (card != null)
            {
                card.NextHint ();

                if (card.IsHintComplete)
                {
                    SubmitWord (card.Hint);
                }
            }

            OnMoveComplete ();
        }

        /// <summary>
        /// Stores the word with the number of cards it completed and the move's final score, which
        /// GetGameWordsList and WriteTo read back. The multiplier is only traced.
        /// </summary>
        void OnWordAccepted (string word, int matchCount, bool isBingo, int baseScore, int bonusScore, float timerMultiplier, int score)
        {
            Trace.Write (
                469735998u, 
                $"AcceptWord: {word} MatchCount: {matchCount} IsBingo: {isBingo} BaseScore: {baseScore} BonusScore: {bonusScore} TimerMultiplier: {timerMultiplier:0.0###} Score: {score} TotalScore: {Score}");
            
            _usedWords.Add (word, matchCount, score);
        }

        /// <summary>
        /// Gives a newly exposed card the first available word for its type, with SetWord drawing
        /// on _random. A card that already has a word throws. When no word is left, the card is
        /// completed and removed without scoring, and CardCompleted is raised.
        /// </summary>
        void OnCardVisible (Card card, CardStack stack)
        {
            if (card.Word != null)
            {
                Trace.Write (1087214299u, $"Card {card} already visible on stack {stack}");
                throw new Exception ("Card already visible!");
            }

            var found = false;

            foreach (var candidateWord in EnumerateAvailableWords (card.CardType))
            {
                card.SetWord (candidateWord, _random);
                found = true;
                break;
            }

            if (!found)
            {
                Trace.Write (779669894u, $"No available words for card {card}");

                // No game words available
                card.CompleteCard (card.Word);
                stack.Remove (card);
                OnCardCompleted (card);
            }
        }

        void OnCardCompleted (Card card)
        {
            if (CardCompleted != null)
            {
                CardCompleted (this, card);
            }
        }

        /// <summary>
        /// Increments ChangeVersion on every visible card at the start of SubmitWord and
        /// RequestHint.
        /// </summary>
        void OnMoveBegan ()
        {
            foreach (Card card in TopCards)
            {
                card.ChangeVersion++;
            }
        }

        /// <summary>
        /// Order matters. Stacks are spread first, so cards moved onto empty stacks become top
        /// cards; then top cards without a word get one; then ValidateHints checks the result.
        /// </summary>
        void OnMoveComplete ()
        {
            SpreadFinalStacks ();
            SetTopCardWords ();
            ValidateHints ();
        }

        /// <summary>
        /// Enforces the top-card rules: each visible card has a word, that word is not in
        /// _usedWords, and no two visible cards share it. Any breach throws. It runs after Deal,
        /// after every valid move and at the end of ReadFrom.
        /// </summary>
        void ValidateHints ()
        {
            foreach (var card1 in TopCards)
            {
                if (card1.Word == null)
                {
                    Trace.Write (3107120938u, $"Missing hint for card {card1}");
                    throw new Exception ("Missing hint for card " + card1.Word + "!");
                }

                if (_usedWords.Contains (card1.Word))
                {
                    Trace.Write (1725138650u, $"Already used hint for card {card1}");
                    throw new Exception ("Already used hint for card " + card1.Word + "!");
                }

                foreach (var card2 in TopCards)
                {
                    if (!ReferenceEquals (card2, card1) && card1.Word == card2.Word)
                    {
                        Trace.Write (3382808498u, $"Duplicate hint for card {card1}");
                        throw new Exception ("Duplicate hint for card " + card1.Word + "!");
                    }
                }
            }
        }

        /// <summary>
        /// When exactly one stack still holds cards, moves its top cards one at a time onto empty
        /// stacks, so several top cards are visible again. At most stack count minus one cards
        /// move, and the big stack keeps at least one. Example: 4 stacks, one holding 5 cards,
        /// moves 3 and leaves 2; if it holds 2, one moves. A card whose HasChangedStacks is still
        /// clear after the search throws.
        /// </summary>
        void SpreadFinalStacks ()
        {
            if (!IsGameOver)
            {
                // Look for a single stack
                CardStack bigStack = null;

                foreach (var stack in _stacks)
                {
                    if (!stack.IsEmpty)
                    {
                        if (bigStack == null)
                        {
                            bigStack = stack;
                        }
                        else
                        {
                            bigStack = null;
                            break;
                        }
                    }
                }

                if (bigStack != null)
                {
                    for (int i = _stacks.Length - 1; bigStack.Count > 1 && i > 0; i--)
                    {
                        var card = bigStack.TopCard;

                        foreach (var stack in _stacks)
                        {
                            if (stack.IsEmpty)
                            {
                                bigStack.Remove (card);
                                stack.Add (card);
                                card.HasChangedStacks = true;
                                break;
                            }
                        }

                        if (!card.HasChangedStacks)
                        {
                            throw new Exception ("Spread stacks failed");
                        }
                    }
                }
            }
        }

        void OnGameOver ()
        {
            Trace.Write (747698507u, $"GameOver Score: {Score}");
            // The flag is set before GameOver is raised, so handlers already see it.
            IsGameOver = true;

            if (GameOver != null)
            {
                GameOver (this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 3 letters score 25, 4 letters score 100, and each further letter adds 25, so 6 letters
        /// give 150. A null word or one shorter than 3 gives 0.
        /// </summary>
        int GetWordScore (string word)
        {
            if (word == null || word.Length < 3)
            {
                return 0;
            }

            if (word.Length == 3)
            {
                return 25;
            }

            return 100 + ((word.Length - 4) * 25);
        }

        /// <summary>
        /// Numeric keys for the saved members. WriteTo writes 1, 2, 3, 8, 5 and 6. ReadFrom also
        /// accepts 4 and 7, which hold used words without scores, and reads members in any order.
        /// </summary>
        static class MemberKey
        {
            internal const int BingoWords = 1;
            internal const int Score = 2;
            internal const int RandomState = 3;

            internal const int UsedWords1 = 4;
            internal const int Cards = 5;
            internal const int Stacks = 6;
            internal const int UsedWords2 = 7;
            internal const int UsedWords3 = 8;
        }

        /// <summary>
        /// Requires Initialize to have run, since _random.State is read. Used words are written as
        /// objects keyed 1 word, 2 match count, 3 score. Cards are flattened: each card's type, its
        /// id and the card's own data follow one another in a single array. Stacks are written as
        /// arrays of card ids from bottom to top, which ReadFrom matches against the card list.
        /// </summary>
        internal void WriteTo (ObjectWriter writer)
        {
            writer.WriteStartObject ();
            writer.WriteMember (MemberKey.BingoWords, BingoWords);
            writer.WriteMember (MemberKey.Score, Score);
            writer.WriteMember (MemberKey.RandomState, _random.State);

            writer.WriteStartMember (MemberKey.UsedWords3);
            writer.WriteStartArray ();

            foreach (var word in _usedWords)
            {
                int matchCount;
                int score;

                _usedWords.TryGetProperties (word, out matchCount, out score);

                writer.WriteStartObject ();
                writer.WriteMember (1, word);
                writer.WriteMember (2, matchCount);
                writer.WriteMember (3, score);
                writer.WriteEndObject ();
            }

            writer.WriteEndArray ();
            writer.WriteEndMember ();

            writer.WriteStartMember (MemberKey.Cards);
            writer.WriteStartArray ();

            foreach (var card in _cards)
            {
                writer.WriteValue ((int) card.CardType);
                writer.WriteValue (card.Id);
                card.WriteTo (writer);
            }

            writer.WriteEndArray ();
            writer.WriteEndMember ();

            writer.WriteStartMember (MemberKey.Stacks);
            writer.WriteStartArray ();

            foreach (var stack in _stacks)
            {
                writer.WriteStartArray ();

                for (int i = 0; i < stack.Count; i++)
                {
                    var card = stack.GetAt (i);
                    writer.WriteValue (card.Id);
                }

                writer.WriteEndArray ();
            }

            writer.WriteEndArray ();
            writer.WriteEndMember ();

            writer.WriteEndObject ();
        }

        /// <summary>
        /// Restores a round written by WriteTo into a game built with the same bingo letters and
        /// stack count. Initialize runs first, giving fresh stacks and thresholds before saved
        /// values overwrite Score and the random state. Returns false when the letters differ or no
        /// card sits in any stack. Stack contents are resolved only after every member is read, so
        /// Stacks need not follow Cards.
        /// </summary>
        internal bool ReadFrom (ObjectReader reader)
        {
            var result = true;

            // Initialize
            Initialize ();

            // Expect {
            if (reader.ReadStartObject ())
            {
                var stackCards = new List<List<int>> ();

                while (result && reader.ReadNextMemberKey ())
                {
                    var memberKey = reader.MemberKey;

                    switch (memberKey)
                    {
                        case MemberKey.BingoWords:

                            // Only the letter set is compared; the saved list itself is not kept.
                            // A mismatch sets result false, which ends the member loop and skips
                            // rebuilding the stacks.
                            var bingoWords = reader.ReadValueAsStringArray (32);
                            var normalizedBingoWord = GetNormalizedWord (bingoWords[0]);

                            if (normalizedBingoWord != _normalizedBingoWord)
                            {
                                result = false;
                            }

                            break;

                        case MemberKey.Score:
                            Score = reader.ReadValueAsInt32 ();
                            break;

                        case MemberKey.RandomState:
                            // Overwrites the generator Initialize seeded, so later word picks
                            // continue where the saved round stopped.
                            _random.State = reader.ReadValueAsBytes (1 << 10);
                            break;

                        case MemberKey.UsedWords1:

                            // Words only: each gets match count 1 and score 0.
                            _usedWords.Clear ();

                            // Expect [
                            if (reader.ReadStartArray ())
                            {
                                // Expect n words
                                while (reader.MoveToNextArrayValue ())
                                {
                                    var word = reader.ReadValueAsString (32);
                                    _usedWords.Add (word, 1, 0);
                                }

                                // Expect ]
                                reader.ReadEndArray ();
                            }

                            break;

                        case MemberKey.UsedWords2:

                            // Word and match count alternate as flat array values; score is set to
                            // 0.
                            _usedWords.Clear ();

                            // Expect [
                            if (reader.ReadStartArray ())
                            {
                                // Expect n words
                                while (reader.MoveToNextArrayValue ())
                                {
                                    var word = reader.ReadValueAsString (32);
                                    reader.MoveToNextArrayValue ();
                                    var matchCount = reader.ReadValueAsInt32 ();
                                    _usedWords.Add (word, matchCount, 0);
                                }

                                // Expect ]
                                reader.ReadEndArray ();
                            }

                            break;

                        case MemberKey.UsedWords3:

                            // Each entry is an object, and only keys 1 to 3 are read. Entries
                            // without a word are dropped.
                            _usedWords.Clear ();

                            // Expect [
                            if (reader.ReadStartArray ())
                            {
                                // Expect n words
                                while (reader.MoveToNextArrayValue ())
                                {
                                    string word = null;
                                    int matchCount = 0;
                                    int score = 0;

                                    if (reader.ReadStartObject ())
                                    {
                                        while (reader.MoveToNextMember ())
                                        {
                                            switch (reader.MemberKey)
                                            {
                                                case 1:
                                                    word = reader.ReadValueAsString (32);
                                                    break;

                                                case 2:
                                                    matchCount = reader.ReadValueAsInt32 ();
                                                    break;

                                                case 3:
                                                    score = reader.ReadValueAsInt32 ();
                                                    break;
                                            }
                                        }

                                        reader.ReadEndObject ();
                                    }

                                    if (!string.IsNullOrEmpty (word))
                                    {
                                        _usedWords.Add (word, matchCount, score);
                                    }
                                }

                                // Expect ]
                                reader.ReadEndArray ();
                            }

                            break;

                        case MemberKey.Cards:

                            // Expect [
                            if (reader.ReadStartArray ())
                            {
                                var cards = new List<Card> ();

                                while (reader.MoveToNextArrayValue ())
                                {
                                    // Mirrors WriteTo's flattened layout of type, id, then the
                                    // card's data, moving to each with MoveToNextArrayValue. A
                                    // missing id or card body throws.
                                    var cardType = reader.ReadValueAsInt32 ();

                                    if (!reader.MoveToNextArrayValue ())
                                    {
                                        throw new Exception ("Missing card id");
                                    }

                                    var cardId = reader.ReadValueAsInt32 ();

                                    if (!reader.MoveToNextArrayValue ())
                                    {
                                        throw new Exception ("Missing card");
                                    }

                                    // CardFactory creates the card from its saved type and id
                                    // before the card reads its own state.
                                    var card = CardFactory.Create ((CardType) cardType, cardId);
                                    card.ReadFrom (reader);
                                    cards.Add (card);
                                }

                                // Expect ]
                                reader.ReadEndArray ();

                                _cards = cards.ToArray ();
                            }

                            break;

                        case MemberKey.Stacks:

                            if (reader.ReadStartArray ())
                            {
                                while (reader.MoveToNextArrayValue ())
                                {
                                    // Id lists are only collected here and resolved after the
                                    // loop, once _cards is known.
                                    stackCards.Add (reader.ReadValueAsInt32List ());
                                }

                                reader.ReadEndArray ();
                            }

                            break;
                    }
                }

                if (result)
                {
                    reader.ReadEndObject ();

                    var stackCardCount = 0;

                    // Cards are matched by Id, and an id with no card throws. The saved stack
                    // count must not exceed the constructor's stackCount, since _stacks was sized
                    // by Initialize.
                    for (int stackIndex = 0; stackIndex < stackCards.Count; stackIndex++)
                    {
                        foreach (var cardId in stackCards[stackIndex])
                        {
                            var card = Array.Find (_cards, find => find.Id == cardId);

                            if (card == null)
                            {
                                throw new Exception ("Card in stack not found");
                            }

                            _stacks[stackIndex].Add (card);

                            stackCardCount++;
                        }
                    }

                    // A save with no card in any stack loads as game over, and the call returns
                    // false.
                    IsGameOver = stackCardCount == 0;

                    if (IsGameOver)
                    {
                        result = false;
                    }
                }
            }

            // Runs whether or not the read succeeded, so restored top cards must already carry
            // distinct, unused words from their own saved data.
            ValidateHints (); 

            // Return success
            return result;
        }
    }
}
