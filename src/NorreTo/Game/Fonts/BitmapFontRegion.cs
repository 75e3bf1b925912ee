using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game.Fonts
{
    /// <summary>
    /// Stores properties of a bitmapped font's character and its place inside a texture.
    /// </summary>
    public sealed class BitmapFontRegion
    {
        /// <summary>
        /// The texture containing the character.
        /// </summary>
        public readonly Texture2D Texture;

        /// <summary>
        /// The bounding rectangle for the character's texture source.
        /// </summary>
        public readonly Rectangle SourceRectangle;

        /// <summary>
        /// The character value represented by this font region.
        /// </summary>
        public readonly int Character;

        /// <summary>
        /// The horizontal offset to apply to the character's destination rectangle.
        /// </summary>
        public readonly int XOffset;

        /// <summary>
        /// The vertical offset to apply to the character's destination rectangle.
        /// </summary>
        public readonly int YOffset;

        /// <summary>
        /// The amount of horizontal space to advance after drawing the character.
        /// </summary>
        public readonly int XAdvance;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapFontRegion"/> class.
        /// </summary>
        /// <param name="texture">The texture containing the character.</param>
        /// <param name="sourceRectangle">The bounding rectangle for the character's texture source.</param>
        /// <param name="character">The character controlled by this font region.</param>
        /// <param name="xOffset">The horizontal offset to apply to the character's destination rectangle.</param>
        /// <param name="yOffset">The vertical offset to apply to the character's destination rectangle.</param>
        /// <param name="xAdvance">The amount of horizontal space to advance after drawing the character.</param>
        public BitmapFontRegion(Texture2D texture, Rectangle sourceRectangle, int character, int xOffset, int yOffset, int xAdvance)
        {
            // Regions built by the reader share one Texture2D per font page, so several regions
            // can hold the same texture.
            Texture = texture;
            SourceRectangle = sourceRectangle;
            // An int rather than a char, so values outside the 16-bit range fit.
            Character = character;
            XOffset = xOffset;
            YOffset = yOffset;
            XAdvance = xAdvance;
        }

        /// <summary>
        /// Gets the width of the character.
        /// </summary>
        public int Width => SourceRectangle.Width;

        /// <summary>
        /// Gets the height of the character.
        /// </summary>
        public int Height => SourceRectangle.Height;
    }
}
