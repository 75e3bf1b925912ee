using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	/// <summary>
	/// Keeps track of context around text drawing.
	/// </summary>
	public sealed class TextDrawInfo
	{
		/// <summary>
		/// Create a new instance of <see cref="TextDrawInfo"/> using the specified <paramref name="font"/>.
		/// </summary>
		/// <param name="font">The font to use.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="font"/> is null.</exception>
		public TextDrawInfo(FontAsset font)
		{
			// The font is fixed for the instance's lifetime and every later measurement uses it,
			// so a null font is rejected here rather than on the first Text set.
			if (font == null)
			{
				throw new ArgumentNullException(nameof(font));
			}

			_font = font;
		}

		/// <summary>
		/// Gets the font to be drawn with.
		/// </summary>
		public FontAsset Font
		{
			get { return _font; }
		}

		/// <summary>
		/// Gets or sets the text to be drawn.
		/// </summary>
		public string Text
		{
			get
			{
				// The reference is read once. The setter swaps in a new TextMeasureInfo instead of
				// mutating one, so text and measure read from one instance always belong together.
				var info = _renderInfo;
				return info?.Text;
			}
			set
			{
				var info = _renderInfo;
				// Unchanged text is not measured again. Setting null before any text leaves the
				// shared None instance in place.
				if (info != null)
				{
					if (value == info.Text)
					{
						return; // nothing changed
					}
				}

				// Null or empty text gets zero size without calling the font.
				var measure = (value is null || value.Length == 0) ? Vector2.Zero : _font.MeasureString(value);

				_renderInfo = new TextMeasureInfo(_font, value, measure);
			}
		}

		/// <summary>
		/// Gets the measured size of the text using the configured font.
		/// </summary>
		public Vector2 Measure
		{
			get
			{
				var info = _renderInfo;
				return info?.Measure ?? Vector2.Zero;
			}
		}

		/// <summary>
		/// Draws the text to <paramref name="spriteBatch"/>.
		/// </summary>
		/// <param name="spriteBatch"></param>
		/// <param name="position"></param>
		/// <param name="color"></param>
		/// <param name="textOrigin"></param>
		/// <param name="scale"></param>
		/// <param name="rotationInRadians"></param>
		internal void Draw(SpriteBatch spriteBatch, Vector2 position, Color color, Origin textOrigin, Vector2 scale, float rotationInRadians = 0.0f)
		{
			if (spriteBatch is null)
			{
				return;
			}

			var info = _renderInfo;
			if (info is null || info.Font is null || info.Text is null || info.Text.Length == 0)
			{
				return; // nothing to display
			}

			// The origin is a fraction of the scaled text size, subtracted from position. Example:
			// text 100x20 at scale 1 with origin (0.5, 0.5) starts drawing at position minus (50,
			// 10), which centres the text on position.
			var offset = new Vector2(position.X - textOrigin.X * (scale.X * info.Measure.X),
									position.Y - textOrigin.Y * (scale.Y * info.Measure.Y));

			// The origin passed to DrawString stays zero because the offset already includes it.
			// Rotation therefore pivots on the text's top-left corner, not on the origin point.
			info.Font.DrawString(spriteBatch, info.Text, offset, color, rotationInRadians, Vector2.Zero, scale, SpriteEffects.None, 0f);

		}


		/// <summary>
		/// Draws the text within <paramref name="bounds"/>.
		/// </summary>
		/// <param name="spriteBatch"></param>
		/// <param name="bounds"></param>
		/// <param name="color"></param>
		/// <param name="textOrigin"></param>
		/// <param name="scale"></param>
		internal void Draw(SpriteBatch spriteBatch, Rectangle bounds, Color color, Origin textOrigin, Vector2 scale)
		{
			if (spriteBatch is null)
			{
				return;
			}

			var info = _renderInfo;
			if (info is null || info.Font is null || info.Text is null || info.Text.Length == 0)
			{
				return; // nothing to display
			}

			// Adjust scale to fit text within bounds horizontally.
			// This doesn't handle multi-line text yet.
			if (info.Measure.X * scale.X > bounds.Width)
			{
				scale *= bounds.Width / (info.Measure.X * scale.X);
			}

			// The origin spreads the space left over in the bounds: 0 aligns left or top, 1 aligns
			// right or bottom. Example: bounds 200 wide at X 10 with text 100 wide and origin X
			// 0.5 gives 10 + 0.5 × 100 = 60.
			var offset = new Vector2(bounds.X + textOrigin.X * (bounds.Width - scale.X * info.Measure.X),
									bounds.Y + textOrigin.Y * (bounds.Height - scale.Y * info.Measure.Y));

			info.Font.DrawString(spriteBatch, info.Text, offset, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

		}


		/// <summary>
		/// Draws the text within <paramref name="bounds"/>.
		/// </summary>
		/// <param name="spriteBatch"></param>
		/// <param name="bounds"></param>
		/// <param name="attributes"></param>
		/// <param name="textOrigin"></param>
		/// <param name="opacity"></param>
		/// <param name="scale"></param>
		internal void Draw(SpriteBatch spriteBatch, Rectangle bounds, TextDrawAttributes attributes, float opacity, Origin textOrigin, Vector2 scale)
		{
			if (spriteBatch is null)
			{
				return;
			}

			var info = _renderInfo;
			if (info is null || info.Font is null || info.Text is null || info.Text.Length == 0)
			{
				return; // nothing to display
			}

			// Adjust scale to fit text within bounds horizontally.
			// This doesn't handle multi-line text yet.
			if (info.Measure.X * scale.X > bounds.Width)
			{
				scale *= bounds.Width / (info.Measure.X * scale.X);
			}

			var offset = new Vector2(bounds.X + textOrigin.X * (bounds.Width - scale.X * info.Measure.X),
									bounds.Y + textOrigin.Y * (bounds.Height - scale.Y * info.Measure.Y));

			info.Font.DrawString(spriteBatch, info.Text, offset, attributes, opacity, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

		}


		/// <summary>
		/// Returns the scaled bounding rectangle of the text that will be dawn using the settings specified in the parameters.
		/// </summary>
		/// <param name="bounds"></param>
		/// <param name="textOrigin"></param>
		/// <param name="scale"></param>
		/// <returns></returns>
		internal Rectangle GetTextBounds(Rectangle bounds, Origin textOrigin, Vector2 scale)
		{
			var info = _renderInfo;
			if (info is null || info.Font is null || info.Text is null || info.Text.Length == 0)
			{
				return Rectangle.Empty; // nothing to display
			}

			// Adjust scale to fit text within bounds horizontally.
			// This doesn't handle multi-line text yet.
			if (info.Measure.X * scale.X > bounds.Width)
			{
				scale *= bounds.Width / (info.Measure.X * scale.X);
			}

			var size = new Vector2(scale.X * info.Measure.X, scale.Y * info.Measure.Y);

			var offset = new Vector2(bounds.X + textOrigin.X * (bounds.Width - size.X), bounds.Y + textOrigin.Y * (bounds.Height - size.Y));

			// Casts truncate toward zero, so fractional positions and sizes round down for
			// non-negative values.
			return new Rectangle((int)offset.X, (int)offset.Y, (int)size.X, (int)size.Y);
		}


		/// <summary>
		/// The private class that encapsulates all of the values that are computed during text measurement and also
		/// used later when the text is drawn.
		/// </summary>
		private sealed class TextMeasureInfo
		{
			/// <summary>
			/// A static empty instance of the <see cref="TextMeasureInfo"/>.
			/// </summary>
			public static readonly TextMeasureInfo None = new TextMeasureInfo(null, null, Vector2.Zero);

			/// <summary>
			/// Initializes a new instance of <see cref="TextMeasureInfo"/>.
			/// </summary>
			/// <param name="font">The font that the text will be drawn with.</param>
			/// <param name="text">The text to be drawn.</param>
			/// <param name="measure">The measured size of the text.</param>
			public TextMeasureInfo(FontAsset font, string text, Vector2 measure)
			{
				_font = font;
				_text = text;
				_measure = measure;
			}

			/// <summary>
			/// Gets the font that the text will be drawn with.
			/// </summary>
			public FontAsset Font
			{
				get { return _font; }
			}

			/// <summary>
			/// Gets the text to be drawn.
			/// </summary>
			public string Text
			{
				get { return _text; }
			}

			/// <summary>
			/// Gets the measured size of the text.
			/// </summary>
			public Vector2 Measure
			{
				get { return _measure; }
			}

			private FontAsset _font;
			private string _text;
			private Vector2 _measure;
		}

		private FontAsset _font;
		/// <summary>
		/// Starts as None, whose font and text are null, so Draw returns early and Measure is zero
		/// until Text is first set.
		/// </summary>
		private TextMeasureInfo _renderInfo = TextMeasureInfo.None;

	}
}
