/*
 * Draws an arrow icon that points at another control and bobs toward it. PointAt stores the
 * target, shows the arrow and invalidates layout. The next Arrange places the arrow at a point on
 * the target's bounds and starts a looping translate animation along the line from the target's
 * center to that point. StopPointing, which StopAnimation also calls, stops the loop, clears the
 * target and hides the arrow.
 */
using Microsoft.Xna.Framework;
using System;
using NorreTo.Game;
using MatchWords.View;

namespace MatchWords.Controls
{
    public sealed class ArrowView : Control
    {
        private ThemeManager Theme => ThemeManager.Instance;
        private Animation _currentAnimation;
        private Vector2 _translateBy;

        /// <summary>
        /// Set by PointAt and cleared by StopPointing. TargetOrigin is a fraction of the target's
        /// width and height, and TargetOffset is a pixel offset added after it.
        /// </summary>
        private Control TargetControl;
        private Origin TargetOrigin;
        private Vector2 TargetOffset;

        public ArrowView()
        {
        }

        public override void Measure()
        {
            base.Measure();

            Size = new Size(Theme.ArrowIconTexture.Width, Theme.ArrowIconTexture.Height);
        }

        public override void Arrange()
        {
            base.Arrange();

            if (Visible)
            {
                if (TargetControl != null)
                {
                    Origin = Origin.TopCenter;
                    var boundsRect = TargetControl.Bounds;
                    // Example: target bounds (100,200,80,40), origin (0.5,1) and offset (0,10)
                    // give Position (140,250).
                    Position = new Vector2(boundsRect.X + boundsRect.Width * TargetOrigin.X + TargetOffset.X, boundsRect.Y + boundsRect.Height * TargetOrigin.Y + TargetOffset.Y);
                    // The offset from the target's center sets the direction; in the example above
                    // the center is (140,220), so the offset is (0,30), straight down.
                    StartPointing(Position - boundsRect.Center.ToVector2());
                }
            }
        }

        public void PointAt(Control control, Origin origin, Vector2 extraPadding = new Vector2())
        {
            TargetControl = control;
            TargetOrigin = origin;
            TargetOffset = extraPadding;
            Visible = true;

            InvalidateLayout();
        }

        private void StartPointing(Vector2 offset)
        {
            var direction = Vector2.Normalize(offset);
            // Rotation is the direction's angle minus a quarter circle, and the bob distance is 20
            // pixels along that direction.
            Rotation = Angle.FromVector(direction) - Angle.QuarterCircle;
            _translateBy = direction * 20;

            StartAnimation();
        }

        public void StopPointing()
        {
            if (_currentAnimation != null)
            {
                _currentAnimation.Stop();
                _currentAnimation = null;
            }

            TargetControl = null;
            TargetOrigin = new Origin();
            TargetOffset = new Vector2();
            Visible = false;
        }

        private void StartAnimation()
        {
            // The running loop is stopped first so that repeated Arrange calls leave only one
            // animation moving the arrow.
            if (_currentAnimation != null)
            {
                _currentAnimation.Stop();
                _currentAnimation = null;
            }

            var animation = new Animation();
            // The first step moves out by _translateBy over 500 ms. AndThen puts the return step
            // (450 ms) after it, and Loop repeats the pair.
            animation.Add(completionAction =>
            {
                TranslateFromDelta(Vector2.Zero, _translateBy, TimeSpan.Zero,
                    TimeSpan.FromMilliseconds(500), null, completionAction, new LinearEase());
            });

            animation.AndThen();

            animation.Add(completionAction =>
            {
                TranslateFromDelta(_translateBy, Vector2.Zero, TimeSpan.Zero,
                    TimeSpan.FromMilliseconds(450), null, completionAction, new LinearEase());
            });

            animation.Loop(true);
            animation.Start();

            _currentAnimation = animation;
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            StopPointing();
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            context.DrawTexture(Theme.ArrowIconTexture, new Vector2(Size.Width * 0.5f, 0), ForegroundColor, Angle.Zero, Origin.TopCenter, Vector2.One);
        }
    }
}
