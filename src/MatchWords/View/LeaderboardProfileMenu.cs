/*
 * Menu shown for a tapped leaderboard player, with the player's name in a large outlined label
 * above the menu background. Its buttons each close the menu with a LeaderboardProfileMenuResult.
 * Load reads PlayerName and the enable flags once, so the caller sets them before the menu loads,
 * and changing them later does not change the buttons. Report is always offered, and high five is
 * on unless the caller turns it off.
 */
using NorreTo.Game;
using MatchWords.Controls;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    public sealed class LeaderboardProfileMenu : MenuScene<LeaderboardProfileMenuResult>
    {
        public LeaderboardProfileMenu(GameBase game)
            : base(game)
        {
            // On by default; callers clear it to hide the high-five button.
            IsHighFiveEnabled = true;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _playerNameLabel = new OutlineLabel
            {
                OutlineFont = Theme.TitleXLargeOutlineFont,
                ForegroundFont = Theme.TitleXLargeFont,
                Origin = Origin.BottomCenter,
                ForegroundColor = Theme.YellowColor,
                OutlineColor = Theme.BlackColor,
                Text = PlayerName
            };
            AddChild(_playerNameLabel);

            // Buttons are added in this order: report, add, remove, high five.
            AddButton(LocalizableString.Localize("REPORT EMPLOYEE"), LocalizableString.Localize("INAPPROPRIATE BEHAVIOR"), Theme.ReportIconTexture, () => Close(LeaderboardProfileMenuResult.Report));
            if (IsAddFriendEnabled)
                AddButton(LocalizableString.Localize("ADD COWORKER"), LocalizableString.Localize("TEAMWORK MAKES THE DREAM WORK"), Theme.AddIconTexture, () => Close(LeaderboardProfileMenuResult.AddFriend));
            if (IsRemoveFriendEnabled)
                AddButton(LocalizableString.Localize("REMOVE COWORKER"), LocalizableString.Localize("YOU CAN'T SIT HERE!"), Theme.RemoveIconTexture, () => Close(LeaderboardProfileMenuResult.RemoveFriend));
            if (IsHighFiveEnabled)
                AddButton(LocalizableString.Localize("HIGH FIVE"), LocalizableString.Localize("SEND A HIGH FIVE"), Theme.HighFiveIconTexture, () => Close(LeaderboardProfileMenuResult.HighFive));
        }

        public override void Measure()
        {
            base.Measure();
            // The label has a fixed size whatever the screen size.
            _playerNameLabel.Size = new Size(640, 80);
        }

        public override void Arrange()
        {
            base.Arrange();
            Rectangle bounds = RenderBounds;
            Vector2 center = bounds.Center.ToVector2();

            // With a bottom-center origin, the label's bottom edge sits 40 units above the menu
            // background.
            _playerNameLabel.Position = new Vector2(center.X, BackgroundBounds.Top - 40);
        }

        private OutlineLabel _playerNameLabel;

        public string PlayerName;
        public bool IsAddFriendEnabled;
        public bool IsRemoveFriendEnabled;
        public bool IsHighFiveEnabled;
    }
}
