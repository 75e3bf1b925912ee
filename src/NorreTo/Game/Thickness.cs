using System;

using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Represents the size to inset the bounds in the four directions.
	/// </summary>
	public struct Thickness
	{
		/// <summary>
		/// A thickness of 0 in all directions.
		/// </summary>
		public static readonly Thickness None = new Thickness(0.0f);

		/// <summary>
		/// Initializes a new instance of <see cref="Thickness"/>.
		/// </summary>
		/// <param name="all">The size to use in all directions.</param>
		public Thickness(float all)
			: this(all, all, all, all)
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="Thickness"/>.
		/// </summary>
		/// <param name="leftAndRight">The width of <see cref="Left"/> and <see cref="Right"/>.</param>
		/// <param name="topAndBottom">The width of <see cref="Top"/> and <see cref="Bottom"/>.</param>
		public Thickness(float leftAndRight, float topAndBottom)
			: this(leftAndRight, topAndBottom, leftAndRight, topAndBottom)
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="Thickness"/>.
		/// </summary>
		/// <param name="left">The size to inset the left side.</param>
		/// <param name="top">The size to inset the top.</param>
		/// <param name="right">The size to inset the right side.</param>
		/// <param name="bottom">The size to inset the bottom side.</param>
		public Thickness(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		/// <summary>
		/// Gets the size to inset the left side.
		/// </summary>
		public readonly float Left;

		/// <summary>
		/// Gets the size to inset the top.
		/// </summary>
		public readonly float Top;

		/// <summary>
		/// Gets the size to inset the right side.
		/// </summary>
		public readonly float Right;

		/// <summary>
		/// Gets the size to inset the bottom side.
		/// </summary>
		public readonly float Bottom;

		/// <summary>
		/// Gets the total thickness to inset horizontally.
		/// </summary>
		public float Horizontal
		{
			get { return Left + Right; }
		}

		/// <summary>
		/// Gets the total thickness to inset vertically.
		/// </summary>
		public float Vertical
		{
			get { return Top + Bottom; }
		}

		/// <summary>
		/// Gets a value indicating if the thickness is zero in all directions. 
		/// </summary>
		public bool IsZero
		{
			// Exact float comparison, so even a tiny nonzero inset is not zero.
			get { return Left == 0 && Top == 0 && Right == 0 && Bottom == 0; }
		}

		/// <summary>
		/// Returns a <see cref="Rectangle"/> that represents the size of <paramref name="size"/> with its top-left corner
		/// offset by the specified <paramref name="padding"/>.
		/// </summary>
		/// <param name="size">The size of the rectangle.</param>
		/// <param name="padding">The amount to offset the bounds.</param>
		/// <returns></returns>
		public static Rectangle MakeBoundsWithPadding(Size size, Thickness padding)
		{
			// The rectangle starts at the left and top insets and shrinks by both sides. Example:
			// size 100x40 with Thickness(10, 5) gives (10, 5, 80, 30). Padding wider than the size
			// yields a negative width, and the casts truncate toward zero.
			return new Rectangle(
				(int)padding.Left,
				(int)padding.Top,
				(int)(size.Width - padding.Horizontal),
				(int)(size.Height - padding.Vertical)
			);
		}

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="Thickness"/>.
		/// </summary>
		/// <param name="obj">The <see cref="object"/> models to compare with the current <see cref="Thickness"/></param>
		/// <returns><c>true</c> if the specified object is equal to the current model; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			// The type test comes first, so any non-Thickness object, including null, compares
			// unequal instead of failing the cast.
			return obj is Thickness && this == (Thickness)obj;
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="Thickness"/> object.
		/// </summary>
		/// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
		public override int GetHashCode()
		{
			// Combines the same four fields that == compares, so equal values hash alike.
			return HashCode.Combine(Left, Top, Right, Bottom);
		}

		/// <summary>
		/// Determines whether two specifications of <see cref="Thickness"/> are equal.
		/// </summary>
		/// <param name="a">The first model to compare.</param>
		/// <param name="b">The second model to compare.</param>
		/// <returns></returns>
		public static bool operator ==(Thickness a, Thickness b)
		{
			// Each side is compared as an exact float. A NaN in any field makes the value unequal
			// even to itself.
			return a.Left == b.Left && 
				   a.Top == b.Top &&
				   a.Right == b.Right &&
				   a.Bottom == b.Bottom;
		}

		/// <summary>
		/// Determines whether two specifications of <see cref="Thickness"/> are not equal.
		/// </summary>
		/// <param name="a">The first model to compare.</param>
		/// <param name="b">The second model to compare.</param>
		/// <returns></returns>
		public static bool operator !=(Thickness a, Thickness b)
		{
			// Written as the exact negation of ==, so for any pair exactly one of the two
			// operators is true.
			return a.Left != b.Left ||
				   a.Top != b.Top ||
				   a.Right != b.Right ||
				   a.Bottom != b.Bottom;
		}

		/// <summary>
		/// Returns the four inset sizes formatted with the invariant culture.
		/// </summary>
		/// <returns>A <see cref="String"/> in the form (left,top,right,bottom).</returns>
		public override string ToString()
		{
			// Invariant culture keeps the decimal separator a dot on any device locale, e.g.
			// (1.5,0,1.5,0).
			return FormattableString.Invariant($"({Left},{Top},{Right},{Bottom})");
		}
	}
}
