/*
 * Shows one leaderboard page made of two stacked list views, one for current results and one for
 * history, which share the same slot. A league header 150 units tall pushes both lists down when
 * it is visible. BindResults and BindHistoryResults turn PlayFab leaderboard entries into rows and
 * insert promotion, demotion or board marker rows between them. Each bind also shows or hides the
 * header, depending on whether league info was passed. FocusHistory swaps which list is shown and
 * gives the header the league info stored by the matching bind. Load creates the children, so it
 * must run before layout, binding or clearing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.Model;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;
using PlayFab.ClientModels;

namespace MatchWords.View
{
    internal sealed class LeaderboardFlipViewItem : FlipViewItem
    {
        public LeaderboardFlipViewItem()
        {
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public bool SupportsHistory { get; set; }

        /// <summary>
        /// Raised only for rows that carry a PlayFab id, because the list view drops taps on marker
        /// rows before forwarding them.
        /// </summary>
        public event EventHandler<LeaderboardListViewItem> LeaderboardEntryTapped;

        public override void Load()
        {
            base.Load();

            // Both lists use a top-center origin, so Arrange places them by the page's horizontal
            // center.
            _leaderboardListView = new LeaderboardListView
            {
                Origin = Origin.TopCenter,
                ShowTouchScrollbars = false,
                IsScrollBarPaddingEnabled = false,
                ItemHeight = 90,
                BackgroundColor = Theme.ScreenColor
            };
            AddChild(_leaderboardListView);

            // Starts hidden; FocusHistory(true) swaps it in for the main list at the same size and
            // position.
            _historyListView = new LeaderboardListView
            {
                Origin = Origin.TopCenter,
                ShowTouchScrollbars = false,
                IsScrollBarPaddingEnabled = false,
                ItemHeight = 90,
                BackgroundColor = Theme.ScreenColor,
                Visible = false
            };
            AddChild(_historyListView);

            // Stays hidden until a bind passes non-null league info.
            _leagueHeaderView = new LeaderboardLeagueHeaderView()
            {
                Origin = Origin.TopCenter,
                BackgroundColor = Theme.ScreenColor,
                Visible = false
            };
            AddChild(_leagueHeaderView);

            // Both lists share one handler, so subscribers see a single event whichever list is
            // showing.
            _leaderboardListView.LeaderboardEntryTapped += LeaderboardListView_LeaderboardEntryTapped;
            _historyListView.LeaderboardEntryTapped += LeaderboardListView_LeaderboardEntryTapped;
        }

        public override void Unload()
        {
            base.Unload();
            _leaderboardListView.LeaderboardEntryTapped -= LeaderboardListView_LeaderboardEntryTapped;
            _historyListView.LeaderboardEntryTapped -= LeaderboardListView_LeaderboardEntryTapped;
        }

        public override void Measure()
        {
            base.Measure();
            
            // The header takes the top 150 units when visible; for example, a 720×1280 page leaves
            // each list 720×1130.
            if (_leagueHeaderView.Visible)
                _leaderboardListView.Size = new Size(Size.Width, Size.Height - 150);
            else
                _leaderboardListView.Size = Size;

            // The history list always copies the main list's size, so FocusHistory needs no new
            // layout.
            _historyListView.Size = _leaderboardListView.Size;

            _leagueHeaderView.Size = new Size(Size.Width, 150);
        }

        public override void Arrange()
        {
            base.Arrange();

            Rectangle bounds = RenderBounds;
            Vector2 center = bounds.Center.ToVector2();

            // When the header is shown, the lists start at its height of 150; otherwise they start
            // at the top.
            if (_leagueHeaderView.Visible)
                _leaderboardListView.Position = new Vector2(center.X, _leagueHeaderView.Size.Height);
            else
                _leaderboardListView.Position = new Vector2(center.X, 0);

            _historyListView.Position = _leaderboardListView.Position;
            _leagueHeaderView.Position = new Vector2(center.X, 0);
        }

        /// <summary>
        /// Only list visibility and header content change here, and header visibility stays as the
        /// last bind left it. The header gets the league info kept from the matching bind, which is
        /// null if that list was never bound.
        /// </summary>
        public void FocusHistory(bool focus)
        {
            _historyListView.Visible = focus;
            _leaderboardListView.Visible = !focus;
            LeagueInfo league = focus ? _historyLeagueInfo : _leagueInfo;
            _leagueHeaderView.SetLeagueInfo(league, focus);
        }

        /// <summary>
        /// Binds the main list. The header then shows this league info with the history flag off,
        /// even if the history list is the one currently shown.
        /// </summary>
        public void BindResults(List<PlayerLeaderboardEntry> leaderboardEntries, bool allTime = false, bool friends = false, LeagueInfo leagueInfo = null, LeagueZoneInfo leagueZoneInfo = null, int rewardedRankCount = 0)
        {
            BindResults(_leaderboardListView, leaderboardEntries, allTime, friends, leagueInfo, leagueZoneInfo, rewardedRankCount);
            _leagueInfo = leagueInfo;
            _hasResults = true;
            _leagueHeaderView.SetLeagueInfo(leagueInfo, false);
        }

        /// <summary>
        /// Never treated as all-time, so history rows get no board marker.
        /// </summary>
        public void BindHistoryResults(List<PlayerLeaderboardEntry> leaderboardEntries, bool friends = false, LeagueInfo leagueInfo = null, LeagueZoneInfo leagueZoneInfo = null, int rewardedRankCount = 0)
        {
            BindResults(_historyListView, leaderboardEntries, false, friends, leagueInfo, leagueZoneInfo, rewardedRankCount);
            _historyLeagueInfo = leagueInfo;
            _hasHistory = true;
            _leagueHeaderView.SetLeagueInfo(leagueInfo, true);
        }

        /// <summary>
        /// Shared by both public binds. Header visibility follows the leagueInfo of the latest bind
        /// of either list, and only a change calls InvalidateLayout, so Measure and Arrange
        /// recompute the list offset. A null entry list leaves the list's current rows untouched.
        /// </summary>
        private void BindResults(LeaderboardListView listView, List<PlayerLeaderboardEntry> leaderboardEntries, bool isAllTimeLeaderboard, bool isFriendLeaderboard, LeagueInfo leagueInfo, LeagueZoneInfo zoneInfo, int rewardedRankCount)
        {
            bool showHeader = leagueInfo != null;
            if (showHeader != _leagueHeaderView.Visible)
            {
                _leagueHeaderView.Visible = showHeader;
                InvalidateLayout();
            }

            if (leaderboardEntries != null)
            {
                var itemList = new ObservableCollection<LeaderboardListViewItem>();
                // Zones show on league boards, but on a friends board only when zone scores are
                // supplied. The board marker is used only on a non-league, non-friends all-time
                // board.
                bool showZones = leagueInfo != null && (!isFriendLeaderboard || zoneInfo != null);
                bool showBoardZone = leagueInfo == null && isAllTimeLeaderboard && !isFriendLeaderboard;
                // Holds the zone of the rows being emitted: 1 promotion, 0 neutral, -1 demotion.
                // Each player row takes the value current when it is added, and that value sets
                // its color.
                int lastZone = 0;
                string currentPlayerPlayFabId = PlayFabClient.Instance.PlayFabId;

                for (int i = 0; i < leaderboardEntries.Count; i++)
                {
                    PlayerLeaderboardEntry leaderboardEntry = leaderboardEntries[i];

                    // PlayFab positions are zero-based, so the shown rank is one higher.
                    int position = leaderboardEntry.Position + 1;
                    int statValue = leaderboardEntry.StatValue;

                    // Ranks 1 to rewardedRankCount are rewarded; with the default 0, no row is.
                    bool isRewarded = position <= rewardedRankCount;
                    if (showZones)
                    {
                        // Insert a promotion zone marker at the top of the list if the player is not in first place and
                        // is not eligible for a demotion zone marker.
                        if (i == 0)
                        {
                            // Without zoneInfo the thresholds are ranks; with it they are scores.
                            // Example with PromotionRank 3 and DemotionRank 8: a list starting at
                            // rank 1 adds no marker and sets lastZone 1, one starting at rank 5
                            // gets a promotion marker above it, and one starting at rank 9 gets a
                            // demotion marker. A rank of 0 turns that zone off.
                            if (leagueInfo.DemotionRank > 0 && (zoneInfo == null ? position >= leagueInfo.DemotionRank : statValue <= zoneInfo.DemotionScore))
                            {
                                itemList.Add(new LeaderboardListViewItem(LeaderboardListViewItemType.DemotionZone));
                                lastZone = -1;
                            }
                            else if (leagueInfo.PromotionRank > 0 && (zoneInfo == null ? position > leagueInfo.PromotionRank : statValue < zoneInfo.PromotionScore))
                            {
                                itemList.Add(new LeaderboardListViewItem(LeaderboardListViewItemType.PromotionZone));
                                lastZone = 0;
                            }
                            else if (leagueInfo.PromotionRank > 0)
                            {
                                lastZone = 1;
                            }
                        }
                        else
                        {
                            // Each boundary fires once, when the rows cross it. Continuing the
                            // example, rows 1–3 stay at zone 1, a promotion marker goes above row
                            // 4, and a demotion marker goes above row 8. If DemotionRank were 4,
                            // row 4 would get both markers in turn.
                            if (leagueInfo.PromotionRank > 0 && lastZone == 1 && (zoneInfo == null ? position > leagueInfo.PromotionRank : statValue < zoneInfo.PromotionScore))
                            {
                                itemList.Add(new LeaderboardListViewItem(LeaderboardListViewItemType.PromotionZone));
                                lastZone = 0;
                            }

                            if (leagueInfo.DemotionRank > 0 && lastZone != -1 && (zoneInfo == null ? position >= leagueInfo.DemotionRank : statValue <= zoneInfo.DemotionScore))
                            {
                                itemList.Add(new LeaderboardListViewItem(LeaderboardListViewItemType.DemotionZone));
                                lastZone = -1;
                            }
                        }
                    }

                    // The row is added after any marker, so it takes the zone just entered. The
                    // current player is found by comparing PlayFab ids.
                    itemList.Add(new LeaderboardListViewItem(leaderboardEntry, lastZone, leaderboardEntry.PlayFabId == currentPlayerPlayFabId, isFriendLeaderboard, isRewarded));

                    if (showZones)
                    {
                        // If the last leaderboard entry is the end of the promotion zone, add a marker at the bottom.
                        if (i == leaderboardEntries.Count - 1 && leagueInfo.PromotionRank > 0 && (zoneInfo == null ? position <= leagueInfo.PromotionRank : statValue >= zoneInfo.PromotionScore))
                        {
                            // For example, a three-row list ranked 1–3 with PromotionRank 3 closes
                            // the zone with this marker; the check does not look at lastZone.
                            itemList.Add(new LeaderboardListViewItem(LeaderboardListViewItemType.PromotionZone));
                        }
                    }
                    else if (showBoardZone && position == 10)
                    {
                        // Placed right after the row ranked exactly 10; a list that skips rank 10
                        // gets no board marker.
                        itemList.Add(new LeaderboardListViewItem(LeaderboardListViewItemType.BoardZone));
                    }                    
                }

                // Each bind makes a new collection, so earlier rows are replaced, not appended.
                listView.Bind(itemList);
            }
        }

        /// <summary>
        /// True once the matching public bind has run since the last ClearResults, even if that
        /// bind passed null entries.
        /// </summary>
        public bool HasResults(bool history)
        {
            return history ? _hasHistory : _hasResults;
        }

        /// <summary>
        /// Stored league infos and header visibility are kept, so FocusHistory still shows the last
        /// league info.
        /// </summary>
        public void ClearResults()
        {
            _leaderboardListView.Clear();
            _hasResults = false;
            _historyListView.Clear();
            _hasHistory = false;
        }

        private void LeaderboardListView_LeaderboardEntryTapped(object sender, LeaderboardListViewItem item)
        {
            // The null check lets the lists be tapped when nothing has subscribed.
            if (LeaderboardEntryTapped != null)
                LeaderboardEntryTapped(this, item);
        }

        private LeaderboardListView _leaderboardListView;
        private LeaderboardListView _historyListView;
        private LeaderboardLeagueHeaderView _leagueHeaderView;
        private LeagueInfo _leagueInfo;
        private LeagueInfo _historyLeagueInfo;
        private bool _hasResults;
        private bool _hasHistory;
    }
}
