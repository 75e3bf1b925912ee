using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A nine-slice texture cut from a texture asset, read from it when drawn.
	/// </summary>
	public sealed class Scale9TextureAsset : Scale9TextureDrawInfo
	{
		internal Scale9TextureAsset(TextureAsset texture, Rectangle sourceRectangle, Thickness capInsets)
			: base(texture, sourceRectangle, capInsets)
		{
		}
	}
}
