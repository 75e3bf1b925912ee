/*
 * Shows the time remaining until a UTC instant, refreshed about once per second of game time.
 * Setting UtcEventTime blanks the text and forces a refresh on the next Update. Each refresh
 * either formats the remaining wall-clock time and schedules the next one a second later, or shows
 * ExpiredText and stops refreshing. Clear stops refreshing and blanks the text.
 */
using System;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchWords.ViewModel;
using NorreTo.Game;

namespace MatchWords.View
{
    /// <summary>
    /// Represents a continuously updated count-down timer to the nearest second.
    /// </summary>
    internal sealed class CountdownLabel : Label
    {
        private DateTime _endTime;
        /// <summary>
        /// A game-time threshold for the next refresh: MaxValue means stopped, and MinValue forces
        /// a refresh on the next Update.
        /// </summary>
        private TimeSpan _nextCountdownUpdate;

        internal CountdownLabel()
        {
            _endTime = new DateTime();
            _nextCountdownUpdate = TimeSpan.MaxValue;
            ExpiredText = "0s";
        }

        internal DateTime UtcEventTime
        {
            get => _endTime;
            set
            {
                // Default, minimum and maximum dates all mean no event, so they clear the label
                // instead of counting down.
                if (value == new DateTime() || value == DateTime.MinValue || value == DateTime.MaxValue)
                {
                    Clear();
                    return;
                }

                // Only UTC is accepted because the remaining time is measured against
                // DateTime.UtcNow.
                if (value.Kind != DateTimeKind.Utc)
                    throw new ArgumentOutOfRangeException(nameof(value));

                // Setting the same time again is ignored, so the text is not blanked and
                // recomputed.
                if (value != _endTime)
                {
                    _endTime = value;
                    Text = null;
                    _nextCountdownUpdate = TimeSpan.MinValue;
                }
            }
        }

        internal string ExpiredText { get; set; }

        public void Clear()
        {
            _endTime = new DateTime();
            _nextCountdownUpdate = TimeSpan.MaxValue;
            Text = null;
        }

        /// <inheritdoc/>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The comparison is strict, so with MaxValue no refresh ever happens.
            if (gameTime.TotalGameTime > _nextCountdownUpdate)
            {
                // Remaining time comes from the wall clock; game time only paces how often it is
                // recomputed.
                var currentTime = DateTime.UtcNow;
                if (UtcEventTime >= currentTime)
                {
                    Text = FormatTimeRemaining(UtcEventTime - currentTime);
                    _nextCountdownUpdate = gameTime.TotalGameTime.Add(TimeSpan.FromSeconds(1));
                }
                else
                {
                    Text = ExpiredText;
                    _nextCountdownUpdate = TimeSpan.MaxValue;
                }
            }
        }

        private static string FormatTimeRemaining(TimeSpan timeRemaining)
        {
            // Shows the two or three largest units: 1 day 2 h 5 min 30 s gives "1d 2h 5m", 45 min
            // 7 s gives "45m 7s", and anything under a second gives "0s" rather than ExpiredText.
            if (timeRemaining.TotalDays >= 1)
                return timeRemaining.ToString("d\\d\\ h\\h\\ m\\m", LocalizableString.CurrentCulture);
            if (timeRemaining.TotalHours >= 1)
                return timeRemaining.ToString("h\\h\\ m\\m\\ s\\s", LocalizableString.CurrentCulture);
            if (timeRemaining.TotalMinutes >= 1)
                return timeRemaining.ToString("m\\m\\ s\\s", LocalizableString.CurrentCulture);
            if (timeRemaining.TotalSeconds >= 1)
                return timeRemaining.ToString("s\\s", LocalizableString.CurrentCulture);
            return "0s";
        }
    }
}
