/*
 * Draws a background texture with a text line and an optional numeric badge in fixed local bounds.
 * It offers three exit animations: shake, grow and plain fade. Each ends by fading opacity to 0
 * and clearing the text and badge. Setting Font, Text or BadgeValue calls StopAnimation, which
 * restores opacity, translation and scale, so new content appears at rest. The fade opacity is a
 * FloatAnimation advanced in Update and multiplied into every draw color.
 */
using System;
using System.Globalization;

using NorreTo.Game;
using NorreTo.Game.Controls;

using Microsoft.Xna.Framework;

using MatchWords.View;

namespace MatchWords.Controls
{
    public sealed class SelectionView : Control
    {
        #region Fields
        private FontAsset _font;
        private TextDrawInfo _textInfo;
        private TextDrawInfo _badgeTextInfo;
        private Rectangle _textBounds;
        private string _text;
        private int _badgeValue;
        private float _fadeOpacity = 1.0f;
        /// <summary>
        /// This is created with no easing, and each exit animation sets an easing before starting
        /// it.
        /// </summary>
        private FloatAnimation _fadeAnimation = new FloatAnimation(null);
        #endregion

        #region Construction
        public SelectionView()
        {
        }
        #endregion

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public FontAsset Font
        {
            get { return _font; }
            set
            {
                // Assigning the same font returns early, without stopping a running animation.
                if (ReferenceEquals(value, _font))
                {
                    return;
                }

                // A TextDrawInfo keeps the font it was made with, so one is made for each new font,
                // with the text set so far.
                if (_textInfo?.Font != value)
                {
                    _textInfo = new TextDrawInfo(value)
                    {
                        Text = _text,
                    };
                }

                _font = value;

                this.StopAnimation();
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if (value != _text)
                {
                    // Without a font, only _text is stored. The Font setter later builds the draw
                    // info from it.
                    if (_font != null)
                    {
                        if (_textInfo == null)
                        {
                            _textInfo = new TextDrawInfo(_font);
                        }
                        _textInfo.Text = value;
                    }

                    _text = value;
                }

                // The animation is stopped even when the text is unchanged, so assigning text
                // always resets opacity and position.
                this.StopAnimation();
            }
        }

        public Origin TextOrigin
        {
            get;
            set;
        }

        public int BadgeValue
        {
            get { return _badgeValue; }
            set
            {
                if (value != _badgeValue)
                {
                    if (_badgeTextInfo == null)
                    {
                        // This draw info uses the extra-small font only when the badge is set
                        // before Load, because Load replaces it with one using the screen caption
                        // font.
                        _badgeTextInfo = new TextDrawInfo(Theme.XSmallFont);
                    }
                    // Invariant culture keeps the digits free of locale formatting.
                    _badgeTextInfo.Text = value.ToString(CultureInfo.InvariantCulture);

                    _badgeValue = value;
                }

                this.StopAnimation();
            }
        }

        public override void Load()
        {
            base.Load();

            _badgeTextInfo = new TextDrawInfo(Theme.ScreenCaptionFont)
            {
                Text = BadgeValue.ToString(CultureInfo.InvariantCulture),
            };
        }

        public override void Measure()
        {
            base.Measure();

            // The text area is fixed in local space, independent of the control's size: x 56, y
            // 16, 275 by 58.
            _textBounds = new Rectangle(56, 16, 275, 58);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Update(gameTime);
                _fadeOpacity = _fadeAnimation.Value;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawTexture(Theme.SelectionBackgroundTexture, Vector2.Zero);

            // Empty text draws nothing but the background, so a badge never shows without text.
            if (_textInfo != null && !String.IsNullOrEmpty(_textInfo.Text))
            {
                Rectangle bounds = _textBounds;
                context.DrawText(_textInfo, bounds, ForegroundColor * _fadeOpacity, TextOrigin);

                if (BadgeValue > 0)
                {
                    Vector2 center = bounds.Center.ToVector2();
                    // The badge sits 30 right of the text area, centred at (361, 45) for the fixed
                    // bounds, scaled to 0.8. It uses inverted colors: a text-colored disc with
                    // screen-colored digits.
                    context.DrawTexture(Theme.BadgeBackgroundTexture, new Vector2(bounds.Right + 30, center.Y), Theme.ScreenTextColor * _fadeOpacity, Angle.Zero, Origin.Center, new Vector2(0.8f));
                    context.DrawText(_badgeTextInfo, new Vector2(bounds.Right + 30, center.Y), Theme.ScreenColor * _fadeOpacity, Origin.Center, Vector2.One);
                }
            }
        }

        public void ShakeAndFade()
        {
            TimeSpan duration = TimeSpan.FromMilliseconds(120);
            // From 120 ms this gives 20 ms full steps and 10 ms half steps. The half step out to
            // -7, five full swings of shrinking amplitude and the half step back to 0 add up to
            // exactly 120 ms.
            TimeSpan fullStepDuration = duration / 6;
            TimeSpan halfStepDuration = duration / 6 / 2;
            this.StopAnimation();
            this.TranslateFromDelta(Vector2.Zero, new Vector2(-7, 0), TimeSpan.Zero, halfStepDuration, null, () =>
            {
                this.TranslateFromDelta(new Vector2(-7, 0), new Vector2(7, 0), TimeSpan.Zero, fullStepDuration, null, () =>
                {
                    this.TranslateFromDelta(new Vector2(7, 0), new Vector2(-7, 0), TimeSpan.Zero, fullStepDuration, null, () =>
                    {
                        this.TranslateFromDelta(new Vector2(-7, 0), new Vector2(7, 0), TimeSpan.Zero, fullStepDuration, null, () =>
                        {
                            this.TranslateFromDelta(new Vector2(7, 0), new Vector2(-3.5f, 0), TimeSpan.Zero, fullStepDuration, null, () =>
                            {
                                this.TranslateFromDelta(new Vector2(-3.5f, 0), new Vector2(3.5f, 0), TimeSpan.Zero, fullStepDuration, null, () =>
                                {
                                    this.TranslateFromDelta(new Vector2(3.5f, 0), Vector2.Zero, TimeSpan.Zero, halfStepDuration, null, () =>
                                    {
                                        _fadeAnimation.EasingFunction = new LinearEase();
                                        // The fade waits 60 ms, runs 60 ms from the current
                                        // opacity to 0, and then clears the content.
                                        _fadeAnimation.Start(_fadeOpacity, 0, TimeSpan.FromMilliseconds(60), TimeSpan.FromMilliseconds(60), () =>
                                        {
                                            this.Clear();
                                        });
                                    }, new LinearEase());
                                }, new LinearEase());
                            }, new LinearEase());
                        }, new LinearEase());
                    }, new LinearEase());
                }, new LinearEase());
            }, new LinearEase());
        }

        public void GrowAndFade()
        {
            this.StopAnimation();
            // The control grows to 1.2 over 60 ms easing out and shrinks back over 60 ms easing
            // in, then fades the same way as the shake.
            this.ScaleFromDelta(Vector2.One, new Vector2(1.2f), TimeSpan.Zero, TimeSpan.FromMilliseconds(60), null, () =>
            {
                this.ScaleFromDelta(new Vector2(1.2f), Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(60), null, () =>
                {
                    _fadeAnimation.EasingFunction = new LinearEase();
                    _fadeAnimation.Start(_fadeOpacity, 0, TimeSpan.FromMilliseconds(60), TimeSpan.FromMilliseconds(60), () =>
                    {
                        this.Clear();
                    });
                }, new CubicEase(EasingMode.EaseIn));
            }, new CubicEase(EasingMode.EaseOut));
        }

        public void Fade()
        {
            this.StopAnimation();
            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
            // This fades over 120 ms with no delay, then clears.
            _fadeAnimation.Start(_fadeOpacity, 0, TimeSpan.Zero, TimeSpan.FromMilliseconds(120), this.Clear);
        }

        /// <summary>
        /// This bypasses the setters, so no animation is stopped and opacity stays at 0. The next
        /// Text or BadgeValue assignment restores it through StopAnimation.
        /// </summary>
        private void Clear()
        {
            _text = null;
            if (_textInfo != null)
            {
                _textInfo.Text = null;
            }

            _badgeValue = 0;
            if (_badgeTextInfo != null)
            {
                _badgeTextInfo.Text = null;
            }
        }

        /// <summary>
        /// Besides the base animations, this stops the fade and resets opacity, translation and
        /// scale to rest values.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();

            _fadeAnimation.Stop();
            _fadeOpacity = 1;

            this.Translation = Vector2.Zero;
            this.Transform.Scale = Vector2.One;
        }
    }
}
