using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Plays frames cut from one sheet texture. Each frame's rectangle and offset are read from a
	/// text file beside it, and nothing is drawn until Load has run.
	/// </summary>
	public sealed class AnimatedSpritesheet
	{
		/// <summary>
		/// Represents a frame of animation.
		/// </summary>
		private struct Frame
		{
			public static readonly Frame Empty;
			/// <summary>
			/// The sub-rectangle on texture.
			/// </summary>
			public Rectangle SourceRectangle;

			/// <summary>
			/// The offset of the frame contents from origin.
			/// </summary>
			public Vector2 Origin;
		}

		/// <summary>
		/// Initializes a new instance of <see cref="AnimatedSpritesheet"/>.
		/// </summary>
		/// <param name="assetManager">The <see cref="AssetManager"/>.</param>
		/// <param name="textureResourceId">The resource name of the spritesheet; the texture is loaded with a "png" extension and the frame data with a "txt" extension.</param>
		/// <param name="size">The size of the animated sprite.</param>
		/// <param name="framesPerSecond">The number of frames per second used to play the animation.</param>
		/// <param name="loopStartFrame">The first frame of animation to loop.</param>
		public AnimatedSpritesheet(AssetManager assetManager, String textureResourceId, Size size, double framesPerSecond, int loopStartFrame = 0)
		{
			if (assetManager == null)
			{
				throw new ArgumentNullException(nameof(assetManager));
			}

			if (textureResourceId == null)
			{
				throw new ArgumentNullException(nameof(textureResourceId));
			}

			_assetManager = assetManager;
			_textureResourceId = textureResourceId;
			Size = size;
			// Starts with zero frames. The real count is set once the frame data is read.
			_animation = new FrameAnimation(0, framesPerSecond, loopStartFrame);
		}

		/// <summary>
		/// Gets a value indicating if the animation texture is loaded.
		/// </summary>
		public bool IsLoaded
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating if the animation is playing.
		/// </summary>
		public bool IsAnimating
		{
			get { return _animation.IsAnimating; }
		}

		/// <summary>
		/// Start the animation.
		/// </summary>
		/// <param name="repeat"><c>true</c>if the animation should loop; otherwise, <c>false</c>.</param>
		public void StartAnimation(bool repeat = false, Action completionAction = null)
		{
			_animation.StartAnimation(repeat, completionAction);
		}

		/// <summary>
		/// Stops the animation.
		/// </summary>
		public void StopAnimation()
		{
			_animation.StopAnimation();
		}

		/// <summary>
		/// Starts the animation and returns a <see cref="System.Threading.Tasks.Task"/> which can be
		/// awaited for completion.
		/// </summary>
		/// <returns></returns>
		public System.Threading.Tasks.Task PlayAnimationAsync()
		{
			var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
			// TrySetResult tolerates the completion callback firing more than once.
			_animation.StartAnimation(repeat : false, completionAction : new Action(() => tcs.TrySetResult(true)));
			return tcs.Task;
		}

		/// <summary>
		/// Update the animation.
		/// </summary>
		/// <param name="gameTime"></param>
		public void Update(GameTime gameTime)
		{
			_animation.Update(gameTime);
		}

		/// <summary>
		/// Draws the current frame of the animation, if it is running.
		/// </summary>
		/// <param name="context"></param>
		public void Draw(DrawContext context, GameTime gameTime, FlipOptions flipOptions = FlipOptions.None)
		{
			// Frames are null before Load and after Unload, so nothing is drawn then.
			if (_frames is object)
			{
				var frame = _frames[_animation.FrameIndex];
				Vector2 origin = frame.Origin;
				Microsoft.Xna.Framework.Graphics.SpriteEffects effects = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
				switch (flipOptions)
				{
					case FlipOptions.FlipHorizontally:
						// The offset is mirrored across the sprite's width. Example: source width
						// 50, offset 10 (origin X -10) and Size width 64 give 50 + 10 - 64 = -4,
						// which leaves the content 10 px from the right edge.
						origin = new Vector2(frame.SourceRectangle.Width - frame.Origin.X - Size.Width, frame.Origin.Y);
						effects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
						break;
				}

				context.DrawTexture(_texture.Texture2D,
									Vector2.Zero,
									frame.SourceRectangle,
									Microsoft.Xna.Framework.Color.White,
									0f,
									origin,
									Vector2.One,
									effects);
			}
		}
		
		/// <summary>
		/// Loads the assets used by the animation.
		/// </summary>
		public void Load() {
			// Does nothing while the texture is loaded, so repeated calls do not reload.
			if (_texture == null) {
				var resourceName = Path.ChangeExtension(_textureResourceId, "png");
				_texture = _assetManager.LoadTexture(resourceName, null);

				var animationResourceName = Path.ChangeExtension(_textureResourceId, "txt");
				ReadAnimationData(animationResourceName);

				IsLoaded = true;
			}
		}
		
		/// <summary>
		/// Releases the assets used by the animation.
		/// </summary>
		public void Unload() {
			_texture?.Unload();
			_texture = null;
			_frames = null;
			IsLoaded = false;
		}

		private void ReadAnimationData(string resourceId) {

			char[] comma = { ',' };

			var frames = new List<Frame>();

			using (var resource = _assetManager.OpenContentStream(resourceId))
			using (var reader = new StreamReader(resource)) {
				while (!reader.EndOfStream) {
					var line = reader.ReadLine();
					// Blank lines and lines starting with "$" are skipped.
					if (!String.IsNullOrEmpty(line) && !line.StartsWith("$")) {
						// Each line needs at least six comma-separated integers: x, y, width,
						// height, offset x, offset y. Extra fields are ignored, and fewer than six
						// throw IndexOutOfRangeException.
						var fields = line.Split(comma);
						var values = new int[6];
						for (var i = 0; i < 6; ++i) {
							values[i] = int.Parse(fields[i], NumberStyles.Integer, CultureInfo.InvariantCulture);
						}

						var frame = new Frame();
						frame.SourceRectangle = new Rectangle(values[0], values[1], values[2], values[3]);
						// Offsets are negated into the draw origin, so an offset of (10, 5)
						// becomes origin (-10, -5) and shifts the content right and down by that
						// amount.
						frame.Origin = new Vector2(-values[4], -values[5]);
						frames.Add(frame);
					}
				}
			}

			_frames = frames.ToArray();
			// Keeps the animation's frame count equal to the length of the array that Draw
			// indexes.
			_animation.FrameCount = frames.Count;

		}

		private AssetManager _assetManager;

		private String _textureResourceId;

		private TextureAsset _texture;

		private Frame[] _frames;

		private FrameAnimation _animation;

		private readonly Size Size;
	}
}
