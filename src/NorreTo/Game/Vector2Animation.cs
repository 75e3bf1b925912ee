using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Animates a <see cref="Vector2"/> value.
	/// </summary>
	public class Vector2Animation : ValueAnimation<Vector2>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Vector2Animation"/>.
		/// </summary>
		/// <param name="easingFunction">The easing function, or <c>null</c> for a constant rate.</param>
		public Vector2Animation(IEasingFunction easingFunction)
			: base(easingFunction)
		{
		}

		/// <inheritdoc/>
		protected override Vector2 Interpolate(Vector2 from, Vector2 to, float amount)
		{
			return Vector2.Lerp(from, to, amount);
		}
	}
}
