using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Content;

namespace NorreTo.Game
{
	/// <summary>
	/// A texture read from an image file, or a sprite: a region of another texture asset that
	/// reads its parent's texture when drawn, so it can be made before the parent loads.
	/// </summary>
	public sealed class TextureAsset : Asset
	{
		private readonly AssetManager _assetManager;
		private readonly string _path;
		private readonly bool _premultiplyAlpha;
		private readonly TextureAsset _parent;
		private readonly Rectangle _untrimmed;
		private Texture2D _texture;

		internal TextureAsset(AssetManager assetManager, string name, string path, bool premultiplyAlpha, Texture2D texture = null)
			: base(name)
		{
			_assetManager = assetManager;
			_path = path;
			_premultiplyAlpha = premultiplyAlpha;
			_texture = texture;
		}

		private TextureAsset(TextureAsset parent, string name, Rectangle source, Rectangle untrimmed)
			: base(name)
		{
			_parent = parent;
			_untrimmed = untrimmed;
			SourceRectangle = source;
		}

		/// <summary>
		/// Gets the loaded texture, or <c>null</c> while it is not loaded.
		/// </summary>
		public Texture2D Texture2D => _parent != null ? _parent.Texture2D : _texture;

		/// <summary>
		/// Gets the region of <see cref="Texture2D"/> holding a sprite's pixels, or <c>null</c> for a whole texture.
		/// </summary>
		public Rectangle? SourceRectangle { get; }

		/// <summary>
		/// Gets the width of the image; for a sprite, its untrimmed width.
		/// </summary>
		public int Width => _parent != null ? _untrimmed.Width : _texture?.Width ?? 0;

		/// <summary>
		/// Gets the height of the image; for a sprite, its untrimmed height.
		/// </summary>
		public int Height => _parent != null ? _untrimmed.Height : _texture?.Height ?? 0;

		/// <summary>
		/// Gets the offset of the stored pixels from the untrimmed bounds; zero for a whole texture.
		/// </summary>
		internal Vector2 TrimOffset => _parent != null ? (SourceRectangle.Value.Location - _untrimmed.Location).ToVector2() : Vector2.Zero;

		/// <inheritdoc/>
		public override bool IsLoaded => Texture2D != null;

		/// <summary>
		/// Reads the image file. A sprite loads with its parent, and a texture read from a stream
		/// cannot be read again.
		/// </summary>
		public override void Load()
		{
			if (_parent == null && _texture == null && _path != null)
			{
				var path = Path.HasExtension(_path) ? _path : _path + ".png";
				using (var stream = _assetManager.OpenContentStream(path))
				{
					_texture = _premultiplyAlpha
						? Texture2D.FromStream(_assetManager.GraphicsDevice, stream, DefaultColorProcessors.PremultiplyAlpha)
						: Texture2D.FromStream(_assetManager.GraphicsDevice, stream);
				}
			}
		}

		/// <summary>
		/// Releases the texture. A sprite is released with its parent.
		/// </summary>
		public override void Unload()
		{
			if (_parent == null)
			{
				_texture?.Dispose();
				_texture = null;
			}
		}

		/// <summary>
		/// Creates a sprite from a region of this texture.
		/// </summary>
		/// <param name="name">The sprite name.</param>
		/// <param name="source">The stored (trimmed) pixels.</param>
		/// <param name="untrimmed">The full sprite bounds, in the same coordinates.</param>
		public TextureAsset CreateSprite(string name, Rectangle source, Rectangle untrimmed)
		{
			return new TextureAsset(this, name, source, untrimmed);
		}

		/// <summary>
		/// Creates the nine-slice drawing data of a region of this texture.
		/// </summary>
		/// <param name="name">The name of the region.</param>
		/// <param name="source">The region.</param>
		/// <param name="untrimmed">The full bounds of the region; a nine-slice region is not trimmed.</param>
		/// <param name="capInsets">The sizes of the corners, which must fit inside the region.</param>
		public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Rectangle source, Rectangle untrimmed, Thickness capInsets)
		{
			return new Scale9TextureDrawInfo(this, source, capInsets);
		}

		/// <summary>
		/// Creates a nine-slice texture from a region of this texture.
		/// </summary>
		/// <param name="name">The name of the region.</param>
		/// <param name="source">The region.</param>
		/// <param name="untrimmed">The full bounds of the region; a nine-slice region is not trimmed.</param>
		/// <param name="capInsets">The sizes of the corners, which must fit inside the region.</param>
		public Scale9TextureAsset CreateScale9Texture(string name, Rectangle source, Rectangle untrimmed, Thickness capInsets)
		{
			return new Scale9TextureAsset(this, source, capInsets);
		}
	}
}
