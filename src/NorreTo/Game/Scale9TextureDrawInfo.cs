using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	/// <summary>
	/// A region of a texture drawn as nine slices: the corners keep their size, the edges stretch
	/// along their length and the centre stretches both ways.
	/// </summary>
	public class Scale9TextureDrawInfo
	{
		private readonly TextureAsset _texture;

		internal Scale9TextureDrawInfo(TextureAsset texture, Rectangle sourceRectangle, Thickness capInsets)
		{
			_texture = texture;
			SourceRectangle = sourceRectangle;
			CapInsets = capInsets;
		}

		/// <summary>
		/// Gets the texture the region is cut from, or <c>null</c> while it is not loaded.
		/// </summary>
		internal Texture2D Texture2D => _texture.Texture2D;

		/// <summary>
		/// Gets the region of the texture.
		/// </summary>
		internal Rectangle SourceRectangle { get; }

		/// <summary>
		/// Gets the sizes of the corners, measured inward from each edge of the region.
		/// </summary>
		internal Thickness CapInsets { get; }
	}
}
