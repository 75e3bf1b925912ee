using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Represents the game menu page.
    /// </summary>
    public sealed class GameMenu : MenuScene<GameMenuResult>
    {
        /// <summary>
        /// Gets the object that manages the application theme.
        /// </summary>
        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="GameMenu"/> class.
        /// </summary>
        /// <param name="game"></param>
        public GameMenu(GameBase game)
            : base(game)
        {
        }

        /// <summary>
        /// The caption text is set only on a push navigation, from LevelDescription.
        /// </summary>
        private OutlineLabel _levelCaption;
        private TextButton _soundButton;

        /// <summary>
        /// Gets or sets a view-friendly description of the scene, used for analytical data.
        /// </summary>
        public string LevelDescription;

        /// <summary>
        /// Loads the user interface of this scene.
        /// </summary>
        public override void Load()
        {
            base.Load();

            _levelCaption = new OutlineLabel
            {
                OutlineFont = Theme.TitleLargeOutlineFont,
                ForegroundFont = Theme.TitleLargeFont,
                Origin = Origin.Center,
                ForegroundColor = Theme.LightBlueColor,
                OutlineColor = Theme.BlackColor,
            };
            AddChild(_levelCaption);

            AddButton(LocalizableString.Localize("HANDBOOK"), LocalizableString.Localize("EMPLOYEE HANDBOOK"), icon: null, ShowHelp);

            AddButton(LocalizableString.Localize("QUESTIONS"), LocalizableString.Localize("FREQUENTLY ASKED"),
                icon: null, () => UriNavigator.NavigateToUrl(LocalizableString.Localize("https://wordjamacallit.com/help/")));

            _soundButton = AddButton(LocalizableString.Localize("SOUND"), caption: string.Empty, icon: null, ToggleSound);

            // Closing with Exit hands the choice back to the caller, which is what the subtitle's
            // promise of saving depends on.
            AddButton(LocalizableString.Localize("EXIT"), LocalizableString.Localize("GAME WILL BE SAVED"), icon: null, () => Close(GameMenuResult.Exit));
        }

        /// <summary>
        /// Calculates the size of this element for layout.
        /// </summary>
        public override void Measure()
        {
            base.Measure();
            // Fixed 640 by 80 size; the layout assumes a design width of about 640.
            _levelCaption.Size = new Size(640, 80);
        }

        /// <summary>
        /// Arranges the content of this element and its children.
        /// </summary>
        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();
            // Placed 350 units above the vertical middle of the scene, which keeps the caption
            // above the centered button stack.
            _levelCaption.Position = new Vector2(center.X, Size.Height * 0.5f - 350);
        }

        /// <summary>
        /// Raises the <see cref="Scene.NavigatedTo"/> event when this scene is pushed to the navigation stack.
        /// </summary>
        /// <param name="e">The event data.</param>
        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Returning from a child page such as the handbook keeps the caption already set, so
            // only a fresh push reads LevelDescription.
            if (e.NavigationMode == NavigationMode.New)
            {
                _levelCaption.Text = LevelDescription;
            }

            // Runs on every navigation, so the caption stays right after a child page or another
            // menu changes the sound setting.
            UpdateView();
        }

        private void UpdateView()
        {
            if (Settings.Instance.IsSoundEnabled)
                _soundButton.Caption = LocalizableString.Localize("SOUND IS ON");
            else
                _soundButton.Caption = LocalizableString.Localize("SOUND IS OFF");
        }

        private void ToggleSound()
        {
            Settings.Instance.IsSoundEnabled = !Settings.Instance.IsSoundEnabled;
            // Unlike the settings menu, this toggle only changes the setting and leaves the
            // background ambience as it is.
            UpdateView();
        }

        private void ShowHelp()
        {
            var helpPage = new HelpScene(Game);
            helpPage.ShowAsync();
        }
    }
}
