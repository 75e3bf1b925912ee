/*
 * Runs the online features through the game's client services against a GameServerHost started
 * once in a temporary directory. NewPlayerAsync resets credentials, settings, statistics, the feed
 * and the PlayFab login, so each player starts as a new device, and SwitchToAsync links the device
 * back to an earlier player by its link code. The server's state lasts across tests and the game's
 * singletons are shared, so the tests depend on the Game collection running them one at a time.
 * The scene tests act on the game thread through RunningGame.OnGameThread and wait with
 * StartTests.Until.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GameServer;
using MatchWords.Client;
using MatchWords.Controls;
using MatchWords.Model;
using MatchWords.Model.PlayFab;
using MatchWords.View;
using MatchWords.ViewModel;
using NorreTo.Game.Controls;
using Xunit;

namespace MatchWords.Tests
{
    /// <summary>
    /// The online jobs through the game's own services, against the game's server and PlayFab
    /// stand-ins in this process. Each player is a fresh device; switching players links the device.
    /// </summary>
    [Collection("Game")]
    public class OnlineTests
    {
        static OnlineTests()
        {
            // Set in the static constructor, so the address is in place before any test in the
            // class talks to the server.
            GameClient.ServerAddress = GameServerHost.Start(Directory.CreateTempSubdirectory().FullName);
        }

        static async Task<(PlayerCredentials Credentials, string PlayFabId)> NewPlayerAsync()
        {
            // Credentials are invalidated first so that GetCurrentAsync below gives a new player.
            // The local stores are cleared so that nothing of the previous player is synced under
            // the new one.
            PlayerCredentials.InvalidateCredentials();
            Settings.Clear();
            PlayerStatistics.Clear();
            MasterFeed.Instance.Reset();
            PlayFabClient.Instance.Logout();
            var credentials = await PlayerCredentials.GetCurrentAsync();
            await SyncService.Instance.SyncAsync(true);
            Assert.True(await PlayFabClient.Instance.TryLoginAsync());
            // The login completes its waiters under its lock; the test goes on outside it, so the
            // game thread can ask for the login too.
            await Task.Yield();
            return (credentials, PlayFabClient.Instance.PlayFabId);
        }

        static async Task SwitchToAsync(PlayerCredentials player)
        {
            // The link code moves this device onto that player, and a fresh login then gives that
            // player's PlayFabId.
            await PlayerCredentials.LinkAsync(player.LinkCode);
            Assert.True(await PlayFabClient.Instance.TryLoginAsync());
        }

        [Fact]
        public async Task NewPlayerGetsCredentialsAndKeepsThem()
        {
            var (credentials, playFabId) = await NewPlayerAsync();

            Assert.False(string.IsNullOrEmpty(credentials.PlayerId));
            Assert.NotEqual(0UL, credentials.LinkCode);
            Assert.NotNull(playFabId);
            // A second request returns the same player and token.
            var again = await PlayerCredentials.GetCurrentAsync();
            Assert.Equal(credentials.PlayerId, again.PlayerId);
            Assert.Equal(credentials.AccessToken, again.AccessToken);
        }

        [Fact]
        public async Task LinkingMovesThisDeviceToThatPlayerWithTheProgressItSynced()
        {
            var (first, firstPlayFabId) = await NewPlayerAsync();
            PlayerStatistics.SetValue(PlayerStatistics.Shared, levelNumber: 7);
            PlayerStatistics.AddValue(PlayerStatistics.Shared, score: 1234);
            // Puts the progress on the server before the device moves on to a new player.
            await SyncService.Instance.SyncAsync(true);

            var (second, _) = await NewPlayerAsync();
            // The new player starts with no score, so the values read after switching back come
            // from the first player's sync.
            Assert.Equal(0UL, PlayerStatistics.Shared.TotalScore);
            await SwitchToAsync(first);

            Assert.Equal(first.PlayerId, (await PlayerCredentials.GetCurrentAsync()).PlayerId);
            Assert.Equal(firstPlayFabId, PlayFabClient.Instance.PlayFabId);
            Assert.Equal(7, PlayerStatistics.Shared.LevelNumber);
            Assert.Equal(1234UL, PlayerStatistics.Shared.TotalScore);
        }

        [Fact]
        public async Task ScoresRankOnTheBoardsAndNamesFollowTheRule()
        {
            var (_, first) = await NewPlayerAsync();
            // The two-letter name is refused and the five-letter name is accepted.
            Assert.False(await PlayFabClient.Instance.TryUpdatePlayerNameAsync("Al"));
            Assert.True(await PlayFabClient.Instance.TryUpdatePlayerNameAsync("Alice"));
            // The second argument is the value the TotalScore board shows. These totals are far
            // above the small ones other tests post, so these players top the board.
            Assert.True(await PlayFabClient.Instance.UpdateScoreAsync(500, 1_000_000_000, 0, 0));

            var board = await PlayFabClient.Instance.GetLeaderboardAroundPlayerAsync("TotalScore", null, 1);
            Assert.Equal((first, "Alice", 0, 1_000_000_000), (board[0].PlayFabId, board[0].DisplayName, board[0].Position, board[0].StatValue));

            var (_, second) = await NewPlayerAsync();
            Assert.True(await PlayFabClient.Instance.UpdateScoreAsync(500, 1_100_000_000, 0, 0));
            // The first two places from position 0, counted from 0, put the newer player's higher
            // total first.
            var top = await PlayFabClient.Instance.GetLeaderboardAsync("TotalScore", null, 0, 2);
            Assert.Equal(new[] { second, first }, top.Select(e => e.PlayFabId));
            Assert.Equal(new[] { 0, 1 }, top.Select(e => e.Position));
        }

        [Fact]
        public async Task FriendsBoardFollowsAddingAndRemovingAFriend()
        {
            var (_, friend) = await NewPlayerAsync();
            Assert.True(await PlayFabClient.Instance.UpdateScoreAsync(10, 10, 0, 0));
            // A second player is now logged in and adds the first player as a friend by PlayFabId.
            await NewPlayerAsync();

            Assert.True(await PlayFabClient.Instance.AddFriend(friend));
            Assert.Contains(await PlayFabClient.Instance.GetFriendsLeaderboardAsync("TotalScore"), e => e.PlayFabId == friend);
            Assert.True(await PlayFabClient.Instance.RemoveFriend(friend));
            Assert.DoesNotContain(await PlayFabClient.Instance.GetFriendsLeaderboardAsync("TotalScore"), e => e.PlayFabId == friend);
        }

        [Fact]
        public async Task HighFiveReachesTheOtherPlayersFeedAndReportsAreRecorded()
        {
            var (receiver, receiverPlayFabId) = await NewPlayerAsync();
            var (_, sender) = await NewPlayerAsync();
            Assert.True(await PlayFabClient.Instance.SendPlayerMessage(receiverPlayFabId, PlayerMessageId.HighFive));
            Assert.True(await PlayFabClient.Instance.ReportPlayerAsync(receiverPlayFabId, "Rude", ModerationIssueType.InappropriateName));
            // Checks the report in the server's recorded state by sender, subject and issue type.
            Assert.Contains(GameServerHost.State.Reports, r => r.FromPlayFabId == sender && r.RegardingPlayFabId == receiverPlayFabId && r.IssueType == ModerationIssueType.InappropriateName);

            // The feed update fetches the high five only after switching to the receiver.
            await SwitchToAsync(receiver);
            await MasterFeed.Instance.UpdateAsync();

            Assert.Contains(MasterFeed.Instance.GetMessages(), m => m.SenderId == sender && m.MessageId == ActivityMessageId.HighFive);
        }

        [Fact]
        public async Task FeedReadAtStartCountsItsUnreadMessages()
        {
            await NewPlayerAsync();
            await MasterFeed.Instance.UpdateAsync();
            MasterFeed.Instance.PostMessage(new ActivityMessage { SenderId = "p1", SenderName = "Ann", MessageId = ActivityMessageId.HighFive });

            // A fresh start reads the file; its first update fetches nothing new.
            var started = (MasterFeed)Activator.CreateInstance(typeof(MasterFeed), nonPublic: true);
            await started.UpdateAsync();
            // Its unread count must match the shared instance's unread messages, which include the
            // posted one.
            Assert.Equal(MasterFeed.Instance.GetMessages().Count(m => !m.IsRead), started.UnreadCount);
            Assert.NotEqual(0, started.UnreadCount);
        }

        [Fact]
        public async Task TappingOkTwiceWhileTheNameIsSentClosesOnlyTheNameDialog()
        {
            await NewPlayerAsync();
            var navigation = RunningGame.Game.Navigation;
            var beneath = new CreditsScene(RunningGame.Game);
            var dialog = new ChangeNameScene(RunningGame.Game);
            Task<string> named = null;
            // The credits scene sits under the dialog, so the final check can see whether more
            // than one scene was closed.
            RunningGame.OnGameThread(() =>
            {
                navigation.NavigateTo(beneath, new PopoverSceneTransition());
                named = dialog.ShowAsync();
            });
            TextBox textBox = null;
            // Waits until the dialog is current and its text box, read from a private field, is
            // enabled.
            StartTests.Until(() => navigation.CurrentScene == dialog && (textBox = (TextBox)StartTests.Field(dialog, "_playerNameTextbox")).Enabled);

            RunningGame.OnGameThread(() =>
            {
                textBox.Text = "Dora";
                var ok = (TextButton)StartTests.Field(dialog, "_okButton");
                ok.TappedAction();
                // The second tap comes while the name from the first tap is still being sent.
                ok.TappedAction();
            });
            Assert.Equal("Dora", await named);
            // Gives any late navigation from the second tap time to happen before the check.
            await Task.Delay(1000);

            RunningGame.OnGameThread(() =>
            {
                // Only the dialog closed. The credits scene is still current and is then closed to
                // leave navigation as it was.
                Assert.Same(beneath, navigation.CurrentScene);
                navigation.NavigateBack();
            });
        }

        [Fact]
        public async Task TheWeeklyPageShowsTheLeagueThatOpeningTheBoardsSynced()
        {
            await NewPlayerAsync();
            // No league is known yet, as before the first sync of a session; the boards open on the
            // weekly page of the player.
            typeof(LeagueService).GetField("_currentLeagueInfo", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LeagueService.Instance, null);
            Settings.Instance.LastLeaderboardPage = 1;
            var boards = new LeaderboardScene(RunningGame.Game);
            RunningGame.OnGameThread(() => RunningGame.Game.Navigation.NavigateTo(boards, new PopoverSceneTransition()));

            var weekly = (LeaderboardFlipViewItem)StartTests.Field(boards, "_weeklyPlayerFlipViewItem");
            // Polls until the weekly item has results, then closes the boards.
            StartTests.Until(() => weekly.HasResults(false));
            RunningGame.OnGameThread(() => RunningGame.Game.Navigation.NavigateBack());
        }

        [Fact]
        public async Task AReportThatCannotBeSentLeavesTheReportMenuOpen()
        {
            var (_, reported) = await NewPlayerAsync();
            await NewPlayerAsync();
            var navigation = RunningGame.Game.Navigation;
            var menu = new ReportPlayerScene(RunningGame.Game, reported, "Rude");
            Task<bool> sent = null;
            // The game's server cannot be reached while the report is sent.
            var server = GameClient.ServerAddress;
            GameClient.ServerAddress = new Uri("http://127.0.0.1:9/");
            try
            {
                RunningGame.OnGameThread(() =>
                {
                    sent = menu.ShowAsync();
                    // The menu's buttons live in MenuScene's private _layout, and tapping the
                    // first TextButton sends the report.
                    var layout = (StackLayout)typeof(MenuScene<bool>).GetField("_layout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
                    layout.Children.OfType<TextButton>().First().TappedAction();
                });
                // Waits up to three seconds for the menu to finish.
                await Task.WhenAny(sent, Task.Delay(3000));
            }
            finally
            {
                // Restores the working address even if the wait throws.
                GameClient.ServerAddress = server;
            }

            // The failed send leaves the task open and the menu current, and closing the menu with
            // NavigateBack completes the task with false.
            Assert.False(sent.IsCompleted);
            RunningGame.OnGameThread(() =>
            {
                Assert.Same(menu, navigation.CurrentScene);
                navigation.NavigateBack();
            });
            Assert.False(await sent);
        }

        [Fact]
        public async Task LeaguePeriodEndPromotesAndDemotesByRank()
        {
            // With two players in league 1, rank 1 is promoted and rank 2 is demoted.
            GameServerHost.State.PromotionRank = 1;
            GameServerHost.State.DemotionRank = 2;
            async Task<PlayerCredentials> PlayInLeagueOneAsync(int score)
            {
                var (credentials, _) = await NewPlayerAsync();
                PlayerStatistics.AddValue(PlayerStatistics.Shared, score: score);
                PlayerStatistics.SetValue(PlayerStatistics.Shared, leagueId: 1);
                // The sync records league 1 on the server before the score is posted.
                await SyncService.Instance.SyncAsync(true);
                Assert.True(await PlayFabClient.Instance.UpdateScoreAsync(score, (ulong)score, 0, 0));
                return credentials;
            }
            var winner = await PlayInLeagueOneAsync(900);
            var loser = await PlayInLeagueOneAsync(100);
            // Ends the period on the server, and each player's result is claimed after that player
            // logs in again.
            GameServerHost.State.EndLeaguePeriod();

            await SwitchToAsync(winner);
            Assert.True(LeagueService.Instance.TryClaimResult(out var result) && result.IsPromotion);
            // Promotion moves league 1 to 2, and demotion moves it to 0.
            Assert.Equal(2, PlayerStatistics.Shared.LeagueId);
            await SwitchToAsync(loser);
            Assert.True(LeagueService.Instance.TryClaimResult(out result) && result.IsDemotion);
            Assert.Equal(0, PlayerStatistics.Shared.LeagueId);
        }
    }
}
