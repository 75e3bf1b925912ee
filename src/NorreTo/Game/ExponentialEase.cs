using System;

namespace NorreTo.Game
{
	/// <summary>
	/// An easing function that follows the curve f(t) = (e^(kt) - 1) / (e^k - 1).
	/// </summary>
	public class ExponentialEase : EasingFunctionBase
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ExponentialEase"/>.
		/// </summary>
		/// <param name="exponent">The exponent k; larger values give a sharper curve.</param>
		/// <param name="easingMode">The end of the animation that the easing applies to.</param>
		public ExponentialEase(double exponent, EasingMode easingMode)
			: base(easingMode)
		{
			_exponent = exponent;
		}

		/// <inheritdoc/>
		protected override float EaseInCore(float normalizedTime)
		{
			// An exponent of zero is the straight line.
			if (_exponent == 0.0)
			{
				return normalizedTime;
			}

			return (float)((Math.Exp(_exponent * normalizedTime) - 1.0) / (Math.Exp(_exponent) - 1.0));
		}

		private readonly double _exponent;
	}
}
