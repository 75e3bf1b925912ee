using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Represents the hint sprite that is drawn on the game play canvas.
    /// </summary>
    public sealed class HintSprite : Sprite
    {
        /// <summary>
        /// Gets the object that manages the application theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        private FontAsset? _font;
        private string? _letter;

        /// <summary>
        /// Gets or sets the background color of the hint.
        /// </summary>
        public Color BackgroundColor;

        private TextDrawInfo? _drawInfo;
        private bool _isDirty;

        private TextureAsset BackgroundTexture => Theme.HintBackgroundTexture;

        /// <summary>
        /// Gets or sets the font for this letter.
        /// </summary>
        public FontAsset? Font
        {
            get => _font;
            set
            {
                _font = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the letter string.
        /// </summary>
        public string? Letter
        {
            get => _letter;
            set
            {
                // Unlike LetterSprite, setting the same letter again does not mark the sprite
                // dirty.
                if (_letter != value)
                {
                    _letter = value;
                    Invalidate();
                }
            }
        }

        private void Invalidate()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Updates the sprite.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_isDirty && Font != null)
            {
                if (_drawInfo == null || _drawInfo.Font != Font)
                    _drawInfo = new TextDrawInfo(Font) { Text = _letter };
                else
                    _drawInfo.Text = Letter;

                _isDirty = false;
            }
        }

        private Vector2 _backgroundDrawScale;

        private Size _cachedSize;

        /// <summary>
        /// Draws the <see cref="Sprite"/> object.
        /// </summary>
        /// <param name="context">The shared drawing context.</param>
        /// <param name="gameTime">A time object containing timing data.</param>
        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (Size != _cachedSize)
            {
                // Uniform scale picks the smaller ratio so the texture fits inside Size, keeping
                // its aspect. Example: a 100x120 size on a 200x200 texture gives 0.5.
                _backgroundDrawScale = new Vector2(
                    MathF.Min(Size.Width / (float)BackgroundTexture.Width, Size.Height / (float)BackgroundTexture.Height));

                // The scale is computed again only when Size changes, not on every frame.
                _cachedSize = Size;
            }

            context.DrawTexture(
                BackgroundTexture,
                destination: Position + Translation,
                color: BackgroundColor * Opacity,
                rotation: Rotation,
                origin: Origin,
                scale: Scale * _backgroundDrawScale);

            // Text is drawn 10% larger than the background scale and, unlike the background,
            // without Translation or Rotation.
            context.DrawText(
                _drawInfo!,
                position: Position,
                color: Color.White * Opacity,
                origin: Origin,
                scale: Scale * _backgroundDrawScale * 1.1f);
        }

        /// <summary>
        /// Immediately stops animating the <see cref="Sprite"/> object.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();
            Translation = Vector2.Zero;
        }
    }
}
