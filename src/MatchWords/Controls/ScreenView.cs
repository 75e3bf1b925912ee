/*
 * Shows a caption over the player's total score, and on demand slides other statistics or custom
 * messages in from below. A panel twice the control's height holds a resting label pair in its
 * upper half and an animated pair in its lower half. Animate slides the panel up by one height,
 * holds for two seconds (optionally blinking), then plays the next queued item or slides back and
 * refreshes through UpdateView. Score increases count up through a FloatAnimation advanced in
 * Update. A shared GameTimer schedules the hold and blink steps, and clearing it drops the pending
 * ones. Taps cycle through grapes, attendance and streak.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;

using Microsoft.Xna.Framework;

using MatchWords.View;
using MatchWords.ViewModel;

namespace MatchWords.Controls
{
    /// <summary>
    /// A simple control to display informational text, including of current score, scores for other periods, etc.
    /// </summary>
    internal sealed class ScreenView : Control
    {
        public enum ScreenStatistic
        {
            Default,
            Custom,
            Attendance,
            Streak,
            Grapes,
        }

        #region Fields
        private ScreenPanel _panel;
        private Label _captionView;
        private Label _textView;
        private Label _animatedCaptionView;
        private Label _animatedTextView;
        private readonly TapGestureRecognizer _tapRecognizer;
        private GameTimer _gameTimer;
        private FloatAnimation _scoreAnimation;
        /// <summary>
        /// This is the total score last read in UpdateView, and the value the count-up ends at.
        /// </summary>
        private ulong _lastScore;
        /// <summary>
        /// This holds the last displayed count-up value, so the text is reformatted only when the
        /// value changes.
        /// </summary>
        private float _lastScoreAnimationValue;
        private bool _isAnimating;
        private readonly Queue<AnimationItem> _animationQueue = new Queue<AnimationItem>();
        /// <summary>
        /// This becomes true only once the current item has finished sliding in and was queued as
        /// interruptible.
        /// </summary>
        private bool _allowInterruption;
        /// <summary>
        /// This holds the statistic currently on screen. OnTapped uses it to choose the next one,
        /// and UpdateView uses it to refresh the grapes count live.
        /// </summary>
        private ScreenStatistic _currentStatistic;
        #endregion

        #region Construction
        public ScreenView()
        {
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                BeginGesture = OnBeginGesture,
                EndGesture = OnEndGesture,
                Tapped = OnTapped,
                LongPressed = OnLongPressed,
            };
            _gameTimer = new GameTimer();
            _scoreAnimation = new FloatAnimation(new LinearEase());

            BackgroundColor = Theme.ScreenColor;
            // Clipping hides the lower half of the double-height panel until it slides up.
            Clip = true;
            HitTestVisible = true;
        }
        #endregion

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        #region ScreenView
        public Action Tapped
        {
            get;
            set;
        }

        public Action LongPressed
        {
            get;
            set;
        }

        public override void Load()
        {
            base.Load();

            _panel = new ScreenPanel();
            AddChild(_panel);

            _captionView = new Label()
            {
                Font = Theme.ScreenCaptionFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                ForegroundColor = Theme.ScreenTextColor,
            };
            _panel.AddChild(_captionView);

            _textView = new Label()
            {
                Font = Theme.ScreenNormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                ForegroundColor = Theme.ScreenTextColor,
            };
            _panel.AddChild(_textView);

            _animatedCaptionView = new Label()
            {
                Font = Theme.ScreenCaptionFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                ForegroundColor = Theme.ScreenTextColor,
            };
            _panel.AddChild(_animatedCaptionView);

            _animatedTextView = new Label()
            {
                Font = Theme.ScreenNormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                ForegroundColor = Theme.ScreenTextColor,
            };
            _panel.AddChild(_animatedTextView);

            // The labels exist by this point, so UpdateView can fill the resting caption and
            // score.
            UpdateView();
        }

        public override void Measure()
        {
            base.Measure();

            // The panel is twice the control's height, so the animated labels have room below the
            // visible area.
            _panel.Size = new Size(Size.Width, Size.Height * 2);

            int width = Size.Width - 30;
            _captionView.Size = new Size(width, 36);
            _textView.Size = new Size(width, 58);
            _animatedCaptionView.Size = _captionView.Size;
            _animatedTextView.Size = _textView.Size;
        }

        public override void Arrange()
        {
            base.Arrange();

            Vector2 center = RenderBounds.Center.ToVector2();

            _panel.Position = Vector2.Zero;
            _captionView.Position = new Vector2(center.X, 27);
            _textView.Position = new Vector2(center.X, 72);
            // The animated labels sit exactly one height lower. With a height of 100, the text
            // moves from y 172 to 72 once the panel is translated by -100, taking the resting
            // label's place.
            _animatedCaptionView.Position = _captionView.Position + new Vector2(0, Size.Height);
            _animatedTextView.Position = _textView.Position + new Vector2(0, Size.Height);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            if (_scoreAnimation.IsRunning)
            {
                _scoreAnimation.Update(gameTime);

                // The animation runs from delta down to 0, so the shown value climbs toward
                // _lastScore. For a score going from 1,000 to 1,300, it starts at 1,300 - 300 =
                // 1,000 and ends at 1,300.
                float value = _lastScore - MathF.Ceiling(_scoreAnimation.Value);
                if (value != _lastScoreAnimationValue)
                {
                    _textView.Text = value.ToString("#,0", LocalizableString.CurrentCulture);
                    _lastScoreAnimationValue = value;
                }
            }
        }

        /// <summary>
        /// This queues with the Custom statistic, which ends the tap cycle, because OnTapped queues
        /// nothing for it.
        /// </summary>
        public void QueueAnimation(string caption, string text, bool blink, bool allowInterruption = false, SoundEffectAsset soundEffect = null)
        {
            InternalQueueAnimation(ScreenStatistic.Custom, caption, text, blink, allowInterruption, soundEffect);
        }

        private void InternalQueueAnimation(ScreenStatistic statistic, string caption, string text, bool blink, bool allowInterruption, SoundEffectAsset soundEffect = null)
        {
            // An item waits in the queue only while another is animating and has not yet opened
            // itself to interruption. Otherwise it plays at once, replacing the current one.
            if (_isAnimating && !_allowInterruption)
            {
                _animationQueue.Enqueue(new AnimationItem
                {
                    Statistic = statistic,
                    Caption = caption,
                    Text = text,
                    Blink = blink,
                    AllowInterruption = allowInterruption,
                    SoundEffect = soundEffect,
                });
            }
            else
            {
                Animate(statistic, caption, text, blink, allowInterruption, soundEffect);
            }
        }

        private void Animate(ScreenStatistic statistic, string caption, string text, bool blink, bool allowInterruption, SoundEffectAsset soundEffect)
        {
            _currentStatistic = statistic;

            if (soundEffect != null)
            {
                SoundService.Instance.Play(soundEffect, 1, false);
            }

            // When interrupting, the text on show is copied to the resting labels. Resetting the
            // panel's translation below then shows the same words instead of jumping back to older
            // content.
            if (_isAnimating)
            {
                _captionView.Text = _animatedCaptionView.Text;
                _textView.Text = _animatedTextView.Text;
            }

            _isAnimating = true;
            _allowInterruption = false;
            _animatedCaptionView.Text = caption;
            _animatedTextView.Text = text;

            // Clearing the timer drops the previous item's pending hold step before the new slide
            // starts.
            _gameTimer.Clear();
            _panel.StopAnimation();
            _panel.Translation = Vector2.Zero;
            _panel.Visible = true;
            _panel.TranslateToDelta(new Vector2(0, -Size.Height), TimeSpan.Zero, TimeSpan.FromMilliseconds(500), null, () =>
            {
                _allowInterruption = allowInterruption;

                // If this item is interruptible and others were queued while it slid in, it skips
                // both the blink and the two-second hold and moves straight on.
                bool bypassDisplayTime = allowInterruption && _animationQueue.Count > 0;
                if (blink && !bypassDisplayTime)
                {
                    Blink();
                }

                _gameTimer.DelayMilliseconds(bypassDisplayTime ? 0 : 2000, () =>
                {
                    if (_animationQueue.TryDequeue(out AnimationItem nextItem))
                    {
                        Animate(nextItem.Statistic, nextItem.Caption, nextItem.Text, nextItem.Blink, nextItem.AllowInterruption, nextItem.SoundEffect);
                    }
                    else
                    {
                        // This is the end of the queue. The panel slides back down, and UpdateView
                        // restores the resting caption and score.
                        _isAnimating = false;
                        _currentStatistic = ScreenStatistic.Default;
                        _panel.TranslateToDelta(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(500), null, null, new LinearEase());
                        UpdateView();
                    }
                });
            }, new LinearEase());
        }

        /// <summary>
        /// After 250 ms, the panel is hidden for 125 ms three times with 250 ms gaps, that is at
        /// 250–375, 625–750 and 1000–1125 ms. All of this falls inside the two-second hold.
        /// </summary>
        private async void Blink()
        {
            await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(250));

            for (int i = 0; i < 3; i++)
            {
                if (i != 0)
                {
                    await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(250));
                }

                _panel.Visible = false;
                await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(125));
                _panel.Visible = true;
            }
        }

        public void UpdateView()
        {
            ulong newScore = PlayerStatistics.Shared.TotalScore;
            ulong lastScore = _lastScore;
            if (newScore != lastScore)
            {
                _lastScore = newScore;
                // A previous score of 0 means nothing was shown yet, so the first reading is
                // displayed directly without counting up. Decreases give a delta of 0 and are not
                // animated either.
                if (lastScore != 0)
                {
                    ulong delta = newScore > lastScore ? newScore - lastScore : 0;
                    if (delta > 0)
                    {
                        // While a slide is running, the count-up waits 2500 ms, which is the 500
                        // ms slide plus the 2000 ms hold. It then ends by calling UpdateView to
                        // settle the text.
                        TimeSpan startDelay = _isAnimating ? TimeSpan.FromMilliseconds(2500) : TimeSpan.Zero;
                        _scoreAnimation.Start(delta, 0, startDelay, TimeSpan.FromMilliseconds(1000), UpdateView);
                    }
                }
            }

            if (_isAnimating)
            {
                // During an animation, only the grapes count shown in the lower label is refreshed
                // live.
                if (_currentStatistic == ScreenStatistic.Grapes)
                {
                    _animatedTextView.Text = LocalizableString.Formattable($"{StatisticsManager.Instance.StarsDisplayCount:#,0}");
                }
            }
            else
            {
                // The labels are null until Load creates them.
                if (_captionView != null)
                {
                    _captionView.Text = "IMAGINATION".Localize();
                }

                if (_textView != null)
                {
                    _textView.Text = LocalizableString.Formattable($"{newScore:#,0}");
                }
            }
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            _gameTimer.Clear();
            _panel.StopAnimation();
            _panel.Visible = true;
            _panel.Translation = Vector2.Zero;
            // _lastScore already holds the newest total, so the UpdateView below shows the final
            // score rather than a partial count.
            _scoreAnimation.Stop();
            // The cleared timers never end the panel animation, so it is ended here and the
            // resting labels show the caption and score again.
            _isAnimating = false;
            _currentStatistic = ScreenStatistic.Default;
            UpdateView();
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // All pointer input goes to the tap recognizer, which calls the tap and long-press
            // handlers.
            return _tapRecognizer.HandlePointerEvent(e);
        }
        #endregion

        private void OnBeginGesture(PointerEventArgs e)
        {
        }

        private void OnEndGesture(PointerEventArgs e)
        {
        }

        /// <summary>
        /// Each of these items is interruptible, silent and unblinking, so the next tap can replace
        /// it once it has slid in. Values other than these three queue nothing.
        /// </summary>
        public void QueueStatistic(ScreenStatistic statistic)
        {
            switch (statistic)
            {
                case ScreenStatistic.Grapes:
                    InternalQueueAnimation(ScreenStatistic.Grapes, "GRAPES TODAY".Localize(), LocalizableString.Formattable($"{StatisticsManager.Instance.StarsDisplayCount:#,0}"), false, true);
                    break;

                case ScreenStatistic.Attendance:
                    InternalQueueAnimation(ScreenStatistic.Attendance, "ATTENDANCE".Localize(), "{0:#,0} DAY".FormatPlural("{0:#,0} DAYS", PlayerStatistics.Shared.StarQuotaDays), false, true);
                    break;

                case ScreenStatistic.Streak:
                    InternalQueueAnimation(ScreenStatistic.Streak, "QUOTA STREAK".Localize(), "{0:#,0} DAY".FormatPlural("{0:#,0} DAYS", PlayerStatistics.Shared.StarQuotaStreak), false, true);
                    break;
            }
        }

        private void OnTapped(TappedEventArgs e)
        {
            // Taps move from default to grapes, then to attendance, then to streak. A tap while
            // streak or a custom message is showing queues nothing, but Tapped is raised in every
            // case.
            if (_currentStatistic == ScreenStatistic.Default)
            {
                SoundService.Instance.Play(Theme.ScoreSound, 1, false);
                QueueStatistic(ScreenStatistic.Grapes);
            }
            else if (_currentStatistic == ScreenStatistic.Grapes)
            {
                SoundService.Instance.Play(Theme.ScoreSound, 1, false);
                QueueStatistic(ScreenStatistic.Attendance);
            }
            else if (_currentStatistic == ScreenStatistic.Attendance)
            {
                SoundService.Instance.Play(Theme.ScoreSound, 1, false);
                QueueStatistic(ScreenStatistic.Streak);
            }

            Tapped?.Invoke();
        }

        private void OnLongPressed()
        {
            LongPressed?.Invoke();
        }

        /// <summary>
        /// This is a container, so the four labels move together when the panel is translated.
        /// </summary>
        private sealed class ScreenPanel : Control
        {
        }

        /// <summary>
        /// This keeps the arguments of a deferred Animate call until the queue is drained.
        /// </summary>
        private struct AnimationItem
        {
            internal ScreenStatistic Statistic;
            internal string Caption;
            internal string Text;
            internal bool Blink;
            internal bool AllowInterruption;
            internal SoundEffectAsset SoundEffect;
        }
    }
}
