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
    /// Represents the letter sprite that is drawn on the game play canvas.
    /// </summary>
    public sealed class LetterSprite : Sprite
    {
        /// <summary>
        /// Gets the object that manages the application theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        private FontAsset? _font;
        private string? _letter;
        private TextDrawInfo? _drawInfo;
        /// <summary>
        /// Set by the Font and Letter setters; the draw info is rebuilt on the next Update, not
        /// inside the setter.
        /// </summary>
        private bool _isDirty;

        /// <summary>
        /// Gets or sets the color of the selected bubble.
        /// </summary>
        public Color SelectionColor;

        /// <summary>
        /// Hit circle kept apart from the drawn bounds, so the touch area can differ from the
        /// sprite's size.
        /// </summary>
        internal Vector2 HitTestCenter;
        internal float HitTestRadius;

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
                _letter = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this letter is currently selected.
        /// </summary>
        public bool IsSelected { get; internal set; }

        internal bool HitTest(Vector2 point)
        {
            var difference = point - HitTestCenter;
            // Squared distances skip the square root; a point exactly on the circle counts as a
            // hit.
            return difference.LengthSquared() <= HitTestRadius * HitTestRadius;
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

            // With no font the dirty flag stays set, so the text is built on the first Update
            // after a font arrives.
            if (_isDirty && Font != null)
            {
                // A new font needs new draw info; the same font only swaps the text, reusing the
                // object.
                if (_drawInfo == null || _drawInfo.Font != Font)
                    _drawInfo = new TextDrawInfo(Font) { Text = _letter };
                else
                    _drawInfo.Text = Letter;

                _isDirty = false;
            }
        }

        /// <summary>
        /// Draws the <see cref="Sprite"/> object.
        /// </summary>
        /// <param name="context">The shared drawing context.</param>
        /// <param name="gameTime">A time object containing timing data.</param>
        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (IsSelected)
            {
                // A selected letter draws its background and its text at the translated position,
                // so an animated offset moves both together.
                context.DrawTexture(
                    Theme.SelectedLetterBackgroundTexture,
                    destination: Position + Translation,
                    color: SelectionColor * Opacity,
                    rotation: Angle.Zero,
                    origin: NorreTo.Game.Origin.Center,
                    scale: Vector2.One);

                // Draw assumes Update has already built the draw info; drawing before any font is
                // set would dereference null.
                context.DrawText(
                    _drawInfo!,
                    position: Position + Translation,
                    color: Theme.ScreenColor * Opacity,
                    origin: Origin,
                    scale: Scale);
            }
            else
            {
                context.DrawText(
                    _drawInfo!,
                    position: Position + Translation,
                    color: Theme.BlackColor * Opacity,
                    origin: Origin,
                    scale: Scale);
            }
        }

        /// <summary>
        /// Immediately stops animating the <see cref="Sprite"/> object.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();
            // Clears any leftover offset so a stopped animation leaves the sprite at its resting
            // position.
            Translation = Vector2.Zero;
        }
    }
}
