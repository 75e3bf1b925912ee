using System;

namespace NorreTo.Game
{
	/// <summary>
	/// An easing function that pulls back slightly before it moves, following
	/// f(t) = t³ - t·sin(πt).
	/// </summary>
	public class BackEase : EasingFunctionBase
	{
		/// <summary>
		/// Initializes a new instance of <see cref="BackEase"/>.
		/// </summary>
		/// <param name="easingMode">The end of the animation that the easing applies to.</param>
		public BackEase(EasingMode easingMode)
			: base(easingMode)
		{
		}

		/// <inheritdoc/>
		protected override float EaseInCore(float normalizedTime)
		{
			return normalizedTime * normalizedTime * normalizedTime - normalizedTime * MathF.Sin(MathF.PI * normalizedTime);
		}
	}
}
