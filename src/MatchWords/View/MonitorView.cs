/*
 * Draws a hanging monitor that slides into view and shows, in order of priority, an animated icon,
 * a static icon, or a caption above a scaled value with an optional league-zone arrow. A corner
 * badge with text or an icon is drawn on top. Show starts the slide and switches the screen
 * content on or off. Blink uses a private GameTimer, which Update advances each frame, to blank
 * the content three times. StopAnimation clears that timer and resets the blink state and
 * translation. Every pointer event goes to a tap recognizer, which Update also advances, and a tap
 * invokes TappedAction.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MatchWords.Controls;

namespace MatchWords.View
{
    public sealed class MonitorView : Control
    {
        private TextDrawInfo textInfo;
        private Vector2 textScale;
        private TextDrawInfo captionTextInfo;
        private TextDrawInfo badgeTextInfo;
        private TapGestureRecognizer tapRecognizer;
        private bool isOn;
        private bool isBlinkOn;
        /// <summary>
        /// Drives Blink's delays; it only advances when Update runs, and StopAnimation clears it.
        /// </summary>
        private GameTimer gameTimer;

        public MonitorView()
        {
            this.HitTestVisible = true;
            this.tapRecognizer = new TapGestureRecognizer(this)
            {
                Tapped = this.OnTapped,
            };
            this.ForegroundColor = this.Theme.ScreenTextColor;
            this.BadgeBackgroundColor = this.Theme.BadgeBackgroundColor;
            this.BadgeForegroundColor = this.Theme.BadgeForegroundColor;
            // By default the monitor slides 200 units down when shown.
            this.OnPosition = new Vector2(0, 200);
            this.gameTimer = new GameTimer();
        }

        /// <summary>
        /// Gets the current theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        public string Caption
        {
            get => this.captionTextInfo?.Text;
            set
            {
                // The caption's draw info is created on first assignment with the caption font and
                // reused after that.
                if (this.captionTextInfo == null)
                {
                    this.captionTextInfo = new TextDrawInfo(this.Theme.ScreenCaptionFont) { Text = value };
                }
                else
                {
                    this.captionTextInfo.Text = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get => this.textInfo?.Text;
            set
            {
                if (this.textInfo == null)
                {
                    this.textInfo = new TextDrawInfo(this.Theme.ScreenNormalFont) { Text = value };
                }
                else
                {
                    this.textInfo.Text = value;
                }

                // Shrinks the value so it fits in 86 units of width and never enlarges it. For
                // example, text measuring 172 wide gets scale 0.5, and text 60 wide stays at 1. A
                // zero width divides to positive infinity, so the scale is 1.
                this.textScale = new Vector2(MathF.Min(1.0f, 86f / this.textInfo.Measure.X));
            }
        }

        public string BadgeText
        {
            get => this.badgeTextInfo?.Text;
            set
            {
                // Assigning null discards the draw info, so the badge is drawn only when text or
                // an icon is set.
                if (value == null)
                {
                    this.badgeTextInfo = null;
                    return;
                }

                if (this.badgeTextInfo == null)
                {
                    this.badgeTextInfo = new TextDrawInfo(this.Theme.XXSmallFont) { Text = value };
                }
                else
                {
                    this.badgeTextInfo.Text = value;
                }
            }
        }

        public TextureAsset BadgeIcon { get; set; }

        public Color BadgeBackgroundColor { get; set; }
        
        public Color BadgeForegroundColor { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether the monitor is on or off.
        /// </summary>
        public bool IsOn => this.isOn;

        /// <summary>
        /// Gets or sets the icon texture.  If null, this control will show the caption instead.
        /// </summary>
        public TextureAsset Icon { get; set; }

        /// <summary>
        /// Gets or sets an animated icon.
        /// </summary>
        public AnimatedTexture AnimatedIcon { get; set; }

        /// <summary>
        /// Zero draws the value centered. Positive adds a green promotion arrow and negative a red
        /// demotion arrow beside the value.
        /// </summary>
        public int LeagueZone { get; set; }

        /// <summary>
        /// Gets or sets the translation applied when the monitor is shown.
        /// </summary>
        public Vector2 OnPosition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the monitor is animating.
        /// </summary>
        public bool IsAnimating { get; set; }

        private Action tappedAction;

        public Action TappedAction
        {
            get => tappedAction;
            set => tappedAction = value;
        }

        /// <summary>
        /// Updates the control.
        /// </summary>
        /// <param name="gameTime">The game time.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Both the blink timer and the animated icon advance here, so Blink and the icon stand
            // still if Update is not called.
            this.gameTimer.Update(gameTime);
            
            if (this.AnimatedIcon != null)
            {
                this.AnimatedIcon.Update(gameTime);
            }

            this.tapRecognizer.Update(gameTime);
        }

        /// <summary>
        /// Called to draw the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="gameTime">The game time.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var renderBounds = this.RenderBounds;
            var center = renderBounds.Center.ToVector2();
            var monitorPosition = new Vector2(center.X, renderBounds.Bottom);
            // The pipe is drawn ending 10 below the control's top, and the monitor body is
            // anchored to the control's bottom center.
            context.DrawTexture(this.Theme.MonitorPipeTexture, new Vector2(center.X, renderBounds.Top + 10), Color.White, Angle.Zero, Origin.BottomCenter);
            context.DrawTexture(this.Theme.MonitorTexture, monitorPosition, Color.White, Angle.Zero, Origin.BottomCenter);
            // The frame is always drawn, but the screen content is drawn only while the monitor is
            // on and the blink phase is lit, which is how Blink blanks it.
            if (this.isOn && this.isBlinkOn)
            {
                if (this.AnimatedIcon != null)
                {
                    context.DrawTexture(this.AnimatedIcon.Texture, new Vector2(center.X, 89), Color.White, Angle.Zero, Origin.Center);
                }
                else if (this.Icon != null)
                {
                    context.DrawTexture(this.Icon, new Vector2(center.X, 89), Color.White, Angle.Zero, Origin.Center);
                }
                else
                {
                    // The caption and value use fixed vertical positions (62 and 108), not
                    // positions relative to the render bounds.
                    context.DrawText(this.captionTextInfo, new Vector2(center.X, 62), this.Theme.ScreenTextColor, Origin.Center);

                    var textPosition = new Vector2(center.X, 108);
                    if (this.LeagueZone == 0)
                    {
                        context.DrawText(this.textInfo, textPosition, this.ForegroundColor, Origin.Center, this.textScale);
                    }
                    else
                    {
                        // With a zone arrow, the value shifts left by 15 scaled units, and the
                        // arrow starts 6 scaled units inside the text's right edge. For example,
                        // at scale 0.5 the text moves left 7.5, and a value 172 wide puts the
                        // arrow at point.X + (86 - 6) * 0.5 = point.X + 40.
                        var textOffset = 15 * this.textScale.X;
                        var point = new Vector2(center.X - textOffset, 108);
                        context.DrawText(this.textInfo, point, this.ForegroundColor, Origin.Center, this.textScale);
                        if (this.LeagueZone > 0)
                        {
                            context.DrawTexture(this.Theme.PromoZoneIconTexture, new Vector2(point.X + (this.textInfo.Measure.X *0.5f - 6) * this.textScale.X, 108), Theme.GreenColor, Angle.Zero, Origin.MiddleLeft, this.textScale);
                        }
                        else
                        {
                            context.DrawTexture(this.Theme.DemoZoneIconTexture, new Vector2(point.X + (this.textInfo.Measure.X * 0.5f - 6) * this.textScale.X, 108), Theme.RedColor, Angle.Zero, Origin.MiddleLeft, this.textScale);
                        }
                    }
                }

                // The badge appears when it has text or an icon, and an icon takes the place of
                // the text. The badge background and text are drawn at 1.1 scale; the icon is
                // drawn unscaled.
                if ((this.badgeTextInfo != null && this.badgeTextInfo.Text != null) || this.BadgeIcon != null)
                {
                    var badgePosition = new Vector2(150, 25);
                    var badgeScale = new Vector2(1.1f, 1.1f);
                    context.DrawTexture(this.Theme.BadgeBackgroundTexture, badgePosition, this.BadgeBackgroundColor, Angle.Zero, origin: Origin.Center, scale: badgeScale);
                    if (this.BadgeIcon == null)
                    {
                        context.DrawText(this.badgeTextInfo, badgePosition, this.BadgeForegroundColor, Origin.Center, scale: badgeScale);
                    }
                    else
                    {
                        context.DrawTexture(this.BadgeIcon, badgePosition, this.BadgeForegroundColor, Angle.Zero, origin: Origin.Center);
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the monitor.
        /// </summary>
        /// <param name="show">Boolean flag indicating whether to show or hide the monitor.</param>
        public void Show(bool show)
        {
            // Showing slides toward OnPosition and hiding slides back to zero over two seconds of
            // linear motion. IsAnimating is set by the start callback and cleared by the
            // completion callback.
            var position = show ? this.OnPosition : Vector2.Zero;
            this.TranslateToDelta(position, TimeSpan.Zero, TimeSpan.FromSeconds(2), () =>
            {
                this.IsAnimating = true;
            }, () =>
            {
                this.IsAnimating = false;
            }, new LinearEase(), false);

            // The on-state and enabled flag change at once rather than after the slide, so the
            // content appears or disappears as the slide begins.
            if (show)
            {
                this.Enabled = true;
                this.isOn = true;
                this.isBlinkOn = true;
                this.AnimatedIcon?.StartAnimation(true);
            }
            else
            {
                this.Enabled = false;
                this.isOn = false;
                this.AnimatedIcon?.StopAnimation();
            }
        }

        /// <summary>
        /// Animates the text and icon (blink) to indicate a new message has arrived.
        /// </summary>
        public async void Blink(TimeSpan delay)
        {
            await gameTimer.DelayAsync(delay);
            for (var i = 0; i < 3; i++)
            {
                if (i != 0)
                {
                    await gameTimer.DelayAsync(TimeSpan.FromMilliseconds(250));
                }

                this.isBlinkOn = false;
                await gameTimer.DelayAsync(TimeSpan.FromMilliseconds(125));
                this.isBlinkOn = true;
            }
        }

        /// <summary>
        /// Clears the blink timer and forces the lit phase, so an interrupted Blink cannot leave
        /// the content dark. It also clears IsAnimating and snaps the translation back to zero.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();
            this.AnimatedIcon?.StopAnimation();
            this.gameTimer.Clear();
            this.isBlinkOn = true;
            this.IsAnimating = false;
            this.Translation = Vector2.Zero;
        }

        /// <summary>
        /// Handles pointer events.
        /// </summary>
        /// <param name="e">The <see cref="PointerEventArgs"/> instance containing the event data.</param>
        /// <returns>True if event is handled; otherwise, false.</returns>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return this.tapRecognizer.HandlePointerEvent(e);
        }

        private void OnTapped(TappedEventArgs e)
        {
            this.TappedAction?.Invoke();
        }
    }
}
