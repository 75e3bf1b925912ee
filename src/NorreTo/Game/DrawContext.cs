using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	/// <summary>
	/// Draws textures, text and shapes in the coordinates of the control or sprite being drawn,
	/// with its opacity applied to every colour.
	/// </summary>
	public sealed class DrawContext
	{
		/// <summary>
		/// Initializes a new instance of <see cref="DrawContext"/>.
		/// </summary>
		/// <param name="graphicsDevice">The device to draw on.</param>
		internal DrawContext(GraphicsDevice graphicsDevice)
		{
			_graphicsDevice = graphicsDevice;
			_spriteBatch = new SpriteBatch(graphicsDevice);
			_pixel = new Texture2D(graphicsDevice, 1, 1);
			_pixel.SetData(new[] { Color.White });
			_transformMatrix = Matrix.Identity;
			_opacity = 1.0f;
		}

		/// <summary>
		/// Gets the matrix from the current coordinates to window pixels.
		/// </summary>
		public Matrix InheritedTransformMatrix
		{
			get { return _transformMatrix; }
		}

		/// <summary>
		/// Gets the opacity applied to every colour drawn.
		/// </summary>
		public float InheritedOpacity
		{
			get { return _opacity; }
		}

		/// <summary>
		/// Gets the sprite batch, begun with the current transform.
		/// </summary>
		internal SpriteBatch SpriteBatch
		{
			get
			{
				if (!_isBegun)
				{
					var clip = _clips.Count > 0;
					if (clip)
					{
						_graphicsDevice.ScissorRectangle = _clips[_clips.Count - 1];
					}

					_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, clip ? ScissorRasterizerState : null, null, _transformMatrix);
					_isBegun = true;
				}

				return _spriteBatch;
			}
		}

		/// <summary>
		/// Gets or sets a control that the scene draws on its own, after the others.
		/// </summary>
		internal Control SkippedControl { get; set; }

		/// <summary>
		/// Starts drawing with a transform and opacity.
		/// </summary>
		/// <param name="transform">The matrix from the coordinates to draw in to window pixels.</param>
		/// <param name="opacity">The opacity applied to every colour.</param>
		public void BeginDraw(Matrix transform, float opacity)
		{
			EndDraw();
			_transformMatrix = transform;
			_opacity = opacity;
		}

		/// <summary>
		/// Finishes drawing what was drawn since <see cref="BeginDraw"/>.
		/// </summary>
		public void EndDraw()
		{
			if (_isBegun)
			{
				_spriteBatch.End();
				_isBegun = false;
			}
		}

		/// <summary>
		/// Changes the transform and opacity, finishing what was drawn with the previous ones.
		/// </summary>
		internal void SetTransform(Matrix transform, float opacity)
		{
			if (transform != _transformMatrix || !_isBegun)
			{
				BeginDraw(transform, opacity);
			}

			_opacity = opacity;
		}

		/// <summary>
		/// Clips what is drawn next to a rectangle in the current coordinates, within the current clip.
		/// </summary>
		internal void PushClip(Rectangle bounds)
		{
			EndDraw();
			var a = Vector2.Transform(new Vector2(bounds.Left, bounds.Top), _transformMatrix);
			var b = Vector2.Transform(new Vector2(bounds.Right, bounds.Bottom), _transformMatrix);
			var min = Vector2.Min(a, b);
			var max = Vector2.Max(a, b);
			var rectangle = new Rectangle((int)min.X, (int)min.Y, (int)Math.Ceiling(max.X - (int)min.X), (int)Math.Ceiling(max.Y - (int)min.Y));
			rectangle = Rectangle.Intersect(rectangle, _clips.Count > 0 ? _clips[_clips.Count - 1] : _graphicsDevice.Viewport.Bounds);
			_clips.Add(rectangle);
		}

		/// <summary>
		/// Removes the last clip.
		/// </summary>
		internal void PopClip()
		{
			EndDraw();
			_clips.RemoveAt(_clips.Count - 1);
		}

		/// <summary>
		/// Fills a rectangle.
		/// </summary>
		public void DrawRectangle(Rectangle bounds, Color color)
		{
			SpriteBatch.Draw(_pixel, bounds, color * _opacity);
		}

		/// <summary>
		/// Draws a line from a point in a direction.
		/// </summary>
		public void DrawLine(Vector2 start, Angle angle, float length, Color color, float thickness)
		{
			SpriteBatch.Draw(_pixel, start, null, color * _opacity, angle.Radians, new Vector2(0.0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0.0f);
		}

		/// <summary>
		/// Draws a line between two points.
		/// </summary>
		public void DrawLine(Vector2 start, Vector2 end, Color color, float thickness)
		{
			DrawLine(start, Angle.FromVector(end - start), Vector2.Distance(start, end), color, thickness);
		}

		/// <summary>
		/// Draws a texture with its top-left corner at a position.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Vector2 position)
		{
			DrawTexture(texture, position, Color.White, Angle.Zero, Origin.TopLeft);
		}

		/// <summary>
		/// Draws part of a texture with its top-left corner at a position.
		/// </summary>
		/// <param name="texture">The texture.</param>
		/// <param name="position">Where the top-left corner of the part is drawn.</param>
		/// <param name="sourceRectangle">The part of the texture, in its own pixels.</param>
		public void DrawTexture(TextureAsset texture, Vector2 position, Rectangle sourceRectangle)
		{
			DrawTexture(texture, position, Color.White, Angle.Zero, Origin.TopLeft, Vector2.One, FlipOptions.None, sourceRectangle);
		}

		/// <summary>
		/// Draws a texture with a point of it, given by <paramref name="origin"/>, at a position.
		/// </summary>
		/// <param name="texture">The texture.</param>
		/// <param name="destination">Where the origin point of the texture is drawn.</param>
		/// <param name="color">The tint.</param>
		/// <param name="rotation">The rotation about the origin point.</param>
		/// <param name="origin">The point of the texture placed at <paramref name="destination"/>.</param>
		/// <param name="scale">The scale about the origin point.</param>
		/// <param name="flipOptions">How the texture is mirrored.</param>
		/// <param name="sourceRectangle">The part of the texture to draw, in its own pixels, or <c>null</c> for all of it.</param>
		public void DrawTexture(TextureAsset texture, Vector2 destination, Color color, Angle rotation, Origin origin, Vector2? scale = null, FlipOptions flipOptions = FlipOptions.None, Rectangle? sourceRectangle = null)
		{
			if (texture == null)
			{
				return;
			}

			var size = sourceRectangle.HasValue ? new Vector2(sourceRectangle.Value.Width, sourceRectangle.Value.Height) : new Vector2(texture.Width, texture.Height);
			DrawTexture(texture, destination, color, rotation, new Vector2(origin.X * size.X, origin.Y * size.Y), scale ?? Vector2.One, flipOptions, sourceRectangle);
		}

		/// <summary>
		/// Draws a texture with the point <paramref name="origin"/>, in its pixels, at a position.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Vector2 position, Color color, Angle rotation, Vector2 origin, Vector2 scale, FlipOptions flipOptions = FlipOptions.None)
		{
			DrawTexture(texture, position, color, rotation, origin, scale, flipOptions, null);
		}

		/// <summary>
		/// Draws a texture of the graphics device.
		/// </summary>
		public void DrawTexture(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects)
		{
			SpriteBatch.Draw(texture, position, sourceRectangle, color * _opacity, rotation, origin, scale, effects, 0.0f);
		}

		/// <summary>
		/// Draws a texture scaled to fit inside a rectangle, keeping its shape, and placed in it by <paramref name="origin"/>.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Rectangle destination, Color color, Origin origin, Angle rotation)
		{
			if (texture == null || texture.Width == 0 || texture.Height == 0)
			{
				return;
			}

			var scale = Math.Min((float)destination.Width / texture.Width, (float)destination.Height / texture.Height);
			var position = new Vector2(destination.X + origin.X * destination.Width, destination.Y + origin.Y * destination.Height);
			DrawTexture(texture, position, color, rotation, origin, new Vector2(scale));
		}

		/// <summary>
		/// Draws a nine-slice texture over a rectangle: the corners keep their size, the edges
		/// stretch along their length and the centre fills the rest.
		/// </summary>
		public void DrawTexture(Scale9TextureAsset texture, Rectangle destination, Color color)
		{
			if (texture == null || texture.Texture2D == null)
			{
				return;
			}

			var source = texture.SourceRectangle;
			var caps = texture.CapInsets;
			// The caps shrink together when the destination is smaller than they are.
			var scaleX = Math.Min(1.0f, destination.Width / Math.Max(1.0f, caps.Horizontal));
			var scaleY = Math.Min(1.0f, destination.Height / Math.Max(1.0f, caps.Vertical));
			int[] sourceX = { source.Left, source.Left + (int)caps.Left, source.Right - (int)caps.Right, source.Right };
			int[] sourceY = { source.Top, source.Top + (int)caps.Top, source.Bottom - (int)caps.Bottom, source.Bottom };
			int[] destinationX = { destination.Left, destination.Left + (int)(caps.Left * scaleX), destination.Right - (int)(caps.Right * scaleX), destination.Right };
			int[] destinationY = { destination.Top, destination.Top + (int)(caps.Top * scaleY), destination.Bottom - (int)(caps.Bottom * scaleY), destination.Bottom };

			var spriteBatch = SpriteBatch;
			color *= _opacity;
			for (var row = 0; row < 3; row++)
			{
				for (var column = 0; column < 3; column++)
				{
					var part = new Rectangle(sourceX[column], sourceY[row], sourceX[column + 1] - sourceX[column], sourceY[row + 1] - sourceY[row]);
					var target = new Rectangle(destinationX[column], destinationY[row], destinationX[column + 1] - destinationX[column], destinationY[row + 1] - destinationY[row]);
					if (part.Width > 0 && part.Height > 0 && target.Width > 0 && target.Height > 0)
					{
						spriteBatch.Draw(texture.Texture2D, target, part, color);
					}
				}
			}
		}

		/// <summary>
		/// Draws text with a point of it, given by <paramref name="origin"/>, at a position.
		/// </summary>
		public void DrawText(TextDrawInfo textDrawInfo, Vector2 position, Color color, Origin origin, Vector2? scale = null)
		{
			textDrawInfo?.Draw(SpriteBatch, position, color * _opacity, origin, scale ?? Vector2.One);
		}

		/// <summary>
		/// Draws text inside a rectangle, placed by <paramref name="origin"/> and shrunk to fit its width.
		/// </summary>
		public void DrawText(TextDrawInfo textDrawInfo, Rectangle bounds, Color color, Origin origin, Vector2? scale = null)
		{
			textDrawInfo?.Draw(SpriteBatch, bounds, color * _opacity, origin, scale ?? Vector2.One);
		}

		/// <summary>
		/// Draws a string with the point <paramref name="origin"/>, in its pixels, at a position.
		/// </summary>
		public void DrawText(FontAsset font, string text, Vector2 position, Vector2 origin, Color color, Vector2 scale, Angle rotation)
		{
			font.DrawString(SpriteBatch, text, position, color * _opacity, rotation.Radians, origin, scale, SpriteEffects.None, 0.0f);
		}

		private void DrawTexture(TextureAsset texture, Vector2 position, Color color, Angle rotation, Vector2 origin, Vector2 scale, FlipOptions flipOptions, Rectangle? sourceRectangle)
		{
			var texture2D = texture?.Texture2D;
			if (texture2D == null)
			{
				return;
			}

			Rectangle? source = texture.SourceRectangle;
			if (sourceRectangle.HasValue)
			{
				// The part is given in the pixels of the texture asset, which may be a region of a sheet.
				var offset = source.HasValue ? source.Value.Location.ToVector2() - texture.TrimOffset : Vector2.Zero;
				source = new Rectangle(sourceRectangle.Value.X + (int)offset.X, sourceRectangle.Value.Y + (int)offset.Y, sourceRectangle.Value.Width, sourceRectangle.Value.Height);
			}
			else
			{
				origin -= texture.TrimOffset;
			}

			var effects = flipOptions == FlipOptions.FlipHorizontally ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
			SpriteBatch.Draw(texture2D, position, source, color * _opacity, rotation.Radians, origin, scale, effects, 0.0f);
		}

		private static readonly RasterizerState ScissorRasterizerState = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

		private readonly GraphicsDevice _graphicsDevice;
		private readonly SpriteBatch _spriteBatch;
		private readonly Texture2D _pixel;
		private readonly List<Rectangle> _clips = new List<Rectangle>();
		private Matrix _transformMatrix;
		private float _opacity;
		private bool _isBegun;
	}
}
