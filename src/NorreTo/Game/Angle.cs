using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Represents an angle of rotation, clockwise on the screen.
	/// </summary>
	public struct Angle
	{
		/// <summary>
		/// No rotation.
		/// </summary>
		public static readonly Angle Zero = new Angle(0.0f);

		/// <summary>
		/// A quarter turn (90 degrees).
		/// </summary>
		public static readonly Angle QuarterCircle = new Angle(MathHelper.PiOver2);

		/// <summary>
		/// A half turn (180 degrees).
		/// </summary>
		public static readonly Angle HalfCircle = new Angle(MathHelper.Pi);

		/// <summary>
		/// A full turn (360 degrees).
		/// </summary>
		public static readonly Angle FullCircle = new Angle(MathHelper.TwoPi);

		private Angle(float radians)
		{
			_radians = radians;
		}

		/// <summary>
		/// Gets the angle in radians.
		/// </summary>
		public float Radians
		{
			get { return _radians; }
		}

		/// <summary>
		/// Creates an angle from radians.
		/// </summary>
		public static Angle FromRadians(float radians)
		{
			return new Angle(radians);
		}

		/// <summary>
		/// Creates an angle from degrees.
		/// </summary>
		public static Angle FromDegrees(float degrees)
		{
			return new Angle(MathHelper.ToRadians(degrees));
		}

		/// <summary>
		/// Creates the angle of a direction, measured from the positive X axis towards the
		/// positive Y axis.
		/// </summary>
		public static Angle FromVector(Vector2 direction)
		{
			return new Angle(MathF.Atan2(direction.Y, direction.X));
		}

		/// <summary>
		/// Adds two angles.
		/// </summary>
		public static Angle operator +(Angle a, Angle b)
		{
			return new Angle(a._radians + b._radians);
		}

		/// <summary>
		/// Subtracts an angle from another.
		/// </summary>
		public static Angle operator -(Angle a, Angle b)
		{
			return new Angle(a._radians - b._radians);
		}

		/// <summary>
		/// Reverses the direction of an angle.
		/// </summary>
		public static Angle operator -(Angle a)
		{
			return new Angle(-a._radians);
		}

		private readonly float _radians;
	}
}
