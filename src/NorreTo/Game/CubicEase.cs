namespace NorreTo.Game
{
	/// <summary>
	/// An easing function that follows the curve f(t) = t³.
	/// </summary>
	public class CubicEase : EasingFunctionBase
	{
		/// <summary>
		/// Initializes a new instance of <see cref="CubicEase"/>.
		/// </summary>
		/// <param name="easingMode">The end of the animation that the easing applies to.</param>
		public CubicEase(EasingMode easingMode)
			: base(easingMode)
		{
		}

		/// <inheritdoc/>
		protected override float EaseInCore(float normalizedTime)
		{
			return normalizedTime * normalizedTime * normalizedTime;
		}
	}
}
