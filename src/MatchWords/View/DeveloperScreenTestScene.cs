/*
 * A developer menu that shows the game-over scene with sample data, toggles
 * Settings.IsChangeLevelEnabled, queues collected stars, and throws exceptions both synchronously
 * and from an async continuation. UpdateView rewrites the two status captions on navigation and
 * after each change.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using MatchWords.Controls;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    /// <summary>
    /// Represents a test menu screen for developers.
    /// </summary>
    public sealed class DeveloperScreenTestScene : MenuScene<bool>
    {
        private TextButton? _changeLevelButton;
        private TextButton? _queueStarButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperScreenTestScene"/> class.
        /// </summary>
        public DeveloperScreenTestScene(GameBase game) : base(game) { }

        /// <inheritdoc/>
        public override void Load()
        {
            base.Load();

            AddButton("GAME OVER", null, null, ShowGameOver);
            _changeLevelButton = AddButton("CHANGE LEVEL", string.Empty, null, ToggleChangeLevel);
            _queueStarButton = AddButton("QUEUE GRAPE", string.Empty, null, QueueGrape);
            AddButton("TEST CRASH", null, null, TestCrash);
            AddButton("ASYNC CRASH", null, null, TestAsyncCrash);
        }

        /// <inheritdoc/>
        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UpdateView();
        }

        private void UpdateView()
        {
            if (Settings.Instance.IsChangeLevelEnabled)
                _changeLevelButton!.Caption = "ENABLED";
            else
                _changeLevelButton!.Caption = "DISABLED";
            // The caption shows the count currently reported by StatisticsManager.
            _queueStarButton!.Caption = $"{StatisticsManager.Instance.GetQueuedStars()} IN QUEUE";
        }

        private void ShowGameOver()
        {
            // The background colour is set on the shared game-over scene before Show is called.
            SceneManager.GameOverScene.BackgroundColor = Color.CornflowerBlue;
            // Sample words cover bingo, extra and plain entries with match counts from 0 to 4.
            var words = new GameWord[]
            {
                new GameWord("ARCHER") { IsBingo = true, MatchCount = 4 },
                new GameWord("BINGO") { IsBingo = true, MatchCount = 1 },
                new GameWord("BATTLE") { IsBingo = true, MatchCount = 2, IsExtra = true },
                new GameWord("DENT") { MatchCount = 0 },
                new GameWord("TEND") { MatchCount = 1 },
            };
            SceneManager.GameOverScene.Show("LEVEL 0 COMPLETE!", 12345, 2, true, 11111, words);
        }

        private void ToggleChangeLevel()
        {
            Settings.Instance.IsChangeLevelEnabled = !Settings.Instance.IsChangeLevelEnabled;
            UpdateView();
        }

        private void QueueGrape()
        {
            // Passes the queued count plus one, capped at three: with 2 queued it passes 3, and
            // with 3 queued it passes min(3, 4) = 3.
            StatisticsManager.Instance.QueueCollectedStars(Math.Min(3, StatisticsManager.Instance.GetQueuedStars() + 1));
            UpdateView();
        }

        private static void TestCrash()
        {
            // Thrown straight out of the button callback, on the caller's stack.
            throw new Exception("Test Crash");
        }

        private static async void TestAsyncCrash()
        {
            // Being async void, the method returns at this await, and the exception below is
            // raised in the continuation after one second, outside the button handler's call
            // stack.
            await Task.Delay(TimeSpan.FromSeconds(1));
            throw new Exception("Test Crash");
        }
    }
}
