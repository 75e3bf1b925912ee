/*
 * Draws a small progress screen texture with centered progress text and keeps a 500 ms ease-out
 * animation that restarts whenever the percentage changes. The PercentComplete setter records the
 * previous value and restarts the animation, while ResetValue sets both values without animating.
 * Update advances the animation only while it runs, and Arrange computes the text center that Draw
 * uses.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    public sealed class NeighborhoodMeter : Control
    {
        /// <summary>
        /// Runs from 0 to 1 over 500 ms and is restarted by each change to PercentComplete.
        /// </summary>
        private FloatAnimation valueAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private TextDrawInfo progressTextDrawInfo;
        private Vector2 textPosition;
        private int currentValue;
        private int previousValue;
        private string progressText;

        public NeighborhoodMeter()
        {
        }

        /// <summary>
        /// Gets the current theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Gets or sets the value for which to show the gauge.
        /// </summary>
        public int PercentComplete
        {
            get => this.currentValue;
            set
            {
                // Assigning the current value again does nothing. A new value moves the old one
                // into previousValue and restarts the animation.
                if (value != this.currentValue)
                {
                    this.previousValue = this.currentValue;
                    this.currentValue = value;
                    this.valueAnimation.Start(0.0f, 1.0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
                }
            }
        }

        public string ProgressText
        {
            get => this.progressText;
            set
            {
                this.progressText = value;
                // The draw info is created with the caption font on first assignment and reused
                // after that. Until some text is assigned, Draw draws no text.
                if (this.progressTextDrawInfo == null)
                {
                    this.progressTextDrawInfo = new TextDrawInfo(this.Theme.ScreenCaptionFont) { Text = value };
                }
                else
                {
                    this.progressTextDrawInfo.Text = value;
                }
            }
        }

        /// <summary>
        /// Resets the value without updating the display.
        /// </summary>
        /// <param name="score">The new value.</param>
        public void ResetValue(int score)
        {
            this.currentValue = score;
            this.previousValue = score;
        }

        public override void Arrange()
        {
            base.Arrange();
            // The text position is the center of the control in its own coordinates. For example,
            // a 90 × 30 meter puts the text at (45, 15).
            this.textPosition = new Vector2(this.Size.Width / 2, this.Size.Height / 2);
        }

        /// <summary>
        /// Called to update the control.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (this.valueAnimation.IsRunning)
            {
                this.valueAnimation.Update(gameTime);
            }
        }

        /// <summary>
        /// Called to draw the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="gameTime">The game time.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // The screen texture is centered on the render bounds whatever the control's size, and
            // the text is drawn over it.
            context.DrawTexture(this.Theme.ProgressScreenTexture, this.RenderBounds.Center.ToVector2(), Color.White, Angle.Zero, Origin.Center);

            if (this.progressTextDrawInfo != null)
            {
                context.DrawText(this.progressTextDrawInfo, this.textPosition, this.Theme.ScreenTextColor, Origin.Center);
            }
        }
    }
}
