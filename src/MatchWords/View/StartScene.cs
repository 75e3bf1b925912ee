/*
 * Runs the game's start screen: a console with play, daily, quota, league and progress monitors,
 * four round buttons and a notification popover. Load creates and adds every child, Measure gives
 * them fixed sizes, and Arrange places most of them relative to the console and fuel pipe bounds.
 * Each arrival through OnNavigatedTo either sends a player at level 1 or below straight into
 * PlayScene, or starts the star-claiming animations and then SyncStateAsync. SyncStateAsync
 * refreshes data, redraws the monitors through UpdateView and claims rewards through popovers that
 * add score. The delayed sounds, star claims and reward pauses all run on _gameTimer, which only
 * advances in Update.
 */
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Audio;
using NorreTo.Game.Controls;
using NorreTo.Game.Graphics;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MatchWords.View
{
    /// <summary>
    /// Every child view field stays null until Load runs, so Measure, Arrange and the handlers all
    /// assume Load has already been called.
    /// </summary>
    public sealed class StartScene : Scene
    {
        public StartScene(GameMain game) : base(game)
        {
        }

        /// <summary>
        /// Reads the ThemeManager singleton on each access rather than caching it.
        /// </summary>
        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        /// <summary>
        /// Not added as a child: Draw draws it by hand, and it is arranged against WindowBounds
        /// rather than RenderBounds so it can fill the whole window.
        /// </summary>
        BackgroundView _background;
        /// <summary>
        /// Reloaded in UpdateView with the current neighborhood's thumbnail, and its texture is
        /// then handed to the progress monitor.
        /// </summary>
        TextureSource _thumbnailSource;
        ProgressMonitorView _progressMonitor;
        Image _consoleImage;
        TextButton _consoleTouchView;
        Image _fuelpipeImage;
        Image _titleLogoImage;
        ScreenView _scoreView;
        MonitorView _dailyMonitor;
        MonitorView _quotaMonitor;
        MonitorView _leagueMonitor;
        TextButton _levelButton;
        RoundButton _settingsButton;
        RoundButton _storeButton;
        RoundButton _feedButton;
        RoundButton _leaderboardButton;
        DeveloperModeControl _developerModeControl;
        BingoView _bingoView;
        StarsVacuumView _starsVacuumView;

        #region StartScene Lifecycle

        // Notification popover.
        NotificationPopoverView _popoverView;

        /// <summary>
        /// Advances only in this scene's Update, so every DelayAsync and DelayMilliseconds
        /// scheduled on it waits while the scene is not being updated.
        /// </summary>
        GameTimer _gameTimer;

        public override void Load()
        {
            base.Load();

            _background = new BackgroundView();
            _thumbnailSource = new TextureSource(Game.Assets);

            // Tapping it shows the current neighborhood's level progress in the popover.
            _progressMonitor = new ProgressMonitorView()
            {
                Origin = Origin.Center,
                TappedAction = this.ProgressMonitor_Tapped,
            };
            this.AddChild(_progressMonitor);

            _bingoView = new BingoView(true)
            {
                Origin = Origin.BottomCenter,
                Scale = new Vector2(2f),
            };
            AddChild(_bingoView);

            _starsVacuumView = new StarsVacuumView()
            {
                Origin = Origin.BottomCenter,
            };
            AddChild(_starsVacuumView);

            _consoleImage = new Image()
            {
                Source = Theme.ConsoleTexture,
                Origin = Origin.BottomCenter,
                ImageOrigin = Origin.BottomCenter,
            };
            this.AddChild(_consoleImage);

            // A text button with no text, used as an invisible hit area at the console's top-left
            // corner; it starts play the same way the level button does.
            _consoleTouchView = new TextButton()
            {
                Origin = Origin.TopLeft,
                TappedAction = this.PlayButton_Tapped,
            };
            this.AddChild(_consoleTouchView);

            _scoreView = new ScreenView()
            {
                Origin = Origin.Center,
            };
            this.AddChild(_scoreView);

            _fuelpipeImage = new Image()
            {
                Source = Theme.FuelPipeTexture,
                Origin = Origin.TopCenter,
                ImageOrigin = Origin.TopCenter,
            };
            this.AddChild(_fuelpipeImage);

            // Cycles between two daily icon textures.
            AnimatedTexture dailyIcon = new AnimatedTexture(new TextureAsset[] { Theme.DailyIconTexture, Theme.DailyIconTexture2 }, 1);
            _dailyMonitor = new MonitorView()
            {
                AnimatedIcon = dailyIcon,
                Origin = Origin.Center,
                TappedAction = this.DailyButton_Tapped,
            };
            this.AddChild(_dailyMonitor);

            _leagueMonitor = new MonitorView()
            {
                Origin = Origin.Center,
                TappedAction = this.LeagueMonitor_Tapped,
            };
            this.AddChild(_leagueMonitor);

            _quotaMonitor = new MonitorView()
            {
                Origin = Origin.Center,
                TappedAction = this.QuotaButton_Tapped,
            };
            this.AddChild(_quotaMonitor);

            _titleLogoImage = new Image()
            {
                Source = Theme.TitleLogoTexture,
                Origin = Origin.TopCenter,
                ImageOrigin = Origin.TopCenter,
            };
            this.AddChild(_titleLogoImage);

            // Tap starts the next level; a long press opens level entry when changing levels is
            // enabled.
            _levelButton = new TextButton()
            {
                Font = Theme.ScreenNormalFont,
                ForegroundColor = Theme.ScreenTextColor,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = this.PlayButton_Tapped,
                LongPressAction = this.PlayButton_LongPressed,
            };
            this.AddChild(_levelButton);

            _settingsButton = new RoundButton()
            {
                Origin = Origin.Center,
                Icon = Theme.SettingsIconTexture,
                AnimatePressedAction = true,
                ForegroundColor = Color.White,
                TappedAction = this.SettingsButton_Tapped,
            };
            this.AddChild(_settingsButton);

            _storeButton = new RoundButton()
            {
                Origin = Origin.Center,
                Icon = Theme.StoreIconTexture,
                AnimatePressedAction = true,
                ForegroundColor = Color.White,
                TappedAction = this.StoreButton_Tapped,
            };
            this.AddChild(_storeButton);

            // Its badge shows the feed's unread count, set at the end of UpdateFeedAsync.
            _feedButton = new RoundButton()
            {
                Origin = Origin.Center,
                Icon = Theme.NewsIconTexture,
                BadgeBackground = Theme.BadgeBackgroundTexture,
                BadgeBackgroundColor = Theme.RedColor,
                BadgeFont = Theme.XSmallFont,
                BadgeOrigin = Origin.TopRight,
                AnimatePressedAction = true,
                ForegroundColor = Color.White,
                TappedAction = this.FeedButton_Tapped,
            };
            this.AddChild(_feedButton);

            _leaderboardButton = new RoundButton()
            {
                Origin = Origin.Center,
                Icon = Theme.LeaderboardIconTexture,
                AnimatePressedAction = true,
                ForegroundColor = Color.White,
                TappedAction = this.LeaderboardButton_Tapped,
            };
            this.AddChild(_leaderboardButton);

            // Receives every pointer event through PreviewPointerEvent before the rest of the
            // scene does.
            _popoverView = new NotificationPopoverView()
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                BackgroundColor = Color.White,
                ForegroundColor = Theme.PopoverTextColor,
            };
            this.AddChild(_popoverView);

            // Covers the same rectangle as the title logo, because it copies the logo's origin
            // here, its size in Measure and its position in Arrange.
            _developerModeControl = new DeveloperModeControl(new int[] { 2, 2, 1, 1, 2, 2 })
            {
                Origin = _titleLogoImage.Origin,
            };
            this.AddChild(_developerModeControl);

            _gameTimer = new GameTimer();
        }

        /// <summary>
        /// All sizes are fixed; only the stars vacuum view follows the scene height, so a scene
        /// 1280 high gives it a height of 920.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            _consoleImage.Size = new Size(650, 690);
            _consoleTouchView.Size = new Size(220, 300);

            _progressMonitor.Size = new Size(108, 144);
            _fuelpipeImage.Size = new Size(345, 660);
            _titleLogoImage.Size = new Size(700, 250);
            _scoreView.Size = new Size(288, 105);

            _dailyMonitor.Size = new Size(170, 182);
            _quotaMonitor.Size = new Size(170, 182);
            _leagueMonitor.Size = new Size(170, 182);

            _levelButton.Size = new Size(320, 80);
            _settingsButton.Size = new Size(110, 110);
            _storeButton.Size = new Size(110, 110);
            _feedButton.Size = new Size(110, 110);
            _leaderboardButton.Size = new Size(110, 110);

            _bingoView.Size = new Size(240, 270);
            _starsVacuumView.Size = new Size(240, this.Size.Height - 360);
            // A height of 0 is given here; only the width of 700 is fixed.
            _popoverView.Size = new Size(700, 0);

            // Copies the logo size, so it must come after the logo's size is set above.
            _developerModeControl.Size = _titleLogoImage.Size;
        }

        public override void Arrange()
        {
            base.Arrange();

            // Most later positions use a fixed x of 360 as their horizontal anchor, and only the y
            // values follow these bounds.
            var bounds = this.RenderBounds;
            var center = bounds.Center.ToVector2();

            // Start Screen
            _consoleImage.Position = new Vector2(360, bounds.Bottom + 20); // Overshoot the bottom by 20.
            // The console is positioned first because this line and several after it read its
            // Bounds.
            _consoleTouchView.Position = new Vector2(_consoleImage.Bounds.Left, _consoleImage.Bounds.Top);
            // If the console's bottom edge sits at bounds.Bottom + 20, this puts the monitor at
            // bounds.Bottom - 380 and 578 units right of the console's left edge.
            _progressMonitor.Position = new Vector2(_consoleImage.Bounds.X + 578, _consoleImage.Bounds.Bottom - 370 - 30);
            _fuelpipeImage.Position = new Vector2(360, bounds.Top - 100); // Overshoot the top by 100.
            _titleLogoImage.Position = new Vector2(360, bounds.Top);
            // Placed by fixed offsets from the fuel pipe's top-left, so it moves with the pipe,
            // which is itself shifted 100 units above the top.
            _scoreView.Position = new Vector2(_fuelpipeImage.Bounds.Left + 173, _fuelpipeImage.Bounds.Top + 491);
            // These three positions are absolute, not relative to bounds; the quota and league
            // monitors share the same point, and UpdateView and UpdateStarScoreView decide which
            // of them is shown.
            _dailyMonitor.Position = new Vector2(100, 110);
            _quotaMonitor.Position = new Vector2(620, 110);
            _leagueMonitor.Position = new Vector2(620, 110);
            // Only the league monitor is given an OnPosition.
            _leagueMonitor.OnPosition = new Vector2(0, 400);
            _levelButton.Position = new Vector2(_consoleImage.Bounds.Left + 318, _consoleImage.Bounds.Top + 463);
            // The four round buttons share this row and sit at 120, 248, 377 and 505 from the
            // console's left edge, about 128 apart.
            int bottomButtonY = _consoleImage.Bounds.Top + 604;
            _settingsButton.Position = new Vector2(_consoleImage.Bounds.Left + 120, bottomButtonY);
            _storeButton.Position = new Vector2(_consoleImage.Bounds.Left + 248, bottomButtonY);
            _feedButton.Position = new Vector2(_consoleImage.Bounds.Left + 377, bottomButtonY);
            _leaderboardButton.Position = new Vector2(_consoleImage.Bounds.Left + 505, bottomButtonY);

            // Both are anchored to the bottom of the render bounds rather than to the console.
            _bingoView.Position = new Vector2(350, bounds.Bottom - 265);
            _starsVacuumView.Position = new Vector2(360, bounds.Bottom - 379);
            _popoverView.Position = center;

            _developerModeControl.Position = _titleLogoImage.Position;

            // Arranged against the full window so the background extends past the scene's render
            // bounds.
            _background.Arrange(this.WindowBounds);
        }

        /// <summary>
        /// Keeps the background filling the window when only the window size changes.
        /// </summary>
        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);
            _background.Arrange(WindowBounds);
        }

        /// <summary>
        /// The ambience and feed singletons are updated from here, so they tick only while this
        /// scene is updating.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
            BackgroundAmbience.Instance.Update(gameTime);
            MasterFeed.Instance.Update(gameTime);
        }

        /// <summary>
        /// Draws the background, then the console base stretched beneath the scene.
        /// </summary>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            _background.Draw(context, gameTime);

            // The base starts 20 below the scene height with its top edge there, and its vertical
            // scale is the gap down to the window bottom: a scene 1280 high in a window ending at
            // 1400 gives a scale of 120, and equal heights give 0.
            context.DrawTexture(
                Theme.ConsoleBaseTexture,
                destination: new Vector2(360, this.Size.Height + 20), color: Color.White, rotation: Angle.Zero,
                scale: new Vector2(1, this.WindowBounds.Bottom - this.Size.Height),
                origin: Origin.TopCenter);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Analytics records the visit on every arrival, including returns from other scenes.
            base.OnNavigatedTo(e);

            AnalyticsManager.Instance.NavigateTo("StartScene");

            // The background, level selector, word lists and intro song are set up only on a new
            // navigation, not when coming back from another scene.
            if (e.NavigationMode == NavigationMode.New)
            {
                _background.ChangeBackground("Backgrounds/background_title.png");
                LevelSelector.Instance.Initialize(this.Game);
                WordLists.Instance.Initialize((GameMain)this.Game);
                MusicService.Instance.Play(Theme.IntroSong);
            }

            // Checked on every arrival: a player still at level 1 or below skips the start screen
            // and goes straight into play, and the return stops the ambience, animations and sync
            // below from starting.
            if (SceneManager.PlayScene.LevelNumber <= 1)
            {
                StatisticsManager.Instance.Update();
                this.Navigation.NavigateTo(SceneManager.PlayScene, new QuickSceneTransition());
                SceneManager.PlayScene.StartLevel();
                return;
            }

            BackgroundAmbience.Instance.Begin();
            if (!_bingoView.IsAnimating) _bingoView.StartAnimation();
            // Started without await, so OnNavigatedTo returns at its first await and the rest runs
            // afterwards.
            OnNavigatedToAsync(e);
        }

        /// <summary>
        /// The remove-ads offer appears at most once: the flag is set before awaiting the scene,
        /// and only when ads are not already removed and the level has reached FirstAdLevel. Stars
        /// are claimed next, so their timer-driven animations start before the server sync.
        /// </summary>
        async Task OnNavigatedToAsync(NavigationEventArgs e)
        {
            if (HintFlags.HasShownRemoveAds == false &&
                !Settings.Instance.IsRemoveAdsPurchased && 
                PlayerStatistics.Shared.LevelNumber >= Settings.Instance.FirstAdLevel)
            {
                HintFlags.HasShownRemoveAds.Set();
                var scene = new RemoveAdsScene(this.Game);
                await scene.ShowAsync();
            }

            ClaimStars();
            await SyncStateAsync();
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Lowers the ambience rather than ending it when leaving for another scene.
            BackgroundAmbience.Instance.Duck(true);
        }

        /// <summary>
        /// Runs the sync without awaiting it, with warning 4014 suppressed for that reason, and
        /// skips it while a debugger is attached.
        /// </summary>
        public override void OnResume()
        {
            // Refresh data when coming out of the background.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
#pragma warning disable 4014
                SyncStateAsync();
#pragma warning restore 4014
            }
        }

        /// <summary>
        /// Updates state and synchronizes with server data.
        /// </summary>
        async Task SyncStateAsync()
        {
            // The view is refreshed only after this sync completes; if it throws, nothing below
            // runs.
            await SyncService.Instance.SyncAsync();
            StatisticsManager.Instance.Update();
            UpdateView();

            // Claim the rewards and update the feed as concurrently as possible.
            var claimRewardsTask = ClaimRewardsAsync();
            var updateFeedTask = UpdateFeedAsync();
            // ClaimRewardsAsync runs once alongside the league sync and once after all three tasks
            // finish; each run claims only what its Try calls report at that moment.
            var leagueTask = LeagueService.Instance.SyncStatisticsAsync();
            await Task.WhenAll(claimRewardsTask, updateFeedTask, leagueTask);
            UpdateView();

            await ClaimRewardsAsync();
        }

        /// <summary>
        /// Rebuilds the daily, level, progress and league displays from the current statistics and
        /// selectors.
        /// </summary>
        void UpdateView()
        {
            int levelNumber = SceneManager.PlayScene.LevelNumber;
            this.UpdateStarScoreView();

            _storeButton.Visible = true;

            // Capture mode always shows the daily monitor. Otherwise, while quota remains it shows
            // only until the daily has been introduced and when a daily is available today; with 3
            // grapes left and the daily already introduced it is hidden.
            if (Settings.IsCaptureModeEnabled)
            {
                _dailyMonitor.Show(true);
            }
            else if (StatisticsManager.Instance.StarQuotaRemaining > 0)
            {
                if (HintFlags.HasIntroducedDaily == false &&
                    DailyChallengeSelector.Instance.IsAvailableToday)
                {
                    _dailyMonitor.Show(true);
                }
                else
                {
                    _dailyMonitor.Show(false);
                }
            }
            else
            {
                _dailyMonitor.Show(DailyChallengeSelector.Instance.IsAvailableToday);
            }

            // The level label uses PlayScene.LevelNumber, while the progress lookup below uses
            // PlayerStatistics.Shared.LevelNumber.
            _levelButton.Text = LocalizableString.Formattable($"LEVEL {levelNumber}");

            var theme = Theme.NeighborhoodThemes[NeighborhoodSelector.Instance.Current];
            _thumbnailSource.Load(theme.ThumbnailResourceId);
            _progressMonitor.Image = _thumbnailSource.Texture;

            int currentLocation = PlayerStatistics.Shared.LevelNumber;
            // When no progress is found, the monitor stays visible with only the thumbnail and no
            // progress text.
            bool hasProgress = NeighborhoodSelector.Instance.TryGetProgress(currentLocation, out int levelsCompleted, out int totalLevels, out int percentComplete);

            if (Settings.IsCaptureModeEnabled)
            {
                // Just show the thumbnail.
                _progressMonitor.Visible = false;
            }
            else if (hasProgress)
            {
                // Show progress as a percent complete.
                _progressMonitor.PercentComplete = percentComplete;
                _progressMonitor.ProgressText = LocalizableString.Formattable($"{levelsCompleted}/{totalLevels}");
                _progressMonitor.Visible = true;
            }
            else
            {
                // Clear the progress.
                _progressMonitor.PercentComplete = 0;
                _progressMonitor.ProgressText = null;
                _progressMonitor.Visible = true;
            }

            // League monitor
            if (levelNumber >= 20)
            {
                _leagueMonitor.Caption = LocalizableString.Localize("LADDER");
                int? leagueRank = LeagueService.Instance.CurrentRank;
                if (leagueRank != null && LeagueService.Instance.TryGetCurrentLeagueInfo(out Model.LeagueInfo leagueInfo))
                {
                    _leagueMonitor.Text = LocalizableString.Formattable($"{leagueRank.Value:#,0}");
                    _leagueMonitor.ForegroundColor = Theme.ScreenTextColor;
                    _leagueMonitor.LeagueZone = leagueInfo.GetZone(leagueRank.Value);
                }
                else
                {
                    _leagueMonitor.Text = null;
                }

                _leagueMonitor.Show(true);
            }
            else
            {
                _leagueMonitor.Show(false);
            }
        }

        /// <summary>
        /// Refreshes the score view and the quota monitor; it also runs as each queued star is
        /// claimed in ClaimStars.
        /// </summary>
        void UpdateStarScoreView()
        {
            _scoreView.UpdateView();
            // Shown while quota remains or while in overtime, otherwise hidden.
            if (StatisticsManager.Instance.StarQuotaRemaining > 0 || StatisticsManager.Instance.IsInOvertime)
            {
                _quotaMonitor.Show(true);
            }
            else
            {
                _quotaMonitor.Show(false);
            }

            // Content is refreshed while the monitor is on or still animating. Remaining quota
            // takes priority over overtime, and a multiplier of 2 shows a "2X" badge.
            if (_quotaMonitor.IsOn || _quotaMonitor.IsAnimating)
            {
                if (StatisticsManager.Instance.StarQuotaRemaining > 0)
                {
                    _quotaMonitor.Caption = LocalizableString.Localize("QUOTA");
                    _quotaMonitor.Text = LocalizableString.Formattable($"{StatisticsManager.Instance.QuotaDisplayCount:#,0}");
                    if (StatisticsManager.Instance.StarQuotaBonusMultiplier > 1)
                    {
                        _quotaMonitor.BadgeText = LocalizableString.Formattable($"{StatisticsManager.Instance.StarQuotaBonusMultiplier}X");
                    }
                    else
                    {
                        _quotaMonitor.BadgeText = null;
                    }
                }
                else if (StatisticsManager.Instance.IsInOvertime)
                {
                    _quotaMonitor.Caption = LocalizableString.Localize("O.T.");
                    _quotaMonitor.Text = LocalizableString.Formattable($"{StatisticsManager.Instance.OvertimeMultiplier}X");
                    _quotaMonitor.BadgeText = null;
                }
                else
                {
                    _quotaMonitor.Caption = null;
                    _quotaMonitor.Text = null;
                    _quotaMonitor.BadgeText = null;
                }
            }
        }

        async Task UpdateFeedAsync()
        {
            // When the feed is disabled this returns before the finally block, so the badge is not
            // touched.
            if (!Settings.Instance.IsFeedEnabled) return;

            try
            {
                await MasterFeed.Instance.UpdateAsync();
            }
            catch (Exception ex)
            {
                // Failures are only traced; the badge below is still set from whatever unread
                // count MasterFeed holds.
                Trace.Write(2115928404u, ex);
            }
            finally
            {
                _feedButton.BadgeValue = MasterFeed.Instance.UnreadCount;
            }
        }

        async Task ClaimRewardsAsync()
        {
            // Nothing is claimed unless this scene has focus.
            if (!this.HasFocus) return;

            // Collects every bonus added below so the server score is updated once at the end.
            int totalBonusScore = 0;

            // Claim the league bonus.
            if (LeagueService.Instance.TryClaimReward(out int leagueBonus, out string leagueRewardMessage))
            {
                // Each popover is awaited, so rewards are handled one at a time, and each bonus is
                // added to the shared statistics only after the player closes its popover.
                await _popoverView.ShowAsync(
                    leagueRewardMessage,
                    buttonText: LocalizableString.Localize("CLAIM BONUS"),
                    passthrough: false);
                PlayerStatistics.AddValue(PlayerStatistics.Shared, score: leagueBonus);
                totalBonusScore += leagueBonus;
            }

            // Claim the league reward.
            if (LeagueService.Instance.TryClaimResult(out var leagueResult))
            {
                string message;
                if (leagueResult.IsPromotion)
                    message = LocalizableString.Formattable($"CONGRATULATIONS! DUE TO YOUR OUTSTANDING PERFORMANCE LAST WEEK YOU'VE BEEN PROMOTED TO {leagueResult.DisplayName}!");
                else if (leagueResult.IsDemotion)
                    message = LocalizableString.Formattable($"AFTER CAREFUL CONSIDERATION OF YOUR PERFORMANCE LAST WEEK, WE'VE DETERMINED YOUR SKILLS ARE BETTER SUITED TO {leagueResult.DisplayName}.");
                else
                    message = LocalizableString.Formattable($"KEEP UP THE GOOD WORK! WE'RE HAPPY TO HAVE YOU AS {leagueResult.DisplayName} FOR ANOTHER WEEK!");

                await _popoverView.ShowAsync(
                    message,
                    buttonText: LocalizableString.Localize("ACCEPT"),
                    passthrough: false);
            }

            // Queue the animation for claiming a reward bonus.
            if (leagueBonus > 0)
            {
                _scoreView.QueueAnimation(
                    LocalizableString.Localize("LADDER BONUS"),
                    LocalizableString.Formattable($"{leagueBonus:#,0}"),
                    blink: true,
                    allowInterruption: true,
                    Theme.QuotaMetSound);
            }

            // Queue the title animation separately, so the previous animation can be displayed at the same time as the bonus animation.
            if (leagueResult != null)
            {
                _scoreView.QueueAnimation(
                    LocalizableString.Localize("TITLE"),
                    leagueResult.DisplayName,
                    blink: true,
                    allowInterruption: true,
                    Theme.QuotaMetSound);
            }

            // Claim the daily bonus.
            if (StatisticsManager.Instance.TryClaimDailyReward(out int dailyBonus, out string dailyRewardMessage))
            {
                await _popoverView.ShowAsync(
                    dailyRewardMessage,
                    buttonText: LocalizableString.Localize("CLAIM BONUS"),
                    passthrough: false);
                PlayerStatistics.AddValue(PlayerStatistics.Shared, score: dailyBonus);
                totalBonusScore += dailyBonus;

                _scoreView.QueueAnimation(
                 LocalizableString.Localize("COFFEE BREAK"),
                 LocalizableString.Formattable($"{dailyBonus:#,0}"),
                 blink: true,
                 allowInterruption: true,
                 Theme.QuotaMetSound);
            }

            // Claim the quota bonus.
            if (StatisticsManager.Instance.TryClaimQuotaBonus(out int quotaBonus, out string quotaDescription, out int increasingMultiplier))
            {
                // The 1.5 second pause runs on _gameTimer, so it only elapses while this scene
                // updates.
                await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(1500));

                // With a multiplier of 2 the popover reads "COME BACK TOMORROW FOR A 2X BONUS!".
                if (increasingMultiplier > 1)
                {
                    await _popoverView.ShowAsync(
                        LocalizableString.Formattable($"CONGRATULATIONS ON YOUR QUOTA BONUS!\r\nCOME BACK TOMORROW FOR A {increasingMultiplier}X BONUS!"),
                        buttonText: LocalizableString.Localize("CLAIM BONUS"), passthrough: false);
                }

                // The overtime introduction appears once; its flag is set only after the player
                // dismisses it.
                if (HintFlags.HasIntroducedOvertime == false)
                {
                    await _popoverView.ShowAsync(
                        LocalizableString.Formattable($"YOU'RE NOW EARNING OVERTIME!\r\nEARN A {StatisticsManager.Instance.OvertimeMultiplier}X BONUS EVERY GAME FOR THE REST OF YOUR SHIFT!"),
                        buttonText: LocalizableString.Localize("GOT IT"), passthrough: false);

                    HintFlags.HasIntroducedOvertime.Set();
                }

                PlayerStatistics.AddValue(PlayerStatistics.Shared, score: quotaBonus);
                totalBonusScore += quotaBonus;

                _scoreView.QueueAnimation(
                    quotaDescription,
                    LocalizableString.Formattable($"{quotaBonus:#,0}"),
                    blink: true,
                    allowInterruption: true,
                    Theme.QuotaMetSound);

                _quotaMonitor.Blink(TimeSpan.FromSeconds(2));
            }

            // Refreshes the score view after all bonuses have been added.
            _scoreView.UpdateView();

            // Claim neighborhood?
            if (StatisticsManager.Instance.ClaimNewNeighborhood() && PlayerStatistics.Shared.LevelNumber > 10)
            {
                var neighborhoodTheme = Theme.NeighborhoodThemes[NeighborhoodSelector.Instance.Current];

                await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(250));

                _scoreView.QueueAnimation(
                    LocalizableString.Localize("UNLOCKED"),
                    LocalizableString.Formattable($"{neighborhoodTheme.Description}"),
                    blink: true,
                    allowInterruption: true);
            }

            // Update score.
            if (totalBonusScore > 0)
            {
                // Not awaited; a total of 0 sends nothing.
                PlayFabClient.Instance.UpdateScoreAsync(totalBonusScore, 0, 0, 0);
            }
        }

        /// <summary>
        /// Plays the effects for stars earned since the last visit and claims them one by one on
        /// the game timer.
        /// </summary>
        void ClaimStars()
        {
            int queuedStars = StatisticsManager.Instance.GetQueuedStars();
            if (queuedStars > 0)
            {
                _scoreView.QueueStatistic(ScreenView.ScreenStatistic.Grapes);
                // The chime index is clamped to 0 through 2: 1 star picks index 0, 2 stars pick 1,
                // and 5 stars pick 2.
                SoundService.Instance.Play(Theme.GrapeChimesSound[Math.Clamp(queuedStars - 1, 0, 2)]);
                _starsVacuumView.Animate(queuedStars);

                if (queuedStars >= 1)
                {
                    _gameTimer.DelayMilliseconds(1000, () => SoundService.Instance.Play(Theme.VictoryGrape1Sound));
                }

                if (queuedStars >= 2)
                {
                    _gameTimer.DelayMilliseconds(1250, () => SoundService.Instance.Play(Theme.VictoryGrape2Sound));
                }

                if (queuedStars >= 3)
                {
                    _gameTimer.DelayMilliseconds(1350, () => SoundService.Instance.Play(Theme.VictoryGrape2Sound));
                }

                // Increment the quota one by one.
                for (int i = 0; i < queuedStars; i++)
                {
                    _gameTimer.DelayMilliseconds(1100 + i * 150,
                        () => { StatisticsManager.Instance.ClaimStar(); UpdateStarScoreView(); });
                }

                _bingoView.DoLookAnimation();

                switch (PlayerStatistics.Shared.LevelNumber)
                {
                    // Levels 12 and 51 request a review whatever the flag says; any other level
                    // above 50 requests one only if none has been requested yet.
                    case 12:
                    case 51:
                        FeedbackManager.Instance.RequestReview();
                        HintFlags.HasRequestedReview.Set();
                        break;
                    default:
                        if (PlayerStatistics.Shared.LevelNumber > 50 && HintFlags.HasRequestedReview == false)
                        {
                            FeedbackManager.Instance.RequestReview();
                            HintFlags.HasRequestedReview.Set();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true at once when the player already has a name; otherwise it shows the name
        /// scene and returns false when it yields an empty name.
        /// </summary>
        async Task<bool> EnsurePlayerNameAsync()
        {
            if (!String.IsNullOrEmpty(await PlayFabClient.Instance.GetPlayerNameAsync(false)))
            {
                return true; // The player already has a name.
            }

            var scene = new ChangeNameScene(Game);
            string name = await scene.ShowAsync();
            return !String.IsNullOrEmpty(name);
        }

        #endregion

        /// <summary>
        /// Used by both the level button and the console touch area; the push animation finishes
        /// before the ambience ends and play starts.
        /// </summary>
        private async void PlayButton_Tapped()
        {
            await _bingoView.DoPushButtonAnimation();
            BackgroundAmbience.Instance.End();
            this.Navigation.NavigateTo(SceneManager.PlayScene, new QuickSceneTransition());
            SceneManager.PlayScene.StartLevel();
        }

        /// <summary>
        /// When changing levels is enabled, a long press only sets or clears the private level and
        /// refreshes the label; play does not start.
        /// </summary>
        private async void PlayButton_LongPressed()
        {
            // Play the private level on accept.
            if (Settings.Instance.IsChangeLevelEnabled)
            {
                var inputScene = new InputScene(Game);
                // maxLength 7 keeps the number inside int range; text that is not a number
                // leaves the private level as it is.
                string text = await inputScene.ShowAsync("ENTER LEVEL:", TextInputType.Number, maxLength: 7);

                // Clear value if empty.
                if (String.IsNullOrWhiteSpace(text))
                {
                    SceneManager.PlayScene.SelectPrivateLevel(null);
                }
                // Update value if valid.
                else if (int.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, out int value))
                {
                    SceneManager.PlayScene.SelectPrivateLevel(value);
                }

                this.UpdateView();
                return;
            }

            // Long-pressing the button plays the game when changing levels is disabled.
            this.PlayButton_Tapped();
        }

        /// <summary>
        /// While quota remains, the first tap explains that the quota must be finished first and
        /// hides the monitor; later taps do nothing.
        /// </summary>
        private async void DailyButton_Tapped()
        {
            if (StatisticsManager.Instance.StarQuotaRemaining > 0)
            {
                // Tell the player they can't play daily yet.
                if (HintFlags.HasIntroducedDaily == false)
                {
                    await _popoverView.ShowAsync(LocalizableString.Localize("FINISH YOUR QUOTA TO EARN YOUR COFFEE BREAK!"), buttonText: LocalizableString.Localize("I'M ON IT!"));
                    HintFlags.HasIntroducedDaily.Set();
                    _dailyMonitor.Show(false);
                }
            }
            else
            {
                // Play the daily challenge, if it's not complete already.
                if (DailyChallengeSelector.Instance.IsAvailableToday)
                {
                    // Make sure the player understands the timer is limited time only.
                    if (HintFlags.HasExplainedDaily == false)
                    {
                        await _popoverView.ShowAsync(LocalizableString.Localize("YOU'RE ENTITLED TO ONE COFFEE BREAK PER DAY, SO ENJOY!"), buttonText: LocalizableString.Localize("I WILL!"));
                        HintFlags.HasExplainedDaily.Set();
                    }

                    // The daily challenge starts only once the player has a name, and cancelling
                    // the name entry leaves the player here.
                    if (await EnsurePlayerNameAsync())
                    {
                        BackgroundAmbience.Instance.End();
                        Navigation.NavigateTo(SceneManager.PlayScene, new QuickSceneTransition());
                        SceneManager.PlayScene.StartDaily();
                    }
                }
            }
        }

        /// <summary>
        /// The first tap while quota remains shows a one-time hint and sets its flag before showing
        /// it; every other tap opens the quota statistics.
        /// </summary>
        private void QuotaButton_Tapped()
        {
            if (HintFlags.HasIntroducedQuota == false && StatisticsManager.Instance.StarQuotaRemaining > 0)
            {
                HintFlags.HasIntroducedQuota.Set();
                // Becomes "2X " with its trailing space when the multiplier is 2, and stays empty
                // otherwise.
                string bonusText = string.Empty;
                if (StatisticsManager.Instance.StarQuotaBonusMultiplier > 1)
                {
                    bonusText = $"{StatisticsManager.Instance.StarQuotaBonusMultiplier}X ";
                }

                int currentStreak = PlayerStatistics.Shared.StarQuotaStreak;
                if (currentStreak > 0)
                {
                    // The plural form is chosen by the remaining count, so 1 remaining reads "1
                    // MORE GRAPE".
                    _popoverView.Show(
                        LocalizableString.FormattablePlural($"COLLECT {StatisticsManager.Instance.StarQuotaRemaining} MORE GRAPE TO EARN A {bonusText}BONUS FOR YOUR {currentStreak}-DAY QUOTA STREAK!",
                            $"COLLECT {StatisticsManager.Instance.StarQuotaRemaining} MORE GRAPES TO EARN A {bonusText}BONUS FOR YOUR {currentStreak}-DAY QUOTA STREAK!", StatisticsManager.Instance.StarQuotaRemaining),
                        passthrough: true);
                }
                else
                {
                    _popoverView.Show(
                       LocalizableString.FormattablePlural($"COLLECT {StatisticsManager.Instance.StarQuotaRemaining} MORE GRAPE TO EARN A {bonusText}QUOTA BONUS!",
                        $"COLLECT {StatisticsManager.Instance.StarQuotaRemaining} MORE GRAPES TO EARN A {bonusText}QUOTA BONUS!", StatisticsManager.Instance.StarQuotaRemaining),
                       passthrough: true);
                }
            }
            else
            {
                // Show quota statistics.
                Navigation.NavigateTo(new QuotaStatisticsScene(Game), new PopoverSceneTransition());
            }
        }

        /// <summary>
        /// Opens the league statistics as a popover.
        /// </summary>
        private void LeagueMonitor_Tapped()
        {
            // Show league statistics.
            Navigation.NavigateTo(new LeagueStatisticsScene(Game), new PopoverSceneTransition());
        }

        private void StoreButton_Tapped()
        {
            var scene = new StoreScene(Game);
            this.Navigation.NavigateTo(scene, new QuickSceneTransition());
        }

        private void LeaderboardButton_Tapped()
        {
            var scene = new LeaderboardScene(Game);
            this.Navigation.NavigateTo(scene, new QuickSceneTransition());

        }

        /// <summary>
        /// Shows settings through ShowAsync, not awaited, rather than through navigation.
        /// </summary>
        private void SettingsButton_Tapped()
        {
            var scene = new SettingsScene(Game);
            scene.ShowAsync();
        }

        private void FeedButton_Tapped()
        {
            var scene = new NewsFeedScene(Game);
            this.Navigation.NavigateTo(scene, new QuickSceneTransition());
        }

        /// <summary>
        /// The popover appears only when progress is found; otherwise the tap does nothing.
        /// </summary>
        private void ProgressMonitor_Tapped()
        {
            int currentLocation = PlayerStatistics.Shared.LevelNumber;
            var selector = NeighborhoodSelector.Instance;
            if (selector.TryGetProgress(currentLocation, out int levelsComplete, out int totalLevels, out int percentComplete))
            {
                var theme = Theme.NeighborhoodThemes[selector.Current];
                _popoverView.Show(LocalizableString.Formattable($"{theme.Description}\r\nLEVEL {levelsComplete} / {totalLevels}"), passthrough: true);
            }
        }

        /// <summary>
        /// The popover sees every pointer event first, but the value this method returns comes from
        /// the base scene.
        /// </summary>
        protected override bool PreviewPointerEvent(PointerEventArgs e)
        {
            _popoverView.PreviewPointerEvent(e);
            return base.PreviewPointerEvent(e);
        }
    }
}
