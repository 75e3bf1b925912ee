/*
 * A button drawn as an icon, optionally over a background texture, with a numeric badge when
 * BadgeValue is positive. Pointer input goes to a TapGestureRecognizer that Update ticks every
 * frame, so a held press can become a long press. The begin and end callbacks scale the whole
 * control to 0.9 and back when AnimatePressedAction is set, and a tap plays TappedSound and then
 * runs TappedAction. The hit area is either a circle or a centred square, both sized by
 * HitTestScale. The badge text is written only into an existing TextDrawInfo, so BadgeFont must be
 * set before BadgeValue.
 */
using System;
using System.Globalization;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchWords.View;

namespace MatchWords.Controls
{
	public sealed class RoundButton : Control
	{
		private TapGestureRecognizer _tapRecognizer;
		private TextDrawInfo _badgeTextInfo;

		public bool HitTestShapeIsRound = true;
		public float HitTestScale = 1.0f;

		public Color BadgeBackgroundColor = Color.Black;
		public Color BadgeForegroundColor = Color.White;
		public Origin BadgeOrigin = Origin.BottomLeft;
		public TextureAsset BackgroundTexture;
		public TextureAsset BadgeBackground;
		public TextureAsset Icon;

		public bool AnimatePressedAction = true;

		public Action TappedAction;
		public Action LongPressedAction;
		public SoundEffectAsset TappedSound;
		private int _badgeValue;


		public RoundButton()
		{
			HitTestVisible = true;

			_tapRecognizer = new TapGestureRecognizer(this)
			{
				BeginGesture = OnBeginGesture,
				EndGesture = OnEndGesture,
				Tapped = OnTapped,
				LongPressed = OnLongPressed,
			};
		}

		public FontAsset BadgeFont
		{
			get { return _badgeTextInfo?.Font; }
			set
			{
				if (value != _badgeTextInfo?.Font)
				{
					// Setting the font builds a new TextDrawInfo from the font alone; the current
					// badge value is not re-applied to it.
					_badgeTextInfo = new TextDrawInfo(value);
				}
			}
		}

		public int BadgeValue
		{
			get { return _badgeValue; }
			set
			{
				if (value != _badgeValue)
				{
					if (_badgeTextInfo != null)
					{
						// The invariant culture keeps the badge digits the same in every locale.
						_badgeTextInfo.Text = value.ToString(CultureInfo.InvariantCulture);
					}

					_badgeValue = value;
				}
			}
		}

		public bool IsToggled;

		public override void StopAnimation()
		{
			base.StopAnimation();

			Opacity = 1.0f;
		}

		public override bool HitTest(Vector2 point)
		{
			if (HitTestShapeIsRound)
			{
				var renderBounds = RenderBounds;
				var offset = point - renderBounds.Center.ToVector2();
				var distanceSquared = offset.LengthSquared();
				var radius = ((renderBounds.Width * 0.5f) * HitTestScale);
				return distanceSquared <= radius * radius;
			}
			else
			{
				// The square's side comes from the width only. For example, 100x100 with a scale
				// of 0.8 gives an 80 square starting at (10,10).
				var size = (int)(Size.Width * HitTestScale);
				var hitArea = new Rectangle((Size.Width - size) / 2, (Size.Height - size) / 2, size, size);
				return hitArea.Contains(point);
			}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
			// Ticking the recognizer lets a held press fire the long-press callback once its delay
			// passes.
			_tapRecognizer.Update(gameTime);
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			if (!Visible) return;

			base.Draw(context, gameTime);

			if (Opacity > 0)
			{
				var icon = Icon;
				// Without an icon nothing is drawn, including the background and the badge.
				if (icon != null)
				{
					var renderBounds = RenderBounds;
					var center = renderBounds.Center.ToVector2();
					Vector2 iconScale;

					if (BackgroundTexture != null)
					{
						// The scale that fits the background into the bounds is also used for the
						// icon, so the icon keeps its size relative to the background.
						iconScale = new Vector2(Math.Min((float)renderBounds.Width / BackgroundTexture.Width, (float)renderBounds.Height / BackgroundTexture.Height));
						context.DrawTexture(BackgroundTexture, center, Color.White * 1.0f, Angle.Zero, Origin.Center, iconScale, FlipOptions.None);
					}
					else
					{
						iconScale = new Vector2(Math.Min((float)renderBounds.Width / icon.Width, (float)renderBounds.Height / icon.Height));
					}

					context.DrawTexture(icon, center, ForegroundColor * 1.0f, Angle.Zero, Origin.Center, iconScale, FlipOptions.None);

					if (BadgeValue > 0)
					{
						// X moves across the width by BadgeOrigin.X. Y starts half a badge below
						// the top and moves over the height minus one badge, so the badge stays
						// inside the bounds vertically. With a Y of 1, 100-high bounds and a
						// 30-high badge, the centre is at top + 15 + 70 = top + 85.
						var position = new Vector2(renderBounds.Left + BadgeOrigin.X * renderBounds.Width, renderBounds.Top + (BadgeBackground.Height / 2) + BadgeOrigin.Y * (renderBounds.Height - BadgeBackground.Height));
						context.DrawTexture(BadgeBackground, position, BadgeBackgroundColor * 1.0f, Angle.Zero, Origin.Center, Vector2.One, FlipOptions.None);
						context.DrawText(_badgeTextInfo, position, BadgeForegroundColor * 1.0f, Origin.Center, Vector2.One);
					}
				}
			}
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			return _tapRecognizer.HandlePointerEvent(e);
		}

		// Sent when the recognizer detects the beginning of a possible tap gesture.
		private void OnBeginGesture(PointerEventArgs e)
		{
			if (AnimatePressedAction)
			{
				// Scaling starts from the current Scale, so a quick re-press mid-animation
				// continues from where it is.
				ScaleFrom(Scale, new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100.0));
			}
		}

		// Sent when the gesture ends due to a timeout or moving the pointer beyond the
		// permissible bounds.
		private void OnEndGesture(PointerEventArgs e)
		{
			if (AnimatePressedAction)
			{
				ScaleFrom(Scale, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50.0));
			}
		}

		private void OnTapped(TappedEventArgs e)
		{
			if (TappedSound != null)
			{
				SoundService.Instance.Play(TappedSound);
			}
			TappedAction?.Invoke();
		}

		private void OnLongPressed()
		{
			LongPressedAction?.Invoke();
		}
	}
}
