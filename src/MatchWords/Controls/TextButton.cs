/*
 * A tappable button whose visible content (background texture, optional icon, text and optional
 * caption) is drawn by a private child control, so press feedback scales that child without moving
 * the outer bounds. The outer control takes pointer input through a tap recognizer. On a tap it
 * plays a sound and calls TappedAction; on a long press it calls LongPressAction; with AutoDisable
 * it can disable itself after either. The text draw info is built in the Font setter, so text set
 * before Font is picked up when Font arrives. When AutoSize is on, Measure widens the button to
 * fit the text, within MinSize and MaxSize.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls;

public sealed class TextButton : Control
{
    /// <summary>
    /// Created in Load and sized and centered on every layout pass; it draws all of the button's
    /// content.
    /// </summary>
    private InnerButton _innerButton;
    private FontAsset _font;
    private string _text;
    private string _caption;
    private TextDrawInfo _textDrawInfo;
    private TextDrawInfo _captionDrawInfo;
    private readonly TapGestureRecognizer _tapRecognizer;
    /// <summary>
    /// A tap does anything, including the sound and AutoDisable, only while this is set.
    /// </summary>
    public Action TappedAction;
    public Action LongPressAction;
    /// <summary>
    /// Enabled is cleared before the action is invoked; while disabled, the inner button draws the
    /// text at half color.
    /// </summary>
    public bool AutoDisable;
    public float BorderWidth;
    public bool AutoSize;
    public Size MaxSize;
    public Size MinSize;
    public Scale9TextureAsset BackgroundTexture;
    public Scale9TextureAsset BackdropTexture;
    /// <summary>
    /// The backdrop rectangle extends past the render bounds by these amounts on each side.
    /// </summary>
    public Thickness BackdropTexturePadding;

    public TextButton()
    {
        HitTestVisible = true;
        _tapRecognizer = new(this)
        {
            BeginGesture = OnBeginGesture,
            EndGesture = OnEndGesture,
            Tapped = OnTapped,
            LongPressed = OnLongPressed
        };
        IconTint = Color.White;
    }

    private MatchWords.View.ThemeManager Theme => MatchWords.View.ThemeManager.Instance;

    public FontAsset Font
    {
        get => _font;
        set
        {
            if (value == _font)
            {
                return;
            }
            _font = value;
            // The draw info is rebuilt on every font change and carries over the current text.
            _textDrawInfo = new(value)
            {
                Text = _text
            };
        }
    }

    public string Text
    {
        get => _text;
        set
        {
            if (value == _text)
            {
                return;
            }
            _text = value;
            var textDrawInfo = _textDrawInfo;
            if (textDrawInfo != null)
            {
                textDrawInfo.Text = value;
                // With AutoSize, a text change invalidates layout so that Measure recomputes the
                // width.
                if (AutoSize)
                {
                    InvalidateLayout();
                }
            }
        }
    }

    public Origin TextOrigin { get; set; }

    public string Caption
    {
        get => _caption;
        set
        {
            if (value == _caption)
            {
                return;
            }
            _caption = value;
            var captionDrawInfo = _captionDrawInfo;
            if (captionDrawInfo == null)
            {
                // CaptionFont is read only here, when the first caption is set; later captions
                // reuse this draw info.
                _captionDrawInfo = captionDrawInfo = new(CaptionFont)
                {
                    Text = value
                };
            }
            else
            {
                captionDrawInfo.Text = value;
            }
        }
    }

    public FontAsset CaptionFont { get; set; }

    public TextureAsset Icon { get; set; }

    public Color IconTint { get; set; }

    public override float Opacity
    {
        get => base.Opacity;
        set
        {
            base.Opacity = value;
            // Opacity is passed on to the inner button because that child draws the visible
            // content. Before Load creates the child, Load passes it on.
            if (_innerButton != null)
            {
                _innerButton.Opacity = value;
            }
        }
    }

    public override void Load()
    {
        base.Load();
        _innerButton = new InnerButton(this)
        {
            Origin = Origin.Center,
            Opacity = this.Opacity
        };
        AddChild(_innerButton);
    }

    public override void Measure()
    {
        base.Measure();

        if (_textDrawInfo != null && AutoSize)
        {
            // Text width plus 120, capped by MaxSize.Width and then raised to at least
            // MinSize.Width, so MinSize wins if the two conflict. For example, a text width of 200
            // gives 320; with MinSize 100 and MaxSize 300 the result is 300.
            var width = Math.Max(MinSize.Width, Math.Min(MaxSize.Width, (int)_textDrawInfo.Measure.X + 40 * 3));
            Size = new(width, Size.Height);
        }
        // The inner button always matches the outer size, which is set again on each measure.
        _innerButton.Size = Size;
    }

    public override void Arrange()
    {
        base.Arrange();

        // Centering with a center origin makes the press scaling shrink toward the middle.
        _innerButton.Position = new Vector2(Size.Width / 2, Size.Height / 2);
    }

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
        // The recognizer needs per-frame updates for its long-press timing.
        _tapRecognizer.Update(gameTime);
    }

    public override void Draw(DrawContext context, GameTime gameTime)
    {
        base.Draw(context, gameTime);

        if (BackdropTexture != null)
        {
            var renderBounds = RenderBounds;
            var destination = new Rectangle(
                (int)(renderBounds.X - BackdropTexturePadding.Left),
                (int)(renderBounds.Y - BackdropTexturePadding.Top),
                (int)(renderBounds.Width + BackdropTexturePadding.Horizontal),
                (int)(renderBounds.Height + BackdropTexturePadding.Vertical)
            );
            // The backdrop is drawn untinted over the padded rectangle.
            context.DrawTexture(BackdropTexture, destination, Color.White);
        }
    }

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        return _tapRecognizer.HandlePointerEvent(e);
    }

    public void OnBeginGesture(PointerEventArgs e)
    {
        // A press scales the content to 0.9 over 100 ms with ease-out; the end of the gesture
        // scales it back to 1 over 50 ms.
        _innerButton.ScaleTo(new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100), ease: new CubicEase(EasingMode.EaseOut));
    }

    public void OnEndGesture(PointerEventArgs e)
    {
        _innerButton.ScaleTo(new Vector2(1f), TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
    }

    public void OnTapped(TappedEventArgs e)
    {
        if (TappedAction != null)
        {
            SoundService.Instance.Play(Theme.MenuSelectSound);
            if (AutoDisable)
            {
                Enabled = false;
            }
            TappedAction?.Invoke();
        }
    }

    private void OnLongPressed()
    {
        // Unlike a tap, a long press plays no sound.
        if (LongPressAction != null)
        {
            if (AutoDisable)
            {
                Enabled = false;
            }
            LongPressAction?.Invoke();
        }
    }

    private sealed class InnerButton : Control
    {
        private readonly TextButton _parent;

        internal InnerButton(TextButton parent)
        {
            _parent = parent;
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // The child draws only from the parent's state, so it checks the parent's visibility
            // first.
            if (!_parent.Visible)
            {
                return;
            }

            base.Draw(context, gameTime);

            var foregroundColor = _parent.ForegroundColor;
            if (!_parent.Enabled)
            {
                // A disabled button has its text color multiplied by 0.5.
                foregroundColor *= 0.5f;
            }

            var renderBounds = _parent.RenderBounds;
            if (_parent.BackgroundTexture != null)
            {
                context.DrawTexture(_parent.BackgroundTexture, renderBounds, Color.White);
            }

            if (_parent.Icon != null)
            {
                // The icon is 60% of the button height. For example, a height of 100 gives a 60 px
                // icon, starting at y 20 and x 30.
                var iconSize = (int)(renderBounds.Height * 0.6f);
                var iconRect = new Rectangle(30, (renderBounds.Height - iconSize) / 2, renderBounds.Width, iconSize);
                context.DrawTexture(_parent.Icon, iconRect, _parent.IconTint, Origin.MiddleLeft, Angle.Zero);
            }

            if (_parent.Caption == null)
            {
                // Without a caption, the single text line is inset 45 px on each side and 3 px top
                // and bottom. A left-aligned text (TextOrigin.X 0) with an icon gets 70 px more on
                // the left.
                var leftOffset = 45;
                var rightOffset = 45;
                if (_parent.Icon != null)
                {
                    if (_parent.TextOrigin.X == 0)
                    {
                        leftOffset += 70;
                    }
                }

                // For example, a 400 px wide button with an icon and left-aligned text gives a
                // left inset of 115 and a text width of 240.
                var textRect = new Rectangle(renderBounds.X + leftOffset, renderBounds.Y + 3, renderBounds.Width - leftOffset - rightOffset, renderBounds.Height - 6);
                context.DrawText(_parent._textDrawInfo, textRect, foregroundColor, _parent.TextOrigin);
            }
            else
            {
                Rectangle textRect;
                // The horizontal insets depend on whether an icon is shown and whether the text is
                // left-aligned. Every case uses a top inset of 12 and 16 px less height.
                if (_parent.Icon != null)
                {
                    if (_parent.TextOrigin.X == 0)
                    {
                        textRect = new Rectangle(renderBounds.X + 120, renderBounds.Y + 12, renderBounds.Width - 135 - 25, renderBounds.Height - 16);
                    }
                    else
                    {
                        textRect = new Rectangle(renderBounds.X + 70, renderBounds.Y + 12, renderBounds.Width - 140, renderBounds.Height - 16);
                    }
                }
                else
                {
                    textRect = new Rectangle(renderBounds.X + 20, renderBounds.Y + 12, renderBounds.Width - 40, renderBounds.Height - 16);
                }
                // The top 60% holds the main text and the rest, less 16 px, holds the caption. For
                // example, a height of 100 gives an area of 84, a main height of 50 and a caption
                // height of 18.
                var mainTextRect = new Rectangle(textRect.X, textRect.Y, textRect.Width, textRect.Height * 6 / 10);
                var captionRect = new Rectangle(textRect.X, mainTextRect.Bottom, textRect.Width, textRect.Bottom - mainTextRect.Bottom - 16);
                context.DrawText(_parent._textDrawInfo, mainTextRect, foregroundColor, _parent.TextOrigin);
                context.DrawText(_parent._captionDrawInfo, captionRect, foregroundColor, _parent.TextOrigin);
            }
        }
    }
}
