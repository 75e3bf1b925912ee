/*
 * Sprite that draws the collected-grape texture. Through FlyUp it pops in, dips, then flies to a
 * target offset while spinning one full turn, and hides when the turn ends. Scale and rotation use
 * the base sprite's animations. The offset lives in Translation, which two float animations drive
 * in Update and Draw adds to Position.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    internal sealed class StarSprite : Sprite
    {
        public StarSprite()
        {
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Each axis is written only while its animation runs, so the other axis keeps its
            // value.
            if (_translationAnimationX.IsRunning)
            {
                _translationAnimationX.Update(gameTime);
                Translation = new Vector2(_translationAnimationX.Value, Translation.Y);
            }

            if (_translationAnimationY.IsRunning)
            {
                _translationAnimationY.Update(gameTime);
                Translation = new Vector2(Translation.X, _translationAnimationY.Value);
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!IsVisible)
                return;

            context.DrawTexture(Theme.CollectedGrapeTexture, Position + Translation,
                Color * Opacity, Rotation, Origin, Scale);
        }

        public void FlyUp(Vector2 to, TimeSpan duration)
        {
            var from = Vector2.Zero;
            var delay = TimeSpan.FromMilliseconds(250);

            Translation = from;
            Rotation = Angle.Zero;
            IsVisible = true;

            // Scales from 0 to 1 over 312.5 ms, which is 1.25 times the delay.
            ScaleFrom(Vector2.Zero, Vector2.One, TimeSpan.Zero,
                delay * 1.25, null, null, new CubicBezierEase(0.0f, 1.0f, 0.5f, 1.25f, EasingMode.EaseIn));

            _translationAnimationY.EasingFunction = new CubicEase(EasingMode.EaseOut);
            // The vertical path has two legs. First it moves from 100 units down back to the start
            // over the 250 ms delay, easing out; then it goes on to to.Y over the full duration,
            // easing in.
            _translationAnimationY.Start(100, from.Y, TimeSpan.Zero, delay, () =>
            {
                _translationAnimationY.EasingFunction = new CubicEase(EasingMode.EaseIn);
                _translationAnimationY.Start(from.Y, to.Y, TimeSpan.Zero, duration);
            });

            // Horizontal motion waits for the delay and takes 75% of the duration. With 1000 ms it
            // runs from 250 to 1000 ms, while the vertical leg ends at 1250 ms.
            _translationAnimationX.Start(from.X, to.X, delay, duration * 0.75);
            RotateFrom(Angle.Zero, Angle.FullCircle, delay, duration,
                null, () => IsVisible = false, new CubicEase(EasingMode.EaseIn));
        }

        private readonly FloatAnimation _translationAnimationX =
            new FloatAnimation(new CubicEase(EasingMode.EaseIn));

        private readonly FloatAnimation _translationAnimationY =
            new FloatAnimation(null);
    }
}
