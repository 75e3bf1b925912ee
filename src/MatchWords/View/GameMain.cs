/*
 * Runs the game's lifecycle on top of GameBase. The constructor publishes the instance through a
 * static field. OnInitialize compares the stored upgrade version with the running build to choose
 * install or upgrade handling, records the build, assigns a device identifier once, fixes a
 * 720x1280 virtual canvas and pushes the sound setting to sound, music and ads. Later changes to
 * that setting reach the same services through a PropertyChanged handler. OnStart awaits one
 * server sync before navigating to the start scene, and the first Draw tells the Android activity
 * that startup has finished.
 */
using System;
using System.ComponentModel;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.PlatformServices;
using MatchWords.Android;
using MatchWords.Store;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    public class GameMain : GameBase
    {
        /// <summary>
        /// Assigned in the constructor, so it refers to the GameMain created most recently.
        /// </summary>
        internal static GameMain Instance;
        /// <summary>
        /// Starts true and is cleared on the first Draw, so the startup notice to the Android
        /// activity is sent once.
        /// </summary>
        bool _firstDraw = true;

        public GameMain()
        {
            Content.RootDirectory = "Content";
            Instance = this;
            IsFixedTimeStep = true;
        }

        ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        protected override bool IsFullScreen
        {
            get
            {
                return true;
            }
        }

        protected override void OnInitialize()
        {
            Trace.Write("OnInitialize");

            var identityService = new ApplicationIdentityService();
            var buildVersion = identityService.BuildVersion;
            var previousVersion = Settings.Instance.UpgradeVersion;

            // A stored default-constructed Version counts as a fresh install. Any other value that
            // differs from the build counts as an upgrade, and an equal value runs neither hook.
            if (previousVersion == new Version())
            {
                OnInstall();
            }
            else if (previousVersion != buildVersion)
            {
                OnUpgrade(previousVersion, buildVersion);
            }

            // Recorded after the comparison, so the next launch sees this build and runs neither
            // hook unless the build changes.
            Settings.Instance.UpgradeVersion = buildVersion;
            // The device keeps the identifier it was first given, also across account links.
            Settings.Instance.DeviceId ??= DeviceIdentification.GetDeviceIdentifierForApplication("MatchWords")?.ToByteArray();

            // Scenes are laid out on a fixed 720x1280 portrait canvas, whatever the screen size.
            VirtualSize = new Size(720, 1280);
            SceneStretch = Stretch.Vertical;

            SceneManager.Initialize(this);
            // One setting drives three services: sound effects and music are enabled with it, and
            // ads are muted when it is off.
            Sound.Enabled = Settings.Instance.IsSoundEnabled;
            MusicService.Instance.Enabled = Settings.Instance.IsSoundEnabled;
            AdManager.Instance.IsMuted = !Settings.Instance.IsSoundEnabled;
            StorePurchaseManager.Instance.Initialize();
            // Subscribed after the initial values are pushed, so only later toggles go through
            // Settings_PropertyChanged.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            Trace.Write("OnActivated");
            base.OnActivated(sender, args);

            // Runs on every activation, after the base handling.
            RemoteConfigProvider.Instance.TryUpdateSettings();
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            Trace.Write("OnExiting");
            base.OnExiting(sender, args);
        }

        protected override void LoadContent()
        {
            Trace.Write("LoadContent");
            base.LoadContent();

            // The theme must be initialized and loaded before LetterboxColor is read from it.
            ThemeManager.Instance.Initialize(this);
            ThemeManager.Instance.LoadContent();

            LetterboxColor = Theme.LetterboxColor;
        }

        protected override void UnloadContent()
        {
            Trace.Write("UnloadContent");
            // Theme content is released before the base unloads, the reverse of the order in
            // LoadContent.
            ThemeManager.Instance.UnloadContent();
            base.UnloadContent();
        }

        protected override void OnOrientationChanged(Orientation orientation)
        {
            Trace.Write("OnOrientationChanged: {0}", orientation);
            base.OnOrientationChanged(orientation);
        }

        /// <summary>
        /// The sync is awaited before navigation, so the start scene is shown only after SyncAsync
        /// completes.
        /// </summary>
        protected override async void OnStart()
        {
            Trace.Write("OnStart");

            base.OnStart();

            // Attempt sync with latest server data. NOTE - no need to ever block game from starting because sync fails.
            await SyncService.Instance.SyncAsync(false);

            // Navigate to main menu.
            var sceneTransition = new Controls.QuickSceneTransition();
            Navigation.NavigateTo(SceneManager.StartScene, sceneTransition);
        }

        protected override void OnResume()
        {
            Trace.Write("OnResume");
            base.OnResume();

            // Purchases are restored on resume only when the purchase manager reports that
            // automatic restore is allowed.
            if(InAppPurchaseManager.Instance.CanAutoRestorePurchases)
                InAppPurchaseManager.Instance.RestorePurchases();
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            Trace.Write("OnDeactivated");

            // Pause game if we are playing the game.
            if (!System.Diagnostics.Debugger.IsAttached &&
                SceneManager.PlayScene != null && Navigation.CurrentScene == SceneManager.PlayScene)
            {
                // The play scene is told to deactivate only when it is the current scene and no
                // debugger is attached, so breaking into a debugger does not pause play.
                SceneManager.PlayScene.OnDeactivated();
            }
            base.OnDeactivated(sender, args);
        }

        void OnInstall()
        {
            // A fresh install sets the Shared statistic to 1.
            PlayerStatistics.SetValue(PlayerStatistics.Shared, 1);
        }

        void OnUpgrade(Version fromVersion, Version toVersion)
        {
        }

        /// <summary>
        /// Only IsSoundEnabled is handled. It re-applies the same three settings as OnInitialize
        /// and also stops music that is already playing when sound is switched off.
        /// </summary>
        void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSoundEnabled")
            {
                Sound.Enabled = Settings.Instance.IsSoundEnabled;
                MusicService.Instance.Enabled = Settings.Instance.IsSoundEnabled;
                AdManager.Instance.IsMuted = !Settings.Instance.IsSoundEnabled;

                if (!Settings.Instance.IsSoundEnabled)
                    MusicService.Instance.Stop();
            }
        }

        protected override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.Draw(gameTime);

            // Checked after base.Draw has rendered the frame, and the flag is cleared before the
            // call so the activity is notified once.
            if (_firstDraw)
            {
                _firstDraw = false;

                // Game is first drawn to the backbuffer surface while Android might still be showing the display surface.
                // Wait until our game starts drawing to tell Android to finish the startup transition.
                MainActivity.Instance.OnGameStarted();
            }
        }


    }
}
