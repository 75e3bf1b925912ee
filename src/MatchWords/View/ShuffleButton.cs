/*
 * Draws an icon centred and scaled to fit its bounds, and runs TouchedAction as soon as a pointer
 * gesture begins rather than when a tap completes. Pointer events go to a TapGestureRecognizer
 * that Update also advances, and hit testing uses a circle inside the render bounds whose size is
 * set by HitTestScale.
 */
#region Using Directives


using System;
using NorreTo.Content;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchWords.Controls;
using MatchWords.Model;
using MatchWords.ViewModel;


#endregion

namespace MatchWords.View
{
    public sealed class ShuffleButton : Control
    {
        #region Constructors

        public ShuffleButton()
        {
            this.HitTestVisible = true;

            // Of the four callbacks, only BeginGesture does anything; the end, tap and long-press
            // callbacks are empty.
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                BeginGesture = this.OnBeginGesture,
                EndGesture = this.OnEndGesture,
                Tapped = this.OnTapped,
                LongPressed = this.OnLongPressed
            };
        }

        #endregion

        #region Public Properties

        public TextureAsset Icon;

        public Action TouchedAction;

        /// <summary>
        /// Multiplies the radius of the circular hit area; 1.0 gives the circle whose diameter is
        /// the bounds width.
        /// </summary>
        public float HitTestScale = 1.0f;

        #endregion

        #region Control Overrides

        public override void StopAnimation()
        {
            base.StopAnimation();

            // Resets opacity so an interrupted animation cannot leave the button partly faded.
            this.Opacity = 1.0f;
        }

        /// <summary>
        /// Compares squared distances so no square root is needed. With a width of 100 and a scale
        /// of 1.2, r = 60, so a point 50 right of the centre gives 2500 ≤ 3600 and counts as a hit.
        /// </summary>
        public override Boolean HitTest(Vector2 point)
        {
            Rectangle bounds = this.RenderBounds;
            Vector2 origin = bounds.Center.ToVector2();

            Vector2 vector = point - origin;
            float length = vector.LengthSquared();

            float r = bounds.Width * 0.5f * this.HitTestScale;

            return length <= r * r;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _tapRecognizer.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!this.Visible)
            {
                return;
            }

            base.Draw(context, gameTime);

            if (this.Opacity > 0)
            {
                TextureAsset texture = this.Icon;
                if (null != texture)
                {
                    Rectangle bounds = this.RenderBounds;
                    Vector2 position = bounds.Center.ToVector2();

                    // Uses one uniform scale so the icon keeps its aspect ratio. For 100×80 bounds
                    // and a 200×100 texture, the scale is min(0.5, 0.8) = 0.5.
                    Vector2 scale = new Vector2(Math.Min(
                        (float)bounds.Width / texture.Width,
                        (float)bounds.Height / texture.Height));

                    context.DrawTexture(
                        texture,
                        position,
                        this.ForegroundColor,
                        Angle.Zero,
                        Origin.Center,
                        scale,
                        FlipOptions.None);
                }
            }
        }

        public override Boolean HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        #endregion

        #region Tap Gesture Callback Methods

        /// <summary>
        /// Fires when the pointer first touches the button, before any tap or long press is
        /// recognised.
        /// </summary>
        private void OnBeginGesture(PointerEventArgs e)
        {
            if (null != this.TouchedAction)
            {
                this.TouchedAction();
            }
        }

        private void OnEndGesture(PointerEventArgs e)
        {
        }

        private void OnTapped(TappedEventArgs e)
        {
        }

        private void OnLongPressed()
        {
        }

        #endregion

        #region Private Fields

        private TapGestureRecognizer _tapRecognizer;

        #endregion
    }
}
