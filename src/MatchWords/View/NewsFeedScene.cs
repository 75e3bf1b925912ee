/*
 * Shows the activity feed as a full-height panel containing a news-feed list, a social button and
 * a back button. Opening the scene with a new navigation plays a sound and binds the current
 * messages. Returning to it from another scene keeps the existing list. While the scene is updated
 * it also advances the master feed every frame. Leaving it by back navigation plays a close sound
 * and marks the feed read. RemovePlayer drops a player's messages and rebinds the list.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchWords.Analytics;
using MatchWords.Model.PlayFab;
using MatchWords.ViewModel;
using MatchWords.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Input;
using NorreTo.Game.Controls;

namespace MatchWords.View
{
    internal sealed class NewsFeedScene : Scene
    {
        private Scale9Image _background;
        private NewsFeedListView _listView;
        private RoundButton _backButton;
        private TextButton _socialButton;

        public NewsFeedScene(GameBase game)
            : base(game)
        {
            BackgroundColor = Theme.SceneBackgroundColor;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _listView = new NewsFeedListView
            {
                Origin = Origin.TopLeft,
                ShowTouchScrollbars = false,
                IsScrollBarPaddingEnabled = false,
                ItemPadding = new Thickness(5f, 20f),
                BackgroundColor = Theme.ScreenColor
            };
            AddChild(_listView);

            _background = new Scale9Image
            {
                Source = Theme.ActivityTexture,
                Origin = Origin.TopCenter,
            };
            AddChild(_background);

            _socialButton = new TextButton
            {
                Font = Theme.ScreenNormalFont,
                CaptionFont = Theme.CaptionFont,
                Origin = Origin.Center,
                TextOrigin = Origin.MiddleLeft,
                Text = LocalizableString.Localize("SOCIAL"),
                Icon = Theme.SocialIconTexture,
                IconTint = Theme.BlackColor,
                BackgroundTexture = Theme.ConsoleTextButtonTexture,
                ForegroundColor = Theme.BlackColor,
                TappedAction = () =>
                {
                    new SocialScene(Game).ShowAsync();
                },
            };
            AddChild(_socialButton);

            _backButton = new RoundButton
            {
                Origin = Origin.Center,
                Icon = Theme.BackIconTexture,
                BackgroundTexture = Theme.ConsoleButtonTexture,
                AnimatePressedAction = true,
                ForegroundColor = Theme.BlackColor,
                TappedAction = BackButton_Pressed,
                TappedSound = Theme.MenuSelectSound,
            };
            AddChild(_backButton);
        }

        public override void Measure()
        {
            base.Measure();

            // The panel spans the full window width and the scene's height.
            _background.Size = new Size(WindowBounds.Size.X, Size.Height);
            // The list is 40 pixels narrower and 165 pixels shorter than the panel, which leaves a
            // strip at the bottom for the buttons.
            _listView.Size = new Size(_background.Size.Width - 40, _background.Size.Height - 165);
            _socialButton.Size = new Size(285, 110);
            _backButton.Size = new Size(110);
        }

        public override void Arrange()
        {
            base.Arrange();

            var renderBounds = RenderBounds;
            var rootCenter = renderBounds.Center.ToVector2();
            _background.Position = new Vector2(rootCenter.X, 0);
            // Both buttons share one row whose centre is 72 pixels above the panel's bottom.
            var bottomY = _background.Bounds.Bottom - 72;

            // The list is offset 22 pixels from the panel's left edge and 27 from its top.
            _listView.Position = new Vector2(_background.Bounds.Left + 22, _background.Bounds.Top + 27);
            // The social button's right edge is kept 20 pixels inside the list's right edge.
            _socialButton.Position = new Vector2(_listView.Bounds.Right - _socialButton.Size.Width / 2 - 20, bottomY);
            _backButton.Position = new Vector2(_background.Bounds.Left + 80, bottomY);
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            InvalidateLayout();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The feed is advanced from this scene's Update, so that ticking happens only while
            // the scene is being updated.
            MasterFeed.Instance.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Binding only on New navigation means that coming back from a pushed scene, such as
            // the social screen, keeps the list and its scroll position.
            if (e.NavigationMode == NavigationMode.New)
            {
                SoundService.Instance.Play(Theme.MenuPopupSound);
                var activityMessages = MasterFeed.Instance.GetMessages();
                BindNewsFeed(activityMessages);
            }

            // The analytics visit is recorded on every arrival, not only on new navigation.
            AnalyticsManager.Instance.NavigateTo("NewsFeedScene");
        }

        /// <summary>
        /// After the player is removed, the whole list is rebuilt from the feed. Bind then scrolls
        /// the rebuilt list to the bottom again.
        /// </summary>
        public void RemovePlayer(string playFabId)
        {
            MasterFeed.Instance.RemovePlayer(playFabId);
            var activityMessages = MasterFeed.Instance.GetMessages();
            BindNewsFeed(activityMessages);
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Only a back navigation marks the feed read. Opening another scene on top leaves
            // messages unread.
            if (e.NavigationMode == NavigationMode.Back)
            {
                SoundService.Instance.Play(Theme.MenuCloseSound);
                MasterFeed.Instance.MarkAsRead();
            }
        }

        private void BackButton_Pressed()
        {
            Close();
        }

        private void Close()
        {
            // The check lets the back button do nothing when there is no earlier scene to return
            // to.
            if (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }
        }

        private void BindNewsFeed(IEnumerable<ActivityMessage> activityMessages)
        {
            var listViewItems = new ObservableCollection<NewsFeedListViewItem>();
            // A null message list binds an empty collection, so the list view is always given a
            // collection.
            if (activityMessages != null)
            {
                foreach (var activityMessage in activityMessages)
                {
                    // An entry is flagged as the local player's when its sender id equals the
                    // signed-in PlayFab id. The list view skips the context menu for such entries.
                    listViewItems.Add(new NewsFeedListViewItem(activityMessage, activityMessage.SenderId == PlayFabClient.Instance.PlayFabId));
                }
            }
            _listView.Bind(listViewItems);
        }
    }
}
