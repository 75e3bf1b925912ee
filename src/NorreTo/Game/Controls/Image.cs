using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A control that shows a texture, tinted with <see cref="Control.ForegroundColor"/>.
	/// </summary>
	public class Image : Control
	{
		/// <summary>
		/// Gets or sets the texture.
		/// </summary>
		public TextureAsset Source { get; set; }

		/// <summary>
		/// Gets or sets where the picture sits inside the control when it does not fill it.
		/// </summary>
		public Origin ImageOrigin { get; set; }

		/// <summary>
		/// Gets or sets how the picture fits the size of the control.
		/// </summary>
		public ImageStretch ImageStretch { get; set; }

		/// <summary>
		/// Gets or sets the action invoked when the image is touched, if it is hit-test visible.
		/// </summary>
		public Action PressedAction { get; set; }

		/// <inheritdoc/>
		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			if (PressedAction != null && e.State == PointerEventState.Began)
			{
				PressedAction();
				return true;
			}

			return base.HandlePointerEvent(e);
		}

		/// <inheritdoc/>
		public override void Measure()
		{
			base.Measure();

			// An image that is given no size takes the size of its picture.
			if (Size == default(Size) && Source != null)
			{
				Size = new Size(Source.Width, Source.Height);
			}
		}

		/// <inheritdoc/>
		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);

			var source = Source;
			if (source == null || source.Width == 0 || source.Height == 0)
			{
				return;
			}

			if (ImageStretch == ImageStretch.Fill)
			{
				var scale = new Vector2((float)Size.Width / source.Width, (float)Size.Height / source.Height);
				context.DrawTexture(source, Vector2.Zero, ForegroundColor, Angle.Zero, Origin.TopLeft, scale);
			}
			else
			{
				context.DrawTexture(source, RenderBounds, ForegroundColor, ImageOrigin, Angle.Zero);
			}
		}
	}
}
