using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Manages time-based game events.
    /// </summary>
    public sealed class GameTimer
    {
        /// <summary>
        /// A collection of timers.
        /// </summary>
        private readonly ComponentCollection _timers;

        /// <summary>
        /// The current time within the game world.
        /// </summary>
        private TimeSpan _totalGameTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="GameTimer"/> class.
        /// </summary>
        public GameTimer()
        {
            _timers = new ComponentCollection();
        }

        /// <summary>
        /// Gets the total amount of time the game has been running.
        /// </summary>
        public TimeSpan TotalGameTime => _totalGameTime;

        /// <summary>
        /// Runs the specified action after a defined number of seconds.
        /// </summary>
        /// <param name="seconds">The duration of the delay.</param>
        /// <param name="action">The action to run when the timer expires.</param>
        public void DelaySeconds(double seconds, Action action = null)
        {
            Delay(TimeSpan.FromSeconds(seconds), action);
        }

        /// <summary>
        /// Runs the specified action after a defined number of milliseconds.
        /// </summary>
        /// <param name="milliseconds">The duration of the delay.</param>
        /// <param name="action">The action to run when the timer expires.</param>
        public void DelayMilliseconds(double milliseconds, Action action = null)
        {
            Delay(TimeSpan.FromMilliseconds(milliseconds), action);
        }

        /// <summary>
        /// Runs the specified action after a defined duration.
        /// </summary>
        /// <param name="duration">The duration of the delay.</param>
        /// <param name="action">The action to run when the timer expires.</param>
        public void Delay(TimeSpan duration, Action action = null)
        {
            // Each delay gets its own component, so any number of delays run independently.
            var timer = new GameTimerComponent();
            timer.DelayAction(duration, () =>
            {
                // The timer removes itself before running the action, so it is gone even if the
                // action throws or schedules further delays.
                _timers.Remove(timer);
                action?.Invoke();
            });
            _timers.Add(timer);
        }

        /// <summary>
        /// Returns a task that completes after a defined duration.
        /// </summary>
        /// <param name="duration">The duration of the delay.</param>
        /// <returns>A task that completes when the delay has elapsed.</returns>
        public Task DelayAsync(TimeSpan duration)
        {
            // Each component fires its action at most once, so SetResult is never called twice.
            var tcs = new TaskCompletionSource<bool>();
            // The task completes only from inside Update. While Update is not called it stays
            // pending.
            Delay(duration, () => tcs.SetResult(true));
            return tcs.Task;
        }

        /// <summary>
        /// Removes all timers.
        /// </summary>
        public void Clear()
        {
            _timers.Clear();
        }

        /// <summary>
        /// Updates the state of each timer.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of the game's time.</param>
        public void Update(GameTime gameTime)
        {
            // The time is stored before the timers run, so actions that read TotalGameTime see
            // this frame's time.
            _totalGameTime = gameTime.TotalGameTime;
            _timers.Update(gameTime);
        }
    }
}
