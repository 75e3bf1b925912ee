using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Updates and draws a collection of sprites, in the order of their
	/// <see cref="Sprite.SortOrder"/> and then the order they were added.
	/// </summary>
	/// <typeparam name="T">The type of the sprites.</typeparam>
	/// <remarks>
	/// Like <see cref="ComponentCollection"/>, it walks a snapshot of the sprites, so sprites can
	/// be added or removed while they are updated; the change shows in the next pass.
	/// </remarks>
	public class SpriteBatch<T> : IEnumerable<T> where T : Sprite
	{
		/// <summary>
		/// Initializes a new instance of <see cref="SpriteBatch{T}"/>.
		/// </summary>
		public SpriteBatch()
			: this(0)
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="SpriteBatch{T}"/>.
		/// </summary>
		/// <param name="capacity">The number of sprites the batch can initially hold.</param>
		public SpriteBatch(int capacity)
		{
			_sprites = new List<T>(capacity);
			_snapshot = new T[0];
			Visible = true;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the sprites are drawn.
		/// </summary>
		public bool Visible { get; set; }

		/// <summary>
		/// Adds a sprite at the end of the batch.
		/// </summary>
		/// <param name="sprite">The sprite to add.</param>
		public void Add(T sprite)
		{
			_sprites.Add(sprite);
			_isDirty = true;
		}

		/// <summary>
		/// Removes all sprites.
		/// </summary>
		public void Clear()
		{
			_sprites.Clear();
			_isDirty = true;
		}

		/// <summary>
		/// Takes a snapshot of the sprites, if they changed since the last one.
		/// </summary>
		public void Snapshot()
		{
			if (_isDirty)
			{
				_isDirty = false;
				_snapshot = _sprites.ToArray();
			}
		}

		/// <summary>
		/// Updates the sprites.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public void Update(GameTime gameTime)
		{
			Snapshot();
			foreach (var sprite in _snapshot)
			{
				sprite.InternalUpdate(gameTime);
			}
		}

		/// <summary>
		/// Draws the visible sprites, sorted by their current <see cref="Sprite.SortOrder"/>.
		/// </summary>
		/// <param name="context">The context to draw with.</param>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public void Draw(DrawContext context, GameTime gameTime)
		{
			if (!Visible)
			{
				return;
			}

			Snapshot();
			// The sort is stable, so sprites with the same order are drawn in the order they were added.
			foreach (var sprite in _snapshot.OrderBy(sprite => sprite.SortOrder))
			{
				if (sprite.IsVisible)
				{
					sprite.InternalDraw(context, gameTime);
				}
			}
		}

		/// <inheritdoc/>
		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)_sprites.ToArray()).GetEnumerator();
		}

		/// <inheritdoc/>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private readonly List<T> _sprites;
		private T[] _snapshot;
		private bool _isDirty;
	}
}
