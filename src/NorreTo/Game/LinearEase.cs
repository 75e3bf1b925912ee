namespace NorreTo.Game
{
	/// <summary>
	/// An easing function that moves the value at a constant rate.
	/// </summary>
	public class LinearEase : IEasingFunction
	{
		/// <inheritdoc/>
		public float Ease(float normalizedTime)
		{
			return normalizedTime;
		}
	}
}
