namespace NorreTo.Game
{
	/// <summary>
	/// Describes the direction of a scene transition.
	/// </summary>
	public enum SceneTransitionMode
	{
		/// <summary>
		/// The incoming scene is pushed over the outgoing one.
		/// </summary>
		Push,

		/// <summary>
		/// The outgoing scene is removed to show the one below it.
		/// </summary>
		Pop,
	}
}
