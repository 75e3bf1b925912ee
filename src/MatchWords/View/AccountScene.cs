/*
 * Shows a popover account panel that displays the player's name and a masked link code, and offers
 * buttons that open the change-name and switch-account scenes. Callers await ShowAsync, which
 * hands back a task that completes when the panel closes, either through Close after a tap outside
 * the background or through back navigation. The two paths share taskCompletionSource, and each
 * clears it after completing, so the other finds null and does not complete it again. Each time
 * the scene is shown, OnNavigatedTo masks the link code and starts UpdateViewAsync, which fetches
 * the credentials and player name without blocking. Tapping the masked code reveals it, copies it
 * to the clipboard and shows a notice in the popover.
 */
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.PlatformServices;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Shows the player's account details.
    /// </summary>
    public sealed class AccountScene : Scene
    {
        /// <summary>
        /// Placeholder shown in the link code button until the player taps it; OnNavigatedTo puts
        /// it back each time the scene is shown.
        /// </summary>
        private static readonly string SecretText = LocalizableString.WillLocalize("--> tap to reveal <--");
        private Scale9Image background;
        private Label playerNameLabel;
        private Label playerNameView;
        private Label linkCodeLabel;
        private TextButton linkCodeView;
        private TextButton changeNameButton;
        private TextButton switchAccountButton;
        private NotificationPopoverView popoverView;
        /// <summary>
        /// Display form of the link code, filled in by UpdateViewAsync and used by LinkCode_Tapped
        /// for both the revealed text and the clipboard.
        /// </summary>
        private string linkCodeText;
        /// <summary>
        /// Set by ShowAsync and cleared by Close or by back navigation, so it is non-null only
        /// while a caller is waiting for this showing to end.
        /// </summary>
        private TaskCompletionSource<string> taskCompletionSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountScene" /> class.
        /// </summary>
        /// <param name="game">The <see cref="GameBase" /> instance this scene belongs to.</param>
        public AccountScene(GameBase game)
            : base(game)
        {
            this.BackgroundColor = this.Theme.SceneBackgroundColor;
        }

        /// <summary>
        /// Gets the current theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Called when the control should create its child controls.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Children are added in this order, and the popover is added last.
            this.background = new Scale9Image
            {
                Source = this.Theme.MenuBackgroundTexture,
                Origin = Origin.Center,
            };
            this.AddChild(this.background);

            this.playerNameLabel = new Label
            {
                Font = this.Theme.ScreenNormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                ForegroundColor = this.Theme.ScreenTextColor,
                Text = LocalizableString.Localize("EMPLOYEE NAME:"),
            };
            this.AddChild(this.playerNameLabel);

            this.playerNameView = new Label
            {
                Font = this.Theme.ScreenNormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                ForegroundColor = this.Theme.ScreenTextColor,
            };
            this.AddChild(this.playerNameView);

            this.linkCodeLabel = new Label
            {
                Font = this.Theme.ScreenNormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                ForegroundColor = this.Theme.ScreenTextColor,
                Text = LocalizableString.Localize("EMPLOYEE ID:"),
            };
            this.AddChild(this.linkCodeLabel);

            this.linkCodeView = new TextButton
            {
                Font = this.Theme.ScreenNormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                ForegroundColor = this.Theme.ScreenTextColor,
                TappedAction = LinkCode_Tapped,
            };
            this.AddChild(this.linkCodeView);

            this.changeNameButton = new TextButton
            {
                Font = this.Theme.ScreenNormalFont,
                Text = LocalizableString.Localize("CHANGE NAME"),
                ForegroundColor = this.Theme.ScreenTextColor,
                BackgroundTexture = this.Theme.ConsoleTextButtonTexture,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = ChangeNameButton_Tapped,
            };
            this.AddChild(this.changeNameButton);

            this.switchAccountButton = new TextButton
            {
                Font = this.Theme.ScreenNormalFont,
                Text = LocalizableString.Localize("SWITCH ACCOUNT"),
                ForegroundColor = this.Theme.ScreenTextColor,
                BackgroundTexture = this.Theme.ConsoleTextButtonTexture,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = SwitchAccountButton_Tapped,
            };
            this.AddChild(this.switchAccountButton);

            this.popoverView = new NotificationPopoverView
            {
                Font = this.Theme.NormalFont,
                Origin = Origin.Center,
                BackgroundColor = Color.White,
                ForegroundColor = this.Theme.PopoverTextColor,
            };
            this.AddChild(this.popoverView);
        }

        /// <summary>
        /// All child sizes are fixed, and only the background's width follows the scene, so the
        /// layout in Arrange depends on these exact numbers.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            this.background.Size = new Size(this.Size.Width, 720);

            this.playerNameLabel.Size = new Size(540, 50);
            this.playerNameView.Size = new Size(600, 50);
            this.linkCodeLabel.Size = new Size(540, 50);
            this.linkCodeView.Size = new Size(640, 60);

            this.changeNameButton.Size = new Size(480, 110);
            this.switchAccountButton.Size = new Size(480, 110);

            this.popoverView.Size = new Size(700, 0);
        }

        public override void Arrange()
        {
            base.Arrange();

            // The background is centered in the scene, and every other child is then placed
            // relative to its bounds.
            this.background.Position = new Vector2(this.Size.Width * 0.5f, this.Size.Height * 0.5f);
            var backgroundRectangle = this.background.Bounds;
            var center = backgroundRectangle.Center.ToVector2();

            // The name and link-code rows stack downward from the background's top: label at top +
            // 80, value 20 below the label, next label 60 below the value, and the link code 20
            // below that label.
            this.playerNameLabel.Position = new Vector2(center.X, backgroundRectangle.Top + 80);
            this.playerNameView.Position = new Vector2(center.X, this.playerNameLabel.Bounds.Bottom + 20);
            this.linkCodeLabel.Position = new Vector2(center.X, this.playerNameView.Bounds.Bottom + 60);
            this.linkCodeView.Position = new Vector2(center.X, this.linkCodeLabel.Bounds.Bottom + 20);
            // The switch-account button's center sits 100 above the background's bottom; with a
            // height of 110, its lower edge is 45 above that bottom.
            this.switchAccountButton.Position = new Vector2(center.X, backgroundRectangle.Bottom - 100);
            // Stacks the change-name button directly above the switch-account button. Its center
            // is half its height (55) plus a 10 gap above the switch button's top edge, which
            // leaves a 10-unit gap between the two buttons.
            this.changeNameButton.Position = new Vector2(center.X, this.switchAccountButton.Bounds.Top - this.changeNameButton.Size.Height / 2 - 10);

            this.popoverView.Position = center;
        }

        /// <summary>
        /// Called to draw the control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        /// <param name="gameTime">The game time.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Fills the whole window with the scene background color.
            context.DrawRectangle(this.WindowBounds, this.BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The popup sound plays only for a fresh navigation, not when the scene is returned
            // to.
            if (e.NavigationMode == NavigationMode.New)
            {
                SoundService.Instance.Play(this.Theme.MenuPopupSound);
            }

            // The name stays disabled until UpdateViewAsync receives a non-null name, so a failed
            // or empty lookup leaves it disabled.
            this.playerNameView.Enabled = false;
            // The link code is masked again every time the scene is shown, even if the player
            // revealed it before.
            this.linkCodeView.Text = LocalizableString.Localize(SecretText);

            // Started without awaiting so navigation is not held up; the labels update whenever
            // the lookups finish.
            _ = this.UpdateViewAsync();

            AnalyticsManager.Instance.NavigateTo("AccountScene");
        }

        /// <summary>
        /// Loads the credentials first and then the player name, one after the other. If the name
        /// comes back null, the name view keeps its previous text and stays disabled.
        /// </summary>
        private async Task UpdateViewAsync()
        {
            var credentials = await PlayerCredentials.GetCurrentAsync();
            this.linkCodeText = credentials.LinkCodeDisplay;

            var playerName = await PlayFabClient.Instance.GetPlayerNameAsync(true);
            // A null name means there is nothing to show, so the view is left unchanged.
            if (playerName != null)
            {
                this.playerNameView.Text = playerName;
                this.playerNameView.Enabled = true;
            }
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Back navigation completes a pending ShowAsync task with null, so callers awaiting it
            // still resume when the panel is dismissed this way.
            if (e.NavigationMode == NavigationMode.Back)
            {
                SoundService.Instance.Play(this.Theme.MenuCloseSound);

                // ShowAsync() may not be called if the scene is cancelled.
                if (this.taskCompletionSource != null)
                {
                    this.taskCompletionSource.TrySetResult(null);
                    this.taskCompletionSource = null;
                }
            }
        }

        /// <summary>
        /// Returns a task that completes with null both when the player taps outside the panel and
        /// when the scene is navigated back.
        /// </summary>
        public Task<string> ShowAsync()
        {
            // The completion source is created before navigating, so it exists by the time any
            // navigation callback runs.
            this.taskCompletionSource = new TaskCompletionSource<string>();
            this.Navigation.NavigateTo(this, new PopoverSceneTransition());
            return this.taskCompletionSource.Task;
        }

        /// <summary>
        /// The result is set and the field cleared before navigating back, so OnNavigatedFrom finds
        /// null and does not complete the task a second time.
        /// </summary>
        private void Close(string result)
        {
            this.taskCompletionSource.SetResult(result);
            this.taskCompletionSource = null;
            this.Navigation.NavigateBack();
        }

        /// <summary>
        /// Every pointer event is offered to the notification popover first, and its answer becomes
        /// this scene's answer.
        /// </summary>
        protected override bool PreviewPointerEvent(PointerEventArgs e)
        {
            return this.popoverView.PreviewPointerEvent(e);
        }

        /// <summary>
        /// If no child handled the event and a press begins outside the background panel, the panel
        /// closes with a null result and the event counts as handled. A press inside the panel that
        /// nothing handles is left unhandled.
        /// </summary>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var result = base.HandlePointerEvent(e);
            if (!result)
            {
                if (e.State == PointerEventState.Began)
                {
                    var point = e.GetPosition(this);
                    if (!this.background.Bounds.Contains(point))
                    {
                        this.Close(null);
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the change-name scene without awaiting its result.
        /// </summary>
        private void ChangeNameButton_Tapped()
        {
            new ChangeNameScene(this.Game).ShowAsync();
        }

        /// <summary>
        /// Opens the switch-account scene without awaiting its result.
        /// </summary>
        private void SwitchAccountButton_Tapped()
        {
            new SwitchAccountScene(this.Game).ShowAsync();
        }

        /// <summary>
        /// Runs as a tap handler, so it is async void. It replaces the placeholder with the real
        /// code, copies that code to the clipboard, and only after the copy finishes shows the
        /// reminder in the popover.
        /// </summary>
        private async void LinkCode_Tapped()
        {
            this.linkCodeView.Text = this.linkCodeText;
            await ClipboardService.CopyTextAsync(this.linkCodeText);
            await this.popoverView.ShowAsync(LocalizableString.Localize("YOUR EMPLOYEE ID HAS BEEN COPIED TO THE CLIPBOARD\r\n\r\nSTORE YOUR ID IN A SAFE PLACE TO RESTORE A LOST ACCOUNT AND DON'T SHARE IT WITH ANYONE"));
        }
    }
}
