using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NorreTo.Game
{
	/// <summary>
	/// Keeps track of the active touch locations of the user.
	/// </summary>
	public sealed class TouchPoints
	{
		/// <summary>
		/// Show the <see cref="TouchPoints"/> on the screen using an custom texture.
		/// </summary>
		/// <exception cref="ArgumentNullException">Throw if <paramref name="touchPointTexture"/> is null.</exception>
		public void Show(TextureAsset touchPointTexture)
		{
			Show(touchPointTexture, Color.White);
		}

		/// <summary>
		/// Show the <see cref="TouchPoints"/> on the screen using an custom texture and tinted with the specified color.
		/// </summary>
		public void Show(TextureAsset touchPointTexture, Color color)
		{
			if (touchPointTexture == null)
			{
				throw new ArgumentNullException(nameof(touchPointTexture));
			}

			var texture = touchPointTexture.Texture2D;
			// An asset without a loaded Texture2D turns the markers off instead of throwing. The
			// earlier texture field is kept but not drawn.
			if (texture is object)
			{
				_touchPointsEnabled = true;
				_touchPointTexture = texture;
				_touchPointSourceRectangle = touchPointTexture.SourceRectangle;

				if (touchPointTexture.SourceRectangle.HasValue) {
					// The origin is the centre of the drawn region, so each marker is centred on
					// its touch position. Example: a 64x64 source rectangle gives origin (32, 32).
					_touchPointTextureOrigin = new Vector2(touchPointTexture.SourceRectangle.Value.Width * 0.5f, touchPointTexture.SourceRectangle.Value.Height * 0.5f);
				}
				else {
					_touchPointTextureOrigin = new Vector2(texture.Width * 0.5f, texture.Height * 0.5f);
				}

				_touchPointColor = color;
			}
			else
			{
				_touchPointsEnabled = false;
			}
		}

		/// <summary>
		/// Hides the custom <see cref="TouchPoints"/>.
		/// </summary>
		public void Hide()
		{
			_touchPointsEnabled = false;
			_touchPointTexture = null;
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="TouchPoints"/> have been enabled by calling
		/// <see cref="Show(TextureAsset)"/>
		/// </summary>
		internal bool Enabled
		{
			get { return _touchPointsEnabled; }
		}

		/// <summary>
		/// Gets the number of touch points being tracked.
		/// </summary>
		internal int Count
		{
			get { return _touchPoints.Count; }
		}

		/// <summary>
		/// Gets or sets the touch point at the specified key.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		internal TouchPoint this[int key]
		{
			get
			{
				// The getter throws KeyNotFoundException for an untracked key. The setter adds or
				// replaces.
				return _touchPoints[key];
			}
			set
			{
				_touchPoints[key] = value;
			}
		}

		/// <summary>
		/// Gets the touch points at the specified key.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		internal bool TryGetValue(int key, out TouchPoint value)
		{
			return _touchPoints.TryGetValue(key, out value);
		}

		/// <summary>
		/// Removes the touch point at the specified key.
		/// </summary>
		/// <param name="key"></param>
		internal void Remove(int key)
		{
			// The point stays in the dictionary while it fades, and Update removes it once it
			// reports IsDead. An unknown key is ignored.
			if (_touchPoints.TryGetValue(key, out var point)) {
				// start a fade out animation before removing the touch point.
				point.FadeOut();
			}
		}

		/// <summary>
		/// Updates the touch points.
		/// </summary>
		/// <param name="gameTime"></param>
		internal void Update(GameTime gameTime)
		{
			// While hidden, points are neither animated nor removed, so fading points wait until
			// the markers are shown again.
			if (_touchPointsEnabled && _touchPoints.Count > 0)
			{
				// Dead keys are collected first and removed after the loop, because changing a
				// Dictionary while enumerating it throws.
				_deadTouchPointKeys.Clear();

				foreach (var p in _touchPoints)
				{
					var point = p.Value;
					if (point.IsDead) {
						// remember this point for removal
						_deadTouchPointKeys.Add(p.Key);
					}
					else if (point is object) {
						point.Update(gameTime);
					}
				}

				// remove dead points
				foreach (var key in _deadTouchPointKeys)
				{
					_touchPoints.Remove(key);
				}
			}
		}

		/// <summary>
		/// Draws the touch points.
		/// </summary>
		/// <param name="spriteBatch"></param>
		internal void Draw(SpriteBatch spriteBatch, Vector2 scale)
		{
			if (_touchPointsEnabled)
			{
				foreach (var point in _touchPoints.Values)
				{
					if (point is object)
					{
						// The caller's scale is multiplied by each point's animated scale.
						spriteBatch.Draw(_touchPointTexture,
										 point.Position,
										 _touchPointSourceRectangle, 
										 _touchPointColor,
										 0f,
										 _touchPointTextureOrigin,
										 scale * point.Scale,
										 SpriteEffects.None,
										 0f
										);
					}
				}
			}
		}

		private bool _touchPointsEnabled;
		private readonly Dictionary<int, TouchPoint> _touchPoints = new Dictionary<int, TouchPoint>();
		private Microsoft.Xna.Framework.Graphics.Texture2D _touchPointTexture;
		private Vector2 _touchPointTextureOrigin;
		private Microsoft.Xna.Framework.Rectangle? _touchPointSourceRectangle;
		private Color _touchPointColor;

		/// <summary>
		/// A list of touch point ids that are dead.
		/// </summary>
		private readonly List<int> _deadTouchPointKeys = new List<int>();
	}
}
