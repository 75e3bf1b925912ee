namespace NorreTo.Game
{
	/// <summary>
	/// Represents a point relative to the size of an element, where (0, 0) is its top-left
	/// corner and (1, 1) its bottom-right corner.
	/// </summary>
	public struct Origin
	{
		/// <summary>
		/// The top-left corner.
		/// </summary>
		public static readonly Origin TopLeft = new Origin(0.0f, 0.0f);

		/// <summary>
		/// The middle of the top edge.
		/// </summary>
		public static readonly Origin TopCenter = new Origin(0.5f, 0.0f);

		/// <summary>
		/// The top-right corner.
		/// </summary>
		public static readonly Origin TopRight = new Origin(1.0f, 0.0f);

		/// <summary>
		/// The middle of the left edge.
		/// </summary>
		public static readonly Origin MiddleLeft = new Origin(0.0f, 0.5f);

		/// <summary>
		/// The centre.
		/// </summary>
		public static readonly Origin Center = new Origin(0.5f, 0.5f);

		/// <summary>
		/// The middle of the right edge.
		/// </summary>
		public static readonly Origin MiddleRight = new Origin(1.0f, 0.5f);

		/// <summary>
		/// The bottom-left corner.
		/// </summary>
		public static readonly Origin BottomLeft = new Origin(0.0f, 1.0f);

		/// <summary>
		/// The middle of the bottom edge.
		/// </summary>
		public static readonly Origin BottomCenter = new Origin(0.5f, 1.0f);

		/// <summary>
		/// Initializes a new instance of <see cref="Origin"/>.
		/// </summary>
		/// <param name="x">The horizontal position, as a fraction of the width.</param>
		/// <param name="y">The vertical position, as a fraction of the height.</param>
		public Origin(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Gets the horizontal position, as a fraction of the width.
		/// </summary>
		public readonly float X;

		/// <summary>
		/// Gets the vertical position, as a fraction of the height.
		/// </summary>
		public readonly float Y;
	}
}
