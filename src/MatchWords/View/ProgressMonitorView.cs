/*
 * Draws a monitor that shows an image, or a plain screen-colored rectangle when no image is set,
 * behind a frame texture, with a progress meter that reports taps. The meter is created in Load,
 * sized to 90 × 30 in Measure, and centered horizontally at y 170 in Arrange. PercentComplete and
 * ProgressText pass straight through to that meter. All pointer events go to a tap recognizer,
 * which Update advances each frame, and a tap invokes TappedAction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NorreTo.Game;
using MatchWords.Controls;
using System;

namespace MatchWords.View
{
    internal sealed class ProgressMonitorView : Control
    {
        private NeighborhoodMeter neighborhoodMeter;
        private TapGestureRecognizer tapRecognizer;

        public ProgressMonitorView()
        {
            this.HitTestVisible = true;
            this.tapRecognizer = new TapGestureRecognizer(this)
            {
                Tapped = this.OnTapped,
            };
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        public TextureAsset Image { get; set; }

        /// <summary>
        /// Gets the current theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Gets or sets the value of the progress indicator.
        /// </summary>
        public int PercentComplete
        {
            // Reads as 0 before Load has created the meter. Setting it, unlike reading it, needs
            // the meter, so it is valid only after Load.
            get => this.neighborhoodMeter?.PercentComplete ?? 0;
            set => this.neighborhoodMeter.PercentComplete = value;
        }

        public string ProgressText
        {
            get => this.neighborhoodMeter?.ProgressText;
            set
            {
                // A null text hides the meter and any other text shows it. In both cases the text
                // is also passed to the meter, and the meter needs Load to have run first.
                if (value == null)
                {
                    this.neighborhoodMeter.Visible = false;
                }
                else
                {
                    this.neighborhoodMeter.Visible = true;
                }

                this.neighborhoodMeter.ProgressText = value;
            }
        }

        public override void Load()
        {
            base.Load();

            this.neighborhoodMeter = new NeighborhoodMeter
            {
                Origin = Origin.Center,
            };
            this.AddChild(this.neighborhoodMeter);
        }

        public override void Measure()
        {
            base.Measure();

            this.neighborhoodMeter.Size = new Size(90, 30);
        }

        public override void Arrange()
        {
            base.Arrange();

            // The meter's center origin places it at the horizontal middle, 170 units from the
            // top.
            this.neighborhoodMeter.Position = new Vector2(this.Size.Width * 0.5f, 170f);
        }

        private Action tappedAction;

        public Action TappedAction
        {
            get => tappedAction;
            set => tappedAction = value;
        }

        /// <summary>
        /// Called to draw the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="gameTime">The game time.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Without an image, the screen color fills the render bounds. An image is drawn from
            // the local origin at its own size.
            if (this.Image == null)
            {
                context.DrawRectangle(this.RenderBounds, ThemeManager.Instance.ScreenColor);
            }
            else
            {
                context.DrawTexture(this.Image, Vector2.Zero, Color.White, Angle.Zero, Origin.TopLeft);
            }

            // The frame is drawn last, 20 units up and left of the origin, so it covers the edges
            // of the screen content.
            context.DrawTexture(this.Theme.NeighborhoodMonitorTexture, new Vector2(-20f, -20f));
        }

        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            this.tapRecognizer.Update(gameTime);
        }

        /// <summary>
        /// Handles pointer events.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> instance containing the event data.</param>
        /// <returns>True if event is handled; otherwise, false.</returns>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Every pointer event goes to the tap recognizer, and its result is the return value.
            return this.tapRecognizer.HandlePointerEvent(e);
        }

        private void OnTapped(TappedEventArgs e)
        {
            this.TappedAction?.Invoke();
        }
    }
}
