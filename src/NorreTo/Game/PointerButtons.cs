namespace NorreTo.Game
{
	/// <summary>
	/// Identifies the mouse buttons of a pointer event; touches have none.
	/// </summary>
	[System.Flags]
	public enum PointerButtons
	{
		/// <summary>
		/// No button, as for a touch.
		/// </summary>
		None = 0,

		/// <summary>
		/// The left mouse button.
		/// </summary>
		Left = 1,

		/// <summary>
		/// The right mouse button.
		/// </summary>
		Right = 2,

		/// <summary>
		/// The middle mouse button.
		/// </summary>
		Middle = 4,
	}
}
