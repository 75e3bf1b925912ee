/*
 * Shows a message popover, optionally with an OK button, and reports how it was closed. ShowAsync
 * returns a task that Dismiss completes with Ok or None, while Show only displays the popover.
 * InternalShow sets the text and decides the light-dismiss, passthrough and modal or blur state on
 * the scene. It then sizes the control with Autosize and scales it in, and the popover becomes
 * visible when that animation enters. The OK button, Hide and pointer presses handled by
 * HandlePointerEvent or PreviewPointerEvent all close it through Dismiss. Load must run before any
 * show, because it creates the text block and button that InternalShow writes to.
 */
using System;
using System.Threading.Tasks;

using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;

using Microsoft.Xna.Framework;

using MatchWords.View;

namespace MatchWords.Controls
{
    public sealed class NotificationPopoverView : Control
    {
        #region Constructors
        public NotificationPopoverView()
        {
            // Hit testing is on so pointer presses reach HandlePointerEvent. The control starts
            // hidden, and only the scale-in enter callback in InternalShow makes it visible.
            HitTestVisible = true;

            this.Visible = false;
        }
        #endregion

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        /// <summary>
        /// The setter pushes the font to the children only when they already exist. Before Load,
        /// only the text block picks up _font, because Load gives the OK button the theme's screen
        /// font.
        /// </summary>
        public FontAsset Font
        {
            get { return _font; }
            set
            {
                _font = value;
                if (_textBlock != null)
                {
                    _textBlock.Font = value;
                }
                if (_okButton != null)
                {
                    _okButton.Font = value;
                }
            }
        }

        public override void Load()
        {
            base.Load();

            _textBlock = new TextBlock
            {
                Font = _font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
            };
            this.AddChild(_textBlock);

            // The button stays hidden until InternalShow receives button text.
            _okButton = new TextButton
            {
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Font = Theme.ScreenNormalFont,
                BackgroundTexture = Theme.TextButtonBackgroundTexture,
                TappedAction = OkButton_Tapped,
                AutoDisable = true,
                AutoSize = true,
                MinSize = new Size(240, 120),
                Visible = false,
            };
            this.AddChild(_okButton);
        }

        /// <summary>
        /// The text block is narrowed by 80 (40 per side). The button width is capped at 40 less
        /// than the popover, and its height is fixed at the 100 max height.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            _textBlock.Size = new Size(Size.Width - 80, _textBlock.Size.Height);
            _okButton.MaxSize = new Size(Size.Width - 40, 100);
            _okButton.Size = new Size(0, _okButton.MaxSize.Height);
        }

        public override void Arrange()
        {
            base.Arrange();
            
            // The control's height is recomputed here from the measured text, so layout follows
            // the current message.
            Autosize();
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Only the background is drawn here, over _backgroundBounds, which reaches 200 above
            // the control's top.
            context.DrawTexture(Theme.PopoverBackgroundTexture, _backgroundBounds, Color.White);
        }

        /// <summary>
        /// With a button and a text height of 50, the height is 50 + 100 + 100 = 250. The text sits
        /// at y 40 and ends at 90, and the button at 250 - 100 - 40 = 110. Without a button the
        /// height is 50 + 60 = 110, with the text at y 30.
        /// </summary>
        private void Autosize()
        {
            _textBlock.Measure();

            Vector2 center = RenderBounds.Center.ToVector2();
            if (_okButton.Visible)
            {
                Size = new Size(Size.Width, _textBlock.Size.Height + _okButton.Size.Height + 100);
                _textBlock.Position = new Vector2(center.X, 40);
                _okButton.Position = new Vector2(center.X, Size.Height - _okButton.Size.Height - 40);
            }
            else
            {
                Size = new Size(Size.Width, _textBlock.Size.Height + 60);
                _textBlock.Position = new Vector2(center.X, 30);
            }

            // This keeps the 200-pixel background extension on screen with a 10-pixel margin. With
            // a top of 50 and a Translation.Y of 100, 50 + 100 - 200 < 0, so Translation.Y becomes
            // 160 and the shifted top lands at 210.
            if (this.Bounds.Top + Translation.Y - 200 < 0)
            {
                Translation = new Vector2(Translation.X, -this.Bounds.Top + 200 + 10);
            }

            // The rectangle is in local space. It starts 200 above the top and is 200 taller, so
            // its bottom still meets the control's bottom.
            _backgroundBounds = new Rectangle(0, -200, Size.Width, Size.Height + 200);
        }

        private void OkButton_Tapped()
        {
            SoundService.Instance.Play(Theme.MenuCloseSound, 1, false);
            // Only the OK button completes a ShowAsync task with Ok. Every other way of closing
            // yields None.
            Dismiss(ButtonId.Ok);
        }

        private void LightDismiss()
        {
            SoundService.Instance.Play(Theme.MenuCloseSound, 1, false);
            Dismiss(ButtonId.None);
        }

        /// <summary>
        /// The scene's modal state is cleared and the control hidden before Dismissed runs. _tcs is
        /// cleared before TrySetResult, so a continuation that runs synchronously can call
        /// ShowAsync again without hitting the already-displayed guard.
        /// </summary>
        private void Dismiss(ButtonId result)
        {
            Trace.Write(TraceEvent.Popover_Dismissed);

            if (this.Scene.ModalControl != null)
            {
                this.Scene.ModalControl = null;
            }
            this.Visible = false;

            Dismissed?.Invoke();

            TaskCompletionSource<ButtonId> tcs = _tcs;
            if (tcs != null)
            {
                _tcs = null;
                tcs.TrySetResult(result);
            }
        }

        /// <summary>
        /// This returns at once when no ShowAsync task is pending, including after a plain Show.
        /// </summary>
        public async Task WaitForDismiss()
        {
            TaskCompletionSource<ButtonId> tcs = _tcs;
            if (tcs != null)
            {
                await tcs.Task;
            }
        }

        /// <summary>
        /// If a task is already pending, this returns a completed None and shows nothing.
        /// Passthrough defaults to true exactly when there is no button text. invisibilityDuration
        /// becomes the delay before the scale-in.
        /// </summary>
        public Task<ButtonId> ShowAsync(string message, Vector2 translation = default, bool? dismissOnTouch = null, string buttonText = null, bool? blurBackground = null, bool? passthrough = null, TimeSpan? invisibilityDuration = null)
        {
            if (_tcs != null)
            {
                Trace.Write(TraceEvent.Popover_NoMultipleTasks, $"Modal instructions already displayed. '{_textBlock?.Text}'/'{_okButton?.Text}'");
                return Task.FromResult(ButtonId.None);
            }

            var tcs = new TaskCompletionSource<ButtonId>();
            _tcs = tcs;

            if (passthrough == null)
            {
                passthrough = buttonText == null;
            }

            InternalShow(message, translation, dismissOnTouch, passthrough.Value, buttonText, blurBackground, invisibilityDuration);

            return tcs.Task;
        }

        public void Show(string text, Vector2 translation = default, bool? dismissOnTouch = true, bool passthrough = true, string buttonText = null, bool? blurBackground = null)
        {
            // Show creates no task, so this guard refuses it only while a ShowAsync task is
            // pending.
            if (_tcs != null)
            {
                Trace.Write(TraceEvent.Popover_NoMultipleShows, $"Modal instructions already displayed. '{_textBlock?.Text}'/'{_okButton?.Text}'");
                return;
            }

            InternalShow(text, translation, dismissOnTouch, passthrough, buttonText, blurBackground);
        }

        // Callers should have checked whether instructions are currently being displayed, and avoided displaying more than one at a time
        private void InternalShow(string text, Vector2 translation = default, bool? lightDismiss = true, bool passthrough = true, string buttonText = null, bool? blurBackground = null, TimeSpan? delay = null)
        {
            this.Translation = translation;

            _textBlock.ForegroundColor = this.ForegroundColor;
            _textBlock.Text = text;
            Trace.Write(TraceEvent.Popover_Text, "{0}", text);

            // When the caller leaves it null, light dismiss is on only if there is no button.
            _lightDismissEnabled = lightDismiss ?? buttonText == null;
            _passthroughEnabled = passthrough;

            if (blurBackground == null)
            {
                // The default blur applies only to a popover with no button and no passthrough.
                blurBackground = buttonText == null && !passthrough;
            }
            // With passthrough there is no modal control. Otherwise the popover is modal only if
            // it can be closed by light dismiss or a button, and with neither it is left
            // non-modal.
            if (_passthroughEnabled)
            {
                this.Scene.ModalControl = null;
            }
            else if (_lightDismissEnabled || buttonText != null)
            {
                this.Scene.SetModalControl(this, blurBackground.Value, Theme.BlurOverlayColor, true);
            }
            else
            {
                this.Scene.ModalControl = null;
            }

            if (buttonText != null)
            {
                _okButton.Text = buttonText;
                _okButton.ForegroundColor = Theme.BlackColor;
                _okButton.Visible = true;
                _okButton.Enabled = true;
                Trace.Write(TraceEvent.Popover_Button, "{0}", buttonText);
            }
            else
            {
                _okButton.Visible = false;
            }

            Autosize();

            // Scale is zeroed first so the popover never appears at full size before the 350 ms
            // ease-out scale-in. Visible and the popup sound wait for the enter callback, after
            // any delay.
            this.Scale = Vector2.Zero;
            this.ScaleFrom(Vector2.Zero, Vector2.One, delay ?? TimeSpan.Zero, TimeSpan.FromMilliseconds(350), enter: () =>
            {
                this.Visible = true;

                SoundService.Instance.Play(Theme.MenuPopupSound, 1, false);
            }, null, new CubicEase(EasingMode.EaseOut));
        }

        /// <summary>
        /// This plays the close sound and dismisses with None even when the popover is not showing.
        /// </summary>
        public void Hide()
        {
            SoundService.Instance.Play(Theme.MenuCloseSound, 1, false);

            Dismiss(ButtonId.None);
        }

        #region Input
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (this.Enabled &&
                e.State == PointerEventState.Began &&
                _lightDismissEnabled)
            {
                // With the button visible, only presses outside the popover close it, so presses
                // inside fall to base and can reach the button. Without a button, any press closes
                // it.
                if (_okButton.Visible)
                {
                    // Clicking/tapping anywhere outside of the popover should close it
                    if (!this.HitTest(e))
                    {
                        LightDismiss();
                        return true;
                    }
                }
                else
                {
                    LightDismiss();
                    return true;
                }
            }

            return base.HandlePointerEvent(e);
        }

        /// <summary>
        /// This closes a passthrough, light-dismissable popover on a press outside RenderBounds and
        /// reports the press as consumed. All other presses return false and are left untouched.
        /// </summary>
        public bool PreviewPointerEvent(PointerEventArgs e)
        {
            bool consumed = false;
            if (Visible && _passthroughEnabled && _lightDismissEnabled && e.State == PointerEventState.Began)
            {
                Vector2 p = e.GetPosition(this);
                if (!this.RenderBounds.Contains(p))
                {
                    LightDismiss();
                    consumed = true;
                }
            }
            return consumed;
        }
        #endregion

        #region Fields
        public enum ButtonId
        {
            None,
            Ok,
        }

        /// <summary>
        /// This is raised inside Dismiss before any pending ShowAsync task is completed.
        /// </summary>
        public Action Dismissed;

        private FontAsset _font;
        private TextBlock _textBlock;
        private TextButton _okButton;
        private bool _lightDismissEnabled;
        private bool _passthroughEnabled;
        private Rectangle _backgroundBounds;

        /// <summary>
        /// This is non-null only between ShowAsync and the matching Dismiss.
        /// </summary>
        private TaskCompletionSource<ButtonId> _tcs;
        #endregion
    }
}
