using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Game.Effects;
using NorreTo.Game.Fonts;

namespace NorreTo.Game
{
	/// <summary>
	/// A <see cref="BitmapFont"/> drawn at a scale. The scales made from a loaded font share its
	/// glyph data and read it when used, so they can be made before the font loads.
	/// </summary>
	public sealed class BitmapFontAsset : FontAsset
	{
		private readonly AssetManager _assetManager;
		private readonly BitmapFontAsset _parent;
		private readonly float _scale;

		/// <summary>
		/// The effect the glyphs are meant to be drawn with. The msdf shader cannot be built here,
		/// so the glyphs draw with the sprite batch's own effect.
		/// </summary>
		private readonly BitmapFontEffect _effect;

		private BitmapFont _font;

		internal BitmapFontAsset(AssetManager assetManager, string name, BitmapFontEffect effect)
			: base(name)
		{
			_assetManager = assetManager;
			_effect = effect;
			_scale = 1f;
		}

		private BitmapFontAsset(BitmapFontAsset parent, string name, float scale, BitmapFontEffect effect)
			: base(name)
		{
			_parent = parent;
			_scale = scale;
			_effect = effect;
		}

		private BitmapFont Font => _parent != null ? _parent.Font : _font;

		/// <inheritdoc/>
		public override bool IsLoaded => Font != null;

		/// <summary>
		/// Loads the font through the content manager. A scale loads with the font it was made from.
		/// </summary>
		public override void Load()
		{
			if (_parent == null && _font == null)
			{
				_font = _assetManager.ContentManager.Load<BitmapFont>(Name);
			}
		}

		/// <summary>
		/// Lets go of the font; the content manager that loaded it releases its pages.
		/// </summary>
		public override void Unload()
		{
			_font = null;
		}

		/// <summary>
		/// Creates a font that draws this one's glyphs <paramref name="scale"/> times as large, with the same effect.
		/// </summary>
		public BitmapFontAsset CreateScale(string name, float scale)
		{
			return CreateScale(name, scale, _effect);
		}

		/// <summary>
		/// Creates a font that draws this one's glyphs <paramref name="scale"/> times as large, with <paramref name="effect"/>.
		/// </summary>
		public BitmapFontAsset CreateScale(string name, float scale, BitmapFontEffect effect)
		{
			return new BitmapFontAsset(_parent ?? this, name, _scale * scale, effect);
		}

		/// <inheritdoc/>
		public override Vector2 MeasureString(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Vector2.Zero;
			}

			var font = Font;
			float x = 0f, width = 0f;
			var lineCount = 1;
			for (var i = 0; i < text.Length; ++i)
			{
				if (text[i] == '\n')
				{
					width = MathHelper.Max(width, x);
					x = 0f;
					++lineCount;
					continue;
				}

				var region = GetRegion(font, text, ref i);
				if (region != null)
				{
					x += region.XAdvance;
				}
			}

			return new Vector2(MathHelper.Max(width, x), lineCount * font.LineHeight) * _scale;
		}

		/// <inheritdoc/>
		public override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}

			// Each glyph is drawn at the text's position, with the text origin moved back by the
			// glyph's place on the line, so rotation and scale turn the line as one piece.
			var font = Font;
			var textOrigin = origin / _scale;
			var glyphScale = scale * _scale;
			var pen = Vector2.Zero;
			for (var i = 0; i < text.Length; ++i)
			{
				if (text[i] == '\n')
				{
					pen = new Vector2(0f, pen.Y + font.LineHeight);
					continue;
				}

				var region = GetRegion(font, text, ref i);
				if (region == null)
				{
					continue;
				}

				if (region.Width > 0 && region.Height > 0)
				{
					var glyphOrigin = textOrigin - pen - new Vector2(region.XOffset, region.YOffset);
					spriteBatch.Draw(region.Texture, position, region.SourceRectangle, color, rotation, glyphOrigin, glyphScale, effects, layerDepth);
				}

				pen.X += region.XAdvance;
			}
		}

		/// <summary>
		/// Returns the glyph of the character at <paramref name="index"/>, reading a surrogate
		/// pair as one character and moving <paramref name="index"/> to its second half.
		/// </summary>
		private static BitmapFontRegion GetRegion(BitmapFont font, string text, ref int index)
		{
			int character = text[index];
			if (char.IsHighSurrogate(text[index]) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
			{
				character = char.ConvertToUtf32(text[index], text[index + 1]);
				++index;
			}

			return font.GetRegion(character);
		}
	}
}
