using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// Provides data about an item of a <see cref="ListView{T}"/> that was tapped.
	/// </summary>
	/// <typeparam name="T">The type of the items.</typeparam>
	public class ListViewItemTappedEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ListViewItemTappedEventArgs{T}"/>.
		/// </summary>
		/// <param name="item">The item that was tapped.</param>
		/// <param name="pointerPosition">Where the pointer was, in the coordinates of the list.</param>
		public ListViewItemTappedEventArgs(T item, Vector2 pointerPosition)
		{
			Item = item;
			PointerPosition = pointerPosition;
		}

		/// <summary>
		/// Gets the item that was tapped.
		/// </summary>
		public T Item { get; }

		/// <summary>
		/// Gets where the pointer was, in the coordinates of the list.
		/// </summary>
		public Vector2 PointerPosition { get; }
	}
}
