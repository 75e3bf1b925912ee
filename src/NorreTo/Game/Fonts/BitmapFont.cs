using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game.Fonts
{
	/// <summary>
	/// A font whose glyphs are regions of one or more page textures.
	/// </summary>
	public sealed class BitmapFont
	{
		private readonly Dictionary<int, BitmapFontRegion> _regions;

		/// <summary>
		/// The glyph drawn for a character the font has none for: '?' if the font has it.
		/// </summary>
		private readonly BitmapFontRegion _fallbackRegion;

		/// <summary>
		/// Initializes a new instance of <see cref="BitmapFont"/>.
		/// </summary>
		/// <param name="textures">The page textures, owned by the content manager that loaded them.</param>
		/// <param name="regions">The glyphs by character value.</param>
		/// <param name="lineHeight">The distance between two lines of text.</param>
		public BitmapFont(List<Texture2D> textures, Dictionary<int, BitmapFontRegion> regions, int lineHeight)
		{
			_regions = regions;
			_regions.TryGetValue('?', out _fallbackRegion);
			LineHeight = lineHeight;
		}

		/// <summary>
		/// Gets the distance between two lines of text.
		/// </summary>
		public int LineHeight { get; }

		/// <summary>
		/// Returns the glyph of <paramref name="character"/>, the fallback glyph if the font has
		/// none for it, or <c>null</c> if it has no fallback either.
		/// </summary>
		public BitmapFontRegion GetRegion(int character)
		{
			return _regions.TryGetValue(character, out var region) ? region : _fallbackRegion;
		}
	}
}
