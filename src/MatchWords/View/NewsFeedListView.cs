/*
 * Lists news-feed entries in a scrollable list, with a wide text column on the left and a button
 * column on the right. Layout splits the width into those column rectangles and passes them to
 * each item for measuring and drawing. After every Bind the list scrolls to the bottom once, on
 * the next Arrange. Taps open a player menu on the left part of a row and send a high-five on the
 * right part. Sending first requires a player name.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchWords.Model.PlayFab;
using MatchWords.ViewModel;
using System;
using NorreTo.Game.Controls;

namespace MatchWords.View
{
    internal sealed class NewsFeedListView : NorreTo.Game.Controls.ListView<NewsFeedListViewItem>
    {
        /// <summary>
        /// Shared column rectangles. Measure sets their X and Width, and DrawItem overwrites their
        /// Y and Height for each row before drawing it.
        /// </summary>
        private Rectangle[] _columnBounds;
        /// <summary>
        /// Set by Bind and consumed by Arrange. The scroll happens once per bind, and only after
        /// items exist.
        /// </summary>
        private bool _scrollToBottom;

        internal NewsFeedListView()
        {
            HitTestVisible = true;
            TapInterval = TimeSpan.Zero;
        }

        public override void Load()
        {
            base.Load();
            _columnBounds = new Rectangle[3];
        }

        public override void Measure()
        {
            int buttonWidth = 140;
            // The text column starts 30 pixels in and ends where the 140-pixel button column
            // begins. For example, a width of 1000 gives a text column from 30 to 860 and a button
            // column from 860 to 1000.
            _columnBounds[0] = new Rectangle(30, 0, Size.Width - buttonWidth - 30, ItemHeight);
            _columnBounds[1] = new Rectangle(Size.Width - buttonWidth, 0, buttonWidth, ItemHeight);
            // The columns are computed before the base measure runs, so they hold current widths
            // when MeasureItem passes them to items.
            base.Measure();
        }

        public override void Arrange()
        {
            base.Arrange();
            if (_scrollToBottom && HasItems)
            {
                _scrollToBottom = false;
                // The flag is cleared first, so later layout passes do not keep pulling the view
                // back to the bottom.
                ScrollToBottom();
            }
        }

        protected override void MeasureItem(NewsFeedListViewItem item)
        {
            item.Measure(_columnBounds, ItemPadding);
        }

        protected override int GetItemHeightAt(int index)
        {
            var item = GetItemAt(index);
            return item.Height;
        }

        protected override void DrawItem(NewsFeedListViewItem item, DrawContext context, GameTime gameTime, Rectangle bounds, Vector2 scale)
        {
            // Only the vertical parts change per row. This moves the shared columns to the row's
            // bounds while keeping the widths set in Measure.
            _columnBounds[0].Y = bounds.Y;
            _columnBounds[0].Height = bounds.Height;
            _columnBounds[1].Y = bounds.Y;
            _columnBounds[1].Height = bounds.Height;
            item.Draw(context, bounds, _columnBounds, scale);
        }

        public override void Bind(ObservableCollection<NewsFeedListViewItem> datasource)
        {
            base.Bind(datasource);
            _scrollToBottom = true;
        }

        protected override async void OnTapped(ListViewItemTappedEventArgs<NewsFeedListViewItem> e)
        {
            base.OnTapped(e);
            // The split is at 75 percent of the width. For example, on a 1000-pixel list a tap at
            // x 700 opens the menu and a tap at x 800 tries a high-five. A right-side tap on an
            // item that allows neither kind of high-five does nothing.
            if (e.PointerPosition.X < Size.Width * 0.75f)
            {
                // Open context menu when tapping on left hand side.
                await ShowItemContextMenu(e.Item);
            }
            else if (e.Item.CanHighFive || e.Item.CanHighFiveBack)
            {
                // Send a high-five on right hand side.
                var messageId = e.Item.CanHighFive ? PlayerMessageId.HighFive : PlayerMessageId.HighFiveBack;
                var success = false;
                // BeginTap and EndTap bracket the request. success stays false if no name is
                // obtained or the message is not queued.
                e.Item.BeginTap();
                if (await EnsurePlayerNameAsync())
                {
                    success = await PlayFabClient.Instance.QueuePlayerMessage(e.Item.SenderId, messageId);
                }
                e.Item.EndTap(success);
            }
        }

        private async Task ShowItemContextMenu(NewsFeedListViewItem item)
        {
            if (item.IsLocalPlayer)
            {
                // No context menu for self.
                return;
            }

            var contextMenu = new LeaderboardProfileMenu(Scene.Game)
            {
                PlayerName = item.SenderName,
                IsAddFriendEnabled = true,
                IsRemoveFriendEnabled = false,
                IsHighFiveEnabled = false, // Not needed since you can already do it here.
            };
            var contextMenuResult = await contextMenu.ShowAsync();
            // Only adding a friend and reporting act. Any other menu result leaves the feed
            // unchanged.
            switch (contextMenuResult)
            {
                case LeaderboardProfileMenuResult.AddFriend:
                    await PlayFabClient.Instance.AddFriend(item.SenderId);
                    break;

                case LeaderboardProfileMenuResult.Report:
                    var reportPlayerScene = new ReportPlayerScene(Scene.Game, item.SenderId, item.SenderName);
                    var reported = await reportPlayerScene.ShowAsync();
                    // A reported player is removed from the feed only when this list sits inside a
                    // NewsFeedScene.
                    if (reported)
                    {
                        var parentScene = Scene as NewsFeedScene;
                        parentScene?.RemovePlayer(item.SenderId);
                    }
                    break;
            }
        }

        private async Task<bool> EnsurePlayerNameAsync()
        {
            // Asks for the stored name without generating an anonymous one. An empty result means
            // the player has not yet chosen a name.
            var playerName = await PlayFabClient.Instance.GetPlayerNameAsync(generateAnonymousName: false);
            if (string.IsNullOrEmpty(playerName))
            {
                var changeNameScene = new ChangeNameScene(Scene.Game);
                playerName = await changeNameScene.ShowAsync();
                // The result is true only if the rename dialog returned a non-empty name. A
                // cancelled dialog blocks the high-five.
                return !string.IsNullOrEmpty(playerName);
            }
            return true;
        }
    }
}
