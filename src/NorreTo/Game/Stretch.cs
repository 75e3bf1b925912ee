namespace NorreTo.Game
{
	/// <summary>
	/// Describes how the virtual canvas of the scenes is stretched to fill the window.
	/// </summary>
	public enum Stretch
	{
		/// <summary>
		/// The canvas keeps its size in pixels.
		/// </summary>
		None,

		/// <summary>
		/// The canvas is scaled so that its width fills the window.
		/// </summary>
		Horizontal,

		/// <summary>
		/// The canvas is scaled so that its height fills the window.
		/// </summary>
		Vertical,

		/// <summary>
		/// The canvas is scaled as large as it fits entirely in the window.
		/// </summary>
		Uniform,
	}
}
