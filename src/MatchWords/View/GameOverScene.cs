/*
 * Shows the end-of-level summary: a star holder with up to three stars, the level caption, the
 * score, an optional list of the words played, an optional overtime bonus that counts the score
 * up, and a Continue button. Load builds the controls, Measure and Arrange give them fixed sizes
 * and positions, and Show pushes the scene and schedules every animation against one running
 * delay, so stars, words, bonus and button appear in sequence. Update drives the score count-up.
 * Leaving by Back either starts the next early level at once or goes back past the play scene,
 * possibly after an interstitial ad.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Represents the game summary page.
    /// </summary>
    public sealed class GameOverScene : Scene
    {
        /// <summary>
        /// Gets the object that manages the application theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Backdrop for the stars. Tapping it opens a popover chosen by _starCount.
        /// </summary>
        private Image _starHolder;
        /// <summary>
        /// Left, middle and right star images. Show hides all three and animates in only as many as
        /// the star count.
        /// </summary>
        private Image[] _starImages;
        private OutlineLabel _levelCaption;
        private OutlineLabel _scoreCaption;
        private OutlineLabel _scoreView;
        private OutlineLabel _bingoCaption;
        private BingoWordsListView _bingoWordsListView;
        private TextButton _continueButton;
        /// <summary>
        /// When set, leaving by Back only clears this flag and the background color and does not go
        /// on to the next level.
        /// </summary>
        private bool _isTestMode;
        private NotificationPopoverView _popoverView;
        /// <summary>
        /// Star count from the latest Show call, read later by StarHolder_Tapped.
        /// </summary>
        private int _starCount;
        /// <summary>
        /// Floating "OVERTIME BONUS" text. It stays hidden until its rise animation enters.
        /// </summary>
        private OutlineTextBlock _bonusView;
        /// <summary>
        /// Counts the shown score from the base score up to score plus bonus. Update advances it
        /// only while it is running.
        /// </summary>
        private FloatAnimation _scoreAnimation;
        /// <summary>
        /// Runs delayed actions such as revealing the words caption. Those actions fire only
        /// because Update advances this timer every frame.
        /// </summary>
        private GameTimer _gameTimer;
        /// <summary>
        /// Last whole score written to _scoreView, so the text is reformatted only when the rounded
        /// value changes.
        /// </summary>
        private float _lastScoreValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="GameOverScene"/> class.
        /// </summary>
        /// <param name="game"></param>
        public GameOverScene(GameMain game)
            : base(game)
        {
        }

        /// <summary>
        /// Loads the user interface of this scene.
        /// </summary>
        public override void Load()
        {
            base.Load();

            _starHolder = new Image
            {
                Source = Theme.StarHolderTexture,
                Origin = NorreTo.Game.Origin.Center,
                ImageOrigin = NorreTo.Game.Origin.Center,
                HitTestVisible = true,
                PressedAction = StarHolder_Tapped,
            };
            AddChild(_starHolder);

            // Exactly three stars. Arrange and Show index them 0 to 2 directly, so this length
            // must stay 3.
            _starImages = new Image[3];
            for (int index = 0; index < _starImages.Length; index++)
            {
                _starImages[index] = new Image
                {
                    Source = Theme.GameOverStarTexture,
                    Origin = NorreTo.Game.Origin.Center,
                    ImageOrigin = NorreTo.Game.Origin.Center,
                };
                AddChild(_starImages[index]);
            }

            _levelCaption = new OutlineLabel
            {
                OutlineFont = Theme.TitleNormalOutlineFont,
                ForegroundFont = Theme.TitleNormalFont,
                Origin = NorreTo.Game.Origin.Center,
                ForegroundColor = Theme.LightBlueColor,
                OutlineColor = Theme.BlackColor,
            };
            AddChild(_levelCaption);

            _scoreCaption = new OutlineLabel
            {
                OutlineFont = Theme.TitleNormalOutlineFont,
                ForegroundFont = Theme.TitleNormalFont,
                Origin = NorreTo.Game.Origin.Center,
                ForegroundColor = Theme.LightBlueColor,
                OutlineColor = Theme.BlackColor,
                Text = LocalizableString.Localize("IMAGINATION"),
            };
            AddChild(_scoreCaption);

            _scoreView = new OutlineLabel
            {
                OutlineFont = Theme.TitleXLargeOutlineFont,
                ForegroundFont = Theme.TitleXLargeFont,
                Origin = NorreTo.Game.Origin.Center,
                ForegroundColor = Theme.YellowColor,
                OutlineColor = Theme.BlackColor,
            };
            AddChild(_scoreView);

            _bingoCaption = new OutlineLabel
            {
                OutlineFont = Theme.TitleNormalOutlineFont,
                ForegroundFont = Theme.TitleNormalFont,
                Text = LocalizableString.Localize("WORDS"),
                Origin = NorreTo.Game.Origin.Center,
                ForegroundColor = Theme.LightBlueColor,
                OutlineColor = Theme.BlackColor,
            };
            AddChild(_bingoCaption);

            // Scrollbars are hidden. The list's height is set in Arrange, because it depends on
            // where the Continue button lands.
            _bingoWordsListView = new BingoWordsListView
            {
                Origin = NorreTo.Game.Origin.TopCenter,
                ShowTouchScrollbars = false,
                IsScrollBarPaddingEnabled = false,
                ItemHeight = 90,
            };
            AddChild(_bingoWordsListView);

            // Starts hidden. Show reveals it through an animation enter callback and hides it
            // again in the fade's exit callback.
            _bonusView = new OutlineTextBlock
            {
                Origin = NorreTo.Game.Origin.Center,
                ForegroundColor = Theme.YellowColor,
                OutlineColor = Theme.BlackColor,
                ForegroundFont = Theme.TitleLargeFont,
                OutlineFont = Theme.TitleLargeOutlineFont,
                Visible = false,
            };
            AddChild(_bonusView);

            _continueButton = new TextButton
            {
                Font = Theme.ScreenNormalFont,
                ForegroundColor = Theme.ScreenTextColor,
                BackgroundTexture = Theme.TextButtonBackgroundTexture,
                BackdropTexture = Theme.ButtonMonitorTexture,
                BackdropTexturePadding = new Thickness(70, 16, 70, 28),
                Origin = NorreTo.Game.Origin.Center,
                TextOrigin = NorreTo.Game.Origin.Center,
                TappedAction = Continue_Tapped,
                Text = LocalizableString.Localize("CONTINUE"),
            };
            AddChild(_continueButton);

            _popoverView = new NotificationPopoverView
            {
                Font = Theme.NormalFont,
                Origin = NorreTo.Game.Origin.Center,
                BackgroundColor = Color.White,
                ForegroundColor = Theme.PopoverTextColor,
            };
            AddChild(_popoverView);

            // A linear ease makes the count-up advance at a constant rate, so every part of the
            // 1000 ms adds the same share of the bonus.
            _scoreAnimation = new FloatAnimation(new LinearEase());
            _gameTimer = new GameTimer();

            // Subscribed here and removed in Unload, so a reload does not attach the handler
            // twice.
            _bingoWordsListView.ItemTapped += BingoWordsListView_ItemTapped;
        }

        /// <summary>
        /// Unloads the user interface of this scene.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            _bingoWordsListView.ItemTapped -= BingoWordsListView_ItemTapped;
        }

        /// <summary>
        /// Calculates the size of this element for layout.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            _starHolder.Size = new Size(600, 336);

            foreach (var starImage in _starImages)
            {
                starImage.Size = new Size(180);
            }

            _levelCaption.Size = new Size(640, 60);
            _scoreCaption.Size = new Size(360, 60);
            _scoreView.Size = new Size(460, 120);
            _bingoCaption.Size = new Size(360, 60);
            // Only the width of 640 matters here. The zero height is a placeholder that Arrange
            // replaces with the gap down to the Continue button.
            _bingoWordsListView.Size = new Size(640, 0);

            _bonusView.Size = new Size(640, 80);
            _continueButton.Size = new Size(350, 96);
            _popoverView.Size = new Size(700, 0);
        }

        /// <summary>
        /// Arranges the content of this element and its children.
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();
            // The star holder's centre sits at 18.75% of the scene height, floored to a whole
            // pixel. For a scene 1280 high that is y = 240.
            var starHolderPosition = new Vector2(center.X, MathF.Floor(Size.Height * 0.1875f));
            _starHolder.Position = starHolderPosition;

            // The level caption is centred halfway between the scene top and the top of the star
            // holder, rounded up.
            _levelCaption.Position = new Vector2(center.X, MathF.Ceiling(_starHolder.Bounds.Top * 0.5f));

            // The side stars sit 48 pixels below the holder centre and tilt 25 degrees outward:
            // the left one negative, the right one positive. The middle star sits 48 pixels above
            // the centre and is not rotated. All x positions are fixed pixels.
            const float starRotation = 25f;
            _starImages[0].Position = new Vector2(178f, starHolderPosition.Y + 48);
            _starImages[0].Rotation = -Angle.FromDegrees(starRotation);

            _starImages[1].Position = new Vector2(360, starHolderPosition.Y - 48);

            _starImages[2].Position = new Vector2(541, starHolderPosition.Y + 48);
            _starImages[2].Rotation = Angle.FromDegrees(starRotation);

            // The score caption sits at 31.25% of the height plus 50, and the score value 90 below
            // it. A height of 1280 gives y = 450 and y = 540.
            _scoreCaption.Position = new Vector2(center.X, Size.Height * 0.3125f + 50);
            _scoreView.Position = new Vector2(center.X, _scoreCaption.Position.Y + 90);

            // The Continue button is centred 207 pixels above the bottom. The words list below
            // stretches down to it.
            _continueButton.Position = new Vector2(center.X, Size.Height - 207);

            // The words caption goes 80 pixels below the score's bottom edge, and the list starts
            // 40 pixels below the caption's centre.
            _bingoCaption.Position = new Vector2(center.X, _scoreView.Bounds.Bottom + 80);
            _bingoWordsListView.Position = new Vector2(center.X, _bingoCaption.Bounds.Center.Y + 40);
            // The list height becomes the distance from its own top to the Continue button's top,
            // so the list fills that gap. This step must follow the positioning of both controls.
            _bingoWordsListView.Size = new Size(
                _bingoWordsListView.Size.Width,
                _continueButton.Bounds.Top - _bingoWordsListView.Bounds.Top);

            // The bonus text starts on the score's line. Show then animates it 240 pixels upward
            // from there.
            _bonusView.Position = new Vector2(center.X, _scoreView.Position.Y);
            _popoverView.Position = center;
        }

        /// <summary>
        /// Updates the scene.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The timer must advance every frame for delayed actions, such as showing the words
            // caption, to run.
            _gameTimer.Update(gameTime);

            // Only a running count-up is advanced. The text changes only when the ceiling of the
            // animated value changes: 1200.3 and 1200.9 both show 1201, so that frame does no
            // string formatting.
            if (_scoreAnimation.IsRunning)
            {
                _scoreAnimation.Update(gameTime);

                var scoreValue = MathF.Ceiling(_scoreAnimation.Value);
                if (scoreValue != _lastScoreValue)
                {
                    // "#,0" adds group separators in the current culture and drops decimals, for
                    // example 12,345 in English.
                    _scoreView.Text = scoreValue.ToString("#,0", LocalizableString.CurrentCulture);
                    _lastScoreValue = scoreValue;
                }
            }
        }

        /// <summary>
        /// Shows this page with the specified arguments.
        /// </summary>
        /// <param name="game">A <see cref="CardGame"/> object representing the completed game.</param>
        /// <param name="levelDescription">A view-friendly description of this level.</param>
        /// <param name="showWords">Indicates whether the player bingo words should be shown.</param>
        /// <param name="overtimeBonus">The score to award the player for completing the game before 'Overtime'.</param>
        public void Show(CardGame game, string levelDescription, bool showWords, int overtimeBonus)
        {
            // A null game is rejected before any scene state is touched. Score, star count and
            // word list are then read from it.
            if (game == null) throw new ArgumentNullException(nameof(game));

            Show(levelDescription, game.Score, game.StarCount, showWords, overtimeBonus, game.GetGameWordsList());
        }

        /// <summary>
        /// Fills in the contents and then schedules each animation at an offset from a running
        /// delay. The delay grows by 200 ms per star and by 200 ms per word, up to 1200 ms.
        /// </summary>
        internal void Show(string levelDescription, int score, int starCount, bool showWords, int overtimeBonus, IEnumerable<GameWord> gameWords)
        {
            // Kept for StarHolder_Tapped, which runs after this call has returned.
            _starCount = starCount;
            // The scene is pushed before its contents are filled in. The rest of the setup happens
            // in this same call.
            Navigation.NavigateTo(this, new PopoverSceneTransition());

            _levelCaption.Text = levelDescription;
            _levelCaption.Visible = true;

            _scoreView.Text = score.ToString("#,0", LocalizableString.CurrentCulture);
            _scoreCaption.Visible = true;
            _scoreView.Visible = true;

            // The words caption and Continue button start hidden. The delayed timer action and the
            // fade-in below reveal them.
            _bingoCaption.Visible = false;
            _continueButton.Visible = false;

            InvalidateLayout();

            // Every star is reset to white and hidden, so no star from an earlier Show with more
            // stars stays visible. Each animated star becomes visible again through its enter
            // callback.
            Color color = Color.White;
            _starImages[0].ForegroundColor = color;
            _starImages[1].ForegroundColor = color;
            _starImages[2].ForegroundColor = color;

            _starImages[0].Visible = false;
            _starImages[1].Visible = false;
            _starImages[2].Visible = false;

            var windowBounds = WindowBounds;

            // Star counts 1 to 3 each pick their own completion song. A count of 0, or any other
            // value, plays no song.
            switch (starCount)
            {
                case 1:
                    MusicService.Instance.Play(Theme.LevelCompleteSong_1);
                    break;
                case 2:
                    MusicService.Instance.Play(Theme.LevelCompleteSong_2);
                    break;
                case 3:
                    MusicService.Instance.Play(Theme.LevelCompleteSong_3);
                    break;
            }

            if (starCount >= 1)
            {
                // The start offset is the vector from the star's final position to a point one
                // star-width left of the scene's left edge and above the window top. The star
                // slides from there to its place over 350 ms with a cubic ease-out. Stars 2 and 3
                // follow the same way 200 and 400 ms later, from the top centre and top right.
                _starImages[0].TranslateFromDelta(
                    new Vector2(RenderBounds.X, windowBounds.Y) - _starImages[0].Position + new Vector2(-_starImages[0].Size.Width, -_starImages[0].Size.Width),
                    Vector2.Zero,
                    delay: TimeSpan.FromMilliseconds(0),
                    duration: TimeSpan.FromMilliseconds(350),
                    enter: () => _starImages[0].Visible = true,
                    exit: null,
                    new CubicEase(EasingMode.EaseOut));
            }

            if (starCount >= 2)
            {
                _starImages[1].TranslateFromDelta(
                    new Vector2(RenderBounds.Center.X, windowBounds.Y) - _starImages[1].Position + new Vector2(0, -_starImages[1].Size.Height),
                    Vector2.Zero,
                    delay: TimeSpan.FromMilliseconds(200),
                    duration: TimeSpan.FromMilliseconds(350),
                    enter: () => _starImages[1].Visible = true,
                    exit: null,
                    new CubicEase(EasingMode.EaseOut));
            }

            if (starCount >= 3)
            {
                _starImages[2].TranslateFromDelta(
                    new Vector2(RenderBounds.Right, windowBounds.Y) - _starImages[2].Position + new Vector2(_starImages[2].Size.Width, -_starImages[2].Size.Height),
                    Vector2.Zero,
                    delay: TimeSpan.FromMilliseconds(400),
                    duration: TimeSpan.FromMilliseconds(350),
                    enter: () => _starImages[2].Visible = true,
                    exit: null,
                    new CubicEase(EasingMode.EaseOut));
            }

            // The running delay grows by 200 ms per earned star. Two stars give 400 ms. Later
            // steps in this method start at this value.
            var delay = TimeSpan.FromMilliseconds(0);

            if (starCount >= 1)
                delay += TimeSpan.FromMilliseconds(200);

            if (starCount >= 2)
                delay += TimeSpan.FromMilliseconds(200);

            if (starCount >= 3)
                delay += TimeSpan.FromMilliseconds(200);

            // The words caption appears once the stars are in. Each word then adds 200 ms while
            // the delay is still below 1200 ms, and later words share that value. With three stars
            // the delay starts at 600 ms, the first three words get 800, 1000 and 1200 ms, and
            // every word after that gets 1200 ms.
            if (showWords)
            {
                var wordsDelay = TimeSpan.FromMilliseconds(1200);
                _gameTimer.Delay(delay, () => _bingoCaption.Visible = true);

                var items = new ObservableCollection<BingoWordsListViewItem>();
                // A null word list still binds an empty collection.
                if (gameWords != null)
                {
                    foreach (var word in gameWords)
                    {
                        if (delay < wordsDelay)
                        {
                            delay += TimeSpan.FromMilliseconds(200);
                        }

                        // The same delay is passed for both timing arguments of each item.
                        items.Add(new BingoWordsListViewItem(word, delay, delay));
                    }
                }

                _bingoWordsListView.Bind(items);
            }

            // The bonus text is hidden first, and only a positive bonus animates it.
            _bonusView.Visible = false;
            if (overtimeBonus > 0)
            {
                _bonusView.Text = LocalizableString.Formattable(
                    $"OVERTIME BONUS\r\n+{overtimeBonus}");

                // Bonus 300 on a score of 1200 with a delay of 1200 ms: the text rises from 1200
                // to 1950 ms, the score counts 1200 to 1500 from 1700 to 2700 ms, and the text
                // fades out from 2950 to 3450 ms.
                _bonusView.TranslateFromDelta(
                    Vector2.Zero,
                    new Vector2(0, -240),
                    delay: delay,
                    duration: TimeSpan.FromMilliseconds(750),
                    enter: () => _bonusView.Visible = true,
                    exit: null,
                    new CubicEase(EasingMode.EaseOut));

                _bonusView.FadeFrom(
                    startOpacity: 1,
                    targetOpacity: 0,
                    delay: delay + TimeSpan.FromMilliseconds(1750),
                    duration: TimeSpan.FromMilliseconds(500),
                    enter: null,
                    exit: () => _bonusView.Visible = false,
                    new CubicEase(EasingMode.None));

                // Seeding this with the start score means Update leaves the text alone until the
                // rounded count first rises above the score.
                _lastScoreValue = score;
                _scoreAnimation.Start(score, score + overtimeBonus, delay + TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(1000));
            }
            else
            {
                // With no bonus, the count-up is stopped, so one left over from an earlier Show
                // cannot overwrite the score just written.
                _scoreAnimation.Stop();
            }

            // The Continue button fades in over 750 ms, starting at the final delay. It therefore
            // appears after the stars and words, at the same moment the bonus starts rising.
            _continueButton.FadeFrom(
                startOpacity: 0,
                targetOpacity: 1,
                delay: delay,
                duration: TimeSpan.FromMilliseconds(750),
                enter: () => _continueButton.Visible = true,
                exit: null,
                new CubicEase(EasingMode.EaseIn));
        }

        private void Continue_Tapped()
        {
            // Popping this scene leads to OnNavigatedFrom, which decides what comes next.
            Navigation.NavigateBack();
        }

        /// <summary>
        /// Raises the <see cref="Scene.NavigatedFrom"/> event when this scene is popped from the navigation stack.
        /// </summary>
        /// <param name="e">The event data.</param>
        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // If the user navigated BACK, then switch to the next level
            if (e.NavigationMode == NavigationMode.Back)
            {
                // The task is started without awaiting it, so this override returns while any ad
                // and the following navigation are still pending.
                OnNavigatedBackAsync();
            }
        }

        private async Task OnNavigatedBackAsync()
        {
            // The word list is emptied, so the next Show starts from a clean list.
            _bingoWordsListView.Clear();

            if (_isTestMode)
            {
                _isTestMode = false;
                BackgroundColor = Color.Transparent;
            }
            else
            {
                // Only play levels 1-5 from top-to-bottom for a nice first-time & tutorial experience
                if (SceneManager.PlayScene.LevelNumber <= 5 && !Settings.IsCaptureModeEnabled)
                {
                    // Player is on early levels: start playing the next level immediately.
                    SceneManager.PlayScene.StartLevel();
                }
                else
                {
                    // For later levels, or in capture mode, an interstitial ad is awaited when ads
                    // are enabled and one is ready. Navigating back again then leaves the play
                    // scene beneath this one.
                    if (AdManager.Instance.IsInterstitialAdEnabled && AdManager.Instance.CanShowInterstitialAd)
                    {
                        await AdManager.Instance.ShowInterstitialAdAsync();
                    }

                    Navigation.NavigateBack();
                }
            }
        }

        private void BingoWordsListView_ItemTapped(object sender, ListViewItemTappedEventArgs<BingoWordsListViewItem> e)
        {
            // A tap on any word shows the legend for the marks drawn next to words.
            _popoverView.ShowAsync(LocalizableString.Localize("CHECKMARK:\r\nYOU USED THE WORD\r\n\r\nPLUS:\r\nYOU FOUND AN EXTRA WORD\r\n\r\n2X-4X:\r\nYOU GOT A COMBO"));
        }

        private void StarHolder_Tapped()
        {
            string popoverMessage;
            // Star counts 1 to 3 each get their own message. Zero, or any other value, falls to
            // the default tip.
            switch (_starCount)
            {
                case 1:
                    popoverMessage = LocalizableString.Localize("YOU COLLECTED ONE GRAPE!");
                    break;
                case 2:
                    popoverMessage = LocalizableString.Localize("YOU COLLECTED TWO GRAPES!");
                    break;
                case 3:
                    popoverMessage = LocalizableString.Localize("YOU COLLECTED THREE GRAPES!\r\nWAY TO POWER IMAGINATION!");
                    break;
                default:
                    popoverMessage = LocalizableString.Localize("GET COMBOS TO SCORE HIGHER AND COLLECT MORE GRAPES.");
                    break;
            }

            _popoverView.ShowAsync(popoverMessage);
        }

        /// <summary>
        /// Gives preemptive notification of an input event.
        /// </summary>
        protected override bool PreviewPointerEvent(PointerEventArgs e)
        {
            // The popover sees every pointer event before normal routing. The result still comes
            // from the base class.
            _popoverView.PreviewPointerEvent(e);

            return base.PreviewPointerEvent(e);
        }
    }
}
