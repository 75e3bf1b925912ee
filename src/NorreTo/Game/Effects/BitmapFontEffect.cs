// Stand-in: the msdf font shader cannot be compiled here, so this only keeps its settings and fonts draw with SpriteBatch's default effect.
namespace NorreTo.Game.Effects
{
	/// <summary>
	/// The settings of the multi-channel signed distance field effect that a bitmap font is meant
	/// to be drawn with.
	/// </summary>
	public sealed class BitmapFontEffect
	{
		internal BitmapFontEffect(int pixelRange, Size atlasSize, float outline)
		{
			PixelRange = pixelRange;
			AtlasSize = atlasSize;
			Outline = outline;
		}

		/// <summary>
		/// Gets the distance range of the atlas, in pixels.
		/// </summary>
		public int PixelRange { get; }

		/// <summary>
		/// Gets the size of the glyph atlas the range is measured in.
		/// </summary>
		public Size AtlasSize { get; }

		/// <summary>
		/// Gets the outline width; 0 draws no outline.
		/// </summary>
		public float Outline { get; }
	}
}
