/*
 * Serves as the base popup for statistics screens: a dialog frame holding a scrollable vertical
 * stack of caption and value rows, drawn over a blurred overlay. Subclasses may set ScreenSize in
 * their constructor, then append rows in order with AddCaption, AddText and AddControl after
 * calling base.Load. Measure derives the scroll view and layout sizes from ScreenSize. Arrange
 * centres the frame and sizes the scroll content to the layout height plus padding. An unhandled
 * touch that starts outside the frame navigates back.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.Controls;
using MatchWords.Model;

namespace MatchWords.View
{
    public class StatisticsScene : Scene
    {
        public StatisticsScene(GameBase game)
            : base(game)
        {
            BackgroundColor = Theme.BlurOverlayColor;
            // These are defaults that subclass constructors override after this constructor has
            // run.
            ScreenSize = new Size(720, 720);
            Padding = new Thickness(20, 20);
        }

	    protected ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            // The scroll view takes hits so it can be dragged, while the layout is excluded from
            // hit testing.
            _scrollView = new ScrollView
            {
                Origin = Origin.Center,
                SmallIncrement = Theme.SmallScrollIncrement,
                ShowTouchScrollbars = false,
                BackgroundColor = Theme.ScreenColor,
                HitTestVisible = true
            };
            AddChild(_scrollView);

            _layout = new StackLayout
            {
                Origin = Origin.TopCenter,
                HitTestVisible = false,
                AutoSize = true
            };
            _scrollView.Content.AddChild(_layout);

            _screen = new Scale9Image
            {
                Source = Theme.DialogScreenTexture,
                Origin = Origin.Center
            };
            AddChild(_screen);
        }

        /// <summary>
        /// Captions default to a 25 px top margin that separates the groups. Values default to 0,
        /// so each value sits directly under its caption.
        /// </summary>
        protected void AddCaption(string caption, int topMargin = 25)
        {
            AddControl(new TextBlock
            {
                Size = new Size(-1, -1),
                Origin = Origin.TopCenter,
                Font = Theme.ScreenCaptionFont,
                TextOrigin = Origin.TopCenter,
                Text = caption,
                ForegroundColor = Theme.ScreenTextColor
            },
            new Thickness(0, topMargin, 0, 0));
        }

	    protected void AddText(string text, int topMargin = 0)
		{
			AddText(text, Theme.ScreenTextColor, topMargin);
		}

		protected void AddText(string text, Color color, int topMargin = 0)
        {
            AddControl(new TextBlock
            {
                Size = new Size(-1, -1),
                Origin = Origin.TopCenter,
                Font = Theme.ScreenNormalFont,
                TextOrigin = Origin.TopCenter,
                Text = text,
                ForegroundColor = color
            },
            new Thickness(0, topMargin, 0, 0));
        }

        protected void AddControl(Control control, Thickness margin)
        {
            _layout.AddChild(control, margin);
        }

        public override void Measure()
        {
            base.Measure();

            _screen.Size = ScreenSize;
            // The scroll view is 40 px narrower and 50 px shorter than the frame, so a 720x720
            // frame gives 680x670. The layout is then narrowed by the horizontal padding.
            _scrollView.Size = new Size(_screen.Size.Width - 40, _screen.Size.Height - 50);
            _layout.Size = new Size(_scrollView.Size.Width - (int)Padding.Horizontal, -1);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();
            // The content height is set here, from the layout's auto-sized height plus the
            // vertical padding, so that the scroll range covers every row.
            _scrollView.Content.Size = new Size(_layout.Size.Width,
                                                _layout.Size.Height + (int)Padding.Vertical);

            _screen.Position = center;
            // Raising the scroll view 5 px leaves a 20 px gap at the top and 30 px at the bottom:
            // for heights 720 and 670, (720 - 670) / 2 ∓ 5.
            _scrollView.Position = _screen.Position + new Vector2(0, -5);
            // The top-centred layout sits horizontally centred in the scroll content, starting
            // Padding.Top from the top.
            _layout.Position = new Vector2(_scrollView.Size.Width * 0.5f, Padding.Top);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Each time the scene is shown, the scroll position resets and the layout is
            // recomputed.
            _scrollView.Reset();
            InvalidateLayout();
        }

        private void Dismiss()
        {
            Navigation.NavigateBack();
        }

        /// <summary>
        /// Children get the event first. Only an unhandled touch-down outside the frame dismisses
        /// the popup, and it is then reported as handled.
        /// </summary>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);

            if (!handled && e.State == PointerEventState.Began)
            {
                var p = e.GetPosition(this);
                if (!_screen.Bounds.Contains(p))
                {
                    Dismiss();
                    handled = true;
                }
            }

            return handled;
        }

        private Scale9Image _screen;
        private StackLayout _layout;
        private ScrollView _scrollView;

        protected Size ScreenSize;
        protected Thickness Padding;
    }
}
