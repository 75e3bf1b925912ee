using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A light drawable element, lighter than a <see cref="Control"/>, that is updated and drawn
	/// by a <see cref="SpriteBatch{T}"/> or by its owner. A sprite draws itself in the
	/// coordinates of its container, at <see cref="Position"/> plus <see cref="Translation"/>.
	/// </summary>
	public abstract class Sprite
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Sprite"/>.
		/// </summary>
		protected Sprite()
		{
			Scale = Vector2.One;
			Color = Color.White;
			Opacity = 1.0f;
			IsVisible = true;
		}

		/// <summary>
		/// Gets or sets the size of the sprite.
		/// </summary>
		public virtual Size Size { get; set; }

		/// <summary>
		/// Gets or sets the point of the sprite that <see cref="Position"/> refers to.
		/// </summary>
		public virtual Origin Origin { get; set; }

		/// <summary>
		/// Gets or sets where the origin point of the sprite sits in its container.
		/// </summary>
		public Vector2 Position { get; set; }

		/// <summary>
		/// Gets or sets the offset from <see cref="Position"/> at which the sprite is drawn.
		/// </summary>
		public Vector2 Translation { get; set; }

		/// <summary>
		/// Gets or sets the scale of the sprite.
		/// </summary>
		public Vector2 Scale { get; set; }

		/// <summary>
		/// Gets or sets the rotation of the sprite.
		/// </summary>
		public Angle Rotation { get; set; }

		/// <summary>
		/// Gets or sets the tint of the sprite.
		/// </summary>
		public Color Color { get; set; }

		/// <summary>
		/// Gets or sets the opacity of the sprite, from 0 to 1.
		/// </summary>
		public float Opacity { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the sprite is drawn.
		/// </summary>
		public bool IsVisible { get; set; }

		/// <summary>
		/// Gets or sets the drawing order in a batch; higher values are drawn later, above the others.
		/// </summary>
		public int SortOrder { get; set; }

		/// <summary>
		/// Creates the resources of the sprite. It is called before the first update or draw.
		/// </summary>
		public virtual void Load()
		{
			_isLoaded = true;
		}

		/// <summary>
		/// Advances the animations of the sprite.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		protected virtual void Update(GameTime gameTime)
		{
			_translationAnimation?.Update(gameTime);
			_scaleAnimation?.Update(gameTime);
			_rotationAnimation?.Update(gameTime);
		}

		/// <summary>
		/// Draws the sprite.
		/// </summary>
		/// <param name="context">The context to draw with.</param>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		protected virtual void Draw(DrawContext context, GameTime gameTime)
		{
		}

		/// <summary>
		/// Updates the sprite, loading it first if needed.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public void InternalUpdate(GameTime gameTime)
		{
			if (!_isLoaded)
			{
				Load();
			}

			Update(gameTime);
		}

		/// <summary>
		/// Draws the sprite, loading it first if needed.
		/// </summary>
		/// <param name="context">The context to draw with.</param>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public void InternalDraw(DrawContext context, GameTime gameTime)
		{
			if (!_isLoaded)
			{
				Load();
			}

			Draw(context, gameTime);
		}

		/// <summary>
		/// Stops the animations of the sprite, leaving the values where they are.
		/// </summary>
		public virtual void StopAnimation()
		{
			_translationAnimation?.Stop();
			_scaleAnimation?.Stop();
			_rotationAnimation?.Stop();
		}

		/// <summary>
		/// Animates <see cref="Scale"/> from one value to another.
		/// </summary>
		/// <param name="from">The start value.</param>
		/// <param name="to">The end value.</param>
		/// <param name="delay">The time before the animation starts.</param>
		/// <param name="duration">The length of the animation.</param>
		/// <param name="endAction">Invoked when the animation ends.</param>
		/// <param name="action">Invoked when the animation ends, after <paramref name="endAction"/>.</param>
		/// <param name="easingFunction">The easing function, or <c>null</c> for a constant rate.</param>
		/// <param name="repeat"><c>true</c> to play the animation over and over.</param>
		public void ScaleFrom(Vector2 from, Vector2 to, TimeSpan delay, TimeSpan duration, Action endAction = null, Action action = null, IEasingFunction easingFunction = null, bool repeat = false)
		{
			if (_scaleAnimation == null)
			{
				_scaleAnimation = new Vector2Animation(null) { ValueChanged = value => Scale = value };
			}

			_scaleAnimation.EasingFunction = easingFunction;
			_scaleAnimation.Start(from, to, delay, duration, null, endAction, action, repeat);
		}

		/// <summary>
		/// Animates <see cref="Scale"/> from its current value.
		/// </summary>
		public void ScaleTo(Vector2 to, TimeSpan delay, TimeSpan duration, Action endAction = null, Action action = null, IEasingFunction easingFunction = null, bool repeat = false)
		{
			ScaleFrom(Scale, to, delay, duration, endAction, action, easingFunction, repeat);
		}

		/// <summary>
		/// Animates <see cref="Translation"/> from one offset to another.
		/// </summary>
		public void TranslateFromDelta(Vector2 from, Vector2 to, TimeSpan delay, TimeSpan duration, Action endAction = null, Action action = null, IEasingFunction easingFunction = null, bool repeat = false)
		{
			if (_translationAnimation == null)
			{
				_translationAnimation = new Vector2Animation(null) { ValueChanged = value => Translation = value };
			}

			_translationAnimation.EasingFunction = easingFunction;
			_translationAnimation.Start(from, to, delay, duration, null, endAction, action, repeat);
		}

		/// <summary>
		/// Moves the sprite to a point of its container by animating <see cref="Translation"/>.
		/// </summary>
		public void TranslateTo(Vector2 to, TimeSpan delay, TimeSpan duration, Action endAction = null, Action action = null, IEasingFunction easingFunction = null, bool repeat = false)
		{
			TranslateFromDelta(Translation, to - Position, delay, duration, endAction, action, easingFunction, repeat);
		}

		/// <summary>
		/// Animates <see cref="Rotation"/> from one angle to another.
		/// </summary>
		public void RotateFrom(Angle from, Angle to, TimeSpan delay, TimeSpan duration, Action endAction = null, Action action = null, IEasingFunction easingFunction = null, bool repeat = false)
		{
			if (_rotationAnimation == null)
			{
				_rotationAnimation = new FloatAnimation(null) { ValueChanged = value => Rotation = Angle.FromRadians(value) };
			}

			_rotationAnimation.EasingFunction = easingFunction;
			_rotationAnimation.Start(from.Radians, to.Radians, delay, duration, null, endAction, action, repeat);
		}

		/// <summary>
		/// Animates <see cref="Rotation"/> from its current angle.
		/// </summary>
		public void RotateTo(Angle to, TimeSpan delay, TimeSpan duration, Action endAction = null, Action action = null, IEasingFunction easingFunction = null, bool repeat = false)
		{
			RotateFrom(Rotation, to, delay, duration, endAction, action, easingFunction, repeat);
		}

		private bool _isLoaded;
		private Vector2Animation _translationAnimation;
		private Vector2Animation _scaleAnimation;
		private FloatAnimation _rotationAnimation;
	}
}
