/*
 * Shows a modal help popup over a blurred overlay: a paged flip view with four localized
 * instruction pages, framed by a dialog texture. Load builds the flip view and its pages. Measure
 * gives it a fixed size, and Arrange centres it and derives the frame rectangle from its bounds,
 * which DrawForeground then paints. ShowAsync pushes the scene with a popover transition. A touch
 * that starts outside the flip view, and that no child handled, navigates back. A sound plays when
 * the scene is newly opened and when it is popped.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.ViewModel;
using MatchWords.Controls;

namespace MatchWords.View
{
    internal sealed class HelpScene : Scene
    {
        public HelpScene(GameBase game)
            : base(game)
        {
            // Set in the constructor so that Draw can fill the whole window with the overlay
            // colour from the first frame.
            BackgroundColor = Theme.BlurOverlayColor;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            // Origin.Center makes the Position assigned in Arrange the centre of the flip view, so
            // it sits in the middle of the scene.
            _flipView = new FlipView
            {
                Origin = Origin.Center,
                ForegroundColor = Theme.ScreenTextColor,
                IndicatorHeight = 80,
                Clip = true,
                IndicatorTexture = Theme.FlipViewSelectedTexture,
                UnselectedIndicatorTexture = Theme.FlipViewUnselectedTexture,
                ShowIndicator = true,
                BackgroundColor = Theme.ScreenColor
            };
            AddChild(_flipView);

            AddPage(LocalizableString.Localize("SWIPE TO CONNECT LETTERS ON THE WHEEL AND FORM A WORD\n\nRELEASE TO ENTER THE WORD"));
            AddPage(LocalizableString.Localize("CARDS SHOW CLUES TO WORDS YOU CAN MAKE WITH THE LETTER WHEEL\n\nENTER WORDS THAT MATCH THE CLUES TO COLLECT THE CARDS"));
            AddPage(LocalizableString.Localize("COLLECT MULTIPLE CARDS WITH A SINGLE WORD FOR A COMBO BONUS"));
            AddPage(LocalizableString.Localize("MAKE A BINGO WORD USING ALL THE LETTERS ON THE WHEEL\n\nEVERY GAME HAS AT LEAST ONE BINGO!"));
        }

        /// <summary>
        /// Each page is a nested item that keeps its text until its own Load builds the text block.
        /// This must be called only after _flipView exists, which Load guarantees.
        /// </summary>
        private void AddPage(string text)
        {
            var flipViewItem = new HelpFlipViewItem(text);
            _flipView.AddChild(flipViewItem);
        }

        public override void Measure()
        {
            base.Measure();
            // The size is fixed regardless of window size and is set after base.Measure so that
            // the base pass does not override it.
            _flipView.Size = new Size(600, 800);
        }

        public override void Arrange()
        {
            base.Arrange();
            _flipView.Position = RenderBounds.Center.ToVector2();
            // The frame is the flip view's bounds grown 20 px on the left and right and 25 px on
            // the top and bottom, then moved 5 px down. For example, 600x800 at (100,50) becomes
            // 640x850 at (80,30).
            _dialogBounds = _flipView.Bounds;
            _dialogBounds.Inflate(20, 25);
            _dialogBounds.Y += 5;
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Fills WindowBounds rather than the scene's render bounds, so the overlay dims
            // everything behind the popup.
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public override void DrawForeground(DrawContext context, GameTime gameTime)
        {
            context.DrawTexture(Theme.DialogScreenTexture, _dialogBounds, Color.White);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Only a New navigation plays the popup sound, so coming back to this scene from
            // another one stays silent.
            if (e.NavigationMode == NavigationMode.New)
                SoundService.Instance.Play(Theme.MenuPopupSound);
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // The close sound plays only when this scene is popped, not when another scene is
            // pushed over it.
            if (e.NavigationMode == NavigationMode.Back)
                SoundService.Instance.Play(Theme.MenuCloseSound);
        }

        public void ShowAsync()
        {
            Navigation.NavigateTo(this, new PopoverSceneTransition());
        }

        private void Close()
        {
            Navigation.NavigateBack();
        }

        /// <summary>
        /// Children see the event first. Only an unhandled touch-down outside the flip view closes
        /// the popup, and it is then marked handled. Touches inside the flip view that nothing
        /// handled return false.
        /// </summary>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = base.HandlePointerEvent(e);

            if (!handled && e.State == PointerEventState.Began)
            {
                var p = e.GetPosition(this);

                if (!_flipView.Bounds.Contains(p))
                {
                    Close();
                    handled = true;
                }
            }

            return handled;
        }

        private FlipView _flipView;
        private Rectangle _dialogBounds;

        private sealed class HelpFlipViewItem : FlipViewItem
        {
            public HelpFlipViewItem(string text)
            {
                _text = text;
            }

            private ThemeManager Theme => ThemeManager.Instance;
            
            public override void Load()
            {
                base.Load();

                _textBlock = new TextBlock
                {
                    Font = Theme.ScreenNormalFont,
                    ForegroundColor = Theme.ScreenTextColor,
                    Origin = Origin.Center,
                    TextOrigin = Origin.Center,
                    Text = _text
                };
                
                AddChild(_textBlock);
            }

            public override void Measure()
            {
                base.Measure();
                
                // Insets the text 20 px on each side of the page. For example, a 600x800 page
                // gives a 560x760 text area.
                _textBlock.Size = new Size(Size.Width - 40, Size.Height - 40);
            }

            public override void Arrange()
            {
                base.Arrange();

	            // The text block has a centre origin, so placing it at the centre of the page's
	            // render bounds centres the wrapped text.
	            var bounds = RenderBounds;
                var center = bounds.Center.ToVector2();
                _textBlock.Position = center;
            }

            private readonly string _text;
            private TextBlock _textBlock;
        }
    }
}
