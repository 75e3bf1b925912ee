using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.PlatformServices;
using Microsoft.Xna.Framework;
using MatchWords.Controls;
using MatchWords.Store;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Represents the settings menu page.
    /// </summary>
    public sealed class SettingsScene : MenuScene<bool>
    {
        /// <summary>
        /// Gets the object that manages the application theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsScene"/> class.
        /// </summary>
        /// <param name="game"></param>
        public SettingsScene(GameBase game)
            : base(game)
        {
        }

        /// <summary>
        /// Caption is rewritten from the sound setting on every navigation and every toggle, so it
        /// always mirrors the stored value.
        /// </summary>
        private TextButton _soundButton;
        private TextBlock _versionLabel;

        /// <summary>
        /// Loads the user interface of this scene.
        /// </summary>
        public override void Load()
        {
            base.Load();

            _versionLabel = new TextBlock
            {
                Font = Theme.XXXSmallFont,
                Origin = Origin.BottomCenter,
                TextOrigin = Origin.Center,
                ForegroundColor = Theme.WhiteColor,
            };
            AddChild(_versionLabel);

            // Built once at load time, so the version shown is the build that is running; the
            // label has three lines, which the 60-pixel height set in Measure has to fit.
            _versionLabel.Text = string.Format(
                "VERSION {0}\r\n" +
                "COPYRIGHT 2021, NORRETO PRODUCTIONS\r\n" +
                "ALL RIGHTS RESERVED", new ApplicationIdentityService().BuildVersion);

            AddButton(LocalizableString.Localize("ACCOUNT"), LocalizableString.Localize("EMPLOYEE PROFILE"), icon: null, ShowAccount);

            _soundButton = AddButton(LocalizableString.Localize("SOUND"), string.Empty, icon: null, ToggleSound);

            AddButton(LocalizableString.Localize("PURCHASES"), LocalizableString.Localize("RESTORE PURCHASES"), icon: null, RestorePurchases);

            AddButton(LocalizableString.Localize("SOCIAL"), LocalizableString.Localize("JOIN THE COMMUNITY"), icon: null, ShowSocial);

            AddButton(LocalizableString.Localize("ABOUT"), LocalizableString.Localize("HELP AND RESOURCES"), icon: null, ShowAbout);
        }

        /// <summary>
        /// Calculates the size of this element for layout.
        /// </summary>
        public override void Measure()
        {
            base.Measure();

            _versionLabel.Size = new Size(Size.Width, 60);
        }

        /// <summary>
        /// Arranges the content of this element and its children.
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();

            var renderBounds = RenderBounds;
            var center = renderBounds.Center.ToVector2();
            // Bottom-center origin pins the label's lower edge to the bottom of the render bounds,
            // whatever the screen height.
            _versionLabel.Position = new Vector2(center.X, renderBounds.Bottom);
        }

        /// <summary>
        /// Raises the <see cref="Scene.NavigatedTo"/> event when this scene is pushed to the navigation stack.
        /// </summary>
        /// <param name="e">The event data.</param>
        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Refreshes the sound caption, since the setting may have been changed on another
            // screen while this one was cached or hidden.
            UpdateView();
        }

        private void ShowAccount()
        {
            var dialog = new AccountScene(Game);
            dialog.ShowAsync();
        }

        private void ToggleSound()
        {
            // The setting is flipped before the caption is refreshed, so UpdateView reads the new
            // value.
            Settings.Instance.IsSoundEnabled = !Settings.Instance.IsSoundEnabled;
            UpdateView();

            // Play music if previously disabled, otherwise Ducking won't work until the music starts again (game switch)
            if (Settings.Instance.IsSoundEnabled)
            {
                // The ambience is restarted before ducking, because ducking has no effect while
                // nothing is playing.
                BackgroundAmbience.Instance.Begin();
                BackgroundAmbience.Instance.Duck(true);
            }
            else
            {
                // Turning sound off stops the ambience outright instead of only lowering it.
                BackgroundAmbience.Instance.End();
            }
        }

        private void RestorePurchases()
        {
            InAppPurchaseManager.Instance.RestorePurchases();
            // The menu closes with a true result as soon as the restore starts; the restore call
            // is not awaited here.
            Close(true);
        }

        private void ShowSocial()
        {
            new SocialScene(Game).ShowAsync();
        }

        private void ShowAbout()
        {
            new AboutScene(Game).ShowAsync();
        }

        private void UpdateView()
        {
            // These captions are not localized, unlike the matching captions in the game menu.
            if (Settings.Instance.IsSoundEnabled)
                _soundButton.Caption = "SOUND IS ON";
            else
                _soundButton.Caption = "SOUND IS OFF";
        }
    }
}
