namespace NorreTo.Game
{
	/// <summary>
	/// Describes how a scene was reached or left.
	/// </summary>
	public enum NavigationMode
	{
		/// <summary>
		/// A scene was pushed onto the navigation stack.
		/// </summary>
		New,

		/// <summary>
		/// A scene was removed from the top of the navigation stack.
		/// </summary>
		Back,
	}
}
