using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Plays a series of separate textures, one per frame, timed by a FrameAnimation.
	/// </summary>
	public sealed class AnimatedTexture
	{

		/// <summary>
		/// Creates a new instance of <see cref="AnimatedTexture"/>.
		/// </summary>
		/// <param name="frames">The set of loaded textures comprising each frame in the animation.</param>
		/// <param name="framesPerSecond">The frame rate.</param>
		/// <param name="loopStartFrame">The frame to loop when the animation repeats.</param>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="frames"/> is <c>null</c>.</exception>
		public AnimatedTexture(TextureAsset[] frames, double framesPerSecond, int loopStartFrame = 0)
		{
			if (frames == null)
			{
				throw new ArgumentNullException(nameof(frames));
			}

			// The array is kept by reference, so replacing its elements later changes the frames
			// shown.
			_frames = frames;
			// The frame count is fixed here from the array length.
			_animation = new FrameAnimation(frames.Length, framesPerSecond, loopStartFrame);
		}

		/// <summary>
		/// Gets the texture of the current frame.
		/// </summary>
		public TextureAsset Texture
		{
			get { return _frames[_animation.FrameIndex];  }
		}

		/// <summary>
		/// Starts the animation.
		/// </summary>
		/// <param name="repeat">Indicates whether the animation should repeat.</param>
		public void StartAnimation(bool repeat = false)
		{
			_animation.StartAnimation(repeat);
		}

		public void StopAnimation()
		{
			_animation.StopAnimation();
		}

		public void Update(GameTime gameTime)
		{
			_animation.Update(gameTime);
		}

		/// <summary>
		/// The loaded set of textures comprising each frame in the animation.
		/// </summary>
		private TextureAsset[] _frames;

		/// <summary>
		/// The animation used to display the frames.
		/// </summary>
		private FrameAnimation _animation;
	}
}
