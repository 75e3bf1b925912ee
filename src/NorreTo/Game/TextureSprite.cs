using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	/// <summary>
	/// A <see cref="TextureSprite"/> displays the image of the specified <see cref="TextureAsset" />
	/// in the shape of a rectangle that is the size specified by <see cref="Sprite.Size"/>.
	/// by default, the origin of the image represents the <see cref="Sprite.Position"/> of
	/// the sprite, but that can be overridden by setting the <see cref="Sprite.Origin"/> property.
	/// </summary>
	public class TextureSprite : Sprite
	{
		private TextureAsset _texture;

		/// <summary>
		/// Initializes a new instance of <see cref="TextureSprite"/>.
		/// </summary>
		public TextureSprite()
			: this(null)
		{ }

		/// <summary>
		/// Initializes a new instance of <see cref="TextureSprite"/> using the speicified texture.
		/// </summary>
		/// <param name="texture">The texture to be rendered.</param>
		public TextureSprite(TextureAsset texture)
		{
			// The field is set directly, so TextureDrawScale and TextureDrawOrigin keep their
			// default zero values until Texture, Size or Origin is assigned.
			_texture = texture;
		}

		/// <summary>
		/// Gets or sets the loaded texture asset to be rendered.
		/// </summary>
		public TextureAsset Texture
		{
			get { return _texture; }
			set
			{
				_texture = value;
				UpdateDrawParameters();
			}
		}

		/// <summary>
		/// Gets or sets the area to be rendered when the texture is rendered.
		/// </summary>
		/// <value>The size.</value>
		/// <remarks>
		/// The Size also determines the bounds of the sprite.
		/// </remarks>
		public override Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
				UpdateDrawParameters();
			}
		}

		/// <summary>
		/// Gets or sets the origin from which to offset the texture from the <see cref="Sprite.Position"/> of
		/// the sprite.
		/// </summary>
		/// <value>The origin.</value>
		public override Origin Origin
		{
			get
			{
				return base.Origin;
			}
			set
			{
				base.Origin = value;
				UpdateDrawParameters();
			}
		}

		/// <summary>
		/// Gets the scale to represent the texture as if it is the size specified in the <see cref="Sprite.Size"/> property.
		/// </summary>
		protected Vector2 TextureDrawScale {
			get;
			private set;
		}

		/// <summary>
		/// Gets the offset of where to offset the texture from the <see cref="Sprite.Position"/> of
		/// the sprite.
		/// </summary>
		protected Vector2 TextureDrawOrigin {
			get;
			private set;
		}

		/// <summary>
		/// Updates the drawing parameters related to position and size.
		/// </summary>
		private void UpdateDrawParameters() {
			// This runs from every setter that affects size or placement. With no texture, the
			// previous values are left unchanged.
			var texture = this.Texture;
			if (texture != null) {
				// Each axis takes its own ratio, so the texture fills Size. Example: a 100x50
				// texture in Size 200x200 gives (2, 4) and is drawn 200x200.
				TextureDrawScale = new Vector2(
					(float)this.Size.Width / (float)texture.Width, (float)this.Size.Height / (float)texture.Height
				);
				// The origin is in unscaled texture pixels because SpriteBatch applies the origin
				// before scaling.
				TextureDrawOrigin = new Vector2(
					this.Origin.X * texture.Width,
					this.Origin.Y * texture.Height
				);
			}
		}

		/// <inheritdoc/>
		protected override void Draw(DrawContext context, GameTime gameTime)
		{
			if (this.IsVisible && this.Texture != null) {
				context.DrawTexture(this.Texture, this.Position + Translation, Color * Opacity, Rotation, TextureDrawOrigin, Scale * TextureDrawScale, FlipOptions.None);
			}
		}
	}
}
