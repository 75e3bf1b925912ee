using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Represents a width and a height in whole pixels. A value of -1 asks the layout to fill or
	/// size that dimension.
	/// </summary>
	public struct Size : IEquatable<Size>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Size"/> with the same width and height.
		/// </summary>
		/// <param name="widthAndHeight">The width and the height.</param>
		public Size(int widthAndHeight)
			: this(widthAndHeight, widthAndHeight)
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="Size"/>.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		public Size(int width, int height)
		{
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Gets the width.
		/// </summary>
		public readonly int Width;

		/// <summary>
		/// Gets the height.
		/// </summary>
		public readonly int Height;

		/// <inheritdoc/>
		public bool Equals(Size other)
		{
			return Width == other.Width && Height == other.Height;
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			return obj is Size && Equals((Size)obj);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			return HashCode.Combine(Width, Height);
		}

		/// <summary>
		/// Determines whether two sizes are equal.
		/// </summary>
		public static bool operator ==(Size a, Size b)
		{
			return a.Equals(b);
		}

		/// <summary>
		/// Determines whether two sizes are not equal.
		/// </summary>
		public static bool operator !=(Size a, Size b)
		{
			return !a.Equals(b);
		}

		/// <summary>
		/// Converts the size of a rectangle, such as <see cref="Rectangle.Size"/>, to a <see cref="Size"/>.
		/// </summary>
		public static explicit operator Size(Point point)
		{
			return new Size(point.X, point.Y);
		}
	}
}
