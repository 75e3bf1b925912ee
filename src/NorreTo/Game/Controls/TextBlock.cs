using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A control that shows text wrapped at its width into as many lines as it needs.
	/// </summary>
	/// <remarks>
	/// A height of zero or less, or the height the text block worked out itself, is taken from
	/// the text when it is measured; any other height is kept and the text sits inside it by
	/// <see cref="TextOrigin"/>.
	/// </remarks>
	public class TextBlock : Control
	{
		/// <summary>
		/// Gets or sets the font of the text.
		/// </summary>
		public FontAsset Font
		{
			get { return _font; }
			set
			{
				_font = value;
				InvalidateLayout();
			}
		}

		/// <summary>
		/// Gets or sets the text; a line feed starts a new line.
		/// </summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value;
				InvalidateLayout();
			}
		}

		/// <summary>
		/// Gets or sets where the text sits inside the control; X aligns each line.
		/// </summary>
		public Origin TextOrigin { get; set; }

		/// <summary>
		/// Breaks the text into lines for the width, and sets the height from them when it is automatic.
		/// </summary>
		public override void Measure()
		{
			base.Measure();

			_lines.Clear();
			_textHeight = 0;
			if (_font != null && !string.IsNullOrEmpty(_text))
			{
				foreach (var paragraph in _text.Replace("\r", string.Empty).Split('\n'))
				{
					WrapParagraph(paragraph);
				}

				foreach (var line in _lines)
				{
					_textHeight += line.Measure.Y;
				}
			}

			var height = (int)MathF.Ceiling(_textHeight);
			if (Size.Height <= 0 || Size.Height == _measuredHeight)
			{
				_measuredHeight = height;
				Size = new Size(Size.Width, height);
			}
		}

		/// <inheritdoc/>
		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);

			var lineOrigin = new Origin(TextOrigin.X, 0.0f);
			var position = new Vector2(TextOrigin.X * Size.Width, TextOrigin.Y * (Size.Height - _textHeight));
			foreach (var line in _lines)
			{
				context.DrawText(line, position, ForegroundColor, lineOrigin);
				position.Y += line.Measure.Y;
			}
		}

		/// <summary>
		/// Adds the lines of one paragraph, putting as many words on each as the width holds.
		/// </summary>
		private void WrapParagraph(string paragraph)
		{
			var line = new StringBuilder();
			foreach (var word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			{
				var length = line.Length;
				if (length > 0)
				{
					line.Append(' ');
				}

				line.Append(word);
				// A word wider than the whole line stays on a line of its own.
				if (length > 0 && _font.MeasureString(line).X > Size.Width)
				{
					line.Length = length;
					AddLine(line.ToString());
					line.Clear().Append(word);
				}
			}

			// An empty paragraph keeps the height of a line.
			AddLine(line.Length > 0 ? line.ToString() : " ");
		}

		private void AddLine(string text)
		{
			_lines.Add(new TextDrawInfo(_font) { Text = text });
		}

		private readonly List<TextDrawInfo> _lines = new List<TextDrawInfo>();
		private FontAsset _font;
		private string _text;
		private float _textHeight;
		private int _measuredHeight = -1;
	}
}
