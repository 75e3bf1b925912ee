namespace NorreTo.Game
{
	/// <summary>
	/// Describes the orientation of the display.
	/// </summary>
	public enum Orientation
	{
		/// <summary>
		/// The display is taller than it is wide.
		/// </summary>
		Portrait,

		/// <summary>
		/// The display is rotated counter-clockwise into landscape.
		/// </summary>
		LandscapeLeft,

		/// <summary>
		/// The display is rotated clockwise into landscape.
		/// </summary>
		LandscapeRight,
	}
}
