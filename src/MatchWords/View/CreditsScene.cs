/*
 * Builds a scrolling credits screen: a title image above a scroll view that holds one vertical
 * stack of section headings and names. Load creates the controls and calls the Add* helpers in
 * order. Each helper appends a label to the stack and updates two running totals: the widest line
 * and the summed height. Measure sizes the scroll view from that height, and Arrange builds a tap
 * region from that width. A press outside that region that no child handled navigates back, which
 * closes the screen.
 */
using System;
using System.Collections.Generic;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    public sealed class CreditsScene : Scene
    {
        private Image _titleLogoImage;
        private ScrollView _scrollView;
        private StackLayout _creditsLayout;
        /// <summary>
        /// Widest credit text in pixels. The Add* helpers raise it during Load, and Arrange uses it
        /// as the width of the tap region.
        /// </summary>
        private int _creditsWidth;
        /// <summary>
        /// Summed pixel height of every heading, its padding and every name line. It becomes the
        /// height of the stack and caps the scroll view's height.
        /// </summary>
        private int _creditsHeight;
        /// <summary>
        /// Area where a press keeps the screen open. Arrange rebuilds it each time it runs, so it
        /// follows window changes.
        /// </summary>
        private Rectangle _hitTestBounds;
        private List<Label> _sectionHeaders = new List<Label>();
        private List<TextButton> _majorCredits = new List<TextButton>();
        private List<TextButton> _minorCredits = new List<TextButton>();

        public CreditsScene(GameBase game)
            : base(game)
        {
            BackgroundColor = Theme.SceneBackgroundColor;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            // Load may run more than once, so the running totals and the headings restart before
            // the Add* calls accumulate into them.
            _creditsWidth = 0;
            _creditsHeight = 0;
            _sectionHeaders.Clear();

            _titleLogoImage = new Image
            {
                Source = Theme.TitleLogoTexture,
                Origin = Origin.TopCenter,
                ImageOrigin = Origin.TopCenter,
            };
            AddChild(_titleLogoImage);

            _scrollView = new ScrollView
            {
                Origin = Origin.TopCenter,
                SmallIncrement = new Vector2(0f, 10f),
                ShowScrollbars = false,
                ShowTouchScrollbars = false,
                HitTestVisible = true,
            };
            AddChild(_scrollView);

            _creditsLayout = new StackLayout
            {
                Origin = Origin.TopCenter,
                HitTestVisible = true,
            };
            _scrollView.Content.AddChild(_creditsLayout);

            // Design and Development
            AddCreditsSection(LocalizableString.Localize("DESIGN & DEVELOPMENT"), 100);
            // Giving a URL makes this name tappable so that it opens that address. Names added
            // without one, such as the concept credit below, only display.
            AddMajorCredit("SAMUEL REEDHAM", "https://presskit.studio.example/");

            // Art
            AddCreditsSection(LocalizableString.Localize("ART"));
            AddMajorCredit("PIOTR WALENSKI", "https://www.artist-portfolio.example/");

            // Music and Sound
            AddCreditsSection(LocalizableString.Localize("MUSIC & SOUND"));
            AddMajorCredit("BRIGHTWAVE AUDIO", "https://brightwave-audio.example/");

            // Concept
            AddCreditsSection(LocalizableString.Localize("CONCEPT"));
            AddMajorCredit("MEREDITH CALLOWAY");

            // Social Media
            AddCreditsSection(LocalizableString.Localize("SOCIAL MEDIA"));
            AddMajorCredit("TJ HOLLISTER", "https://instagram.com/tj.hollister.example");

            // Voice Acting
            AddCreditsSection(LocalizableString.Localize("VOICE ACTING"));
            AddMajorCredit("NORA FENWICK", "https://www.voice-actor.example/");

            // Test
            AddCreditsSection(LocalizableString.Localize("TEST"));
            // Names in this section use the small font and have no URL, so none of them responds
            // to taps.
            AddMinorCredit("HANNAH MERCER");
            AddMinorCredit("OWEN PRESCOTT");
            AddMinorCredit("CLAIRE WHITMORE");
            AddMinorCredit("WORDSMITH42");
            AddMinorCredit("IRIS KENDALL");
            AddMinorCredit("ZEPH");
            AddMinorCredit("LUCIA BARROWS");
            AddMinorCredit("PAULA HARTLEY");
            AddMinorCredit("FRANK REEDHAM");
            AddMinorCredit("MARIE REEDHAM");
            AddMinorCredit("GEORGE REEDHAM");
        }

        /// <summary>
        /// Appends a centred heading to the stack and adds its height plus its top gap to the
        /// running total. The gap is the given padding, plus 30 when a heading already exists. For
        /// example, the first call (100) adds a 100-pixel gap, and the second call (0) adds a
        /// 30-pixel gap.
        /// </summary>
        private void AddCreditsSection(string heading, int padding = 0)
        {
            var font = Theme.ScreenCaptionFont;
            // Measuring "Xy" gives a line height that covers both a capital letter and a
            // descender, so every heading row has the same height whatever its text.
            var fontHeight = (int)font.MeasureString("Xy").Y;

            var label = new Label
            {
                Size = new Size(-1, fontHeight),
                Origin = Origin.TopCenter,
                Font = font,
                TextOrigin = Origin.Center,
                Text = heading,
                ForegroundColor = Theme.LightBlueColor
            };
            if (_sectionHeaders.Count > 0)
            {
                padding += 30;
            }
            // Only the top margin is set, so the gap appears above the heading and the stack
            // places the heading below the previous row.
            _creditsLayout.AddChild(label, new Thickness(0f, padding, 0f, 0f));
            _sectionHeaders.Add(label);

            var size = font.MeasureString(heading);
            _creditsWidth = Math.Max(_creditsWidth, (int)size.X);
            // The padding is counted here as well as in the margin, so that _creditsHeight matches
            // the stack's real content height.
            _creditsHeight += fontHeight + padding;
        }

        /// <summary>
        /// Appends a large-font name row. A non-null url makes the row hit-test visible and gives
        /// it a tap action that opens the url. A null url leaves it as plain text.
        /// </summary>
        private void AddMajorCredit(string content, string url = null)
        {
            var font = Theme.ScreenLargeFont;
            var fontHeight = (int)font.MeasureString("Xy").Y;

            var label = new TextButton
            {
                Origin = Origin.TopCenter,
                Font = font,
                TextOrigin = Origin.Center,
                Text = content,
                HitTestVisible = url != null,
                TappedAction = url == null ? (Action)null : () =>
                {
                    UriNavigator.NavigateToUrl(url);
                },
                ForegroundColor = Theme.ScreenColor
            };
            // A width of -1 is passed together with a fixed height of one line, the same pattern
            // the heading uses.
            label.Size = new Size(-1, fontHeight);
            _creditsLayout.AddChild(label, new Thickness());
            _majorCredits.Add(label);

            var size = font.MeasureString(content);
            _creditsWidth = Math.Max(_creditsWidth, (int)size.X);
            _creditsHeight += fontHeight;
        }

        private void AddMinorCredit(string content, string url = null)
        {
            var font = Theme.ScreenSmallFont;
            // Unlike the other two helpers, which truncate, this one rounds the small font's line
            // height up. That keeps a fractional height from shrinking each row and the summed
            // total.
            var fontHeight = (int)MathF.Ceiling(font.MeasureString("Xy").Y);

            var label = new TextButton
            {
                Origin = Origin.TopCenter,
                Font = font,
                TextOrigin = Origin.Center,
                Text = content,
                HitTestVisible = url != null,
                TappedAction = url == null ? (Action)null : () =>
                {
                    UriNavigator.NavigateToUrl(url);
                },
                ForegroundColor = Theme.ScreenColor
            };
            label.Size = new Size(-1, fontHeight);
            _creditsLayout.AddChild(label, new Thickness());
            _minorCredits.Add(label);

            var size = font.MeasureString(content);
            _creditsWidth = Math.Max(_creditsWidth, (int)size.X);
            _creditsHeight += fontHeight;
        }

        public override void Measure()
        {
            base.Measure();
            _titleLogoImage.Size = new Size(700, 250);
            // The height is limited to the space below the logo, capped by the content height.
            // With a window 1280 pixels tall the limit is 1280 - 100 - 250 = 930, so 800 pixels of
            // credits give a scroll view 800 tall, while 1200 pixels of credits give 930 and must
            // scroll.
            var height = Math.Min(_creditsHeight, Size.Height - 100 - _titleLogoImage.Size.Height + 50 - 50);
            _scrollView.Size = new Size(700, height);
            // The stack and the scroll content keep the full content height, so when that height
            // exceeds the scroll view the extra part can be scrolled into view.
            _creditsLayout.Size = new Size(_scrollView.Size.Width, _creditsHeight);
            _scrollView.Content.Size = _creditsLayout.Size;
        }

        public override void Arrange()
        {
            base.Arrange();

            var renderBounds = RenderBounds;
            var rootCenter = renderBounds.Center;
            // The logo sits 100 pixels below the top of the render area at a fixed x of 360.
            _titleLogoImage.Position = new Vector2(360f, renderBounds.Top + 100);
            // The scroll view is centred horizontally and starts 50 pixels above the logo's bottom
            // edge, overlapping the image.
            _scrollView.Position = new Vector2(rootCenter.X, _titleLogoImage.Bounds.Bottom - 50);
            // The stack is centred inside the scroll content: half of the scroll view's width,
            // from its top.
            _creditsLayout.Position = new Vector2(_scrollView.Size.Width / 2, 0);

            var hitTestWidth = _creditsWidth;
            // The tap region is as wide as the widest credit line and is centred on the screen. It
            // spans the scroll view vertically. For example, with a widest line of 420 and centre
            // x 540, it covers x 330 to 750.
            _hitTestBounds = new Rectangle(rootCenter.X - hitTestWidth / 2,
                (int)_scrollView.Position.Y,
                hitTestWidth,
                _scrollView.Size.Height);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Only the background is painted here: the whole window is filled with the scene
            // colour.
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Each visit starts from the scroll view's reset state, not from the position the last
            // visit left it in.
            _scrollView.Reset();
        }

        protected override bool PreviewPointerEvent(PointerEventArgs e)
        {
            // The base class gets the event first, so only presses it leaves unhandled can close
            // the screen.
            bool handled = base.PreviewPointerEvent(e);
            if (!handled)
            {
                switch (e.State)
                {
                    case PointerEventState.Began:
                        Vector2 point = e.GetPosition(this);
                        // A press on a blank area beside the names also closes the screen, because
                        // the region is only as wide as the widest line.
                        if (!_hitTestBounds.Contains(point))
                        {
                            // Close when tapping outside the credits
                            Navigation.NavigateBack();
                            handled = true;
                        }
                        break;
                }
            }
            return handled;
        }
    }
}
