/*
 * Wraps an AnimatedSpritesheet in a Control so the sheet is updated and drawn with the control
 * tree. Starting an animation loads the sheet first, and stopping it unloads it, so loading is
 * tied to the animation's lifetime. Update and Draw pass the game time on to the sheet after the
 * base control has run, and skip the sheet when none is assigned.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;

namespace MatchWords.Controls
{
    // Sprite view that supports an animated spritesheet
    public sealed class AnimatedSpriteView : Control
    {
        private AnimatedSpritesheet _animatedSpritesheet;

        public AnimatedSpriteView()
        {
        }

        public AnimatedSpritesheet AnimatedSpritesheet
        {
            get { return _animatedSpritesheet; }
            set { _animatedSpritesheet = value; }
        }

        public bool IsAnimating
        {
            get { return _animatedSpritesheet.IsAnimating; }
        }

        public void StartAnimation(bool repeat = false)
        {
            // Load runs before StartAnimation on every start; with no sheet assigned the call does
            // nothing.
            if (_animatedSpritesheet != null)
            {
                _animatedSpritesheet.Load();
                _animatedSpritesheet.StartAnimation(repeat);
            }
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            if (_animatedSpritesheet != null)
            {
                _animatedSpritesheet.StopAnimation();
                _animatedSpritesheet.Unload();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _animatedSpritesheet?.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            _animatedSpritesheet?.Draw(context, gameTime, FlipOptions.None);
        }
    }
}
