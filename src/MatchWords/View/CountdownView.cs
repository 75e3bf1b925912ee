/*
 * Plays a 3-2-1 countdown in a centered outline label, one digit per second, timed by a GameTimer
 * that only advances when Update runs. Load creates the label and the timer, so it must run before
 * Measure, Arrange, Update or CountdownAsync, all of which dereference them.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchWords.Controls;
using NorreTo.Game.Controls;
using System.Threading.Tasks;

namespace MatchWords.View
{
    /// <summary>
    /// Represents a view that perforsm a 3-2-1 count down animation.
    /// </summary>
    internal sealed class CountdownView : Control
    {
        private OutlineLabel? _label;
        private GameTimer? _gameTimer;

        /// <summary>
        /// Initializes a new instance of the <see cref="CountdownView"/> class.
        /// </summary>
        public CountdownView()
        {
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        /// <inheritdoc/>
        public override void Load()
        {
            base.Load();

            _label = new OutlineLabel
            {
                OutlineFont = Theme.CountdownOutlineFont,
                ForegroundFont = Theme.CountdownFont,
                OutlineColor = Theme.BlackColor,
                ForegroundColor = Theme.WhiteColor,
                Origin = Origin.Center,
            };
            AddChild(_label);
            _gameTimer = new GameTimer();
        }

        /// <inheritdoc/>
        public override void Measure()
        {
            base.Measure();
            // The label fills the control and, with its Center origin, is placed at the control's
            // center in Arrange.
            _label.Size = Size;
        }

        /// <inheritdoc/>
        public override void Arrange()
        {
            base.Arrange();
            _label.Position = RenderBounds.Center.ToVector2();
        }

        /// <inheritdoc/>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The DelayAsync awaits below complete only as this ticks the timer, so the view must
            // keep receiving Update calls during a countdown.
            _gameTimer.Update(gameTime);
        }

        public async Task CountdownAsync()
        {
            Visible = false;
            // The countdown sound plays once at the start, not once for each digit.
            SoundService.Instance.Play(Theme.DailyCountdownSound);
            _label.Text = "3";
            Visible = true;
            // Each digit stays for one second of game time; the whole run takes three seconds and
            // ends with the view hidden.
            await _gameTimer.DelayAsync(TimeSpan.FromSeconds(1));
            _label.Text = "2";
            await _gameTimer.DelayAsync(TimeSpan.FromSeconds(1));
            _label.Text = "1";
            await _gameTimer.DelayAsync(TimeSpan.FromSeconds(1));
            Visible = false;
        }
    }
}
