namespace NorreTo.Game.Controls
{
	/// <summary>
	/// Describes how an <see cref="Image"/> fits its picture into its size.
	/// </summary>
	public enum ImageStretch
	{
		/// <summary>
		/// The picture keeps its aspect ratio and fits entirely inside the size.
		/// </summary>
		Uniform,

		/// <summary>
		/// The picture is stretched to fill the size.
		/// </summary>
		Fill,
	}
}
