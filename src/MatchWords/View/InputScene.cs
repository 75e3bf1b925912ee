/*
 * Shows a modal text-entry dialog and delivers the typed text to the caller as a Task. ShowAsync
 * stores the prompt, input type and length limit, creates a pending completion source and
 * navigates to the scene. OnNavigatedTo then applies the stored values and starts editing. The OK
 * button completes the task with the text. A press that no child handles, or any back navigation
 * while the task is still pending, completes it with null. OnNavigatedFrom clears the stored
 * values after each visit.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using System.Threading.Tasks;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    public sealed class InputScene : Scene
    {
        private Scale9Image _background;
        private Label _label;
        private TextBox _textBox;
        private TextButton _okButton;

        private string _labelText;
        private TextInputType _inputType;
        private int _maxLength;
        /// <summary>
        /// Holds a pending value only between ShowAsync and the result being set; it is null
        /// otherwise. Close relies on it being non-null.
        /// </summary>
        private TaskCompletionSource<string> _taskCompletionSource;

        public InputScene(GameBase game)
            : base(game)
        {
            BackgroundColor = Theme.BlurOverlayColor;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _background = new Scale9Image
            {
                Source = Theme.DialogBackgroundTexture,
                Origin = Origin.TopCenter
            };
            AddChild(_background);

            _label = new Label
            {
                Font = Theme.ScreenNormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                ForegroundColor = Theme.ScreenTextColor,
            };
            AddChild(_label);

            _textBox = new ScreenTextBox
            {
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Font = Theme.ScreenLargeFont,
                Text = string.Empty,
                ForegroundColor = Theme.ScreenTextColor,
            };
            AddChild(_textBox);

            _okButton = new TextButton
            {
                Text = LocalizableString.Localize("OK"),
                Font = Theme.ScreenNormalFont,
                ForegroundColor = Theme.ScreenTextColor,
                BackgroundTexture = Theme.ConsoleTextButtonTexture,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = OkButton_Tapped,
            };
            AddChild(_okButton);
        }

        public override void Measure()
        {
            base.Measure();
            // The dialog panel spans the full scene width and is 400 pixels tall.
            _background.Size = new Size(Size.Width, 400);
            _label.Size = new Size(360, 50);
            _textBox.Size = new Size(360, 80);
            _okButton.Size = new Size(230, 110);
        }

        public override void Arrange()
        {
            base.Arrange();
            // The panel's top edge is placed at a quarter of the scene height, centred
            // horizontally.
            _background.Position = new Vector2(Size.Width * 0.5f, Size.Height * 0.25f);

            var bounds = _background.Bounds;
            var center = bounds.Center.ToVector2();
            _label.Position = new Vector2(center.X, bounds.Top + 60);
            _textBox.Position = new Vector2(center.X, _label.Bounds.Bottom + 20);
            // With the button's centre origin, its centre sits 80 pixels above the panel's bottom
            // edge.
            _okButton.Position = new Vector2(center.X, bounds.Bottom - 80);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The values are applied here, not in ShowAsync, because they were stored before
            // navigation and the controls are configured when the scene is actually shown.
            _label.Text = _labelText;
            _textBox.InputType = _inputType;
            _textBox.MaxLength = _maxLength;
            _textBox.BeginEdit();
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            _textBox.EndEdit();

            _labelText = null;
            _inputType = TextInputType.Text;
            // -1 is the same value ShowAsync uses by default for maxLength.
            _maxLength = -1;
            // This completes a still-pending task with null when the scene is left by back
            // navigation that did not come through Close.
            if(e.NavigationMode == NavigationMode.Back && _taskCompletionSource != null)
            {
                _taskCompletionSource.TrySetResult(null);
                _taskCompletionSource = null;
            }
        }

        /// <summary>
        /// Shows this InputScene as a modal dialog allowing the user to enter text.
        /// </summary>
        /// <param name="label">The label to place above the input.</param>
        /// <param name="inputType">The input type.</param>
        /// <param name="maxLength">The maximum allowed length.</param>
        /// <returns>The typed text.</returns>
        public Task<string> ShowAsync(string label, TextInputType inputType = TextInputType.Text, int maxLength = -1)
        {
            _labelText = label;
            _inputType = inputType;
            _maxLength = maxLength;
            _taskCompletionSource = new TaskCompletionSource<string>();
            var popoverTransition = new PopoverSceneTransition();
            Navigation.NavigateTo(this, popoverTransition);
            return _taskCompletionSource.Task;
        }

        private void Close(string result)
        {
            // The source is set and then cleared before navigating back. OnNavigatedFrom therefore
            // finds it null and does not complete the task a second time.
            _taskCompletionSource.SetResult(result);
            _taskCompletionSource = null;
            Navigation.NavigateBack();
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = base.HandlePointerEvent(e);
            if (!handled)
            {
                switch (e.State)
                {
                    case PointerEventState.Began:
                        // Tap to close
                        Close(null);
                        handled = true;
                        break;
                }
            }
            return handled;
        }

        private void OkButton_Tapped()
        {
            Close(_textBox.Text);
        }
    }
}
