namespace NorreTo.Game
{
	/// <summary>
	/// Describes the stage of a pointer event.
	/// </summary>
	public enum PointerEventState
	{
		/// <summary>
		/// The pointer touched down or a button was pressed.
		/// </summary>
		Began,

		/// <summary>
		/// The pointer moved while down.
		/// </summary>
		Moved,

		/// <summary>
		/// The pointer was lifted or the button released.
		/// </summary>
		Ended,
	}
}
