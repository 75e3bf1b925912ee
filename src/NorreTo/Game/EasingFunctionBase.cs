namespace NorreTo.Game
{
	/// <summary>
	/// The base of the easing functions that apply their curve according to an <see cref="Game.EasingMode"/>.
	/// </summary>
	public abstract class EasingFunctionBase : IEasingFunction
	{
		/// <summary>
		/// Initializes a new instance of <see cref="EasingFunctionBase"/>.
		/// </summary>
		/// <param name="easingMode">The end of the animation that the easing applies to.</param>
		protected EasingFunctionBase(EasingMode easingMode)
		{
			EasingMode = easingMode;
		}

		/// <summary>
		/// Gets or sets the end of the animation that the easing applies to.
		/// </summary>
		public EasingMode EasingMode { get; set; }

		/// <inheritdoc/>
		public float Ease(float normalizedTime)
		{
			switch (EasingMode)
			{
				case EasingMode.EaseIn:
					return EaseInCore(normalizedTime);
				case EasingMode.EaseOut:
					// The curve mirrored in time and value, so it starts fast and slows down.
					return 1.0f - EaseInCore(1.0f - normalizedTime);
				default:
					// No easing: the value moves at a constant rate.
					return normalizedTime;
			}
		}

		/// <summary>
		/// Returns the curve of the easing function in its ease-in form.
		/// </summary>
		/// <param name="normalizedTime">The progress of the animation, from 0 to 1.</param>
		protected abstract float EaseInCore(float normalizedTime);
	}
}
