namespace NorreTo.Game
{
	/// <summary>
	/// Describes at which end of an animation an easing function applies.
	/// </summary>
	public enum EasingMode
	{
		/// <summary>
		/// No easing: the value moves at a constant rate.
		/// </summary>
		None,

		/// <summary>
		/// The easing applies at the start of the animation.
		/// </summary>
		EaseIn,

		/// <summary>
		/// The easing applies at the end of the animation.
		/// </summary>
		EaseOut,
	}
}
