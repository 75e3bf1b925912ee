using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Invokes an action after a delay.
    /// </summary>
    internal sealed class GameTimerComponent : Component
    {
        /// <summary>
        /// <c>true</c> if the timer is starting; otherwise, <c>false</c>.
        /// </summary>
        private bool _isStarting;

        /// <summary>
        /// <c>true</c> if the timer is running; otherwise, <c>false</c>.
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// The amount of time to elapse before invoking the action.
        /// </summary>
        private TimeSpan _completionTime;

        /// <summary>
        /// The action to invoke when the time expires.
        /// </summary>
        private Action _completionAction;

        /// <summary>
        /// Prevents a default instance of the <see cref="GameTimerComponent"/> class
        /// from being created.
        /// </summary>
        internal GameTimerComponent()
        {
        }

        /// <summary>
        /// Invokes the specified action after a specified duration.
        /// </summary>
        /// <param name="duration">The amount of time before invoking the action.</param>
        /// <param name="completionAction">The action to invoke.</param>
        /// <remarks>
        /// This method schedules the specified action to execute after the specified delay elapses. If
        /// the timer was already running, it is restarted with the new delay and action.
        /// </remarks>
        internal void DelayAction(TimeSpan duration, Action completionAction)
        {
            if (completionAction == null) throw new ArgumentNullException(nameof(completionAction));

            // Stored as a relative span, because no game time is available here. The first Update
            // turns it into an absolute time.
            _completionTime = duration;
            _isStarting = true;
            _isRunning = true;
            _completionAction = completionAction;
        }

        /// <summary>
        /// Updates the status of the timer.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of the game's time.</param>
        /// <remarks>
        /// This method updates the status of the timer. When the timer expires, the configured
        /// action will be invoked.
        /// </remarks>
        public override void Update(GameTime gameTime)
        {
            if (_isStarting)
            {
                // The delay counts from the first Update, not from the call. With 1.5 s and a
                // first update at 40.0 s, the action fires on the first update at or after 41.5 s.
                _completionTime += gameTime.TotalGameTime;
                _isStarting = false;
            }
            // Because the test is >=, a zero or negative delay fires on the first Update.
            if (_isRunning && gameTime.TotalGameTime >= _completionTime)
            {
                // Cleared before invoking, so an action that calls DelayAction on this component
                // restarts it rather than being switched off afterwards.
                _isRunning = false;
                _completionAction?.Invoke();
            }
        }
    }
}
