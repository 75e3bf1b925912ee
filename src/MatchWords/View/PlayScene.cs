/*
 * Runs one round of the card-matching word game. A CardGame is built from a Level, or restored
 * from a named save; its cards and stacks are mirrored as views, and each word swiped on the
 * letter wheel is submitted to it. The game's score-changed, card-completed and game-over events
 * drive sounds, floating bonus text and the hand-off to the game-over scene. The four Handle flags
 * gate those handlers, so the scripted first-level tutorial can drive the game itself. HintFlags
 * record which explanations have been shown, so early levels get popovers and arrows only once.
 * Hint counts and the rewarded-ad gift button are kept in step.
 */
namespace MatchWords.View
{
    using NorreTo.Diagnostics;
    using NorreTo.Game;
    using NorreTo.Game.Controls;
    using Microsoft.Xna.Framework;
    using MatchWords.Analytics;
    using MatchWords.Controls;
    using MatchWords.GameExtensions;
    using MatchWords.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    public sealed partial class PlayScene : Scene
    {
        /// <summary>
        /// Decides what a tap on a card stack does. HintButton_Tapped switches to RevealHint while
        /// its banner is up and back to Default afterwards.
        /// </summary>
        private enum CardTapMode
        {
            Default,
            RevealHint,
            ShowCardInfo,
        }

        /// <summary>
        /// Padding of 15 left, 30 top, 15 right and 0 bottom around the stack area. Measure
        /// subtracts its totals of 30 horizontal and 30 vertical.
        /// </summary>
        private readonly Thickness _stackAreaPadding = new Thickness(15, 30, 15, 0);
        /// <summary>
        /// Gap between stacks. Measure subtracts it once from each dimension of the stack area.
        /// </summary>
        private readonly int _stackGutter = 15;
        private const int BannerHeight = 120;
        private StarMeter _starMeter;
        private MatchWords.Controls.SelectionView _selectionView;
        private WheelControl _wheelControl;
        /// <summary>
        /// Four stack views. CreateGameView hides, and detaches from any stack, those beyond the
        /// game's stack count.
        /// </summary>
        private CardStackView[] _cardStackViews;
        /// <summary>
        /// Card views drawn in Draw.
        /// </summary>
        private SpriteBatch<CardView> _cardViews;
        /// <summary>
        /// Card views drawn in DrawForeground after the base content. WaitForTapOnStack puts the
        /// highlighted card here so it shows above the blur.
        /// </summary>
        private SpriteBatch<CardView> _overlayCardViews;
        private RoundButton _menuButton;
        private RoundButton _hintButton;
        private RoundButton _giftButton;
        private NotificationBannerView _bannerView;
        private NotificationPopoverView _popoverView;
        private OutlineTextBlock _bonusView;
        private ArrowView _arrowView1;
        private ArrowView _arrowView2;
        private BlurView _blurView;
        private HintMeter _hintMeter;
        private BingoView _bingoView;
        private MatchWords.Controls.TextButton _bingoTouchView;
        private Image _buttonConnector;
        private CountdownView _countdownView;
        private Size _cardSize;
        private Vector2 _cardScale;
        /// <summary>
        /// Time source for delays, pending-animation tracking and tutorial pauses. Update advances
        /// it each frame, so all of these run on game time.
        /// </summary>
        private GameTimer _gameTimer;
        private CardGame _game;
        private Level _level;
        /// <summary>
        /// Alternates, after each shown no-match message, between pointing at the hint or shuffle
        /// button and suggesting a tap on a card.
        /// </summary>
        private bool _pointAtHintForNoMatch;
        private ThemeManager Theme => ThemeManager.Instance;
        private BackgroundView _background;
        /// <summary>
        /// The game-over hand-off waits at least this long, even when no animation is pending.
        /// </summary>
        private readonly TimeSpan MinimumGameOverDelayDuration = TimeSpan.FromMilliseconds(750);
        private bool _hasIntroducedNewCardThisGame;
        /// <summary>
        /// Counts rejected words that matched no card. It is reset on any accepted word and at game
        /// start.
        /// </summary>
        private int _mismatchCount;
        private Random _random;

        public PlayScene(GameMain game)
            : base(game)
        {
        }

        /// <summary>
        /// When a private level is selected, the private backing field is read and written.
        /// Otherwise the shared player statistics are read, and writes go to
        /// PlayerStatistics.SetMinValue rather than a plain assignment.
        /// </summary>
        public int LevelNumber
        {
            get
            {
                if (this.IsPrivateLevelNumberEnabled)
                {
                    return _DoNotUse_PrivateLevelNumber;
                }

                return PlayerStatistics.Shared.LevelNumber;
            }

            private set
            {
                if (this.IsPrivateLevelNumberEnabled)
                {
                    _DoNotUse_PrivateLevelNumber = value;
                }
                else
                {
                    PlayerStatistics.SetMinValue(PlayerStatistics.Shared, levelNumber: value);
                }
            }
        }

        /// <summary>
        /// Set by SelectPrivateLevel. It decides which store LevelNumber uses.
        /// </summary>
        internal bool IsPrivateLevelNumberEnabled { get; private set; }

        /// <summary>
        /// Created in StartLevel or StartDaily and passed to the analytics calls that start and end
        /// the level.
        /// </summary>
        private AnalyticsLevel AnalyticsLevel { get; set; }

        public override void Load()
        {
            // Children are created in this order. The background and hint meter are not added as
            // children: Draw draws the background itself, and Arrange and OnWindowSizeChanged size
            // it.
            base.Load();

            _background = new BackgroundView();

            _cardStackViews = new CardStackView[4];
            for (int i = 0; i < _cardStackViews.Length; i++)
            {
                var cardStackView = new CardStackView
                {
                    Origin = Origin.Center,
                };
                // Tap and long press both go to CardStack_Tapped, so a long press acts like a tap.
                cardStackView.Tapped += CardStack_Tapped;
                cardStackView.LongPressed += CardStack_Tapped;
                _cardStackViews[i] = cardStackView;
                AddChild(_cardStackViews[i]);
            }
            _starMeter = new StarMeter
            {
                Origin = Origin.TopCenter,
                TappedAction = this.StarMeter_Tapped,
            };
            AddChild(_starMeter);

            _buttonConnector = new Image
            {
                Origin = Origin.Center,
                ImageOrigin = Origin.Center,
                Source = this.Theme.ButtonConnectorTexture,
            };

            AddChild(_buttonConnector);

            _giftButton = new RoundButton
            {
                Origin = Origin.Center,
                Icon = this.Theme.GiftIconTexture,
                AnimatePressedAction = true,
                ForegroundColor = Color.White,
                TappedAction = this.GiftButton_Tapped,
                LongPressedAction = this.GiftButton_Tapped,
            };
            AddChild(_giftButton);

            _menuButton = new RoundButton
            {
                Origin = Origin.Center,
                Icon = this.Theme.MenuIconTexture,
                AnimatePressedAction = true,
                ForegroundColor = Color.White,
                TappedAction = this.MenuButton_Tapped,
            };
            AddChild(_menuButton);

            _hintMeter = new HintMeter
            {
                Origin = Origin.TopCenter,
            };

            _hintButton = new RoundButton
            {
                Origin = Origin.Center,
                Icon = this.Theme.HintIconTexture,
                BadgeBackground = this.Theme.BadgeBackgroundTexture,
                BadgeBackgroundColor = this.Theme.BadgeBackgroundColor,
                BadgeForegroundColor = this.Theme.BadgeForegroundColor,
                BadgeFont = this.Theme.XSmallFont,
                BadgeOrigin = Origin.TopRight,
                AnimatePressedAction = true,
                ForegroundColor = Color.White,
                TappedAction = this.HintButton_Tapped,
                LongPressedAction = this.HintButton_Tapped,
            };
            AddChild(_hintButton);

            _selectionView = new MatchWords.Controls.SelectionView
            {
                Font = this.Theme.ScreenNormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                ForegroundColor = this.Theme.BlackColor,
                BackgroundColor = this.Theme.BackgroundColor,
            };
            AddChild(_selectionView);

            _bingoTouchView = new MatchWords.Controls.TextButton
            {
                Origin = Origin.BottomCenter,
                TappedAction = this.BingoView_Tapped,
            };
            AddChild(_bingoTouchView);

            _wheelControl = new WheelControl
            {
                Origin = Origin.Center,
            };
            AddChild(_wheelControl);

            _bingoView = new BingoView(false)
            {
                Origin = Origin.BottomCenter,
                Scale = new Vector2(1.5f),
                Enabled = false,
            };

            _bingoView.Flip();

            AddChild(_bingoView);

            _blurView = new BlurView
            {
                Visible = false,
            };
            AddChild(_blurView);

            _bonusView = new MatchWords.Controls.OutlineTextBlock
            {
                Origin = Origin.Center,
                ForegroundColor = this.Theme.WhiteColor,
                OutlineColor = this.Theme.BlackColor,
                ForegroundFont = this.Theme.TitleLargeFont,
                OutlineFont = this.Theme.TitleLargeOutlineFont,
                Visible = false,
            };
            AddChild(_bonusView);

            _arrowView1 = new ArrowView
            {
                ForegroundColor = Color.White,
                Visible = false,
            };
            AddChild(_arrowView1);
            _arrowView2 = new ArrowView
            {
                ForegroundColor = Color.White,
                Visible = false,
            };
            AddChild(_arrowView2);

            _popoverView = new NotificationPopoverView
            {
                Font = this.Theme.SmallFont,
                Origin = Origin.BottomCenter,
                BackgroundColor = Color.White,
                ForegroundColor = this.Theme.PopoverTextColor,
                Dismissed = this.PopoverView_Dismissed,
            };
            AddChild(_popoverView);

            _bannerView = new NotificationBannerView
            {
                Font = this.Theme.NormalFont,
                Origin = Origin.BottomCenter,
                ForegroundColor = this.Theme.WhiteColor,
                BackgroundColor = this.Theme.RedColor,
            };
            AddChild(_bannerView);

            _countdownView = new CountdownView
            {
                Origin = Origin.Center,
                Visible = false,
            };
            AddChild(_countdownView);

            _cardViews = new SpriteBatch<CardView>();
            _overlayCardViews = new SpriteBatch<CardView>();

            _gameTimer = new GameTimer();

            // Source for the random gap before the next rewarded-ad level in OnRewardedAdEarned.
            _random = new Random();

            // AdManager.Instance is a shared singleton, so Unload must remove this handler along
            // with the wheel handlers.
            _wheelControl.SelectionChanged += this.WheelControl_SelectionChanged;
            _wheelControl.SelectionEnded += this.WheelControl_SelectionEnded;
            AdManager.Instance.StatusChanged += AdManager_StatusChanged;
        }

        /// <summary>
        /// Either "current", "replay" or "daily", set by StartLevel or StartDaily. SaveGame,
        /// CreateGame and DoGameOver use it to pick the saved game.
        /// </summary>
        private string SaveName { get; set; }

        /// <summary>
        /// StartLevel sets this only when LevelNumber is positive and below the shared level.
        /// Without a private level both reads return the same value, so it is false. A private
        /// level 4 with a shared level of 10 makes it true and the save name "replay".
        /// </summary>
        private bool IsReplay { get; set; }

        private bool IsDaily { get; set; }

        public override void Unload()
        {
            base.Unload();

            _wheelControl.SelectionChanged -= this.WheelControl_SelectionChanged;
            _wheelControl.SelectionEnded -= this.WheelControl_SelectionEnded;
            AdManager.Instance.StatusChanged -= AdManager_StatusChanged;
        }

        public override void Measure()
        {
            base.Measure();

            // The blur covers the whole window, not only the scene's render area.
            _blurView.Size = (Size)WindowBounds.Size;
            // The banner is BannerHeight tall plus the distance the window extends above the scene
            // origin. With a window top of -40 it is 160 high.
            _bannerView.Size = new Size(WindowBounds.Width, BannerHeight + 0 - WindowBounds.Top);
            _popoverView.Size = new Size(640, 0);
            _menuButton.Size = new Size(110);
            _hintButton.Size = new Size(110);
            _giftButton.Size = new Size(110);
            _buttonConnector.Size = new Size(18, 70);
            _hintMeter.Size = new Size(48, 166);

            _bingoView.Size = new Size(240, 270);
            _bingoTouchView.Size = new Size(180, 200);

            // _stackAreaSize is determined based on the remaining screen size
            // Window real estate:
            ///  Width:
            ///     1080 pels width
            ///       15 padding width
            ///    720 game view width
            ///       15 padding width
            /// 
            ///  Height:
            ///     1080 pells height
            ///      100 taskbar
            ///       85 banner with padding at top 
            ///      560 vertical area for selection box, wheel and shuffle button circles.
            var staticPortraitCardSize = new Size(240, 280);
            // The stack area is at most 720 wide minus padding and gutter. In height it loses 560
            // for the selection, wheel and button area, 100 for the top area, the padding and the
            // gutter. A 720 by 1385 scene gives 675 by 680.
            _stackAreaSize = new Size(
                Math.Min(720, Size.Width) - (int)_stackAreaPadding.Horizontal - _stackGutter, 
                Size.Height - 560 - 100 - (int)_stackAreaPadding.Vertical - _stackGutter);

            // The scale fits a 2 by 2 grid of 240 by 280 stacks into the area. For 675 by 680 it
            // is min(675/480, 680/560) = min(1.406, 1.214) = 1.214.
            var scale = Math.Min(_stackAreaSize.Width / (float)(2 * staticPortraitCardSize.Width), _stackAreaSize.Height / (float)(2 * staticPortraitCardSize.Height));
            // Each side is scaled and rounded to the nearest pixel but never shrinks below 240 by
            // 280, so a small area overflows rather than shrinking the cards. A scale of 1.214
            // gives 291 by 340.
            _stackSize = new Size(Math.Max(staticPortraitCardSize.Width, (int)((staticPortraitCardSize.Width * scale) + 0.5)), Math.Max(staticPortraitCardSize.Height, (int)((staticPortraitCardSize.Height * scale) + 0.5)));

            foreach (var item in _cardStackViews)
            {
                item.Size = _stackSize;
            }

            // Card size is the source size of the card 
            _cardSize = new Size(340);

            // Card view scale is based on the final stack size which was based on the available game view size
            _cardScale = new Vector2(_stackSize.Width / (float)_cardSize.Width);

            // Existing card views are rescaled on every measure. New ones get the same scale in
            // CreateCardView. Card source size 340 and stack width 291 give 0.856.
            foreach (var cardView in _cardViews)
            {
                cardView.Scale = _cardScale;
            }

            _starMeter.Size = new Size(640, 100);
            _selectionView.Size = new Size(448, 125);
            _wheelControl.Size = new Size(480);
            _bonusView.Size = new Size(640, 80);
            _countdownView.Size = new Size(640);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();

            _blurView.Position = WindowBounds.Location.ToVector2();
            _bannerView.Position = new Vector2(WindowBounds.Center.X, WindowBounds.Top);
            _popoverView.Position = new Vector2(center.X, Size.Height - 600);

            var innerPadding = new Thickness(15, 0);
            var titleBarSize = new Size(720 - (int)innerPadding.Horizontal, 100);

            // The title bar is 690 wide (720 minus 30 of inner padding) and 100 high, centred
            // horizontally at the top.
            _titleBarBounds = new Rectangle((Size.Width - titleBarSize.Width) / 2, 0, titleBarSize.Width, titleBarSize.Height);

            _starMeter.Position = new Vector2(_titleBarBounds.Center.X, _titleBarBounds.Top) - new Vector2(0f, 0);

            // The wheel is centred 235 above the bottom and the selection box 515 above it. The
            // menu and hint buttons overlap the box's sides by 7 pixels and sit 14 pixels above
            // its centre line.
            _wheelControl.Position = new Vector2(center.X, Size.Height - 235);

            _selectionView.Position = new Vector2(center.X, Size.Height - 515);
            _menuButton.Position = new Vector2(_selectionView.Bounds.Left - _menuButton.Size.Width / 2 + 7, _selectionView.Bounds.Center.Y - 14);
            _hintButton.Position = new Vector2(_selectionView.Bounds.Right + _hintButton.Size.Width / 2 - 7, _selectionView.Bounds.Center.Y - 14);
            // The gift button sits 10 pixels below the hint button, and the connector image is
            // centred in the gap between them.
            _giftButton.Position = new Vector2(_hintButton.Bounds.Center.X, _hintButton.Bounds.Bottom + _giftButton.Size.Height / 2 + 10);
            _buttonConnector.Position = new Vector2(_giftButton.Position.X, (_hintButton.Bounds.Bottom + _giftButton.Bounds.Top) * 0.5f);
            _hintMeter.Position = new Vector2(_hintButton.Position.X, _hintButton.Position.Y + 30);

            // With a bottom-centre origin, the bingo view's bottom edge lies 85 pixels below the
            // scene bottom, 240 left of the wheel centre. Its touch target sits 260 left of the
            // wheel centre, bottom-aligned with the scene.
            _bingoView.Position = new Vector2(_wheelControl.Position.X - 240, Size.Height + 85);
            _bingoTouchView.Position = new Vector2(_wheelControl.Position.X - 260, Size.Height);
            _bonusView.Position = _selectionView.Position;

            _background.Arrange(WindowBounds);
            // Stacks are arranged after base.Arrange, so they use this pass's sizes. ArrangeStacks
            // does nothing before a game exists.
            this.ArrangeStacks();

            // The countdown is centred on the stack area: 85 plus the 30 top padding plus half the
            // area height.
            _countdownView.Position = new Vector2(center.X, 85 + _stackAreaPadding.Top + _stackAreaSize.Height * 0.5f);
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);

            // The background follows the window bounds here as well, not only in Arrange.
            _background.Arrange(WindowBounds);
        }

        private void ArrangeStacks()
        {
            // Without a game the stack count is unknown, so the stack views keep their old
            // positions.
            if (_game == null)
            {
                return;
            }

            // The area starts 85 pixels down, leaving room for the top area, and is centred
            // horizontally.
            _stackAreaBounds = new Rectangle(
                (Size.Width - _stackAreaSize.Width) / 2,
                85 + (int)_stackAreaPadding.Top,
                _stackAreaSize.Width,
                _stackAreaSize.Height);

            // Leftover space in each direction is split into three equal gaps: before, between and
            // after the two columns or rows. An area 675 wide with stacks 291 wide and a 15 gutter
            // leaves (675 - 597) / 3 = 26.
            Vector2 outerPadding = new Vector2(
                (_stackAreaSize.Width - ((2 * _stackSize.Width) + _stackGutter)) / 3f, 
                (_stackAreaSize.Height - ((2 * _stackSize.Height) + _stackGutter)) / 3f);

            Vector2 centerPoint = _stackAreaBounds.Center.ToVector2();

            // Start and end are the centres of the first and second column and row. The second one
            // is one stack, one gutter and one gap further on.
            Vector2 startPosition = new Vector2(_stackAreaBounds.Left + outerPadding.X + (_stackSize.Width / 2), _stackAreaBounds.Top + outerPadding.Y + (_stackSize.Height / 2));
            Vector2 endPosition = new Vector2(
                startPosition.X + _stackGutter + outerPadding.X + _stackSize.Width, 
                startPosition.Y + _stackGutter + outerPadding.Y + _stackSize.Height);

            // One stack is centred in the top row. Two fill the top row. Three put a third stack
            // centred on the bottom row. Four, or any other count, fill the 2 by 2 grid.
            switch (_game.Stacks.Length)
            {
                case 1:
                    _cardStackViews[0].Position = new Vector2(centerPoint.X, startPosition.Y);
                    break;

                case 2:
                    _cardStackViews[0].Position = new Vector2(startPosition.X, startPosition.Y);
                    _cardStackViews[1].Position = new Vector2(endPosition.X, startPosition.Y);
                    break;

                case 3:
                    _cardStackViews[0].Position = new Vector2(startPosition.X, startPosition.Y);
                    _cardStackViews[1].Position = new Vector2(endPosition.X, startPosition.Y);
                    _cardStackViews[2].Position = new Vector2(centerPoint.X, endPosition.Y);
                    break;

                default:
                    _cardStackViews[0].Position = new Vector2(startPosition.X, startPosition.Y);
                    _cardStackViews[1].Position = new Vector2(endPosition.X, startPosition.Y);
                    _cardStackViews[2].Position = new Vector2(startPosition.X, endPosition.Y);
                    _cardStackViews[3].Position = new Vector2(endPosition.X, endPosition.Y);
                    break;
            }

            // The arrows are laid out again because the stacks they point at may have moved.
            _arrowView1.InvalidateLayout();
            _arrowView2.InvalidateLayout();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The game timer is advanced before the card batches, so delayed actions run in the
            // same frame they come due.
            _gameTimer.Update(gameTime);
            _cardViews.Update(gameTime);
            _overlayCardViews.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Background first, then the card views. Overlay cards are drawn later, in
            // DrawForeground.
            _background.Draw(context, gameTime);

            _cardViews.Draw(context, gameTime);
        }

        public override void DrawForeground(DrawContext context, GameTime gameTime)
        {
            base.DrawForeground(context, gameTime);

            // Overlay cards are drawn after everything the base draws in the foreground pass, so a
            // card waiting for a tap stays above the blur.
            _overlayCardViews.Draw(context, gameTime);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            AnalyticsManager.Instance.NavigateTo("PlayScene");

            // Capture mode uses fixed background resources split at level 9. Otherwise the
            // background comes from the current neighbourhood's theme.
            if (Settings.IsCaptureModeEnabled)
            {
                if (this.LevelNumber < 9)
                {
                    _background.ChangeBackground("Backgrounds/background_041.jpg");
                }
                else
                {
                    _background.ChangeBackground("Backgrounds/background_027.jpg");
                }
            }
            else
            {
                var neighborhoodTheme = Theme.NeighborhoodThemes[NeighborhoodSelector.Instance.Current];
                _background.ChangeBackground(neighborhoodTheme.BackgroundResourceId);
            }

            // The bingo animation starts only on a fresh push, not when returning from the menu or
            // another scene.
            if (e.NavigationMode == NavigationMode.New)
            {
                _bingoView.StartAnimation();
            }
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The game is saved before the references are cleared, so CreateGame or StartDaily can
            // restore it under the same save name.
            if (e.NavigationMode == NavigationMode.Back)
            {
                this.SaveGame();
                _game = null;
                _level = null;
            }
        }

        internal void OnDeactivated()
        {
            this.SaveGame();
        }

        private void SaveGame()
        {
            // Saves go through one lock, so SaveGame calls from navigation and deactivation cannot
            // interleave. Nothing is saved without a game or a save name.
            lock (_syncObject)
            {
                if (_game != null && this.SaveName != null)
                {
                    SaveManager.Instance.SaveGame(this.SaveName, _game);
                }
            }
        }

        private void WheelControl_SelectionChanged(object sender, string selection)
        {
            // The badge shows the number of selected letters. The game previews the partial word
            // while the finger is still down.
            _selectionView.Text = selection;

            int length = selection.Length >= 1 ? selection.Length : 0;
            _selectionView.BadgeValue = length;

            _game.PreviewWord(selection);
        }

        private void WheelControl_SelectionEnded(object sender, string selection)
        {
            Trace.Write(0x46769EE7, $"Selection: {selection}");

            // Selections are ignored when HandleSelection is off, as in the tutorial, which reads
            // words itself through GetWordAsync, or when no game exists. A single letter is only
            // faded and never submitted.
            if (this.HandleSelection && _game != null)
            {
                _bannerView.Hide();

                if (selection.Length > 1)
                {
                    var result = _game.SubmitWord(selection);
                    switch (result)
                    {
                        case SubmitWordResult.AlreadyUsed:
                            {
                                SoundService.Instance.Play(Theme.IncorrectWordSound);

                                _selectionView.GrowAndFade();

                                // Below level 20, or until explained once, a popover explains the
                                // repeat and points at the hint button, or at the shuffle button
                                // on the wheel when no hints are left. Otherwise only a short
                                // banner is shown.
                                if (LevelNumber < 20 || !HintFlags.HasExplainedAlreadyUsed)
                                {
                                    HintFlags.HasExplainedAlreadyUsed.Set();

                                    if (PlayerStatistics.Device.HintCount > 0)
                                    {
                                        _popoverView.Show(
                                            LocalizableString.Formattable($"YOU ALREADY USED THE WORD \"{selection}\"\n\nIF YOU'RE STUCK, TRY TAPPING THE HINT BUTTON"),
                                            dismissOnTouch: true);
                                        _arrowView1.PointAt(_hintButton, Origin.MiddleLeft);
                                    }
                                    else
                                    {
                                        _popoverView.Show(
                                            LocalizableString.Formattable($"YOU ALREADY USED THE WORD \"{selection}\"\n\nIF YOU'RE STUCK, TRY TAPPING THE SHUFFLE BUTTON"),
                                            dismissOnTouch: true);
                                        _arrowView1.PointAt(_wheelControl, Origin.Center, extraPadding: new Vector2(-50, -50));
                                    }
                                }
                                else
                                {
                                    _bannerView.Show(LocalizableString.Localize("ALREADY USED"));
                                }
                            }

                            break;

                        case SubmitWordResult.NotValid:
                            {
                                SoundService.Instance.Play(Theme.IncorrectWordSound);

                                _selectionView.ShakeAndFade();

                                // From level 20, once the no-match explanation has been shown, an
                                // invalid word gets only the sound and shake.
                                if (LevelNumber >= 20 && HintFlags.HasExplainedNoMatch)
                                {
                                    break;
                                }

                                HintFlags.HasExplainedNoMatch.Set();

                                if (PlayerStatistics.Device.HintCount > 0)
                                {
                                    _popoverView.Show(
                                        LocalizableString.Formattable($"\"{selection}\" ISN'T A VALID WORD\n\nIF YOU'RE STUCK, TRY TAPPING THE HINT BUTTON"),
                                        dismissOnTouch: true);
                                    _arrowView1.PointAt(_hintButton, Origin.MiddleLeft);
                                }
                                else
                                {
                                    _popoverView.Show(
                                        LocalizableString.Formattable($"\"{selection}\" ISN'T A VALID WORD\n\nIF YOU'RE STUCK, TRY TAPPING THE SHUFFLE BUTTON"),
                                        dismissOnTouch: true);
                                    _arrowView1.PointAt(_wheelControl, Origin.Center, extraPadding: new Vector2(-50, -50));
                                }
                            }

                            break;

                        case SubmitWordResult.NotAccepted:
                            {
                                SoundService.Instance.Play(Theme.IncorrectWordSound);

                                _selectionView.GrowAndFade();

                                ShakeCards();

                                // Trace for a player from level 20 who has already seen the
                                // explanation. Mismatch 3 suggests tapping a card, 4 is silent, 5
                                // points at hint or shuffle, 6 is silent, and from 7 on messages
                                // alternate. Below level 20, every mismatch shows a message and
                                // the toggle alternates between the two kinds.
                                _mismatchCount++;

                                bool isShowHintText = 
                                    (_mismatchCount == 3)
                                    || (_mismatchCount == 5)
                                    || (_mismatchCount >= 7);

                                if (LevelNumber >= 20 &&
                                    HintFlags.HasExplainedNoMatch &&
                                    !isShowHintText)
                                {
                                    break;
                                }

                                HintFlags.HasExplainedNoMatch.Set();

                                // At the 3rd and 5th mismatch the toggle is forced: false at 3
                                // (suggest tapping a card), true at 5 (point at hint or shuffle).
                                // From 7 on it is left to alternate.
                                if (isShowHintText && _mismatchCount < 7)
                                {
                                    _pointAtHintForNoMatch = _mismatchCount == 5;
                                }

                                if (_pointAtHintForNoMatch)
                                {
                                    if (PlayerStatistics.Device.HintCount > 0)
                                    {
                                        _popoverView.Show(
                                            LocalizableString.Formattable($"\"{selection}\" DOESN'T MATCH ANY CARDS\n\nIF YOU'RE STUCK, TRY TAPPING THE HINT BUTTON"),
                                            dismissOnTouch: true);
                                        _arrowView1.PointAt(_hintButton, Origin.MiddleLeft);
                                    }
                                    else
                                    {
                                        _popoverView.Show(
                                            LocalizableString.Formattable($"\"{selection}\" DOESN'T MATCH ANY CARDS\n\nIF YOU'RE STUCK, TRY TAPPING THE SHUFFLE BUTTON"),
                                            dismissOnTouch: true);
                                        _arrowView1.PointAt(_wheelControl, Origin.Center, extraPadding: new Vector2(-50, -50));
                                    }
                                }
                                else
                                {
                                    _popoverView.Show(
                                        LocalizableString.Formattable($"\"{selection}\" DOESN'T MATCH ANY CARDS\n\nTRY TAPPING ON A CARD TO LEARN HOW TO MATCH IT"),
                                        dismissOnTouch: true);
                                }

                                // The toggle flips after every message shown, so consecutive
                                // no-match messages alternate between the two kinds.
                                _pointAtHintForNoMatch = !_pointAtHintForNoMatch;
                            }

                            break;

                        case SubmitWordResult.TooShort:
                            {
                                SoundService.Instance.Play(Theme.IncorrectWordSound);

                                _selectionView.ShakeAndFade();

                                // The banner names the rejected length, for example "NO 2-LETTER
                                // WORDS".
                                _bannerView.Show(LocalizableString.Formattable($"NO {selection.Length}-LETTER WORDS"));
                            }

                            break;

                        default:
                            // Any other result counts as accepted and restarts the mismatch count.
                            _mismatchCount = 0;
                            _selectionView.GrowAndFade();

                            break;
                    }
                }
                else
                {
                    _selectionView.Fade();
                }
            }
        }

        private void ShakeCards()
        {
            // Only the top card of each stack shakes.
            foreach (Card card in _game.TopCards)
            {
                card.View.Shake();
            }
        }

        private string GetLevelDescription()
        {
            string levelDescription;
            if (IsDaily)
            {
                levelDescription = LocalizableString.Localize("COFFEE BREAK");
            }
            else
            {
                // Normal levels use the loaded level's own number, so this needs _level set.
                levelDescription = LocalizableString.Formattable($"LEVEL {_level.LevelNumber}");
            }

            return levelDescription;
        }

        private async void MenuButton_Tapped()
        {
            var gameMenu = SceneManager.GameMenu;
            gameMenu.LevelDescription = this.GetLevelDescription();

            // Choosing Exit ends the analytics level as a failure and pops this scene.
            // OnNavigatedFrom then saves the game for later restore.
            if (await gameMenu.ShowAsync() == GameMenuResult.Exit)
            {
                AnalyticsManager.Instance.EndLevel(AnalyticsLevel, success: false);
                this.Navigation.NavigateBack();
            }
        }

        /// <summary>
        /// Not null only while WaitForTapOnStack is waiting. The next stack tap completes it
        /// instead of acting normally.
        /// </summary>
        private TaskCompletionSource<bool> _waitForTapOnStackTaskCompletionSource;

        private async void CardStack_Tapped(object sender, CardStack stack)
        {
            if (_waitForTapOnStackTaskCompletionSource != null)
            {
                // The field is cleared before the source is completed, so code resumed by the
                // completion sees no pending wait.
                var completionSource = _waitForTapOnStackTaskCompletionSource;
                _waitForTapOnStackTaskCompletionSource = null;
                completionSource.TrySetResult(true);
            }
            else if (this.HandleStackTapped)
            {
                // Both ShowCardInfo and Default open the card's explanation. Only RevealHint
                // spends a hint.
                if (_cardTapMode == CardTapMode.ShowCardInfo)
                {
                    await ShowCardInfo(stack.TopCard);
                }
                else if (_cardTapMode == CardTapMode.RevealHint)
                {
                    await RevealHint(stack);
                }
                else
                {
                    await ShowCardInfo(stack.TopCard);
                }
            }
        }

        private async Task RevealHint(CardStack stack)
        {
            // The first hint is preceded by a one-time explanation. Each use removes one hint,
            // refreshes the badge and meter, asks the game to reveal a hint on that stack, and
            // hides any banner. With zero hints only the "OUT OF HINTS!" banner appears.
            if (PlayerStatistics.Device.HintCount > 0)
            {
                if (!HintFlags.HasExplainedHint)
                {
                    await _popoverView.ShowAsync(
                        message: LocalizableString.Localize("HINTS FILL IN THE BLANKS FOR A MATCHING WORD"),
                        buttonText: LocalizableString.Localize("GOT HINTS"));
                    HintFlags.HasExplainedHint.Set();
                }

                PlayerStatistics.AddValue(PlayerStatistics.Device, hintCount: -1);
                this.UpdateHintCount();

                _game.RequestHint(stack);
                _bannerView.Hide();

                AnalyticsManager.Instance.SpendVirtualCurrency(VirtualCurrencyName.Hints, 1);
            }
            else
            {
                _bannerView.Show(LocalizableString.Localize("OUT OF HINTS!"));
            }
        }

        private void UpdateHintCount()
        {
            var hintCount = PlayerStatistics.Device.HintCount;
            _hintButton.BadgeValue = hintCount;
            _hintMeter.HintCount = hintCount;
            // Re-checks the gift button, because its rule depends on the hint count staying below
            // 5.
            this.EnsureRewardedAd();
        }

        private void StarMeter_Tapped()
        {
            _popoverView.Show(
                LocalizableString.Localize("MATCH CARDS TO COLLECT GRAPES FOR THE IMAGINATION FACTORY!"), 
                dismissOnTouch: true);
        }

        private async void HintButton_Tapped()
        {
            if (PlayerStatistics.Device.HintCount > 0)
            {
                // When exactly one stack still has cards, the hint goes to it directly. Otherwise
                // the player is asked to tap a card, and RevealHint mode lasts exactly as long as
                // the banner toggle is pending.
                var stack = GetLastStackOrNull();
                if (stack != null)
                {
                    RevealHint(stack);
                }
                else
                {
                    _cardTapMode = CardTapMode.RevealHint;
                    await _bannerView.ToggleAsync(LocalizableString.Localize("TAP A CARD TO USE A HINT"), nameof(CardTapMode.RevealHint));
                    _cardTapMode = CardTapMode.Default;
                }
            }
            else
            {
                _bannerView.Show(LocalizableString.Localize("OUT OF HINTS!"));
            }
        }

        private async void GiftButton_Tapped()
        {
            // The gift button is disabled at once, so repeated taps cannot start a second ad.
            // UpdateHintCount and EnsureRewardedAd at the end decide whether it returns.
            _giftButton.Enabled = false;

            if (!HintFlags.HasExplainedGiftButton)
            {
                await _popoverView.ShowAsync(
                    message: LocalizableString.Localize("WATCH AN ADVERTISEMENT TO REPLENISH YOUR HINTS!"),
                    buttonText: LocalizableString.Localize("GOT IT"));
                HintFlags.HasExplainedGiftButton.Set();
            }

            if (await AdManager.Instance.ShowRewardedAdAsync())
            {
                // One hint per rewarded ad. OnRewardedAdEarned also pushes the next ad level
                // ahead, so ShouldShowRewardedAd turns false and the button hides until then.
                var reward = 1;
                await _popoverView.ShowAsync(
                    message: LocalizableString.FormatPlural("YOU EARNED A HINT!", "YOU EARNED {0} HINTS!", reward),
                    buttonText: LocalizableString.Localize("CLAIM HINT"),
                    dismissOnTouch: true);
                this.OnRewardedAdEarned(reward);
            }

            this.UpdateHintCount();
            this.EnsureRewardedAd();
        }

        private void AdManager_StatusChanged(object sender, EventArgs e)
        {
            // Only reveals the gift button, and only while this scene has focus and an ad is
            // ready. Hiding is left to EnsureRewardedAd.
            if (HasFocus)
            {
                if (!_giftButton.Visible &&
                    this.ShouldShowRewardedAd &&
                    AdManager.Instance.CanShowRewardedAd)
                {
                    _giftButton.Enabled = true;
                    _giftButton.Visible = true;
                    _buttonConnector.Visible = true;
                }
            }
        }

        private void EnsureRewardedAd()
        {
            // Wanted and ready: show and enable the button. Wanted but not ready: hide it and
            // request an ad load, after which the status handler can reveal it. Not wanted: hide
            // it.
            if (this.ShouldShowRewardedAd)
            {
                if (AdManager.Instance.CanShowRewardedAd)
                {
                    _giftButton.Enabled = true;
                    _giftButton.Visible = true;
                    _buttonConnector.Visible = true;
                }
                else
                {
                    _giftButton.Enabled = false;
                    _giftButton.Visible = false;
                    _buttonConnector.Visible = false;
                    AdManager.Instance.LoadRewardedAd();
                }
            }
            else
            {
                _giftButton.Enabled = false;
                _giftButton.Visible = false;
                _buttonConnector.Visible = false;
            }
        }

        private bool ShouldShowRewardedAd
        {
            get
            {
                // All of these must hold. Either the shared level is at least 13 or the remove-ads
                // override is exactly false; the shared level has reached NextRewardedAdLevel; and
                // the player holds fewer than 5 hints. Capture mode still returns false. Level 15
                // with 2 hints and a next ad level of 14 shows the button.
                if ((PlayerStatistics.Shared.LevelNumber >= 13 || Settings.Instance.IsRemoveAdsPurchasedOverride == false) &&
                    (PlayerStatistics.Shared.LevelNumber >= Settings.Instance.NextRewardedAdLevel) &&
                    (PlayerStatistics.Device.HintCount < 5))
                {
                    return !Settings.IsCaptureModeEnabled;
                }
                else
                {
                    return false;
                }
            }
        }

        private void OnRewardedAdEarned(int hints)
        {
            PlayerStatistics.AddValue(PlayerStatistics.Device, hintCount: hints);
            AnalyticsManager.Instance.EarnVirtualCurrency(VirtualCurrencyName.Hints, hints, SourceCategory.RewardedAd, sourceName: "playscene");

            // The next rewarded-ad level is the current shared level plus a random offset. At
            // level 20, an offset of 2 makes it 22.
            int nextAdLevel = this._random.NextUnbiased(1, 4);
            Settings.Instance.NextRewardedAdLevel = PlayerStatistics.Shared.LevelNumber + nextAdLevel;
        }

        private void BingoView_Tapped()
        {
            _bingoView.DoTouchAnimation();
        }

        private void PopoverView_Dismissed()
        {
            // Dismissing a popover hides both arrows, since any arrow shown belongs to the message
            // just closed.
            _arrowView1.Visible = false;
            _arrowView2.Visible = false;
        }

        public void StartLevel()
        {
            AnalyticsManager.Instance.NavigateTo("PlayScene");

            // IsReplay, the analytics level and the save name must be set before the game is
            // created, because CreateGame restores by SaveName.
            this.IsReplay = this.LevelNumber > 0 && this.LevelNumber < PlayerStatistics.Shared.LevelNumber;
            this.AnalyticsLevel = new AnalyticsLevel(LevelCategory.Main, this.LevelNumber);
            this.SaveName = IsReplay ? "replay" : "current";

            this.IsDaily = false;

            // Level 1 always runs the scripted tutorial instead of a selected level.
            if (LevelNumber == 1)
            {
                StartTutorial();
            }
            else
            {
                var level = LevelSelector.Instance.GetLevel(LevelNumber);
                StartGame(level);
            }
        }

        public void StartDaily()
        {
            AnalyticsManager.Instance.NavigateTo("DailyScene");

            this.IsReplay = false;
            this.SaveName = "daily";
            this.IsDaily = true;

            var level = DailyChallengeSelector.Instance.GetLevelToday();
            this.AnalyticsLevel = new AnalyticsLevel(LevelCategory.Daily, level.LevelNumber);

            // This throwaway game only tests whether a daily save exists. CreateGame builds and
            // restores the real game again. The result decides whether OnBeforeGameStarting plays
            // the countdown.
            var game = new CardGame(level.GetBingoWords(), level.GetGameWords(), level.Seed, level.StackCount);
            this.IsDailyInProgress = SaveManager.Instance.TryRestoreGame(this.SaveName, game);

            StartGame(level);
        }

        internal void SelectPrivateLevel(int? level)
        {
            if (level.HasValue)
            {
                // A value switches LevelNumber to the private field and sets it. Null switches
                // back to the shared statistics and leaves the old private value in the field.
                this.IsPrivateLevelNumberEnabled = true;
                this.LevelNumber = level.Value;
            }
            else
            {
                this.IsPrivateLevelNumberEnabled = false;
            }
        }

        private async void StartGame(Level level)
        {
            // The old cards are cleared and the wheel is emptied and disabled first, so nothing
            // from the previous game can be played while intro popovers or the countdown are
            // awaited.
            _cardViews.Clear();
            _wheelControl.Enabled = false;
            _wheelControl.SetChoices(null, 0);
            _wheelControl.Visible = true;
            _starMeter.Visible = true;
            _selectionView.Visible = true;
            _menuButton.Visible = true;
            _hintButton.Visible = true;
            _hintMeter.Visible = true;
            _bingoView.Visible = false;
            _bingoTouchView.Visible = false;
            _arrowView1.StopPointing();
            _arrowView2.StopPointing();

            // Popovers and the daily countdown finish before the game and its cards are created.
            await OnBeforeGameStarting();

            this.CreateGame(level);
            this.CreateGameView();

            _wheelControl.SetChoices(_game.Letters, _level.Seed);

            // All four handlers are switched on here, after a tutorial may have switched them off.
            this.HandleSelection = true;
            this.HandleStackTapped = true;
            this.HandleScoreChanged = true;
            this.HandleGameOver = true;

            _wheelControl.Visible = true;
            _wheelControl.IsShuffleEnabled = true;
            _wheelControl.SelectionColor = this.Theme.BlackColor;
            _selectionView.Visible = true;
            _menuButton.Visible = true;
            _hintButton.Visible = true;
            _hintMeter.Visible = true;
            _starMeter.Visible = true;
            _starMeter.ResetScore(_game.Score);
            _bingoView.Visible = true;
            _bingoTouchView.Visible = true;

            // Input stays disabled until OnGameStarting has shown its level tips. That method
            // enables it at its end.
            this.EnableControls(false);
            if (AdManager.Instance.IsInterstitialAdEnabled)
            {
                AdManager.Instance.LoadInterstitialAd();
            }
            this.OnGameStarting();
        }

        private void EnableControls(bool enable)
        {
            _wheelControl.Enabled = enable;
            _menuButton.Enabled = enable;
            _hintButton.Enabled = enable;
            _giftButton.Enabled = enable;

            foreach (var stackView in _cardStackViews)
            {
                stackView.Enabled = enable;
            }
        }

        private CardStack GetLastStackOrNull()
        {
            // Returns the only stack that still holds cards. It returns null when every stack is
            // empty or when two or more still hold cards: with counts 0, 3, 0 and 2 the loop finds
            // the second non-empty stack and gives up.
            CardStack retval = null;
            foreach (var stack in _game.Stacks)
            {
                if (stack.Count > 0)
                {
                    if (retval == null)
                    {
                        retval = stack;
                    }
                    else
                    {
                        retval = null;
                        break;
                    }
                }
            }

            return retval;
        }

        private void PointAtStack(ArrowView arrowView, CardStackView cardStackView)
        {
            Origin arrowOrigin;
            // Stacks at index 2 and 3, the bottom row in a three- or four-stack layout, get the
            // arrow from above. Top-row stacks get it from the side facing away from the centre.
            if (_cardStackViews.Length > 2 && (cardStackView == _cardStackViews[2] || cardStackView == _cardStackViews[3]))
            {
                arrowOrigin = Origin.TopCenter;
            }
            else
            {
                if (cardStackView.Position.X > RenderBounds.Center.X)
                {
                    arrowOrigin = Origin.MiddleLeft;
                }
                else
                {
                    arrowOrigin = Origin.MiddleRight;
                }
            }

            arrowView.PointAt(cardStackView, arrowOrigin);
        }

        private void CreateGame(Level level)
        {
            _level = level;
            _game = new CardGame(level.GetBingoWords(), level.GetGameWords(), level.Seed, level.StackCount);

            // A saved game under SaveName wins. Only when none is restored is a new deck generated
            // and dealt, with the daily flag passed to Deal.
            if (!SaveManager.Instance.TryRestoreGame(this.SaveName, _game))
            {
                _game.GenerateDeck(level.DeckType);
                _game.Deal(this.IsDaily);
            }
        }

        private void CreateGameView()
        {
            // Handlers attach to the newly created game object.
            _game.CardCompleted += this.Game_CardCompleted;
            _game.GameOver += this.Game_GameOver;
            _game.ScoreChanged += this.Game_ScoreChanged;

            _cardViews.Clear();
            foreach (var card in _game.Cards)
            {
                var cardView = CreateCardView(card);
                _cardViews.Add(cardView);
            }
            _cardViews.Snapshot();

            // Stack views beyond the game's stack count lose their stack and are hidden, so an
            // earlier game with more stacks leaves nothing behind.
            for (int i = 0; i < _cardStackViews.Length; i++)
            {
                if (i < _game.Stacks.Length)
                {
                    _cardStackViews[i].Stack = _game.Stacks[i];
                    _cardStackViews[i].Visible = true;
                }
                else
                {
                    _cardStackViews[i].Stack = null;
                    _cardStackViews[i].Visible = false;
                }
            }

            _starMeter.OneStarScore = _game.OneStarScore;
            _starMeter.TwoStarScore = _game.TwoStarScore;
            _starMeter.ThreeStarScore = _game.ThreeStarScore;

            this.UpdateHintCount();
            // Stacks are arranged now, because ArrangeStacks skipped them while no game existed.
            this.ArrangeStacks();
        }

        private CardView CreateCardView(Card card)
        {
            // Uses the size and scale from the latest Measure. New cards start hidden.
            return new CardView(card)
            {
                Size = _cardSize,
                Origin = Origin.Center,
                IsVisible = false,
                Scale = _cardScale,
            };
        }

        private void Game_CardCompleted(object sender, Card card)
        {
            Angle angle;
            // Cards left of centre turn -90 degrees and others +90 as they fly to a point 75
            // pixels below the star meter's top centre.
            if (card.View.Position.X < this.Size.Width / 2)
            {
                angle = Angle.FromDegrees(-90);
            }
            else
            {
                angle = Angle.FromDegrees(90);
            }

            card.View.Collect(_starMeter.Position + new Vector2(0f, 75), angle);
        }

        private async void Game_ScoreChanged(object sender, ScoreChangedEventArgs e)
        {
            // Off during the tutorial, which shows its own notifications.
            if (!this.HandleScoreChanged)
            {
                return;
            }

            _starMeter.CurrentScore = e.TotalScore;

            // Bingo celebrations need words longer than 3 letters, so the tutorial's 3-letter
            // bingo words do not trigger them. Sounds are indexed by ComboCount - 1, so a combo of
            // 1 uses entry 0.
            if (e.IsBingo && e.WordLength > 3)
            {
                SoundService.Instance.Play(Theme.BingoSound[e.ComboCount - 1]);

                _bingoView.DoCelebrationAnimation();

                // The first bingo is explained in a popover instead of the floating notification.
                if (!HintFlags.HasExplainedBingo)
                {
                    HintFlags.HasExplainedBingo.Set();

                    await _popoverView.ShowAsync(
                        message: LocalizableString.Localize("YOU FOUND A BINGO WORD!\n\nBINGO WORDS USE ALL THE LETTERS ON THE WHEEL AND MATCH EVERY CARD"),
                        buttonText: LocalizableString.Localize("GOT BINGOS"),
                        invisibilityDuration: TimeSpan.FromMilliseconds(500));
                }
                else if (e.ComboCount > 1)
                {
                    ShowBingoNotification(LocalizableString.Formattable($"{e.ComboCount} CARD BINGO!\r\n+{e.TotalMoveScore}"));
                }
                else
                {
                    ShowBingoNotification(LocalizableString.Formattable($"BINGO!\r\n+{e.TotalMoveScore}"));
                }
            }
            else if (e.ComboCount > 1)
            {
                SoundService.Instance.Play(Theme.ComboSound[e.ComboCount - 1]);

                ShowComboNotification(LocalizableString.Formattable($"{e.ComboCount} CARD COMBO!\r\n+{e.TotalMoveScore}"));
            }
            else if (Settings.IsCaptureModeEnabled && e.IsBingo)
            {
                // In capture mode, a single-card bingo on the first or second move is shown as a
                // plain combo. Later ones get the full bingo effect.
                var moveCount = _game.MoveCount;
                if (moveCount == 1 || moveCount == 2)
                {
                    ShowComboNotification(LocalizableString.Formattable($"+{e.TotalMoveScore}"));
                    _bingoView.DoTouchAnimation();
                    SoundService.Instance.Play(Theme.ComboSound[0]);
                }
                else
                {
                    ShowBingoNotification(LocalizableString.Formattable($"BINGO!\r\n+{e.TotalMoveScore}"));
                    _bingoView.DoCelebrationAnimation();
                    SoundService.Instance.Play(Theme.BingoSound[0]);
                }
            }
            else
            {
                ShowComboNotification(LocalizableString.Formattable($"+{e.TotalMoveScore}"));
                SoundService.Instance.Play(Theme.ComboSound[0]);
            }

            // Runs after every handled score change, since a new card type may have just reached
            // the top of a stack.
            await TryIntroduceNewCard();
        }

        private async Task TryIntroduceNewCard()
        {
            // Skipped for daily games, from level 20 on, once the card help has been given, and
            // once per game. OnGameStarting on level 4 clears the help flag and the MatchAll flag,
            // so the introduction can run there.
            if (IsDaily)
            {
                return;
            }

            if (HintFlags.HasExplainedCardHelp)
            {
                return;
            }

            if (LevelNumber >= 20)
            {
                return;
            }
            else if (_hasIntroducedNewCardThisGame)
            {
                return;
            }

            CardStackView newCardStackView = null;

            // Card types are tried in a fixed order, and only those not yet introduced are
            // searched. The first stack whose top card matches the first such type is chosen.
            if (newCardStackView == null && !HintFlags.HasIntroducedMatchAllCard)
            {
                newCardStackView = Array.Find(_cardStackViews, view => view.Stack?.TopCard?.CardType == CardType.MatchAll);
            }
            if (newCardStackView == null && !HintFlags.HasIntroducedMatchExactCard)
            {
                newCardStackView = Array.Find(_cardStackViews, view => view.Stack?.TopCard?.CardType == CardType.MatchExact);
            }
            if (newCardStackView == null && !HintFlags.HasIntroducedMatchCornersCard)
            {
                newCardStackView = Array.Find(_cardStackViews, view => view.Stack?.TopCard?.CardType == CardType.MatchCorners);
            }
            if (newCardStackView == null && !HintFlags.HasIntroducedMatchSequenceCard)
            {
                newCardStackView = Array.Find(_cardStackViews, view => view.Stack?.TopCard?.CardType == CardType.MatchSequence);
            }
            if (newCardStackView == null && !HintFlags.HasIntroducedMatchFirstAndLastCard)
            {
                newCardStackView = Array.Find(_cardStackViews, view => view.Stack?.TopCard?.CardType == CardType.MatchFirstAndLast);
            }

            if (newCardStackView != null)
            {
                await _popoverView.ShowAsync(
                    message: LocalizableString.Formattable($"NEW CARD!\n\nTAP THE NEW CARD TO LEARN HOW TO MATCH IT"),
                    buttonText: LocalizableString.Localize("GOT IT"),
                    invisibilityDuration: TimeSpan.FromMilliseconds(500));
                HintFlags.HasExplainedCardHelp.Set();

                // The screen is blurred while the player must tap the highlighted stack. That
                // card's explanation is then shown before the blur is removed.
                _blurView.Visible = true;
                await WaitForTapOnStack(newCardStackView);
                await ShowCardInfo(newCardStackView.Stack.TopCard);
                _blurView.Visible = false;
            }
        }

        private async Task WaitForTapOnStack(CardStackView cardStackView)
        {
            // Every control is disabled except the target stack. Its top card moves into the
            // overlay batch, so it draws above the blur. The method resumes only after
            // CardStack_Tapped completes the source.
            EnableControls(false);
            cardStackView.Enabled = true;
            _overlayCardViews.Add(cardStackView.Stack.TopCard.View);
            _overlayCardViews.Visible = true;
            PointAtStack(_arrowView1, cardStackView);

            _waitForTapOnStackTaskCompletionSource = new TaskCompletionSource<bool>();
            await _waitForTapOnStackTaskCompletionSource.Task;

            _overlayCardViews.Clear();
            _overlayCardViews.Visible = false;
            EnableControls(true);
        }

        private void Game_GameOver(object sender, EventArgs e)
        {
            // Off during the tutorial, which calls DoGameOver itself.
            if (!this.HandleGameOver)
            {
                return;
            }

            this.DoGameOver();
        }

        private async void DoGameOver()
        {
            AnalyticsManager.Instance.EndLevel(AnalyticsLevel, success: true);

            _wheelControl.Enabled = false;
            _selectionView.Visible = false;
            _menuButton.Visible = false;
            _hintButton.Visible = false;
            _hintMeter.Visible = false;
            _giftButton.Visible = false;
            _buttonConnector.Visible = _giftButton.Visible;
            _arrowView1.StopPointing();
            _arrowView2.StopPointing();

            // The game, level number and save name are copied to locals, because the fields are
            // cleared, and the level number changed, before this method finishes.
            var game = _game;
            var levelNumber = this.LevelNumber;
            var completedSaveName = this.SaveName;
            var completedScore = 0;
            var dailyChallengeNumber = 0;
            var dailyScore = 0;
            int overtimeBonus = 0;
            string levelDescription;
            if (IsDaily)
            {
                levelDescription = LocalizableString.Localize("COFFEE BREAK COMPLETE!");

                completedScore = game.Score;
                dailyChallengeNumber = _level.LevelNumber;
                dailyScore = game.Score;

                PlayerStatistics.SetValue(PlayerStatistics.Shared, dailyChallengeNumber: dailyChallengeNumber);
            }
            else
            {
                levelDescription = LocalizableString.Formattable($"LEVEL {levelNumber} COMPLETE!");

                if (!this.IsReplay)
                {
                    // In overtime, the stored score is the game score times the multiplier,
                    // rounded. A score of 1000 with a multiplier of 1.25 gives 1250 and a bonus of
                    // 250. Replays keep a completed score of 0.
                    if (StatisticsManager.Instance.IsInOvertime)
                    {
                        completedScore = (int)Math.Round(game.Score * StatisticsManager.Instance.OvertimeMultiplier);
                        overtimeBonus = completedScore - game.Score;
                        Trace.Write(0x78145238, $"OvertimeBonus: {overtimeBonus}");
                    }
                    else
                    {
                        completedScore = game.Score;
                    }

                    AnalyticsManager.Instance.LevelUp(levelNumber);
                }

                // The level advances even on replays. With a private level the private field is
                // what moves.
                this.LevelNumber += 1;
            }

            // Statistics, collected stars, score posting, sync and the remote score update all
            // happen only when the completed score is positive.
            if (completedScore > 0)
            {
                PlayerStatistics.AddValue(PlayerStatistics.Shared, score: completedScore, oneStarCount: game.StarCount);
                StatisticsManager.Instance.QueueCollectedStars(game.StarCount);

                AnalyticsManager.Instance.PostScore((long)PlayerStatistics.Shared.TotalScore);
            }

            // The hand-off waits for the last registered floating notification, but at least 750
            // ms. A notification ending at 11.75 s with game over at 11.2 s gives 0.55 s, raised
            // to 0.75 s.
            var delayDuration = _endOfPendingAnimationsGameTime - _gameTimer.TotalGameTime;
            if (delayDuration < MinimumGameOverDelayDuration)
            {
                delayDuration = MinimumGameOverDelayDuration;
            }

            await _gameTimer.DelayAsync(delayDuration);

            // Any open popover must be dismissed before the summary appears.
            await _popoverView.WaitForDismiss();

            _wheelControl.Visible = false;
            _starMeter.Visible = false;

            SceneManager.GameOverScene.BackgroundColor = Color.Transparent;
            SceneManager.GameOverScene.Show(game, levelDescription, showWords: true, overtimeBonus: overtimeBonus);
            _bingoView.Visible = false;
            _bingoTouchView.Visible = false;
            _giftButton.Visible = false;
            _buttonConnector.Visible = _giftButton.Visible;

            // Fields are cleared after the hand-off, and the finished game's save is removed, so a
            // later start deals a new game.
            _level = null;
            _game = null;

            SaveManager.Instance.RemoveGame(completedSaveName);

            if (completedScore > 0)
            {
                SyncService.Instance.SyncAsync(false);

                PlayFabClient.Instance.UpdateScoreAsync(completedScore, PlayerStatistics.Shared.TotalScore, dailyChallengeNumber, dailyScore);
            }
        }

        private void ShowComboNotification(string text)
        {
            _bonusView.ForegroundColor = Theme.WhiteColor;
            _bonusView.Text = text;

            var floatDuration = TimeSpan.FromMilliseconds(500);
            // The text rises 120 pixels over 750 ms after a 500 ms delay, then fades over 250 ms
            // from 1500 ms. It is gone at 1750 ms, which matches the 500 + 1250 registered below.
            _bonusView.TranslateFromDelta(Vector2.Zero, new Vector2(0f, -120f), floatDuration, TimeSpan.FromMilliseconds(750), 
                enter: () => _bonusView.Visible = true, 
                ease: new CubicEase(EasingMode.EaseOut));
            _bonusView.FadeFrom(1f, 0, floatDuration + TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(250), 
                exit: () => _bonusView.Visible = false, 
                ease: new CubicEase(EasingMode.None));

            this.RegisterAnimationDuration(floatDuration + TimeSpan.FromMilliseconds(1250));
        }

        private void ShowBingoNotification(string text)
        {
            _bonusView.ForegroundColor = Theme.YellowColor;
            _bonusView.Text = text;

            var floatDuration = TimeSpan.FromMilliseconds(500);

            // NOTE: Change here to go longer or shorter
            var timeMultiplier = 1;
            // timeMultiplier scales the rise, fade start, fade length and registered duration
            // together. At 1 the timing matches ShowComboNotification.
            _bonusView.TranslateFromDelta(Vector2.Zero, new Vector2(0f, -120f), floatDuration, TimeSpan.FromMilliseconds(750 * timeMultiplier),
                enter: () => _bonusView.Visible = true,
                ease: new CubicEase(EasingMode.EaseOut));
            _bonusView.FadeFrom(1f, 0, floatDuration + TimeSpan.FromMilliseconds(1000 * timeMultiplier), TimeSpan.FromMilliseconds(250 * timeMultiplier),
                exit: () => _bonusView.Visible = false,
                ease: new CubicEase(EasingMode.None));

            this.RegisterAnimationDuration(floatDuration + TimeSpan.FromMilliseconds(1250 * timeMultiplier));
        }

        private void RegisterAnimationDuration(TimeSpan duration)
        {
            // Keeps only the latest end time among overlapping notifications. DoGameOver waits
            // until then.
            if (_gameTimer.TotalGameTime + duration > _endOfPendingAnimationsGameTime)
            {
                _endOfPendingAnimationsGameTime = _gameTimer.TotalGameTime + duration;
            }
        }

        private async Task ShowCardInfo(Card card, string title = null)
        {
            // A stack with no top card passes null, which shows nothing.
            if (card == null)
            {
                return;
            }

            _bannerView.Hide();

            var wordLength = card.Word.Length.ToString(CultureInfo.InvariantCulture);

            // Each card type shows its own title and rule. All types except MatchLength also mark
            // their type as introduced, which takes them out of TryIntroduceNewCard. A title
            // passed in replaces the default title.
            switch (card.CardType)
            {
                case CardType.MatchLength:
                    if (title == null)
                    {
                        title = LocalizableString.Formattable($"{wordLength} CARD");
                    }
                    await _popoverView.ShowAsync(
                        message: title + "\n\n" + LocalizableString.Formattable($"SWIPE ANY {wordLength}-LETTER WORD TO COLLECT THIS CARD"));
                    break;

                case CardType.MatchExact:
                    HintFlags.HasIntroducedMatchExactCard.Set();
                    if (title == null)
                    {
                        title = LocalizableString.Localize("QUOTE CARD");
                    }
                    await _popoverView.ShowAsync(
                        message: title + "\n\n" + LocalizableString.Formattable($"SWIPE THE HIDDEN WORD ON THIS CARD TO COLLECT IT\n\nCOLLECT OTHER CARDS TO REVEAL HINTS ON THIS CARD"));
                    break;

                case CardType.MatchAll:
                    HintFlags.HasIntroducedMatchAllCard.Set();
                    if (title == null)
                    {
                        title = LocalizableString.Localize("PLUS CARD");
                    }
                    // The two letters named are the first and last characters of the card title.
                    await _popoverView.ShowAsync(
                        message: title + "\n\n" + LocalizableString.Formattable(
                            $"SWIPE A WORD CONTAINING BOTH THE LETTERS \"{card.Title.Substring(0, 1)}\" AND \"{card.Title.Substring(card.Title.Length - 1, 1)}\" TO COLLECT THIS CARD"));
                    break;

                case CardType.MatchCorners:
                    HintFlags.HasIntroducedMatchCornersCard.Set();
                    if (title == null)
                    {
                        title = LocalizableString.Localize("CORNER CARD");
                    }
                    // Only corners that are not null are gathered, up to four letters. Fewer
                    // corners choose a shorter message: with corners A, null, T and S the
                    // three-letter text names A, T and S.
                    var letters = new StringBuilder(4);
                    for (int i = 0; i < 4; i++)
                    {
                        if (card.Corners[i] != null)
                        {
                            letters.Append(card.Corners[i]);
                        }
                    }
                    if (letters.Length == 4)
                    {
                        await _popoverView.ShowAsync(
                            message: title + "\n\n" + LocalizableString.Formattable($"SWIPE A WORD CONTAINING THE LETTERS \"{letters[0]}\", \"{letters[1]}\", \"{letters[2]}\" AND \"{letters[3]}\" TO COLLECT THIS CARD\n\nCOLLECT OTHER CARDS TO REMOVE LETTERS FROM THIS CARD"));
                    
                    }
                    else if (letters.Length == 3)
                    {
                        await _popoverView.ShowAsync(
                            message: title + "\n\n" + LocalizableString.Formattable($"SWIPE A WORD CONTAINING THE LETTERS \"{letters[0]}\", \"{letters[1]}\" AND \"{letters[2]}\" TO COLLECT THIS CARD\n\nCOLLECT OTHER CARDS TO REMOVE LETTERS FROM THIS CARD"));

                    }
                    else if (letters.Length == 2)
                    {
                        await _popoverView.ShowAsync(
                            message: title + "\n\n" + LocalizableString.Formattable($"SWIPE A WORD CONTAINING BOTH THE LETTERS \"{letters[0]}\" AND \"{letters[1]}\" TO COLLECT THIS CARD\n\nCOLLECT OTHER CARDS TO REMOVE LETTERS FROM THIS CARD"));

                    }
                    else
                    {
                        await _popoverView.ShowAsync(
                            message: title + "\n\n" + LocalizableString.Formattable($"SWIPE A WORD CONTAINING THE LETTER \"{letters}\" TO COLLECT THIS CARD"));

                    }
                    break;

                case CardType.MatchSequence:
                    HintFlags.HasIntroducedMatchSequenceCard.Set();
                    if (title == null)
                    {
                        title = LocalizableString.Localize("PAIR CARD");
                    }
                    await _popoverView.ShowAsync(
                        message: title + "\n\n" + LocalizableString.Formattable($"SWIPE A WORD CONTAINING THE LETTER PAIR \"{card.Title}\" IN SEQUENCE TO COLLECT THIS CARD"));
                    break;

                case CardType.MatchFirstAndLast:
                    HintFlags.HasIntroducedMatchFirstAndLastCard.Set();
                    if (title == null)
                    {
                        title = LocalizableString.Localize("FIRST & LAST CARD");
                    }
                    // The rule is built from the first and last characters of the card's word.
                    await _popoverView.ShowAsync(
                        message: title + "\n\n" + LocalizableString.Formattable($"SWIPE A WORD STARTING WITH THE LETTER \"{card.Word[0]}\" AND ENDING WITH THE LETTER \"{card.Word[card.Word.Length - 1]}\" TO COLLECT THIS CARD"));
                    break;
            }

        }

        private async Task OnBeforeGameStarting()
        {
            if (IsDaily)
            {
                // The daily timer is explained once. The countdown plays only for a fresh daily
                // game, not one restored from its save. It runs as the modal control, cleared when
                // it ends.
                if (!HintFlags.HasExplainedDailyTimer)
                {
                    await _popoverView.ShowAsync(
                        message: LocalizableString.Localize("MATCH CARDS BEFORE THE TIMER RUNS OUT FOR BONUS POINTS!"),
                        buttonText: LocalizableString.Localize("GOT IT"));
                    HintFlags.HasExplainedDailyTimer.Set();
                }

                if (!this.IsDailyInProgress)
                {
                    this.SetModalControl(_countdownView, hideOnTouch: false);
                    await _countdownView.CountdownAsync();
                    this.ModalControl = null;
                }
            }
        }

        private async void OnGameStarting()
        {
            AnalyticsManager.Instance.StartLevel(AnalyticsLevel);

            // Per-game tutorial state is reset before any tip can use it.
            _pointAtHintForNoMatch = false;
            _hasIntroducedNewCardThisGame = false;
            _mismatchCount = 0;

            if (!IsDaily)
            {
                // The onboarding analytics event fires once, on levels 1 to 3, and only after
                // remote config has been fetched.
                if (LevelNumber <= 3 &&
                    !HintFlags.HasTriggeredOnboardingEvent &&
                    Settings.Instance.HasFetchedRemoteConfig)
                {
                   AnalyticsManager.Instance.TriggerOnboarding(Settings.Instance.OnboardingOption);
                    HintFlags.HasTriggeredOnboardingEvent.Set();
                }

                if (LevelNumber == 2)
                {
                    if (Settings.IsCaptureModeEnabled)
                    {
                        _arrowView1.PointAt(_cardStackViews[0], Origin.BottomCenter, new Vector2(0, 0));
                        _gameTimer.DelaySeconds(3, action: _arrowView1.StopPointing);
                    }
                    else
                    {
                        _popoverView.Show(
                            LocalizableString.Localize("SWIPE WORDS TO COLLECT THE CARDS"),
                            dismissOnTouch: true);
                    }
                }
                else if (LevelNumber == 3)
                {
                    if (!Settings.IsCaptureModeEnabled)
                    {
                        // The 150 ms game-time wait lets the layout settle before the arrow points
                        // at the wheel.
                        await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(150));
                        _arrowView1.PointAt(_wheelControl, Origin.Center, extraPadding: new Vector2(-50, -50));
                        _popoverView.Show(
                            LocalizableString.Localize("IF YOU GET STUCK, TRY TAPPING THE SHUFFLE BUTTON"),
                            dismissOnTouch: true);
                    }
                }
                else if (LevelNumber == 4)
                {
                    // Clearing these flags lets TryIntroduceNewCard run on level 4 even after the
                    // tutorial.
                    HintFlags.HasExplainedCardHelp.Clear();
                    HintFlags.HasIntroducedMatchAllCard.Clear();
                }
                else if (LevelNumber == 5)
                {
                    HintFlags.HasIntroducedBingo.Set();
                    // This tip is awaited, so controls stay disabled until it is dismissed. The
                    // other tips use Show and do not block.
                    await _popoverView.ShowAsync(
                        message: LocalizableString.Localize("USE ALL THE LETTERS ON THE WHEEL TO MAKE A BINGO WORD\n\nEVERY GAME HAS AT LEAST ONE!"),
                        buttonText: LocalizableString.Localize("GOT IT"));
                }
                else if (LevelNumber == 7)
                {
                    // pro tip for explore cards
                    await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(150));
                    _popoverView.Show(
                        LocalizableString.Localize("PRO TIP\r\n\r\nTAP A CARD ANYTIME TO LEARN HOW TO MATCH IT"),
                        dismissOnTouch: true);
                }
                else if (LevelNumber == 10)
                {
                    await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(150));
                    _popoverView.Show(
                        LocalizableString.Localize("PRO TIP\r\n\r\nSWIPE A BINGO WORD ANYTIME.\r\n\r\nBINGO WORDS MATCH EVERY CARD"),
                        dismissOnTouch: true);
                }
                else if (LevelNumber == 15)
                {
                    // combos pro tip
                    await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(150));
                    _popoverView.Show(
                        LocalizableString.Localize("PRO TIP\r\n\r\nFIND WORDS THAT MATCH MORE THAN ONE CARD TO GET HIGHER SCORES WITH COMBO BONUSES"),
                        dismissOnTouch: true);
                }
                else if (LevelNumber == 20)
                {
                    // pro tip for cancelling wheel swipe
                    await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(150));
                    _popoverView.Show(
                        LocalizableString.Localize("PRO TIP\r\n\r\nSWIPE OUTSIDE THE WHEEL TO CANCEL YOUR LETTER SELECTION"),
                        dismissOnTouch: true);
                }

                // For non-daily games a new card may be introduced before input is enabled.
                await TryIntroduceNewCard();
            }

            // Enables input only after every awaited tip, and any card introduction, has finished.
            this.EnableControls(true);
        }

        private void StartTutorial()
        {
            _game = null;
            _level = null;

            _menuButton.Visible = false;
            _hintButton.Visible = false;
            _hintMeter.Visible = false;
            _giftButton.Visible = false;
            _buttonConnector.Visible = _giftButton.Visible;
            _starMeter.Visible = false;

            _starMeter.CurrentScore = 0;
            _wheelControl.Visible = true;
            _wheelControl.IsShuffleEnabled = false;
            _wheelControl.SelectionColor = this.Theme.BlackColor;
            _starMeter.Visible = true;
            _starMeter.ResetScore(0);
            _bingoView.Visible = true;

            // Clearing every flag makes all explanations play again after the tutorial.
            HintFlags.ClearAll();

            this.DoCardThenWheelTutorial();
        }

        private async void DoCardThenWheelTutorial()
        {
            // Switching off all four handlers stops the normal selection, tap, score and game-over
            // logic, so this script drives the game itself.
            this.HandleSelection = false;
            this.HandleStackTapped = false;
            this.HandleScoreChanged = false;
            this.HandleGameOver = false;

            var bingoWords = new List<string> { "CAT", "ACT" };
            var gameWords = new List<string>(bingoWords);

            // One stack holds two length cards. CAT and ACT are both bingo words and valid words,
            // on a wheel of C, T and A.
            _game = new CardGame(bingoWords, gameWords, 1, stackCount: 1);
            var cards = new List<Card>();
            var i = 0;
            cards.Add(new MatchLengthCard(++i));
            cards.Add(new MatchLengthCard(++i));
            _game.SetDeck(cards);
            _game.Deal(false);

            this.CreateGameView();

            _wheelControl.SetChoices(new[] { "C", "T", "A" }, 0);

            _arrowView1.PointAt(_cardStackViews[0], Origin.BottomCenter, new Vector2(0, -30));
            _popoverView.Show(LocalizableString.Localize("SWIPE A 3-LETTER WORD TO COLLECT THIS CARD"), dismissOnTouch: false);
            _wheelControl.Enabled = true;

            _wheelControl.ShowHelpAnimation(bingoWords[0]);

            string firstWord;
            while (true)
            {
                firstWord = await _wheelControl.GetWordAsync();
                // Either word is accepted first and removed from the list. Anything else shakes
                // and repeats the instruction.
                if (gameWords.Contains(firstWord))
                {
                    _selectionView.GrowAndFade();
                    gameWords.Remove(firstWord);
                    break;
                }
                else
                {
                    _selectionView.ShakeAndFade();
                    _popoverView.Show(LocalizableString.Formattable($"SWIPE THE WORD \"{bingoWords[0]}\" TO COLLECT THIS CARD"), dismissOnTouch: false);
                }
            }

            _arrowView1.StopPointing();
            _wheelControl.Enabled = false;
            _wheelControl.StopAnimation();
            _popoverView.Hide();

            // The word is submitted only after the loop has checked it. With score handling off,
            // the "NICE!" text and sound come from here.
            _game.SubmitWord(firstWord);
            ShowComboNotification(LocalizableString.Localize("NICE!"));
            SoundService.Instance.Play(Theme.ComboSound[0]);
            await _gameTimer.DelayAsync(TimeSpan.FromSeconds(1.85));

            _popoverView.Show(LocalizableString.Localize("SWIPE ANOTHER 3-LETTER WORD"), dismissOnTouch: false);
            _wheelControl.Enabled = true;

            string secondWord;
            while (true)
            {
                secondWord = await _wheelControl.GetWordAsync();
                // Only the remaining word passes. Swiping ACT first leaves ["CAT"], so a repeat of
                // ACT gets the already-used message and CAT is suggested.
                if (gameWords.Contains(secondWord))
                {
                    _selectionView.GrowAndFade();
                    break;
                }
                else if (secondWord == firstWord)
                {
                    _selectionView.Fade();
                    _popoverView.Show(LocalizableString.Formattable($"YOU ALREADY USED THAT WORD\n\nTRY THE WORD \"{gameWords[0]}\""), dismissOnTouch: false);
                    _wheelControl.ShowHelpAnimation(gameWords[0]);
                }
                else
                {
                    _selectionView.ShakeAndFade();
                    _popoverView.Show(LocalizableString.Formattable($"SWIPE THE WORD \"{gameWords[0]}\""), dismissOnTouch: false);
                    _wheelControl.ShowHelpAnimation(gameWords[0]);
                }
            }

            _wheelControl.Enabled = false;
            _wheelControl.StopAnimation();
            _popoverView.Hide();

            _game.SubmitWord(secondWord);
            ShowComboNotification(LocalizableString.Localize("PERFECT!"));
            SoundService.Instance.Play(Theme.ComboSound[0]);

            // With game-over handling off, the tutorial ends the level itself. This advances past
            // level 1.
            this.DoGameOver();
        }

        /// <summary>
        /// Gives other classes in the assembly access to this scene's popover.
        /// </summary>
        internal NotificationPopoverView PopoverView => _popoverView;

        protected override bool PreviewPointerEvent(PointerEventArgs e)
        {
            // The popover sees every pointer event before normal routing. The result still comes
            // from the base class.
            _popoverView.PreviewPointerEvent(e);

            return base.PreviewPointerEvent(e);
        }

        /// <summary>
        /// A half-transparent black layer drawn over its own bounds while visible. Measure sizes it
        /// to the whole window.
        /// </summary>
        private sealed class BlurView : Control
        {
            public override void Draw(DrawContext context, GameTime gameTime)
            {
                if (Visible)
                {
                    context.DrawRectangle(RenderBounds, ThemeManager.Instance.BlackColor * 0.5f);
                }
            }
        }

        /// <summary>
        /// Gates for the four handlers. StartGame turns all on, and the tutorial turns all off.
        /// </summary>
        private bool HandleSelection;
        private bool HandleStackTapped;
        private bool HandleScoreChanged;
        private bool HandleGameOver;

        /// <summary>
        /// LevelNumber reads and writes this field only while IsPrivateLevelNumberEnabled is true.
        /// </summary>
        private int _DoNotUse_PrivateLevelNumber;
        /// <summary>
        /// Area the stacks are inside of. This is the total size allowed for stacks to 
        /// reside in view that takes padding into account.
        /// </summary>
        private Size _stackAreaSize;
        /// <summary>
        /// Individual stack size after AreaSize is evaluated.
        /// </summary>
        private Size _stackSize;
        private CardTapMode _cardTapMode;

        /// <summary>
        /// Lock used by SaveGame.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// The <see cref="Rectangle"/> bounds describing the title area with special text and decoration (a.k.a. star meter). 
        /// Determined by given sizes.
        /// </summary>
        private Rectangle _titleBarBounds; 

        /// <summary>
        /// The <see cref="Rectangle"/> bounds describing the stack area where actual cards are positioned. 
        /// Determined by total size of stacks plus available gutter area.
        /// </summary>
        private Rectangle _stackAreaBounds;
        /// <summary>
        /// Game-time moment when the last registered notification ends. RegisterAnimationDuration
        /// only moves it later.
        /// </summary>
        private TimeSpan _endOfPendingAnimationsGameTime = TimeSpan.Zero;

        /// <summary>
        /// True when StartDaily restored a saved daily game. The countdown is then skipped.
        /// </summary>
        private bool IsDailyInProgress;
    }
}
