using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A <see cref="TextSprite"/> displays a single line of a specified string of text
	/// using the specified <see cref="FontAsset"/>.
	/// </summary>
	public class TextSprite : Sprite
	{
		private FontAsset _font;
		private String _text;

		/// <summary>
		/// Initializes a new instance of <see cref="TextSprite"/> using the
		/// the specified <paramref name="font"/>.
		/// </summary>
		/// <param name="font">The <see cref="FontAsset"/> to display the text with.</param>
		public TextSprite(FontAsset font)
		{
			if (font == null)
			{
				throw new ArgumentNullException(nameof(font));
			}

			_font = font;
		}

		/// <summary>
		/// Gets or sets the text to be displayed by the <see cref="TextSprite"/>.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				// Size follows the text on every assignment, truncated to whole pixels.
				var measure = _font.MeasureString(_text);
				this.Size = new Size((int)measure.X, (int)measure.Y);
			}
		}

		/// <inheritdoc/>
		protected override void Draw(DrawContext context, GameTime gameTime)
		{
			var text = _text;
			if (text != null) {
				// The origin is a fraction of Size turned into pixels. Example: Size 80x20 with
				// origin (0.5, 1) gives offset (40, 20), anchoring the bottom centre at Position.
				var offset = new Vector2(this.Size.Width * this.Origin.X, this.Size.Height * this.Origin.Y);
				context.DrawText(_font, text, Position, offset, Color, Scale, Angle.Zero);
			}
		}
	}
}
