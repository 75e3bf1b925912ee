using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Represents an active touch location.
	/// </summary>
	internal sealed class TouchPoint
	{
		/// <summary>
		/// Initializes a new instance of <see cref="TouchPoint"/>.
		/// </summary>
		public TouchPoint()
		{
			Scale = Vector2.One;
			// The object initializer runs after the constructor, so the easing ends up as EaseIn.
			_scaleAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut)
			{
				EasingMode = EasingMode.EaseIn
			});
		}

		/// <summary>
		/// Starts the input point's fading in animation.
		/// </summary>
		internal void FadeIn()
		{
			// Grows from half to full size in 50 ms.
			_scaleAnimation.Start(0.5f, 1.0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
		}

		/// <summary>
		/// Starts the input point's fading out animation.
		/// </summary>
		internal void FadeOut()
		{
			// Shrinks to half size in 100 ms, starting from the current scale so an unfinished
			// fade-in continues from where it stands. Destroy then marks the point dead for
			// removal.
			_scaleAnimation.Start(Scale.X, 0.5f, TimeSpan.Zero, TimeSpan.FromMilliseconds(100), Destroy);
		}

		/// <summary>
		/// Destroys the input point.
		/// </summary>
		private void Destroy()
		{
			IsDead = true;
		}

		/// <summary>
		/// Updates the input point.
		/// </summary>
		/// <param name="gameTime"></param>
		internal void Update(GameTime gameTime)
		{
			if (_scaleAnimation.IsRunning)
			{
				_scaleAnimation.Update(gameTime);
				Scale = new Vector2(_scaleAnimation.Value);
			}
		}

		/// <summary>
		/// The position of the input point.
		/// </summary>
		internal Vector2 Position;

		/// <summary>
		/// The scale transformation of the input point.
		/// </summary>
		internal Vector2 Scale;

		/// <summary>
		/// The fading animation when the input point is created or destroyed.
		/// </summary>
		private readonly FloatAnimation _scaleAnimation;

		/// <summary>
		/// Indicates whether the input point has finished fading out and can be removed.
		/// </summary>
		internal bool IsDead;
	}
}
