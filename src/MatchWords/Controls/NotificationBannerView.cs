/*
 * A banner that shows a message by sliding down by its own height, then slides back and hides
 * after a delay. Show starts the slide-in and, when it finishes, chains Hide with the visible
 * duration. Hide slides back, and as it starts it clears the current message id and completes any
 * task still pending from ToggleAsync. The message id lets a second toggle of the same message
 * close it instead of showing it again. Any press on the banner hides it at once.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.Logic;
using MatchWords.View;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls;

public sealed class NotificationBannerView : Control
{
    private FontAsset _font;
    private Label _messageLabel;
    private string _messageId;
    /// <summary>
    /// Pending result of the latest ToggleAsync call; it is completed with true when that banner
    /// hides or is replaced.
    /// </summary>
    private TaskCompletionSource<bool> _tcs;
    private TimeSpan _visibleDuration;

    public NotificationBannerView()
    {
        Visible = false;
        HitTestVisible = true;
        ForegroundColor = Color.White;
        BackgroundColor = Color.Red;
    }

    private ThemeManager Theme => ThemeManager.Instance;

    public FontAsset Font
    {
        get => _font;
        set
        {
            _font = value;
            // Font may be set before Load creates the label; in that case Load applies the stored
            // _font.
            if (_messageLabel != null)
            {
                _messageLabel.Font = _font;
            }
        }
    }

    public override void Load()
    {
        base.Load();

        _messageLabel = new Label
        {
            Font = _font,
            Origin = Origin.BottomCenter,
            TextOrigin = Origin.Center,
            AutoSize = true
        };
        AddChild(_messageLabel);
    }

    public override void Measure()
    {
        base.Measure();

        _messageLabel.Size = new Size(Size.Width, 0);
    }

    public override void Arrange()
    {
        base.Arrange();

        // The label is anchored by its bottom-center, 15 pixels above the control's bottom edge.
        _messageLabel.Position = new Vector2(RenderBounds.Center.X, RenderBounds.Bottom - 15);

        // When a relayout happens while the banner is shown, it is snapped to its fully shown
        // offset, and its hide timer starts again.
        if (Visible)
        {
            StopAnimation();
            Translation = new Vector2(0, Size.Height);
            Hide(_visibleDuration);
        }
    }

    public void Toggle(string message, string messageId)
    {
        // The id is compared with the message now shown. A null id also matches while no
        // id-bearing message is shown, and then the call hides.
        if (messageId == _messageId)
        {
            Hide();
        }
        else
        {
            Show(message, messageId, TimeSpan.FromMilliseconds(10000));
        }
    }

    public Task ToggleAsync(string message, string messageId)
    {
        if (messageId == _messageId)
        {
            SoundService.Instance.Play(Theme.MenuCloseSound);
            Hide();
            // Closing returns an already completed task with the result false.
            return Task.FromResult(false);
        }
        else
        {
            SoundService.Instance.Play(Theme.MenuSelectSound);
            // Any earlier pending task is completed before it is replaced, so its awaiter is
            // released.
            if (_tcs != null)
            {
                var tcs = _tcs;
                _tcs = null;
                tcs.TrySetResult(true);
            }
            _tcs = new();
            var task = _tcs.Task;
            Show(message, messageId, TimeSpan.FromMilliseconds(10000));
            return task;
        }
    }

    public void Show(string message)
    {
        // Messages without an id stay visible for 1 second; toggled ones stay for 10 seconds.
        Show(message, null, TimeSpan.FromMilliseconds(1000));
    }

    private void Show(string message, string messageId, TimeSpan visibleDuration)
    {
        Trace.Write(TraceCategory.UI, "{0}", message);
        _messageLabel.Text = message;
        _messageId = messageId;
        // The label color is copied from the control on each show, so a changed ForegroundColor
        // applies from the next message.
        _messageLabel.ForegroundColor = ForegroundColor;
        _visibleDuration = visibleDuration;

        // Stopping cancels any pending delayed Hide, so a new message restarts the hide timer.
        StopAnimation();
        // The slide moves from 0 to Size.Height over 250 ms. Visible is set at its start, and Hide
        // is scheduled once it ends.
        TranslateFromDelta(
            Vector2.Zero,
            new Vector2(0, Size.Height),
            TimeSpan.Zero,
            TimeSpan.FromMilliseconds(250),
            () => { Visible = true; },
            () => { Hide(visibleDuration); },
            new CubicEase(EasingMode.EaseOut));
    }

    public void Hide()
    {
        Hide(TimeSpan.Zero);
    }

    private void Hide(TimeSpan delay)
    {
        // After the delay, the translation eases back to zero over 250 ms, and Visible is cleared
        // once it arrives.
        TranslateToDelta(
            Vector2.Zero,
            delay,
            TimeSpan.FromMilliseconds(250),
            () =>
            {
                _messageId = null;
                if (_tcs != null)
                {
                    var tcs = _tcs;
                    _tcs = null;
                    tcs.TrySetResult(true);
                }
            },
            () => { Visible = false; },
            new CubicEase(EasingMode.EaseOut));
    }

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        // A press is consumed and hides the banner; every other pointer state goes to the base
        // handling.
        if (e.State == PointerEventState.Began)
        {
            Hide();
            return true;
        }
        return base.HandlePointerEvent(e);
    }
}
