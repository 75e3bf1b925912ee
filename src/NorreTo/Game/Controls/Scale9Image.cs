using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A control that stretches a nine-slice texture over its size, tinted with <see cref="Control.ForegroundColor"/>.
	/// </summary>
	public class Scale9Image : Control
	{
		/// <summary>
		/// Gets or sets the texture.
		/// </summary>
		public Scale9TextureAsset Source { get; set; }

		/// <inheritdoc/>
		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);
			context.DrawTexture(Source, RenderBounds, ForegroundColor);
		}
	}
}
