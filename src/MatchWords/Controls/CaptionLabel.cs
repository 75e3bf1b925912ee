/*
 * A tappable control that shows a large value text in its lower half and a dimmed small caption in
 * its upper half. Both labels are created in Load, so the Text and Caption properties need Load to
 * have run first. A tap recognizer shrinks the control while it is pressed and passes taps and
 * long presses on to the assignable Tapped and LongPressed callbacks.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.View;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls;

internal sealed class CaptionLabel : Control
{
    private Label _scoreLabel;
    private Label _scoreCaption;

    private readonly TapGestureRecognizer _tapRecognizer;

    public CaptionLabel()
    {
        // All pointer input goes through this recognizer, which calls these four handlers.
        _tapRecognizer = new(this)
        {
            BeginGesture = OnBeginGesture,
            EndGesture = OnEndGesture,
            Tapped = OnTapped,
            LongPressed = OnLongPressed
        };
        HitTestVisible = true;
    }

    private ThemeManager Theme => ThemeManager.Instance;

    public Action Tapped { get; set; }

    public Action LongPressed { get; set; }

    public string Text
    {
        get => _scoreLabel.Text;
        set => _scoreLabel.Text = value;
    }

    public Rectangle TextRenderBounds => _scoreLabel.TextRenderBounds;

    public string Caption
    {
        get => _scoreCaption.Text;
        set => _scoreCaption.Text = value;
    }

    public override void Load()
    {
        base.Load();

        _scoreLabel = new Label
        {
            Font = Theme.LargeFont,
            Origin = Origin.BottomCenter,
            TextOrigin = Origin.Center,
            ForegroundColor = Color.White,
            Visible = true
        };
        AddChild(_scoreLabel);

        _scoreCaption = new Label
        {
            Font = Theme.XXSmallFont,
            Origin = Origin.TopCenter,
            TextOrigin = Origin.Center,
            ForegroundColor = Color.White * 0.5f,
            Visible = true
        };
        AddChild(_scoreCaption);
    }

    public override void Measure()
    {
        base.Measure();

        // Each label gets half the control's height.
        _scoreLabel.Size = new(Size.Width, Size.Height / 2);
        _scoreCaption.Size = new(Size.Width, Size.Height / 2);
    }

    public override void Arrange()
    {
        base.Arrange();

        var center = RenderBounds.Center.ToVector2();

        // The caption hangs from y 0 by its top-center origin, and the value label stands on the
        // bottom edge by its bottom-center origin. For example, with a height of 100 the caption
        // covers 0 to 50 and the value covers 50 to 100.
        _scoreCaption.Position = new Vector2(center.X, 0);
        _scoreLabel.Position = new Vector2(center.X, Size.Height);
    }

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        // The recognizer's result decides whether the event counts as handled.
        return _tapRecognizer.HandlePointerEvent(e);
    }

    private void OnBeginGesture(PointerEventArgs e)
    {
        // A press shrinks the control to 0.9 over 100 ms, and the end of the gesture restores
        // scale 1 over 50 ms.
        ScaleFrom(Scale, new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
    }

    private void OnEndGesture(PointerEventArgs e)
    {
        ScaleFrom(Scale, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
    }

    private void OnTapped(TappedEventArgs e)
    {
        Tapped?.Invoke();
    }

    private void OnLongPressed()
    {
        LongPressed?.Invoke();
    }
}
