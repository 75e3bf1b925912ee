using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// The render transform of a <see cref="Control"/>: an offset, a scale and a rotation about
	/// its origin, which layout does not take into account.
	/// </summary>
	public sealed class Transform
	{
		/// <summary>
		/// Gets or sets the offset from the position.
		/// </summary>
		public Vector2 Translation { get; set; }

		/// <summary>
		/// Gets or sets the scale about the origin.
		/// </summary>
		public Vector2 Scale { get; set; } = Vector2.One;

		/// <summary>
		/// Gets or sets the rotation about the origin.
		/// </summary>
		public Angle Rotation { get; set; }
	}
}
