namespace NorreTo.Game
{
	/// <summary>
	/// Transforms the progress of an animation to give it acceleration or deceleration.
	/// </summary>
	public interface IEasingFunction
	{
		/// <summary>
		/// Transforms the normalized time of an animation.
		/// </summary>
		/// <param name="normalizedTime">The progress of the animation, from 0 to 1.</param>
		/// <returns>The progress of the animated value, 0 at the start and 1 at the end.</returns>
		float Ease(float normalizedTime);
	}
}
