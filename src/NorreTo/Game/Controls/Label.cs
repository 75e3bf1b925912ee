using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A control that shows a single line of text, shrunk to fit its width.
	/// </summary>
	public class Label : Control
	{
		/// <summary>
		/// Gets or sets the font of the text.
		/// </summary>
		public FontAsset Font
		{
			get { return _font; }
			set
			{
				if (value == _font)
				{
					return;
				}

				_font = value;
				// The draw info is bound to a font, so it is made again with the current text.
				_drawInfo = value == null ? null : new TextDrawInfo(value) { Text = _text };
				InvalidateAutoSize();
			}
		}

		/// <summary>
		/// Gets or sets the text; it may be <c>null</c>.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
			{
				if (value == _text)
				{
					return;
				}

				_text = value;
				if (_drawInfo != null)
				{
					_drawInfo.Text = value;
				}

				InvalidateAutoSize();
			}
		}

		/// <summary>
		/// Gets or sets where the text sits inside the control.
		/// </summary>
		public Origin TextOrigin { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the height of the control follows the text, and
		/// so does its width when it is not set.
		/// </summary>
		public bool AutoSize { get; set; }

		/// <summary>
		/// Gets the rectangle that the text covers, in the control's coordinates.
		/// </summary>
		public Rectangle TextRenderBounds
		{
			get { return _drawInfo == null ? Rectangle.Empty : _drawInfo.GetTextBounds(RenderBounds, TextOrigin, Vector2.One); }
		}

		/// <inheritdoc/>
		public override void Measure()
		{
			base.Measure();

			if (AutoSize && _drawInfo != null)
			{
				var measure = _drawInfo.Measure;
				Size = new Size(Size.Width > 0 ? Size.Width : (int)System.MathF.Ceiling(measure.X), (int)System.MathF.Ceiling(measure.Y));
			}
		}

		/// <inheritdoc/>
		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);

			if (_drawInfo != null)
			{
				context.DrawText(_drawInfo, RenderBounds, ForegroundColor, TextOrigin);
			}
		}

		private void InvalidateAutoSize()
		{
			if (AutoSize)
			{
				InvalidateLayout();
			}
		}

		private FontAsset _font;
		private string _text;
		private TextDrawInfo _drawInfo;
	}
}
