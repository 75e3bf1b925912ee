/*
 * Shows nine leaderboard pages in a flip view, grouped as player, friends and world, with three
 * periods in each group. A header and a subheader follow the flipped page through division and
 * remainder by three, and tapping either header scrolls the flip view back to the matching page.
 * GetFocusedLeaderboardAsync loads the focused page from PlayFabClient only when that page has no
 * results for the current history mode. Statistic names and league info are fetched lazily and
 * then kept in fields for the life of the scene. Load subscribes the handlers that Unload removes,
 * and the page shown on back navigation is saved and restored on the next new visit.
 */
#region Using Directives


using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorreTo.Content;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using PlayFab.ClientModels;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.Model;
using MatchWords.Model.PlayFab;
using MatchWords.ViewModel;


#endregion

namespace MatchWords.View
{
    public sealed class LeaderboardScene : Scene
    {
        #region Constructors

        public LeaderboardScene(GameBase game) :
            base(game)
        {
            this.BackgroundColor = this.Theme.SceneBackgroundColor;
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Shortcut to the theme singleton that supplies every colour, font, texture and sound used
        /// by the scene.
        /// </summary>
        private ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        #endregion

        #region Scene Implementation

        public override void Load()
        {
            base.Load();

            // The flip view needs to be added before the other items
            _flipView = new FlipView()
            {
                Origin = Origin.TopCenter,
                ForegroundColor = this.Theme.WhiteColor,
                IndicatorHeight = 0,
                Clip = true,
                ShowIndicator = false
            };
            // AddLeaderboardFlipViewItem adds each item to _flipView, so the flip view must exist
            // before the first item is created. The order of the nine calls below sets each item's
            // page index from 0 to 8. The switch in GetLeaderboardAsync and the header arithmetic
            // both rely on that order.
            this.AddChild(_flipView);

            // Player
            _dailyPlayerFlipViewItem = this.AddLeaderboardFlipViewItem(true);
            _weeklyPlayerFlipViewItem = this.AddLeaderboardFlipViewItem(true);
            // All-time items are created without history support, so HistoryButton_Pressed leaves
            // them showing the same results in both modes.
            _allTimePlayerFlipViewItem = this.AddLeaderboardFlipViewItem();

            // Friends
            _dailyFriendsFlipViewItem = this.AddLeaderboardFlipViewItem(true);
            _weeklyFriendsFlipViewItem = this.AddLeaderboardFlipViewItem(true);
            _allTimeFriendsFlipViewItem = this.AddLeaderboardFlipViewItem();

            // World
            _dailyWorldFlipViewItem = this.AddLeaderboardFlipViewItem(true);
            _weeklyWorldFlipViewItem = this.AddLeaderboardFlipViewItem(true);
            _allTimeWorldFlipViewItem = this.AddLeaderboardFlipViewItem();

            _consoleImage = new Scale9Image()
            {
                Source = this.Theme.LeaderboardTexture
            };
            this.AddChild(_consoleImage);


            // The header picks the group, equal to page / 3. It must keep three entries so that
            // every group maps to exactly one header index.
            _header = new FlipViewHeader(
                this.Theme.ScreenNormalFont,
                new string[]
                {
                    LocalizableString.Localize("YOU"),
                    LocalizableString.Localize("COWORKERS"),
                    LocalizableString.Localize("WORLD")
                })
            {
                ForegroundColor = this.Theme.ScreenTextColor,
                Origin = Origin.TopCenter,
            };
            this.AddChild(_header);

            // The subheader picks the period, equal to page % 3. Its ItemCount is the divisor in
            // both FlipView_NavigatedToPage and Header_SelectionChanged, so changing its number of
            // entries changes how pages map to titles.
            _subheader = new FlipViewHeader(
                this.Theme.ScreenLargeFont,
                new string[]
                {
                    LocalizableString.Localize("coffee"),
                    LocalizableString.Localize("ladder"),
                    LocalizableString.Localize("all time")
                })
            {
                ForegroundColor = this.Theme.ScreenTextColor,
                Origin = Origin.TopCenter
            };
            this.AddChild(_subheader);

            _backButton = new RoundButton()
            {
                Origin = Origin.Center,
                Icon = this.Theme.BackIconTexture,
                BackgroundTexture = this.Theme.ConsoleButtonTexture,
                AnimatePressedAction = true,
                ForegroundColor = this.Theme.BlackColor,
                TappedAction = this.BackButton_Pressed,
                TappedSound = this.Theme.MenuSelectSound
            };
            this.AddChild(_backButton);

            // Calls ChangePlayerNameAsync with no current name, so any non-empty entered name
            // counts as a change and reloads the leaderboards.
            _profileButton = new RoundButton()
            {
                Origin = Origin.Center,
                Icon = this.Theme.ProfileIconTexture,
                BackgroundTexture = this.Theme.ConsoleButtonTexture,
                AnimatePressedAction = true,
                ForegroundColor = this.Theme.BlackColor,
                TappedAction = () => this.ChangePlayerNameAsync()
            };

            _historyButton = new RoundButton()
            {
                Origin = Origin.Center,
                Icon = this.Theme.HistoryOffIconTexture,
                BackgroundTexture = this.Theme.ConsoleButtonTexture,
                AnimatePressedAction = true,
                ForegroundColor = this.Theme.BlackColor,
                TappedAction = this.HistoryButton_Pressed,
                TappedSound = this.Theme.MenuSelectSound
            };
            this.AddChild(_historyButton);

            // Opens the social scene on top of this one without awaiting or using its result.
            _socialButton = new TextButton()
            {
                Font = this.Theme.ScreenNormalFont,
                CaptionFont = this.Theme.CaptionFont,
                Origin = Origin.Center,
                TextOrigin = Origin.MiddleLeft,
                Text = LocalizableString.Localize("SOCIAL"),
                Icon = this.Theme.SocialIconTexture,
                IconTint = this.Theme.BlackColor,
                BackgroundTexture = this.Theme.ConsoleTextButtonTexture,
                ForegroundColor = this.Theme.BlackColor,
                TappedAction = () => new SocialScene(this.Game).ShowAsync()
            };
            this.AddChild(_socialButton);

            // Both headers share one handler because it rebuilds the page index from the
            // selections of both headers together. Each subscription made here is removed in
            // Unload.
            _flipView.NavigatedToPage += this.FlipView_NavigatedToPage;
            _header.SelectionChanged += this.Header_SelectionChanged;
            _subheader.SelectionChanged += this.Header_SelectionChanged;
        }

        /// <summary>
        /// Creates one page, records it in _leaderboardFlipViewItems (whose index equals the page
        /// index) and adds it to the flip view. It also hooks the entry-tapped handler that Unload
        /// later detaches.
        /// </summary>
        private LeaderboardFlipViewItem AddLeaderboardFlipViewItem(bool supportsHistory = false)
        {
            var item = new LeaderboardFlipViewItem()
            {
                SupportsHistory = supportsHistory
            };
            _leaderboardFlipViewItems.Add(item);
            _flipView.AddChild(item);

            item.LeaderboardEntryTapped += this.FlipViewItem_LeaderboardEntryTapped;

            return item;
        }

        public override void Unload()
        {
            base.Unload();

            // These detach the same handlers Load attached, including the handler on every item in
            // _leaderboardFlipViewItems.
            _flipView.NavigatedToPage -= this.FlipView_NavigatedToPage;
            _header.SelectionChanged -= this.Header_SelectionChanged;
            _subheader.SelectionChanged -= this.Header_SelectionChanged;

            foreach (var item in _leaderboardFlipViewItems)
            {
                item.LeaderboardEntryTapped -= this.FlipViewItem_LeaderboardEntryTapped;
            }
        }

        public override void Measure()
        {
            base.Measure();

            // Widths follow the window, while heights follow the scene's own Size.
            var width = WindowBounds.Width;

            _consoleImage.Size = new Size(width, Size.Height); // The flip view has no height constraint.

            // The header and subheader heights (50 and 110) must be set before the flip view's
            // height is derived from them. The flip view gets the scene height minus those heights
            // and 125 + 120 of fixed space. For a scene height of 1280 that is 1280 − 50 − 110 −
            // 125 − 120 = 875.
            _header.Size = new Size(width - 100, 50);
            _subheader.Size = new Size(width - 100, 110);

            // The flip page needs to be width - 40 because the console image is
            // partially on the screen and we need to make sure the item has 20
            // pixels on each size.
            _flipView.Size = new Size(width - 40, Size.Height - _header.Size.Height - _subheader.Size.Height - 125 - 120);
            // Sixty pixels separate neighbouring pages in the flip view.
            _flipView.ItemGutter = 60;

            // The round buttons are 110 square, and the social button is wider at 285 by 110 so it
            // can fit its text.
            _backButton.Size = new Size(110);
            _profileButton.Size = new Size(110);
            _historyButton.Size = new Size(110);
            _socialButton.Size = new Size(285, 110);
        }

        public override void Arrange()
        {
            base.Arrange();

            // The layout is relative to the full window width and the scene height, so every
            // position below depends on the sizes Measure has already set.
            var bounds = new Rectangle(this.WindowBounds.Left, 0, this.WindowBounds.Width, this.Size.Height); // _flipView has no height constraint so we use this.Size.Height
            var center = bounds.Center.ToVector2();

            float y;

            _consoleImage.Position = new Vector2(bounds.X, bounds.Y);

            // Pages hang from y = 22 because of the TopCenter origin. The header is then placed 50
            // below the flip view's bottom, and the subheader overlaps the header's bottom by 6.
            _flipView.Position = new Vector2(center.X, 22);

            _header.Position = new Vector2(center.X, _flipView.Bounds.Bottom + 45 + 5);

            _subheader.Position = new Vector2(center.X, _header.Bounds.Bottom - 1 - 5);

            // Button centres sit half a button height plus 10 above the bottom. For a 1280-high
            // scene with 110 buttons, y = 1280 − 55 − 10 = 1215.
            y = bounds.Bottom - _backButton.Size.Height * 0.5f - 10;

            // The centre is half a width plus 25 from the left edge, so with a 110 button it lands
            // at left + 80.
            _backButton.Position = new Vector2(bounds.Left + _backButton.Size.Width / 2 + 25, y);

            // This reads the back button's Bounds, so the back button must be positioned first.
            _profileButton.Position = new Vector2(_backButton.Bounds.Right + _profileButton.Size.Width / 2 + 15, y);

            _historyButton.Position = new Vector2(_backButton.Bounds.Right + _historyButton.Size.Width / 2 + 15, y);

            // The social button is right-aligned. Its centre is right − 142.5 − 35 for a width of
            // 285.
            _socialButton.Position = new Vector2(bounds.Right - _socialButton.Size.Width / 2 - 35, y);
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            // Only marks the layout as needing recalculation. The sizes and positions come from
            // Measure and Arrange, which read WindowBounds.
            this.InvalidateLayout();
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Fills the whole window with the background colour set in the constructor. base.Draw
            // is not called here.
            context.DrawRectangle(this.WindowBounds, this.BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            AnalyticsManager.Instance.NavigateTo(nameof(LeaderboardScene));

            // Only a new visit restores the saved page. Returning by back navigation keeps
            // whatever page was showing.
            if (e.NavigationMode == NavigationMode.New)
            {
                SoundService.Instance.Play(this.Theme.MenuPopupSound, 1.0f, false);

                // TimeSpan.Zero jumps straight to the saved page without animating.
                _flipView.ScrollToPage(Settings.Instance.LastLeaderboardPage, TimeSpan.Zero);
            }
        }

        public override bool OnNavigatingFrom(NavigationEventArgs e)
        {
            if (e.NavigationMode == NavigationMode.Back)
            {
                // Ensure the league has an opportunity to sync each time this scene is seen. This is an off-spec
                // condition that doesn't cause syncing back to the cloud.
                LeagueService.Instance.InvalidateStatisticsCache();
            }

            return base.OnNavigatingFrom(e);
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                SoundService.Instance.Play(this.Theme.MenuCloseSound, 1.0f, false);

                // Saves the page for the jump in OnNavigatedTo on the next new visit.
                Settings.Instance.LastLeaderboardPage = _flipView.SelectedPageIndex;
            }
        }

        #endregion

        #region Event Handlers

        private void BackButton_Pressed()
        {
            this.Close();
        }

        /// <summary>
        /// Keeps both headers in step with a page reached by swiping. For page 7, the header gets 7
        /// / 3 = 2 (WORLD) and the subheader gets 7 % 3 = 1 (ladder). The page is then loaded if it
        /// has no results yet.
        /// </summary>
        private void FlipView_NavigatedToPage(object sender, FlipViewNavigationEventArgs e)
        {
            SoundService.Instance.Play(this.Theme.PageFlipSound, 1.0f, false);

            _header.SelectedIndex = _flipView.SelectedPageIndex / _subheader.ItemCount;
            _subheader.SelectedIndex = _flipView.SelectedPageIndex % _subheader.ItemCount;

            this.GetFocusedLeaderboardAsync();
        }

        private void Header_SelectionChanged(object sender, int selectedIndex)
        {
            // This is the inverse of the mapping in FlipView_NavigatedToPage. Header 2 with
            // subheader 0 gives 3 × 2 + 0 = 6, the first world page.
            var index = _subheader.ItemCount * _header.SelectedIndex + _subheader.SelectedIndex;
            // Selections that already match the shown page, such as those just copied in by
            // FlipView_NavigatedToPage, cause no scroll.
            if (_flipView.SelectedPageIndex != index)
            {
                // Animate when paged by header. This has to occur asynchronously so that the other header
                // has a chance to update its selection
                _flipView.ScrollToPage(index);
            }
        }

        /// <summary>
        /// Reads the page and the history mode at the time of the call. Results stay on each item
        /// until ClearResults, so revisiting a page does not fetch again.
        /// </summary>
        private async Task GetFocusedLeaderboardAsync()
        {
            int leaderboardIndex = _flipView.SelectedPageIndex;
            bool history = _historyButton.IsToggled;

            if (!_leaderboardFlipViewItems[leaderboardIndex].HasResults(history))
            {
                await this.GetLeaderboardAsync(leaderboardIndex, history);
            }
        }

        /// <summary>
        /// Tapping your own entry starts a rename, while tapping anyone else's entry opens the
        /// profile menu. Awaits inside this async void handler keep the scene responsive while
        /// scenes and requests run.
        /// </summary>
        private async void FlipViewItem_LeaderboardEntryTapped(object sender, LeaderboardListViewItem item)
        {
            if (item.IsSelf)
            {
                //
                // Allows the player to rename themselves
                //

                var playerName = await this.ChangePlayerNameAsync(item.DisplayName);
                // ChangePlayerNameAsync returns null when the entered name equals the displayed
                // one, so the entry keeps its text.
                if (null != playerName)
                {
                    item.DisplayName = playerName;
                }
            }
            else
            {
                //
                // Profile menu for others
                //

                var menu = new LeaderboardProfileMenu(this.Game)
                {
                    PlayerName = item.DisplayName,
                    IsAddFriendEnabled = !item.IsFriend,
                    IsRemoveFriendEnabled = item.IsFriend
                };

                // Exactly one of the add or remove options is enabled, chosen by whether the
                // player is already a friend.
                LeaderboardProfileMenuResult result = await menu.ShowAsync();

                switch (result)
                {
                    case LeaderboardProfileMenuResult.AddFriend:
                        // Results are invalidated only when the request reports success. Only the
                        // focused page is refetched now, and only if it is a friends page. Other
                        // pages still hold results, and the cleared friends pages load again when
                        // next shown.
                        if (await PlayFabClient.Instance.AddFriend(item.PlayFabId))
                        {
                            // Invalidate the friend leaderboards when friends are added
                            _dailyFriendsFlipViewItem.ClearResults();
                            _weeklyFriendsFlipViewItem.ClearResults();
                            _allTimeFriendsFlipViewItem.ClearResults();

                            await this.GetFocusedLeaderboardAsync();
                        }
                        break;

                    case LeaderboardProfileMenuResult.RemoveFriend:
                        if (await PlayFabClient.Instance.RemoveFriend(item.PlayFabId))
                        {
                            // Invalidate the friend leaderboards when friends are removed
                            _dailyFriendsFlipViewItem.ClearResults();
                            _weeklyFriendsFlipViewItem.ClearResults();
                            _allTimeFriendsFlipViewItem.ClearResults();

                            await this.GetFocusedLeaderboardAsync();
                        }
                        break;

                    case LeaderboardProfileMenuResult.Report:
                        var reportScene = new ReportPlayerScene(this.Game, item.PlayFabId, item.DisplayName);
                        await reportScene.ShowAsync();

                        break;
                    case LeaderboardProfileMenuResult.HighFive:
                        // A high five is only sent once the player has a name, which may mean
                        // completing the change-name scene first.
                        if (await this.EnsurePlayerNameAsync())
                        {
                            await PlayFabClient.Instance.SendPlayerMessage(item.PlayFabId, PlayerMessageId.HighFive);
                        }

                        break;
                }
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns true when a name already exists without generating an anonymous one. Otherwise
        /// it shows the change-name scene and returns whether a non-empty name came back.
        /// </summary>
        private async Task<bool> EnsurePlayerNameAsync()
        {
            var playerName = await PlayFabClient.Instance.GetPlayerNameAsync(generateAnonymousName: false);
            if (!string.IsNullOrEmpty(playerName))
            {
                return true;
            }

            var scene = new ChangeNameScene(this.Game);
            var changedName = await scene.ShowAsync();

            return !string.IsNullOrEmpty(changedName);
        }

        /// <summary>
        /// Returns null when the entered name equals currentName. Otherwise it returns the scene's
        /// result, and only a non-empty result triggers a reload.
        /// </summary>
        private async Task<string> ChangePlayerNameAsync(string currentName = null)
        {
            var profileScene = new ChangeNameScene(this.Game);
            string newName = await profileScene.ShowAsync();
            if (newName == currentName)
            {
                newName = null;
            }
            else if (!string.IsNullOrEmpty(newName))
            {          
                // Every page is cleared so that each one refetches when next focused. Only the
                // focused page is reloaded here.
                this.ClearLeaderboards();           
                await this.GetFocusedLeaderboardAsync();
            }

            return newName;
        }

        private void HistoryButton_Pressed()
        {
            // Flips the toggle state, then swaps the button's colour, background and icon to match
            // the new state.
            var history = !_historyButton.IsToggled;

            _historyButton.IsToggled = history;

            if (history)
            {
                _historyButton.ForegroundColor = this.Theme.ScreenColor;
                _historyButton.BackgroundTexture = this.Theme.ConsoleButtonOffTexture;
                _historyButton.Icon = this.Theme.HistoryIconTexture;
            }
            else
            {
                _historyButton.ForegroundColor = this.Theme.BlackColor;
                _historyButton.BackgroundTexture = this.Theme.ConsoleButtonTexture;
                _historyButton.Icon = this.Theme.HistoryOffIconTexture;
            }

            // Only the six daily and weekly items were created with history support, so these are
            // the items that switch modes.
            foreach (var item in _leaderboardFlipViewItems)
            {
                if (item.SupportsHistory)
                {
                    item.FocusHistory(history);
                }
            }

            // Loads the focused page for the new mode if it has no results for that mode yet.
            this.GetFocusedLeaderboardAsync();
        }

        private void Close()
        {
            // When there is nothing to go back to, the tap does nothing.
            if (this.Navigation.CanNavigateBack)
            {
                this.Navigation.NavigateBack();
            }
        }

        /// <summary>
        /// Both statistic names are fetched once per scene instance on the first leaderboard
        /// request, because nothing here resets _hasStatistics.
        /// </summary>
        private void GetLeaderboardStatistics()
        {
            if (_hasStatistics)
            {
                // Statistics don't need to be refreshed between views
                return;
            }

            _dailyStatisticName = PlayFabClient.Instance.GetDailyStatisticName();
            _yesterdayStatisticName = PlayFabClient.Instance.GetYesterdayStatisticName();

            _hasStatistics = true;
        }

        private async Task EnsureLeagueInfo(bool includeCurrentZoneInfo = false, bool includePreviousZoneInfo = false)
        {
            // League info is looked up once per scene. _hasLeagueInfo is set even when the lookups
            // leave either league null, so a missing league is not retried here.
            if (!_hasLeagueInfo)
            {
                // A sync runs only when no current league is cached, and the current league is
                // read again from what it brought.
                if (!LeagueService.Instance.TryGetCurrentLeagueInfo(out _currentLeagueInfo))
                {
                    await LeagueService.Instance.SyncAsync();
                    LeagueService.Instance.TryGetCurrentLeagueInfo(out _currentLeagueInfo);
                }

                // The previous league is read without any sync and may stay null.
                LeagueService.Instance.TryGetPreviousLeagueInfo(out _previousLeagueInfo);

                _hasLeagueInfo = true;
            }

            // Zone info is fetched separately for the current and previous league, and only when a
            // caller asks for it. Of the callers shown, only the friends weekly page (index 4)
            // asks.
            if (includeCurrentZoneInfo && !_hasCurrentLeagueZoneInfo)
            {
                // We don't have the instance to hold zone info. See if we've ever generated it before.
                _currentLeagueZoneInfo = await LeagueService.Instance.GetLeagueZoneInfoAsync(_currentLeagueInfo);
                _hasCurrentLeagueZoneInfo = true;
            }

            if (includePreviousZoneInfo && !_hasPreviousLeagueZoneInfo)
            {
                // We don't have the instance to hold zone info. See if we've ever generated it before.
                _previousLeagueZoneInfo = await LeagueService.Instance.GetLeagueZoneInfoAsync(_previousLeagueInfo);
                _hasPreviousLeagueZoneInfo = true;
            }
        }

        /// <summary>
        /// Fetches and binds the page at leaderboardIndex. Player pages show 10 entries around the
        /// player, friends pages show the friends leaderboard, and world pages show 100 entries
        /// from position 0. Daily pages use the daily or yesterday statistic name, weekly pages use
        /// the current or previous league's statistic and version, and all-time pages use
        /// TotalScore in both modes.
        /// </summary>
        private async Task GetLeaderboardAsync(int leaderboardIndex, bool history)
        {
            // This must come first because the daily cases read _dailyStatisticName and
            // _yesterdayStatisticName.
            this.GetLeaderboardStatistics();

            switch (leaderboardIndex)
            {
                case 0:
                    {
                        if (history)
                        {
                            var results = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync(_yesterdayStatisticName, version: null, maxResultsCount: 10);
                            _dailyPlayerFlipViewItem.BindHistoryResults(results, friends: false, leagueInfo: null, leagueZoneInfo: null, 3);
                        }
                        else
                        {
                            var results = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync(_dailyStatisticName, version: null, maxResultsCount: 10);
                            _dailyPlayerFlipViewItem.BindResults(results, allTime: false, friends:false, leagueInfo: null, leagueZoneInfo: null, 3);
                        }

                        break;
                    }
                case 1:
                    {
                        if (history)
                        {
                            await this.EnsureLeagueInfo();

                            // When there is no previous league, nothing is bound and the page is
                            // left as it was.
                            if (null != _previousLeagueInfo)
                            {
                                var results = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync(
                                    _previousLeagueInfo.StatisticName,
                                    _previousLeagueInfo.StatisticVersion,
                                    10);
                                _weeklyPlayerFlipViewItem.BindHistoryResults(results, friends: false, leagueInfo: _previousLeagueInfo, leagueZoneInfo: null, 3);
                            }
                        }
                        else
                        {
                            await this.EnsureLeagueInfo();

                            if (null != _currentLeagueInfo)
                            {
                                var results = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync(
                                    _currentLeagueInfo.StatisticName,
                                    _currentLeagueInfo.StatisticVersion,
                                    10);
                                _weeklyPlayerFlipViewItem.BindResults(results, allTime: false, friends: false, leagueInfo: _currentLeagueInfo, leagueZoneInfo: null, 3);
                            }
                        }

                        break;
                    }
                case 2:
                    {
                        // The all-time page ignores history because its item does not support it.
                        var results = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync("TotalScore", version: null, maxResultsCount: 10);

                        _allTimePlayerFlipViewItem.BindResults(results, allTime: true, friends: false, leagueInfo: null, leagueZoneInfo: null, 10);

                        break;
                    }
                case 3:
                    {
                        if (history)
                        {
                            var results = await PlayFabClient.Instance.GetFriendsLeaderboardAsync(_yesterdayStatisticName, version: null);
                            _dailyFriendsFlipViewItem.BindHistoryResults(results, friends: true, leagueInfo: null, leagueZoneInfo: null, 0);
                        }
                        else
                        {                           
                            
                            var results = await PlayFabClient.Instance.GetFriendsLeaderboardAsync(_dailyStatisticName, version: null);
                            _dailyFriendsFlipViewItem.BindResults(results, allTime: false, friends: true, leagueInfo: null, leagueZoneInfo: null, 0);
                        }

                        break;
                    }
                case 4:
                    {
                        if (history)
                        {
                            await this.EnsureLeagueInfo(includePreviousZoneInfo: true);

                            if (null != _previousLeagueInfo)
                            {
                                var results = await PlayFabClient.Instance.GetFriendsLeaderboardAsync(_previousLeagueInfo.StatisticName, _previousLeagueInfo.StatisticVersion);
                                _weeklyFriendsFlipViewItem.BindHistoryResults(results, friends: true, leagueInfo: _previousLeagueInfo, leagueZoneInfo: _previousLeagueZoneInfo, 0);
                            }
                        }
                        else
                        {
                            await this.EnsureLeagueInfo(includeCurrentZoneInfo: true);

                            if (null != _currentLeagueInfo)
                            {
                                var results = await PlayFabClient.Instance.GetFriendsLeaderboardAsync(_currentLeagueInfo.StatisticName, _currentLeagueInfo.StatisticVersion);
                                _weeklyFriendsFlipViewItem.BindResults(results, allTime: false, friends: true, leagueInfo: _currentLeagueInfo, leagueZoneInfo: _currentLeagueZoneInfo, 0);
                            }
                        }

                        break;
                    }
                case 5:
                    {
                        var results = await PlayFabClient.Instance.GetFriendsLeaderboardAsync("TotalScore", version: null);
                        _allTimeFriendsFlipViewItem.BindResults(results, allTime: true, friends: true, leagueInfo: null, leagueZoneInfo: null, 0);
                        break;
                    }
                case 6:
                    {

                        if (history)
                        {
                            // The world pages list the top 100 starting from position 0, instead
                            // of entries around the player.
                            var results = await PlayFabClient.Instance.GetLeaderboardAsync(_yesterdayStatisticName, null, 0, 100);
                            _dailyWorldFlipViewItem.BindHistoryResults(results, false, null, null, 3);
                        }
                        else
                        {
                            var results = await PlayFabClient.Instance.GetLeaderboardAsync(_dailyStatisticName, null, 0, 100);
                            _dailyWorldFlipViewItem.BindResults(results, false, false, null, null, 3);
                        }

                        break;
                    }
                case 7:
                    {
                        if (history)
                        {
                            await this.EnsureLeagueInfo();

                            if (null != _previousLeagueInfo)
                            {
                                var results = await PlayFabClient.Instance.GetLeaderboardAsync(
                                    _previousLeagueInfo.StatisticName,
                                    _previousLeagueInfo.StatisticVersion,
                                    0,
                                    100);

                                _weeklyWorldFlipViewItem.BindHistoryResults(results, friends: false, leagueInfo: _previousLeagueInfo, leagueZoneInfo: null, 3);
                            }
                        }
                        else
                        {
                            await this.EnsureLeagueInfo();

                            if (null != _currentLeagueInfo)
                            {
                                var results = await PlayFabClient.Instance.GetLeaderboardAsync(
                                    _currentLeagueInfo.StatisticName,
                                    _currentLeagueInfo.StatisticVersion,
                                    0,
                                    100);
                                _weeklyWorldFlipViewItem.BindResults(results, allTime: false, friends: false, leagueInfo: _currentLeagueInfo, leagueZoneInfo: null, 3);
                            }
                        }

                        break;
                    }
                case 8:
                    {
                        var results = await PlayFabClient.Instance.GetLeaderboardAsync(
                            "TotalScore",
                            null,
                            0,
                            100);
                        _allTimeWorldFlipViewItem.BindResults(results, allTime: true, friends: false, leagueInfo: null, leagueZoneInfo: null, 10);
                        
                        break;
                    }
     
            }
        }

        /// <summary>
        /// After clearing, every page reports no results, so each one loads again when focused.
        /// </summary>
        private void ClearLeaderboards()
        {
            foreach (var item in _leaderboardFlipViewItems)
            {
                item.ClearResults();
            }
        }

        #endregion

        #region Private Fields

        private FlipView _flipView;

        private Scale9Image _consoleImage;

        private FlipViewHeader _header;
        private FlipViewHeader _subheader;
        private LeaderboardFlipViewItem _allTimeWorldFlipViewItem;
        private LeaderboardFlipViewItem _allTimeFriendsFlipViewItem;
        private LeaderboardFlipViewItem _allTimePlayerFlipViewItem;

        private LeaderboardFlipViewItem _weeklyWorldFlipViewItem;
        private LeaderboardFlipViewItem _weeklyFriendsFlipViewItem;
        private LeaderboardFlipViewItem _weeklyPlayerFlipViewItem;

        private LeaderboardFlipViewItem _dailyWorldFlipViewItem;
        private LeaderboardFlipViewItem _dailyFriendsFlipViewItem;
        private LeaderboardFlipViewItem _dailyPlayerFlipViewItem;

        private RoundButton _backButton;
        private RoundButton _profileButton;
        private RoundButton _historyButton;
        private TextButton _socialButton;
        /// <summary>
        /// The index in this list is the flip view page index. GetFocusedLeaderboardAsync relies on
        /// that when it uses SelectedPageIndex to pick an item.
        /// </summary>
        private readonly List<LeaderboardFlipViewItem> _leaderboardFlipViewItems = new List<LeaderboardFlipViewItem>();

        /// <summary>
        /// Set once both daily and yesterday statistic names have been fetched.
        /// </summary>
        private bool _hasStatistics;
        private string _dailyStatisticName;
        private string _yesterdayStatisticName;

        /// <summary>
        /// Guards the one-time lookup of the current and previous league in EnsureLeagueInfo.
        /// </summary>
        private bool _hasLeagueInfo;
        private LeagueInfo _currentLeagueInfo;
        private LeagueInfo _previousLeagueInfo;
        /// <summary>
        /// Each flag tracks whether the zone info for that league has been requested, whatever the
        /// result was.
        /// </summary>
        private bool _hasCurrentLeagueZoneInfo;
        private bool _hasPreviousLeagueZoneInfo;
        private ViewModel.LeagueZoneInfo _currentLeagueZoneInfo;
        private ViewModel.LeagueZoneInfo _previousLeagueZoneInfo;

        #endregion
    }
}
