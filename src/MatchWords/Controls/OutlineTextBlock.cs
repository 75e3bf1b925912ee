/*
 * Draws text as two overlapping TextBlocks, an outline block with its own font and color and a
 * foreground block, and turns taps and long presses into plain Action callbacks. Each text, color
 * and font setter calls UpdateView, which copies the settings into both blocks once they exist.
 * The blocks are created in Load, so values set earlier are kept in fields and applied there.
 * Measure and Arrange make both blocks fill the control from its top-left corner, and Opacity is
 * passed on to both of them.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls
{
    // Control that displays a text block with an outline
    internal sealed class OutlineTextBlock : Control
    {
        /// <summary>
        /// Created in Load and null until then, which UpdateView checks for. It is added as a child
        /// before the foreground block.
        /// </summary>
        private TextBlock _outlineTextBlock;
        private TextBlock _foregroundTextBlock;

        private readonly TapGestureRecognizer _tapRecognizer;
        private string _text;
        private Color _outlineColor;
        private FontAsset _outlineFont;
        private FontAsset _foregroundFont;

        public OutlineTextBlock()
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
        /// Overridden so that the foreground block's color follows this control's color.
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

        /// <summary>
        /// Sets the same opacity on this control and on both inner text blocks, so the outline and
        /// the foreground fade together.
        /// </summary>
        public override float Opacity
        {
            get
            {
                return base.Opacity;
            }
            set
            {
                base.Opacity = value;
                _foregroundTextBlock.Opacity = value;
                _outlineTextBlock.Opacity = value;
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
        /// Every setting is pushed again each time any one of them changes. Before Load both blocks
        /// are null and nothing happens.
        /// </summary>
        private void UpdateView()
        {
            if (_outlineTextBlock != null)
            {
                _outlineTextBlock.Font = _outlineFont;
                _outlineTextBlock.ForegroundColor = _outlineColor;
                _outlineTextBlock.Text = _text;
            }

            if (_foregroundTextBlock != null)
            {
                _foregroundTextBlock.Font = _foregroundFont;
                _foregroundTextBlock.ForegroundColor = ForegroundColor;
                _foregroundTextBlock.Text = _text;
            }
        }

        public override void Load()
        {
            base.Load();

            _outlineTextBlock = new TextBlock
            {
                Origin = Origin.TopLeft,
                TextOrigin = Origin.Center
            };
            AddChild(_outlineTextBlock);

            _foregroundTextBlock = new TextBlock
            {
                Origin = Origin.TopLeft,
                TextOrigin = Origin.Center
            };
            AddChild(_foregroundTextBlock);
            
            // Applies values that were assigned before Load, when the text blocks did not exist
            // yet.
            UpdateView();
        }

        public override void Measure()
        {
            base.Measure();

            // Both blocks take the control's size, so their centered text lines up.
            _outlineTextBlock.Size = Size;
            _foregroundTextBlock.Size = Size;
        }

        public override void Arrange()
        {
            base.Arrange();

            _foregroundTextBlock.Position = Vector2.Zero;
            _outlineTextBlock.Position = Vector2.Zero;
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
