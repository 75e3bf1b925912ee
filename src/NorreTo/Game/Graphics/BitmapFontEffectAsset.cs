// Stand-in: the msdf font shader cannot be compiled here, so nothing is loaded and fonts draw with SpriteBatch's default effect.
using NorreTo.Content;
using NorreTo.Game.Effects;

namespace NorreTo.Game.Graphics
{
	/// <summary>
	/// The bitmap font effect, from which each font gets an instance with its own settings.
	/// </summary>
	public sealed class BitmapFontEffectAsset : Asset
	{
		private bool _isLoaded;

		internal BitmapFontEffectAsset(string name)
			: base(name)
		{
		}

		/// <inheritdoc/>
		public override bool IsLoaded => _isLoaded;

		/// <inheritdoc/>
		public override void Load()
		{
			_isLoaded = true;
		}

		/// <inheritdoc/>
		public override void Unload()
		{
			_isLoaded = false;
		}

		/// <summary>
		/// Creates an instance of the effect for a font.
		/// </summary>
		/// <param name="pixelRange">The distance range of the font's atlas, in pixels.</param>
		/// <param name="atlasSize">The size of the font's atlas.</param>
		/// <param name="outline">The outline width; 0 draws no outline.</param>
		public BitmapFontEffect CreateInstance(int pixelRange, Size atlasSize, float outline)
		{
			return new BitmapFontEffect(pixelRange, atlasSize, outline);
		}
	}
}
