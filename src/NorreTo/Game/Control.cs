using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// An element of a scene that is laid out, drawn and receives pointer events, and holds child
	/// controls.
	/// </summary>
	/// <remarks>
	/// <see cref="Position"/> is where the <see cref="Origin"/> point of the control sits in its
	/// parent's coordinates. The control draws in its own coordinates, where
	/// <see cref="RenderBounds"/> is (0, 0, width, height). Each frame the framework updates the
	/// control and its children, lays them out when <see cref="InvalidateLayout"/> asked for it
	/// (<see cref="Measure"/> on the parents first, where they size their children, then
	/// <see cref="Arrange"/>, where they place them), and draws a visible control with
	/// <see cref="Draw"/>, then its children, then <see cref="DrawForeground"/>.
	/// </remarks>
	public class Control
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Control"/>.
		/// </summary>
		public Control()
		{
			// The fields are set directly: overrides of the virtual properties may use children
			// that only exist after Load.
			_transform = new Transform();
			_opacity = 1.0f;
			_enabled = true;
			_foregroundColor = Color.White;
			_children = new List<Control>();
			Visible = true;
		}

		/// <summary>
		/// Gets or sets where the origin point of the control sits, in its parent's coordinates.
		/// </summary>
		public Vector2 Position { get; set; }

		/// <summary>
		/// Gets or sets the size of the control.
		/// </summary>
		public Size Size { get; set; }

		/// <summary>
		/// Gets or sets the point of the control that <see cref="Position"/> refers to.
		/// </summary>
		public Origin Origin { get; set; }

		/// <summary>
		/// Gets the rectangle the control covers in its parent's coordinates, without its render transform.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				var size = Size;
				return new Rectangle((int)(Position.X - Origin.X * size.Width), (int)(Position.Y - Origin.Y * size.Height), size.Width, size.Height);
			}
		}

		/// <summary>
		/// Gets the rectangle of the control in its own coordinates.
		/// </summary>
		public Rectangle RenderBounds
		{
			get { return new Rectangle(0, 0, Size.Width, Size.Height); }
		}

		/// <summary>
		/// Gets the render transform of the control.
		/// </summary>
		public Transform Transform
		{
			get { return _transform; }
		}

		/// <summary>
		/// Gets or sets the offset from <see cref="Position"/> at which the control is drawn.
		/// </summary>
		public Vector2 Translation
		{
			get { return _transform.Translation; }
			set { _transform.Translation = value; }
		}

		/// <summary>
		/// Gets or sets the scale of the control about its origin.
		/// </summary>
		public Vector2 Scale
		{
			get { return _transform.Scale; }
			set { _transform.Scale = value; }
		}

		/// <summary>
		/// Gets or sets the rotation of the control about its origin.
		/// </summary>
		public Angle Rotation
		{
			get { return _transform.Rotation; }
			set { _transform.Rotation = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control and its children are drawn and receive pointer events.
		/// </summary>
		public bool Visible { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the control and its children receive pointer events.
		/// </summary>
		public virtual bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control and its children receive pointer events.
		/// </summary>
		public bool HitTestVisible { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether children are clipped to the bounds of the control.
		/// </summary>
		public bool Clip { get; set; }

		/// <summary>
		/// Gets or sets the colour that fills the control before it is drawn.
		/// </summary>
		public Color BackgroundColor { get; set; }

		/// <summary>
		/// Gets or sets the colour of the content of the control.
		/// </summary>
		public virtual Color ForegroundColor
		{
			get { return _foregroundColor; }
			set { _foregroundColor = value; }
		}

		/// <summary>
		/// Gets or sets the opacity of the control and its children, from 0 to 1.
		/// </summary>
		public virtual float Opacity
		{
			get { return _opacity; }
			set { _opacity = value; }
		}

		/// <summary>
		/// Gets the scene that the control belongs to, or <c>null</c> if it is not in a scene.
		/// </summary>
		public Scene Scene
		{
			get
			{
				var control = this;
				while (control != null && !(control is Scene))
				{
					control = control._parent;
				}

				return (Scene)control;
			}
		}

		/// <summary>
		/// Gets the control that holds this control.
		/// </summary>
		internal Control Parent
		{
			get { return _parent; }
		}

		/// <summary>
		/// Gets a value indicating whether the control is loaded.
		/// </summary>
		internal bool IsLoaded
		{
			get { return _isLoaded; }
		}

		/// <summary>
		/// Adds a child control, which is loaded at once if this control is loaded.
		/// </summary>
		/// <param name="control">The control to add.</param>
		public virtual void AddChild(Control control)
		{
			if (control == null)
			{
				throw new ArgumentNullException(nameof(control));
			}

			control._parent = this;
			_children.Add(control);
			if (_isLoaded && !control._isLoaded)
			{
				control.Load();
			}

			InvalidateLayout();
		}

		/// <summary>
		/// Creates the resources and children of the control. Overrides call the base first.
		/// </summary>
		public virtual void Load()
		{
			_isLoaded = true;
			foreach (var child in _children.ToArray())
			{
				if (!child._isLoaded)
				{
					child.Load();
				}
			}
		}

		/// <summary>
		/// Releases the resources of the control and its children.
		/// </summary>
		public virtual void Unload()
		{
			foreach (var child in _children.ToArray())
			{
				if (child._isLoaded)
				{
					child.Unload();
				}
			}

			_isLoaded = false;
		}

		/// <summary>
		/// Sizes the control's children. Called on a parent before its children.
		/// </summary>
		public virtual void Measure()
		{
		}

		/// <summary>
		/// Places the control's children. Called on a parent before its children.
		/// </summary>
		public virtual void Arrange()
		{
		}

		/// <summary>
		/// Asks for the scene to be measured and arranged again before it is next drawn.
		/// </summary>
		public void InvalidateLayout()
		{
			var scene = Scene;
			if (scene != null)
			{
				scene.IsLayoutValid = false;
			}
		}

		/// <summary>
		/// Advances the animations of the control, then updates its children.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public virtual void Update(GameTime gameTime)
		{
			_translationAnimation?.Update(gameTime);
			_scaleAnimation?.Update(gameTime);
			_rotationAnimation?.Update(gameTime);
			_opacityAnimation?.Update(gameTime);

			foreach (var child in _children.ToArray())
			{
				child.Update(gameTime);
			}
		}

		/// <summary>
		/// Draws the control in its own coordinates; the base fills it with <see cref="BackgroundColor"/>.
		/// </summary>
		/// <param name="context">The context to draw with.</param>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public virtual void Draw(DrawContext context, GameTime gameTime)
		{
			if (BackgroundColor.A != 0)
			{
				context.DrawRectangle(RenderBounds, BackgroundColor);
			}
		}

		/// <summary>
		/// Draws over the children of the control.
		/// </summary>
		/// <param name="context">The context to draw with.</param>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public virtual void DrawForeground(DrawContext context, GameTime gameTime)
		{
		}

		/// <summary>
		/// Handles a pointer event; the base passes it to the topmost child under the pointer.
		/// </summary>
		/// <param name="e">The event data.</param>
		/// <returns><c>true</c> if the event was handled, so controls below do not get it.</returns>
		public virtual bool HandlePointerEvent(PointerEventArgs e)
		{
			return RoutePointerEvent(e);
		}

		/// <summary>
		/// Called when another control, not inside this one, captures a pointer that this control
		/// captured or was handed.
		/// </summary>
		public virtual void HandlePointerLost()
		{
		}

		/// <summary>
		/// Determines whether a point in the control's coordinates is on the control.
		/// </summary>
		/// <param name="point">The point, in the control's coordinates.</param>
		public virtual bool HitTest(Vector2 point)
		{
			return point.X >= 0 && point.Y >= 0 && point.X < Size.Width && point.Y < Size.Height;
		}

		/// <summary>
		/// Determines whether the pointer of an event is on the control.
		/// </summary>
		/// <param name="e">The event data.</param>
		public bool HitTest(PointerEventArgs e)
		{
			return HitTest(e.GetPosition(this));
		}

		/// <summary>
		/// Sends the later events of a pointer to this control until it is released.
		/// </summary>
		/// <param name="pointerId">The identifier of the pointer.</param>
		public void CapturePointer(int pointerId)
		{
			Scene?.CapturePointer(this, pointerId);
		}

		/// <summary>
		/// Releases a pointer this control captured.
		/// </summary>
		/// <param name="pointerId">The identifier of the pointer.</param>
		public void ReleasePointer(int pointerId)
		{
			Scene?.ReleasePointer(this, pointerId);
		}

		/// <summary>
		/// Stops the animations started by the helpers of the control, leaving the values where they are.
		/// </summary>
		public virtual void StopAnimation()
		{
			_translationAnimation?.Stop();
			_scaleAnimation?.Stop();
			_rotationAnimation?.Stop();
			_opacityAnimation?.Stop();
		}

		/// <summary>
		/// Animates <see cref="Scale"/> from one value to another.
		/// </summary>
		/// <param name="from">The start value.</param>
		/// <param name="to">The end value.</param>
		/// <param name="delay">The time before the animation starts.</param>
		/// <param name="duration">The length of the animation.</param>
		/// <param name="enter">Invoked when the animation starts, after the delay.</param>
		/// <param name="exit">Invoked when the animation ends.</param>
		/// <param name="ease">The easing function, or <c>null</c> for a constant rate.</param>
		/// <param name="repeat"><c>true</c> to play the animation over and over.</param>
		public void ScaleFrom(Vector2 from, Vector2 to, TimeSpan delay = default, TimeSpan duration = default, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			if (_scaleAnimation == null)
			{
				_scaleAnimation = new Vector2Animation(null) { ValueChanged = value => Scale = value };
			}

			_scaleAnimation.EasingFunction = ease;
			_scaleAnimation.Start(from, to, delay, duration, enter, exit, null, repeat);
		}

		/// <summary>
		/// Animates <see cref="Scale"/> from one value to another.
		/// </summary>
		public void ScaleFromDelta(Vector2 from, Vector2 to, TimeSpan delay, TimeSpan duration, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			ScaleFrom(from, to, delay, duration, enter, exit, ease, repeat);
		}

		/// <summary>
		/// Animates <see cref="Scale"/> from its current value.
		/// </summary>
		public void ScaleTo(Vector2 to, TimeSpan delay, TimeSpan duration, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			ScaleFrom(Scale, to, delay, duration, enter, exit, ease, repeat);
		}

		/// <summary>
		/// Animates <see cref="Translation"/> from one offset to another.
		/// </summary>
		public void TranslateFromDelta(Vector2 from, Vector2 to, TimeSpan delay, TimeSpan duration, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			if (_translationAnimation == null)
			{
				_translationAnimation = new Vector2Animation(null) { ValueChanged = value => Translation = value };
			}

			_translationAnimation.EasingFunction = ease;
			_translationAnimation.Start(from, to, delay, duration, enter, exit, null, repeat);
		}

		/// <summary>
		/// Animates <see cref="Translation"/> from its current offset.
		/// </summary>
		public void TranslateToDelta(Vector2 to, TimeSpan delay, TimeSpan duration, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			TranslateFromDelta(Translation, to, delay, duration, enter, exit, ease, repeat);
		}

		/// <summary>
		/// Animates <see cref="Rotation"/> from its current angle.
		/// </summary>
		public void RotateToDelta(Angle to, TimeSpan delay, TimeSpan duration, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			if (_rotationAnimation == null)
			{
				_rotationAnimation = new FloatAnimation(null) { ValueChanged = value => Rotation = Angle.FromRadians(value) };
			}

			_rotationAnimation.EasingFunction = ease;
			_rotationAnimation.Start(Rotation.Radians, to.Radians, delay, duration, enter, exit, null, repeat);
		}

		/// <summary>
		/// Animates <see cref="Opacity"/> from one value to another.
		/// </summary>
		public void FadeFrom(float startOpacity, float targetOpacity, TimeSpan delay, TimeSpan duration, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			if (_opacityAnimation == null)
			{
				// Through the virtual setter, so controls that pass their opacity on get it.
				_opacityAnimation = new FloatAnimation(null) { ValueChanged = value => Opacity = value };
			}

			_opacityAnimation.EasingFunction = ease;
			_opacityAnimation.Start(startOpacity, targetOpacity, delay, duration, enter, exit, null, repeat);
		}

		/// <summary>
		/// Animates <see cref="Opacity"/> from its current value.
		/// </summary>
		public void FadeTo(float targetOpacity, TimeSpan delay, TimeSpan duration, Action enter = null, Action exit = null, IEasingFunction ease = null, bool repeat = false)
		{
			FadeFrom(Opacity, targetOpacity, delay, duration, enter, exit, ease, repeat);
		}

		/// <summary>
		/// Returns the matrix from the control's coordinates to its parent's.
		/// </summary>
		internal Matrix GetLocalMatrix()
		{
			var size = Size;
			var position = Position + Translation;
			return Matrix.CreateTranslation(-Origin.X * size.Width, -Origin.Y * size.Height, 0.0f) *
				Matrix.CreateScale(Scale.X, Scale.Y, 1.0f) *
				Matrix.CreateRotationZ(Rotation.Radians) *
				Matrix.CreateTranslation(position.X, position.Y, 0.0f);
		}

		/// <summary>
		/// Returns the matrix from the control's coordinates to window pixels.
		/// </summary>
		internal virtual Matrix GetWorldMatrix()
		{
			var local = GetLocalMatrix();
			return _parent == null ? local : local * _parent.GetWorldMatrix();
		}

		/// <summary>
		/// Passes a pointer event to the topmost child that is under the pointer and takes input.
		/// </summary>
		internal bool RoutePointerEvent(PointerEventArgs e)
		{
			for (var i = _children.Count - 1; i >= 0; i--)
			{
				var child = _children[i];
				if (child.Visible && child.Enabled && child.HitTestVisible && child.HitTest(e))
				{
					child.Scene?.AddPointerRecipient(e.PointerId, child);
					if (child.HandlePointerEvent(e))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Draws the control, its children and its foreground.
		/// </summary>
		internal void DrawTree(DrawContext context, GameTime gameTime, Matrix parentMatrix, float parentOpacity)
		{
			if (!Visible)
			{
				return;
			}

			var matrix = GetLocalMatrix() * parentMatrix;
			var opacity = parentOpacity * Opacity;
			context.SetTransform(matrix, opacity);
			Draw(context, gameTime);

			if (Clip)
			{
				context.PushClip(RenderBounds);
			}

			foreach (var child in _children.ToArray())
			{
				if (child != context.SkippedControl)
				{
					child.DrawTree(context, gameTime, matrix, opacity);
				}
			}

			if (Clip)
			{
				context.PopClip();
			}

			context.SetTransform(matrix, opacity);
			DrawForeground(context, gameTime);
		}

		/// <summary>
		/// Measures the control, then its children.
		/// </summary>
		internal void MeasureTree()
		{
			Measure();
			foreach (var child in _children.ToArray())
			{
				child.MeasureTree();
			}
		}

		/// <summary>
		/// Arranges the control, then its children.
		/// </summary>
		internal void ArrangeTree()
		{
			Arrange();
			foreach (var child in _children.ToArray())
			{
				child.ArrangeTree();
			}
		}

		private readonly Transform _transform;
		private readonly List<Control> _children;
		private Control _parent;
		private bool _isLoaded;
		private bool _enabled;
		private float _opacity;
		private Color _foregroundColor;
		private Vector2Animation _translationAnimation;
		private Vector2Animation _scaleAnimation;
		private FloatAnimation _rotationAnimation;
		private FloatAnimation _opacityAnimation;
	}
}
