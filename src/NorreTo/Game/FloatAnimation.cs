using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Animates a <see cref="float"/> value.
	/// </summary>
	public class FloatAnimation : ValueAnimation<float>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="FloatAnimation"/> that changes the value at a constant rate.
		/// </summary>
		public FloatAnimation()
			: this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of <see cref="FloatAnimation"/>.
		/// </summary>
		/// <param name="easingFunction">The easing function, or <c>null</c> for a constant rate.</param>
		public FloatAnimation(IEasingFunction easingFunction)
			: base(easingFunction)
		{
		}

		/// <inheritdoc/>
		protected override float Interpolate(float from, float to, float amount)
		{
			return MathHelper.Lerp(from, to, amount);
		}
	}
}
