/*
 * Draws text on a pill-shaped background whose width follows the text, with an optional numeric
 * badge on its top-right corner. It plays short shake, grow or fade animations that end by
 * clearing the text and badge. The setters keep the text and badge draw info up to date. Setting
 * Font, Text or BadgeValue, or starting any animation, calls the overridden StopAnimation, which
 * resets opacity, translation and scale so the label is fully shown again.
 */
using System;
using System.Globalization;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.View;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls;

public sealed class RoundedLabel : Control
{
    private FontAsset _font;
    private TextDrawInfo _textInfo;
    private TextDrawInfo _badgeTextInfo;
    private string _text;
    private int _badgeValue;

    public Thickness Padding;

    public RoundedLabel()
    {
    }

    private ThemeManager Theme => ThemeManager.Instance;

    /// <summary>
    /// The draw info keeps the font it was built with, so it is built again on each font change.
    /// </summary>
    public FontAsset Font
    {
        get => _font;
        set
        {
            if (value == _font)
            {
                return;
            }
            if (_textInfo?.Font != value)
            {
                _textInfo = new(value)
                {
                    Text = _text
                };
            }
            _font = value;
            StopAnimation();
        }
    }

    public string Text
    {
        get => _text;
        set
        {
            if (value != _text)
            {
                // Without a font no draw info can be built, so the text is kept only in _text
                // until the Font setter builds the draw info from it.
                if (_font != null)
                {
                    if (_textInfo == null)
                    {
                        _textInfo = new(_font);
                    }
                    _textInfo.Text = value;
                }
                _text = value;
            }
            // This runs even when the value is unchanged, so setting the same text again still
            // cancels a running fade and restores full opacity.
            StopAnimation();
        }
    }

    public Origin TextOrigin { get; set; }

    public int BadgeValue
    {
        get => _badgeValue;
        set
        {
            if (value != _badgeValue)
            {
                if (_badgeTextInfo == null)
                {
                    // The badge draw info is built here if the setter runs before Load.
                    _badgeTextInfo = new(Theme.SmallFont);
                }
                _badgeTextInfo.Text = value.ToString(CultureInfo.InvariantCulture);
                _badgeValue = value;
            }
            StopAnimation();
        }
    }

    public override void Load()
    {
        base.Load();

        // Load rebuilds the badge draw info from the current value, whether or not the setter
        // already built it.
        _badgeTextInfo = new(Theme.SmallFont)
        {
            Text = BadgeValue.ToString(CultureInfo.InvariantCulture)
        };
    }

    public override void Draw(DrawContext context, GameTime gameTime)
    {
        if (_textInfo != null && !string.IsNullOrEmpty(_textInfo.Text))
        {
            // The background is the text width plus horizontal padding, offset by Origin.X across
            // the free width. For example, Size.Width 200, text 80 and padding 20 give a width of
            // 100; an Origin.X of 0.5 gives x 50.
            var rect = new Rectangle((int)((Size.Width - (_textInfo.Measure.X + Padding.Horizontal)) * Origin.X), 0, (int)(_textInfo.Measure.X + Padding.Horizontal), Size.Height);
            context.DrawTexture(Theme.RoundedLabelBackgroundTexture, rect, BackgroundColor * Opacity);
            context.DrawText(_textInfo, rect, ForegroundColor * Opacity, TextOrigin);
            // The badge appears only for positive values. It is centered on the background's
            // top-right corner, with the foreground and background colors swapped.
            if (BadgeValue > 0)
            {
                context.DrawTexture(Theme.BadgeBackgroundTexture, new Vector2(rect.Right, rect.Top), ForegroundColor * Opacity, Angle.Zero, Origin.Center);
                context.DrawText(_badgeTextInfo, new Vector2(rect.Right, rect.Top), BackgroundColor * Opacity, Origin.Center);
            }
        }
    }

    public void ShakeAndFade()
    {
        var animationDuration = TimeSpan.FromMilliseconds(120);
        var fullStepDuration = animationDuration / 6;
        // With 120 ms, a full step is 20 ms and a half step is 10 ms. Two half steps and five full
        // steps sum to 120 ms. The swing goes ±7, then ±3.5, then back to 0, followed by a 60 ms
        // fade and Clear.
        var halfStepDuration = animationDuration / 6 / 2;

        StopAnimation();
        TranslateFromDelta(Vector2.Zero, new Vector2(-7, 0), TimeSpan.Zero, halfStepDuration,
            null,
            () => TranslateFromDelta(new Vector2(-7, 0), new Vector2(7, 0), TimeSpan.Zero, fullStepDuration,
            null,
            () => TranslateFromDelta(new Vector2(7, 0), new Vector2(-7, 0), TimeSpan.Zero, fullStepDuration,
            null,
            () => TranslateFromDelta(new Vector2(-7, 0), new Vector2(7, 0), TimeSpan.Zero, fullStepDuration,
            null,
            () => TranslateFromDelta(new Vector2(7, 0), new Vector2(-3.5f, 0), TimeSpan.Zero, fullStepDuration,
            null,
            () => TranslateFromDelta(new Vector2(-3.5f, 0), new Vector2(3.5f, 0), TimeSpan.Zero, fullStepDuration,
            null,
            () => TranslateFromDelta(new Vector2(3.5f, 0), Vector2.Zero, TimeSpan.Zero, halfStepDuration,
            null,
            () => FadeTo(0, TimeSpan.Zero, TimeSpan.FromMilliseconds(60),
            null,
            Clear))))))));
    }

    public void GrowAndFade()
    {
        StopAnimation();
        // The scale grows to 1.2 over 60 ms with ease-out, then returns to 1 over 60 ms with
        // ease-in. After a further 60 ms delay it fades over 60 ms and calls Clear.
        ScaleFromDelta(Vector2.One, new Vector2(1.2f), TimeSpan.Zero, TimeSpan.FromMilliseconds(60),
        null,
        () => ScaleFromDelta(new Vector2(1.2f), Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(60),
        null,
        () => FadeTo(0, TimeSpan.FromMilliseconds(60), TimeSpan.FromMilliseconds(60),
        null,
        Clear),
        new CubicEase(EasingMode.EaseIn)),
        new CubicEase(EasingMode.EaseOut));
    }

    public void Fade()
    {
        StopAnimation();
        var fromValue = 1f;
        var toValue = 0f;
        var delay = TimeSpan.Zero;
        var duration = TimeSpan.FromMilliseconds(120);
        var easingFunction = new CubicEase(EasingMode.EaseOut);
        FadeFrom(fromValue, toValue, delay, duration, null, Clear, easingFunction);
    }

    private void Clear()
    {
        // Clear writes the fields directly and skips the setters, so StopAnimation does not run
        // and the faded opacity of 0 stays until the next Text or BadgeValue set restores it.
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

    public override void StopAnimation()
    {
        base.StopAnimation();

        // Resetting these after base.StopAnimation returns the label to its resting look, whatever
        // animation was stopped midway.
        Opacity = 1;
        Translation = Vector2.Zero;
        Transform.Scale = Vector2.One;
    }
}
