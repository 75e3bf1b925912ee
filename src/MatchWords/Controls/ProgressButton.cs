/*
 * A round button that draws a background image, a foreground icon, a caption label below and a
 * progress ring built from repeated arc textures whose count follows PercentComplete. Pointer
 * input goes to a TapGestureRecognizer: its begin and end callbacks animate a press scale down to
 * 0.95 and back, and its tap and long-press callbacks invoke TappedAction and LongPressedAction.
 * Update copies the running animation value into _animationScale, which scales the background, the
 * ring and the foreground image. Show and Hide scale and fade the control in or out over 250 ms.
 * Load creates the child label and image, so Measure, Arrange and Update need Load first.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchWords.View;

namespace MatchWords.Controls
{
	public class ProgressButton : Control
	{
		private TapGestureRecognizer _tapRecognizer;
		private Label _caption;
		private Image _foregroundImage;
		private TextureAsset _foregroundTexture;
		private FloatAnimation _tappedAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
		/// <summary>
		/// The current press scale, 1 at rest. Draw applies it to the background and ring, and
		/// Update applies it to the foreground image.
		/// </summary>
		private float _animationScale = 1.0f;
		private Vector2 _foregroundImageScale = Vector2.One;

		/// <summary>
		/// Multiplier on the hit radius. With 1.2, a 100-wide control at Scale 1 accepts points up
		/// to 60 from its centre.
		/// </summary>
		public float HitTestScale = 1.2f;

		public ProgressButton()
		{
			HitTestVisible = true;
			ForegroundColor = Color.White;

			_tapRecognizer = new TapGestureRecognizer(this)
			{
				BeginGesture = OnBeginGesture,
				EndGesture = OnEndGesture,
				Tapped = OnTapped,
				LongPressed = OnLongPressed,
			};
		}

		private ThemeManager Theme => ThemeManager.Instance;

		public override void Load()
		{
			base.Load();

			_caption = new Label()
			{
				Font = Theme.XSmallFont,
				Origin = Origin.TopCenter,
				TextOrigin = Origin.Center,
				ForegroundColor = Color.White,
			};

			AddChild(_caption);

			_foregroundImage = new Image()
			{
				Origin = Origin.Center,
				ImageOrigin = Origin.Center,
				Source = _foregroundTexture,
				ForegroundColor = Color.Black,
			};

			AddChild(_foregroundImage);
		}

		public override void Measure()
		{
			base.Measure();
			_caption.Size = new Size(Size.Width, 25);
			// The foreground image is the control size times ForegroundImageScale, truncated to
			// whole pixels. For example, 100x100 with a scale of 0.6 gives 60x60.
			_foregroundImage.Size = new Size((int)(Size.Width * _foregroundImageScale.X), (int)(Size.Height * _foregroundImageScale.Y));
		}

		public override void Arrange()
		{
			base.Arrange();

			var center = RenderBounds.Center.ToVector2();
			// The caption's Y is Size.Height + 15, not an offset from the render bounds' top.
			_caption.Position = new Vector2(center.X, Size.Height + 15);

			_foregroundImage.Position = center;
		}

		public TextureAsset BackgroundImage { get; set; }

		public TextureAsset ForegroundImage
		{
			get { return _foregroundTexture; }
			set
			{
				// Before Load the texture is only stored; Load passes it to the image it creates.
				if (value != _foregroundTexture)
				{
					_foregroundTexture = value;
					if (_foregroundImage != null)
					{
						_foregroundImage.Source = value;
					}
				}
			}
		}

		public Vector2 ForegroundImageScale
		{
			get { return _foregroundImageScale; }
			set
			{
				// Invalidating layout makes Measure resize the foreground image for the new scale.
				if (value != _foregroundImageScale)
				{
					_foregroundImageScale = value;
					InvalidateLayout();
				}
			}
		}

		public virtual void Show()
		{
			// If the control is already visible, no animation is restarted. Hide below does the
			// same when the control is already hidden.
			if (Visible) return;

			ScaleFrom(Vector2.Zero, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseIn));
			// Visible becomes true when the fade starts, so the fade-in is drawn.
			FadeFrom(0, 1, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), () => Visible = true);
		}

		public virtual void Hide()
		{
			if (!Visible) return;

			ScaleFrom(Vector2.One, Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseOut));
			// When the fade ends, the control hides and StopAnimation puts Opacity back to 1, so a
			// later Show begins its fade from full values.
			FadeTo(0, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, () =>
			{
				Visible = false;
				StopAnimation();
			});
		}

		public float PercentComplete { get; set; }

		public override void StopAnimation()
		{
			base.StopAnimation();

			_tappedAnimation.Stop();
			Opacity = 1.0f;
			Rotation = Angle.Zero;
		}

		public override bool HitTest(Vector2 point)
		{
			var renderBounds = RenderBounds;
			var offset = point - renderBounds.Center.ToVector2();
			var distanceSquared = offset.LengthSquared();
			// The radius comes from half the width only, so the hit area is a circle even when the
			// control is not square. Comparing squared values avoids a square root.
			var radius = ((renderBounds.Width * 0.5f) * Scale.X * HitTestScale);
			return distanceSquared <= radius * radius;
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			if (_tappedAnimation.IsRunning)
			{
				_tappedAnimation.Update(gameTime);
				_animationScale = _tappedAnimation.Value;
			}

			// The foreground image's scale is reassigned only when it differs from the press
			// scale.
			if (_foregroundImage.Scale.X != _animationScale)
			{
				_foregroundImage.Scale = new Vector2(_animationScale);
			}
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			if (!Visible) return;

			base.Draw(context, gameTime);

			if (Opacity > 0)
			{
				var center = RenderBounds.Center.ToVector2();

				var backgroundImage = BackgroundImage;
				if (backgroundImage != null)
				{
					var renderBounds = RenderBounds;
					// A uniform fit: the smaller of the width and height ratios. For example, a
					// 200x100 texture in 100x100 bounds gets 0.5, so its aspect ratio is kept.
					var backgroundScale = new Vector2(Math.Min((float)renderBounds.Width / backgroundImage.Width, (float)renderBounds.Height / backgroundImage.Height));
					backgroundScale *= _animationScale;
					context.DrawTexture(backgroundImage, center, Color.White * this.Opacity, Angle.Zero, Origin.Center, backgroundScale, FlipOptions.None);
				}

				if (PercentComplete > 0)
				{
					var arcScale = new Vector2(Size.Width / (float)Theme.ProgressArcTexture.Width, Size.Height / (float)Theme.ProgressArcTexture.Height);
					arcScale *= _animationScale;
					// 36 segments of 10 degrees make a full circle; 0.5 gives 18 arcs in the loop.
					// Values below 1/36 give a non-positive count and draw nothing.
					var arcCount = (int)(36 * PercentComplete);
					var rotation = Angle.Zero;
					var segment = Angle.FromDegrees(10);
					for (var i = 0; i < arcCount; i++)
					{
						context.DrawTexture(Theme.ProgressArcTexture, center, Color.White * this.Opacity, rotation, Origin.Center, arcScale, FlipOptions.None);
						rotation += segment;
					}
					// After the loop, the first arc is drawn once more at zero rotation. When
					// there are two or more arcs, the last one is drawn again: the loop left
					// rotation one segment past it, so one segment is subtracted. With 0.5, arcs
					// at 0 to 170 degrees are drawn, then 0 and 170 again.
					if (arcCount >= 1)
					{
						context.DrawTexture(Theme.ProgressArcTexture, center, Color.White * this.Opacity, Angle.Zero, Origin.Center, arcScale, FlipOptions.None);
					}
					if (arcCount > 1)
					{
						rotation -= segment;
						context.DrawTexture(Theme.ProgressArcTexture, center, Color.White * this.Opacity, rotation, Origin.Center, arcScale, FlipOptions.None);
					}
				}
			}
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			// Every event goes to the recognizer, which returns true for each one, so this control
			// consumes all pointer input it receives.
			return _tapRecognizer.HandlePointerEvent(e);
		}

		// Sent when the recognizer detects the beginning of a possible tap gesture.
		private void OnBeginGesture(PointerEventArgs e)
		{
			// The animation starts from the current scale, so a press that interrupts a release
			// animation continues from where it is.
			_tappedAnimation.Start(_animationScale, 0.95f, TimeSpan.Zero, TimeSpan.FromMilliseconds(100.0));
		}

		// Sent when the gesture ends due to a timeout or moving the pointer beyond the
		// permissible bounds.
		private void OnEndGesture(PointerEventArgs e)
		{
			_tappedAnimation.Start(_animationScale, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(50.0));
		}

		private void OnTapped(TappedEventArgs e)
		{
			if (TappedAction != null)
			{
				TappedAction();
			}
		}

		private void OnLongPressed()
		{
			LongPressedAction?.Invoke();
		}

		public Action TappedAction;
		public Action LongPressedAction;
	}
}
