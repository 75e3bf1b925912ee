/*
 * Presents a menu of developer actions: resetting daily data, opening the ad, feed and screen test
 * scenes, toggling sync and on-screen touch points, and changing the league. Load keeps the three
 * buttons whose captions change, and UpdateView rewrites those captions from the current settings,
 * the touch-point overlay and the league service. UpdateView runs on every navigation to the scene
 * and after each toggle or league change. Changing the league switches sync off, stores the new
 * league id, and then runs a league sync followed by a statistics sync before the captions are
 * refreshed.
 */
using System.Globalization;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Shows developer options.
    /// </summary>
    public sealed class DeveloperModeScene : MenuScene<bool>
    {
        /// <summary>
        /// These three buttons are kept because UpdateView rewrites their captions; the other
        /// buttons are fire-and-forget.
        /// </summary>
        private TextButton touchPointsButton;
        private TextButton syncModeButton;
        private TextButton leagueButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperModeScene" /> class.
        /// </summary>
        /// <param name="game">The <see cref="GameBase" /> instance this scene belongs to.</param>
        public DeveloperModeScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // The test buttons open their scenes without awaiting them, so this menu stays
            // underneath them.
            this.AddButton("RESET DAILY", null, null, this.ResetDaily);
            this.AddButton("TEST ADS", null, null, this.TestAds);
            this.AddButton("TEST FEED", null, null, this.TestFeed);
            this.AddButton("TEST SCREENS", null, null, this.TestScreens);
            this.syncModeButton = this.AddButton("SYNC MODE", string.Empty, null, this.ToggleSyncMode);
            this.touchPointsButton = this.AddButton("TOUCH POINTS", string.Empty, null, this.ToggleTouchPoints);
            this.leagueButton = this.AddButton("CHANGE LEAGUE", null, null, this.ChangeLeague);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            this.UpdateView();
        }

        /// <summary>
        /// Captions show live state: touch-point overlay on or off, sync enabled or disabled, and
        /// the league display name followed by the league id in parentheses.
        /// </summary>
        private void UpdateView()
        {
            this.touchPointsButton.Caption = GameMain.Instance.TouchPoints.Enabled ? "ON" : "OFF";
            this.syncModeButton.Caption = Settings.Instance.IsSyncEnabled ? "ENABLED" : "DISABLED";
            this.leagueButton.Caption = $"{LeagueService.Instance.DisplayName} ({PlayerStatistics.Shared.LeagueId})";
        }

        /// <summary>
        /// Clears the shared player statistics through SetValue with null, null and 0, then removes
        /// every saved entry from the save manager.
        /// </summary>
        private void ResetDaily()
        {
            PlayerStatistics.SetValue(PlayerStatistics.Shared, null, null, 0);
            SaveManager.Instance.RemoveAll();
        }

        private void ToggleSyncMode()
        {
            Settings.Instance.IsSyncEnabled = !Settings.Instance.IsSyncEnabled;
            this.UpdateView();
        }

        private void ToggleTouchPoints()
        {
            if (GameMain.Instance.TouchPoints.Enabled)
            {
                GameMain.Instance.TouchPoints.Hide();
            }
            else
            {
                // Turning the overlay on shows the theme's touch-point texture tinted red.
                GameMain.Instance.TouchPoints.Show(ThemeManager.Instance.TouchPointTexture, Color.Red);
            }

            this.UpdateView();
        }

        private void TestAds()
        {
            var scene = new DeveloperAdTestScene(this.Game);
            scene.ShowAsync();
        }

        private void TestFeed()
        {
            var scene = new DeveloperFeedTestScene(this.Game);
            scene.ShowAsync();
        }

        private void TestScreens()
        {
            var scene = new DeveloperScreenTestScene(this.Game);
            scene.ShowAsync();
        }

        /// <summary>
        /// Runs as a tap handler, so it is async void. Nothing changes unless the entry parses as
        /// an integer and differs from the current league id.
        /// </summary>
        private async void ChangeLeague()
        {
            // Text that is not a number, like an empty entry, leaves the league as it is.
            var leagueText = await new InputScene(this.Game).ShowAsync("LEAGUE ID:", TextInputType.Number, 1);
            if (int.TryParse(leagueText, CultureInfo.InvariantCulture, out var newLeagueId))
            {
                if (newLeagueId != PlayerStatistics.Shared.LeagueId)
                {
                    // Sync is switched off before the league id is stored; after UpdateView runs,
                    // the SYNC MODE caption shows DISABLED.
                    Settings.Instance.IsSyncEnabled = false;
                    PlayerStatistics.SetValue(PlayerStatistics.Shared, leagueId: newLeagueId);

                    // Shows a placeholder caption while the league and statistics syncs run;
                    // UpdateView replaces it when both have finished.
                    this.leagueButton.Caption = "SYNCING...";
                    await LeagueService.Instance.SyncAsync();
                    // The statistics cache is invalidated between the league sync and the
                    // statistics sync, so the statistics sync does not start from statistics
                    // cached earlier.
                    LeagueService.Instance.InvalidateStatisticsCache();
                    await LeagueService.Instance.SyncStatisticsAsync();

                    this.UpdateView();
                }
            }
        }
    }
}
