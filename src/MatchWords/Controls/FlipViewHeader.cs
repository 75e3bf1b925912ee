/*
 * Shows a horizontal row of text items that scrolls, where a tap selects the item under the
 * pointer. Measure works out how far the row overflows the control's width. Setting SelectedIndex
 * starts an eased animation of the horizontal translation, and Update copies its value into
 * _translation each frame. Draw and hit testing both lay out the items from that translation with
 * a fixed gap, and clipping hides items scrolled outside the bounds.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchWords.Controls
{
    // Horizontal list of items. Selected item is drawn at full color, the others dimmed.
    internal sealed class FlipViewHeader : Control
    {
        private MatchWords.View.ThemeManager Theme => MatchWords.View.ThemeManager.Instance;
        /// <summary>
        /// Gap in pixels between neighbouring items. Measure, Draw, hit testing and AnimateToIndex
        /// all use it, so their layouts agree.
        /// </summary>
        private const int Spacing = 30;

        private TapGestureRecognizer _tapRecognizer;

        private readonly TextDrawInfo[] _textDrawItems;
        private Vector2 _translation;
        private Vector2Animation _translationAnimation;
        /// <summary>
        /// How much wider the row is than the control. Its Width bounds the scroll range in
        /// AnimateToIndex.
        /// </summary>
        private Size _overflowSize;
        private int _selectedIndex;

        public FlipViewHeader(FontAsset font, string[] items)
        {
            _textDrawItems = new TextDrawInfo[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                _textDrawItems[i] = new TextDrawInfo(font) { Text = items[i] };
            }

            _tapRecognizer = new TapGestureRecognizer(this)
            {
                BeginGesture = OnBeginGesture,
            };

            _translationAnimation = new Vector2Animation(new ExponentialEase(4, EasingMode.EaseOut));
            HitTestVisible = true;

            Clip = true;
        }

        // Index of the currently selected item
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // The animation target is computed before the index is stored. Setting the index
                // that is already selected does nothing.
                if (value != _selectedIndex)
                {
                    AnimateToIndex(value);
                    _selectedIndex = value;
                }
            }
        }

        // The number of items in the list
        public int ItemCount
        {
            get { return _textDrawItems.Length; }
        }

        public event EventHandler<int> SelectionChanged;

        public override void Measure()
        {
            base.Measure();

            float totalWidth = 0;
            for (int i = 0; i < _textDrawItems.Length; i++)
            {
                var item = _textDrawItems[i];
                totalWidth += item.Measure.X + Spacing;
            }

            // The loop adds a gap after every item, so one gap is subtracted. Example: widths 100
            // and 60 give 100+30+60+30-30 = 190, plus 0.5 before truncation.
            var width = totalWidth - Spacing + 0.5f;
            // With a control 150 wide the overflow is 190-150 = 40. A row narrower than the
            // control gives 0.
            _overflowSize = new Size(Math.Max(0, (int) width - Size.Width), Size.Height);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // _translation only changes while the animation runs, so it keeps the final value once
            // the animation ends.
            if (_translationAnimation.IsRunning)
            {
                _translationAnimation.Update(gameTime);
                _translation = _translationAnimation.Value;
            }

            _tapRecognizer.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var position = new Vector2(_translation.X, Size.Height * 0.5f);
            var foregroundColorDim = ForegroundColor * 0.5f;
            for (int i = 0; i < _textDrawItems.Length; i++)
            {
                var drawInfo = _textDrawItems[i];
                var foregroundColor = i == SelectedIndex ? ForegroundColor : foregroundColorDim;
                context.DrawText(drawInfo, position, foregroundColor, Origin.MiddleLeft, Scale);

                position += new Vector2(drawInfo.Measure.X + Spacing, 0);
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        private void OnBeginGesture(PointerEventArgs e)
        {
            var relativePosition = e.GetPosition(this);
            float x = _translation.X;

            // Each item's hit area runs to the end of its trailing gap. A tap past the last item
            // leaves index 0.
            int index = 0;
            for (int i = 0; i < _textDrawItems.Length; i++)
            {
                var item = _textDrawItems[i];
                x += item.Measure.X + Spacing;

                if (relativePosition.X < x)
                {
                    index = i;
                    break;
                }
            }

            SelectedIndex = index;
            // Fires on every tap, even when the tapped item was already selected.
            SelectionChanged?.Invoke(this, index);
        }

        private void AnimateToIndex(int index)
        {
            float offset = 0;
            for (int i = 0; i < index; i++)
            {
                var drawInfo = _textDrawItems[i];
                offset += drawInfo.Measure.X + Spacing;
            }

            var width = _textDrawItems[index].Measure.X;

            float center = offset + width * 0.5f;
            // Centers the item, clamped between 0 (row start) and -overflow (row end). Example:
            // widths 100 and 60, control 150, overflow 40; index 1 has center 130+30 = 160, and
            // 75-160 = -85 is clamped to -40.
            float end = MathHelper.Clamp(Size.Width * 0.5f - center, -_overflowSize.Width, 0);
            // Runs over 250 ms from the current translation, so starting a new animation mid-way
            // begins from where the row currently is.
            _translationAnimation.Start(_translation, new Vector2(end, 0), TimeSpan.Zero, TimeSpan.FromMilliseconds(250));
        }
    }
}
