namespace NorreTo.Game
{
	/// <summary>
	/// An easing function that follows a cubic Bézier curve from (0, 0) to (1, 1) with two
	/// control points, where X is the time and Y the value.
	/// </summary>
	public class CubicBezierEase : EasingFunctionBase
	{
		/// <summary>
		/// Initializes a new instance of <see cref="CubicBezierEase"/>.
		/// </summary>
		/// <param name="x1">The time of the first control point, from 0 to 1.</param>
		/// <param name="y1">The value of the first control point.</param>
		/// <param name="x2">The time of the second control point, from 0 to 1.</param>
		/// <param name="y2">The value of the second control point.</param>
		/// <param name="easingMode">The end of the animation that the easing applies to.</param>
		public CubicBezierEase(float x1, float y1, float x2, float y2, EasingMode easingMode)
			: base(easingMode)
		{
			_x1 = x1;
			_y1 = y1;
			_x2 = x2;
			_y2 = y2;
		}

		/// <inheritdoc/>
		protected override float EaseInCore(float normalizedTime)
		{
			// The curve parameter whose X is the time is found by bisection; X grows with the
			// parameter while both control times lie in 0..1.
			float low = 0.0f, high = 1.0f, s = normalizedTime;
			for (var i = 0; i < 24; i++)
			{
				s = (low + high) * 0.5f;
				if (Bezier(s, _x1, _x2) < normalizedTime)
				{
					low = s;
				}
				else
				{
					high = s;
				}
			}

			return Bezier(s, _y1, _y2);
		}

		/// <summary>
		/// Returns one coordinate of the curve at parameter <paramref name="s"/>.
		/// </summary>
		private static float Bezier(float s, float p1, float p2)
		{
			var r = 1.0f - s;
			return 3.0f * r * r * s * p1 + 3.0f * r * s * s * p2 + s * s * s;
		}

		private readonly float _x1;
		private readonly float _y1;
		private readonly float _x2;
		private readonly float _y2;
	}
}
