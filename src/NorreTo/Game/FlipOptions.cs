namespace NorreTo.Game
{
	/// <summary>
	/// Describes how a texture is mirrored when it is drawn.
	/// </summary>
	public enum FlipOptions
	{
		/// <summary>
		/// The texture is not mirrored.
		/// </summary>
		None = 0,

		/// <summary>
		/// The texture is mirrored left to right.
		/// </summary>
		FlipHorizontally = 1,
	}
}
