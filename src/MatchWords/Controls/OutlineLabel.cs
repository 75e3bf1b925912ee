/*
 * Draws text as two overlapping Labels, an outline label with its own font and color and a
 * foreground label, and turns taps and long presses into plain Action callbacks. Every text, color
 * and font setter goes through UpdateView, which copies the settings into both labels once they
 * exist. The labels are created in Load, so values set earlier wait in fields and are applied
 * there. Measure and Arrange make both labels fill the control from its top-left corner.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls
{
    // Control that displays a label with an outline
    internal sealed class OutlineLabel : Control
    {
        private MatchWords.View.ThemeManager Theme => MatchWords.View.ThemeManager.Instance;
        /// <summary>
        /// Created in Load and null until then, which UpdateView checks for. It is added as a child
        /// before the foreground label.
        /// </summary>
        private Label _outlineLabel;
        private Label _foregroundLabel;

        private readonly TapGestureRecognizer _tapRecognizer;
        private string _text;
        private Color _outlineColor;
        private FontAsset _outlineFont;
        private FontAsset _foregroundFont;

        public OutlineLabel()
        {
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                BeginGesture = OnBeginGesture,
                EndGesture = OnEndGesture,
                Tapped = OnTapped,
                LongPressed = OnLongPressed,
            };

            HitTestVisible = true;
        }

        public Action Tapped { get; set; }

        public Action LongPressed { get; set; }

        // Currently displayed text
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Overridden so that the foreground label's color follows this control's color.
        /// </summary>
        public override Color ForegroundColor
        {
            get { return base.ForegroundColor; }
            set
            {
                base.ForegroundColor = value;
                UpdateView();
            }
        }

        // Font color of the outline
        public Color OutlineColor
        {
            get
            {
                return _outlineColor;
            }
            set
            {
                _outlineColor = value;
                UpdateView();
            }
        }

        // Font to use for the outline
        public FontAsset OutlineFont
        {
            get
            {
                return _outlineFont;
            }
            set
            {
                _outlineFont = value;
                UpdateView();
            }
        }

        // Font to use for the foreground
        public FontAsset ForegroundFont
        {
            get
            {
                return _foregroundFont;
            }
            set
            {
                _foregroundFont = value;
                UpdateView();
            }
        }

        /// <summary>
        /// Every setting is pushed again each time any one of them changes. Before Load both labels
        /// are null and nothing happens.
        /// </summary>
        private void UpdateView()
        {
            if (_outlineLabel != null)
            {
                _outlineLabel.Font = _outlineFont;
                _outlineLabel.ForegroundColor = _outlineColor;
                _outlineLabel.Text = _text;
            }

            if (_foregroundLabel != null)
            {
                _foregroundLabel.Font = _foregroundFont;
                _foregroundLabel.ForegroundColor = ForegroundColor;
                _foregroundLabel.Text = _text;
            }
        }

        public override void Load()
        {
            base.Load();

            _outlineLabel = new Label
            {
                Origin = Origin.TopLeft,
                TextOrigin = Origin.Center
            };
            AddChild(_outlineLabel);

            _foregroundLabel = new Label
            {
                Origin = Origin.TopLeft,
                TextOrigin = Origin.Center
            };
            AddChild(_foregroundLabel);

            // Applies values that were assigned before Load, when the labels did not exist yet.
            UpdateView();
        }

        public override void Measure()
        {
            base.Measure();

            // Both labels take the control's size, so their centered text lines up.
            _outlineLabel.Size = Size;
            _foregroundLabel.Size = Size;
        }

        public override void Arrange()
        {
            base.Arrange();

            _foregroundLabel.Position = Vector2.Zero;
            _outlineLabel.Position = Vector2.Zero;
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        /// <summary>
        /// Begin and end gestures go to empty handlers; callers are notified only through Tapped
        /// and LongPressed.
        /// </summary>
        private void OnBeginGesture(PointerEventArgs e)
        {
        }

        private void OnEndGesture(PointerEventArgs e)
        {
        }

        private void OnTapped(TappedEventArgs e)
        {
            // If no handler is assigned, the tap is ignored.
            Tapped?.Invoke();
        }

        private void OnLongPressed()
        {
            LongPressed?.Invoke();
        }
    }
}
