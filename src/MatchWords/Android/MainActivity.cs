/*
 * Hosts the game in a full-screen Android activity and keeps its on-screen margins in step with
 * display cutouts and an optional ad banner. OnCreate builds the layout: the game's view sits
 * inside a FrameLayout, and a banner container is added on top of it when the ad provider raises
 * its appear event. Cutout insets go into _safeMargin, and the banner's pixel height goes into
 * _bannerMargin. UpdateGameMargins combines both with a physical minimum and pushes the result to
 * the game, so every handler that changes either field calls it afterwards.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Gms.Ads;

using Microsoft.Xna.Framework;

using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchWords.Analytics;
using MatchWords.View;
using MatchWords.ViewModel;

using Platform = NorreTo.Game.Platform;
using Color = Android.Graphics.Color;
using Size = NorreTo.Game.Size;

namespace MatchWords.Android
{
    using View = global::Android.Views.View;

    /// <summary>
    /// SingleInstance launch mode and the handled configuration changes keep one activity alive
    /// across rotation and resizing, so OnCreate does not rebuild the game for those.
    /// </summary>
    [Activity(
        Label = "@string/AppName", 
        MainLauncher = true, 
        Icon = "@mipmap/icon", 
        Theme = "@style/MainTheme",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.KeyboardHidden,
        AlwaysRetainTaskState = true,
        LaunchMode = LaunchMode.SingleInstance,
        ScreenOrientation = ScreenOrientation.SensorPortrait)]
    public class MainActivity : AndroidGameActivity, View.IOnApplyWindowInsetsListener, View.IOnSystemUiVisibilityChangeListener
    {
        GameMain _game;
        View _contentView;
        FrameLayout _mainLayout;
        FrameLayout _bannerContainer;
        /// <summary>
        /// Pixel insets from the display cutout, filled in only by the API 28+ insets listener.
        /// </summary>
        Thickness _safeMargin;
        /// <summary>
        /// Banner height in pixels, on the top or bottom edge to match AdManager.IsBannerOnTop;
        /// reset to Thickness.None when the banner goes away.
        /// </summary>
        Thickness _bannerMargin;

        AdMobAdProvider _adProvider;
        AdView _bannerView;

        internal FrameLayout MainLayout { get { return _mainLayout; } }

        internal static MainActivity Instance;

        protected override void OnCreate(Bundle bundle)
        {
            // Instance is set before base.OnCreate so other code can reach the activity as soon as
            // creation begins.
            Instance = this;
            base.OnCreate(bundle);

            CrashlyticsProvider.Initialize();
            SetFullScreen();

            AnalyticsManager.Instance.Initialize(new FirebaseAnalyticsProvider(), null);
            
            // Lets content extend into the cutout on the short edges; the insets listener below
            // then keeps the game clear of it.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28) // Begin Android 9.0 (API level 28)
            {
                Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
            }

            _game = new GameMain();

            _contentView = (View)_game.Services.GetService(typeof(View));
            // The splash drawable stays as the view background until OnGameStarted clears it.
            _contentView.Background = GetDrawable(Resource.Drawable.SplashScreen);
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28) // Begin Android 9.0 (API level 28)
            {
                _contentView.SetOnApplyWindowInsetsListener(this);
            }
            else
            {
                _contentView.SetOnSystemUiVisibilityChangeListener(this);
            }

            _mainLayout = new FrameLayout(this);
            _mainLayout.AddView(_contentView);

            Platform.Initialize(_mainLayout);

            _adProvider = new AdMobAdProvider(
                "<ADMOB_APP_OPEN_UNIT_ID>",
                "<ADMOB_INTERSTITIAL_UNIT_ID>",
                "<ADMOB_BANNER_UNIT_ID>");

            _adProvider.BannerAdWillAppear += AdProvider_BannerAdWillAppear;
            _adProvider.BannerAdWillDisappear += AdProvider_BannerAdWillDisappear;

            // Reserving the banner height before the first layout keeps the game from shifting
            // when the ad appears later.
            if (AdManager.Instance.IsBannerAdEnabled)
            {
                var adSize = _adProvider.GetBannerAdSize();
                UpdateBannerMargin(adSize);
            }

            SetContentView(_mainLayout);

            // Needs _game and _mainLayout to exist already, because it writes to both.
            UpdateGameMargins();

            _game.Run();

            // Called without awaiting, so the banner events may fire after OnCreate has returned.
            AdManager.Instance.InitializeAsync(_adProvider);
        }

        /// <summary>
        /// Each appearance builds a new transparent container. It is added after the content view,
        /// so it draws over the game, and the gravity places it on the top or bottom edge.
        /// </summary>
        void AdProvider_BannerAdWillAppear(object sender, AdView adView)
        {
            _bannerContainer = new FrameLayout(this);
            _bannerContainer.SetBackgroundColor(Color.Transparent);
            _mainLayout.AddView(_bannerContainer);

            var layoutParams = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.WrapContent,
                AdManager.Instance.IsBannerOnTop ? GravityFlags.CenterHorizontal | GravityFlags.Top : GravityFlags.CenterHorizontal | GravityFlags.Bottom);
            _bannerContainer.AddView(adView, 0, layoutParams);

            // Uses the size of the ad that actually loaded, which can differ from the one
            // estimated in OnCreate.
            UpdateBannerMargin(adView.AdSize);
            _bannerView = adView;
            UpdateGameMargins();
        }

        /// <summary>
        /// Clears the banner margin even if no container exists, so the game takes back the
        /// reserved space.
        /// </summary>
        void AdProvider_BannerAdWillDisappear(object sender, AdView adView)
        {
            if (_bannerContainer != null)
            {
                _mainLayout.RemoveView(_bannerContainer);
                _bannerContainer = null;
                _bannerView = null;
            }

            _bannerMargin = Thickness.None;
            UpdateGameMargins();
        }

        /// <summary>
        /// After its views are removed, the whole process is killed, so the next launch starts
        /// fresh and all static state, including Instance, is reset.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _mainLayout?.RemoveAllViews();
            _mainLayout = null;
            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        }

        public override void OnBackPressed()
        {
            // The game decides what Back does; base.OnBackPressed is never called, so the activity
            // does not finish by itself.
            _game.HandleBackPressed();
        }

        internal void OnGameStarted()
        {
            _contentView.Background = null;
        }

        /// <summary>
        /// Immersive mode can drop when focus leaves the window, so it is reapplied whenever focus
        /// returns.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
            {
                SetFullScreen();
            }
        }

        void SetFullScreen()
        {
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(
                SystemUiFlags.LayoutStable |
                SystemUiFlags.LayoutHideNavigation |
                SystemUiFlags.LayoutFullscreen |
                SystemUiFlags.HideNavigation |
                SystemUiFlags.Fullscreen |
                SystemUiFlags.ImmersiveSticky);
        }

        /// <summary>
        /// Reads the cutout from the decor view's root insets rather than the insets argument,
        /// takes each edge's safe inset (at least zero), and passes the insets on unchanged. Below
        /// API 28 it changes nothing.
        /// </summary>
        WindowInsets View.IOnApplyWindowInsetsListener.OnApplyWindowInsets(View v, WindowInsets insets)
        {
            var margin = new Thickness(0);

            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28) // Begin Android 9.0 (API level 28)
            {
                var cutout = Window.DecorView.RootWindowInsets.DisplayCutout;
                if (cutout != null)
                {
                    margin = new Thickness(
                        Math.Max(margin.Left, cutout.SafeInsetLeft),
                        Math.Max(margin.Top, cutout.SafeInsetTop),
                        Math.Max(margin.Right, cutout.SafeInsetRight),
                        Math.Max(margin.Bottom, cutout.SafeInsetBottom));
                }

                _safeMargin = margin;
                UpdateGameMargins();
            }

            return insets;
        }

        /// <summary>
        /// A Visible value means the system bars came back, so they are hidden again and the
        /// margins recomputed.
        /// </summary>
        void View.IOnSystemUiVisibilityChangeListener.OnSystemUiVisibilityChange(StatusBarVisibility visibility)
        {
            if (visibility == StatusBarVisibility.Visible)
            {
                SetFullScreen();
                UpdateGameMargins();
            }
        }

        /// <summary>
        /// Converts the ad height from dp to pixels and rounds up. Example: 50 dp at density 2.625
        /// gives 131.25, which becomes 132 px.
        /// </summary>
        void UpdateBannerMargin(AdSize adSize)
        {
            float bannerHeight = (int)Math.Ceiling(adSize.Height * Resources.DisplayMetrics.Density);
            if (AdManager.Instance.IsBannerOnTop)
            {
                _bannerMargin = new Thickness(0, bannerHeight, 0, 0);
            }
            else
            {
                _bannerMargin = new Thickness(0, 0, 0, bannerHeight);
            }
        }

        /// <summary>
        /// Each edge uses whichever is larger: the cutout inset plus the banner margin, or a 1 mm
        /// minimum. Example: at 420 dpi, 0.03937008 × 420 = 16.5, which rounds to 17 px; a 132 px
        /// bottom banner with no cutout then gives a bottom margin of 132.
        /// </summary>
        void UpdateGameMargins()
        {
            var dm = Resources.DisplayMetrics;

            // 1 mm in inches
            var minimumMargin = new Thickness(
                (int)MathF.Round(0.03937008f * dm.Xdpi),
                (int)MathF.Round(0.03937008f * dm.Ydpi),
                (int)MathF.Round(0.03937008f * dm.Xdpi),
                (int)MathF.Round(0.03937008f * dm.Ydpi));

            // バナー広告の表示位置を更新する
            if (_bannerContainer != null && _bannerView != null)
            {
                // The container is resized to cover the cutout inset plus the banner on its edge,
                // so the banner is not hidden under the cutout.
                FrameLayout.LayoutParams bannerParams;
                if (AdManager.Instance.IsBannerOnTop)
                {
                    var height = (int)Math.Ceiling(_safeMargin.Top + _bannerMargin.Vertical);
                    bannerParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, height, GravityFlags.CenterHorizontal | GravityFlags.Top);
                }
                else
                {
                    var height = (int)Math.Ceiling(_safeMargin.Bottom + _bannerMargin.Vertical);
                    bannerParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, height, GravityFlags.CenterHorizontal | GravityFlags.Bottom);
                }
                _bannerContainer.LayoutParameters = bannerParams;
            }

            // ゲームのマージンとコーナー挿入サイズを更新する
            var margin = new Thickness(
                Math.Max(minimumMargin.Left, _safeMargin.Left + _bannerMargin.Left),
                Math.Max(minimumMargin.Top, _safeMargin.Top + _bannerMargin.Top),
                Math.Max(minimumMargin.Right, _safeMargin.Right + _bannerMargin.Right),
                Math.Max(minimumMargin.Bottom, _safeMargin.Bottom + _bannerMargin.Bottom));

            // 5 mm in inches
            var cornerInsetsSize = new Size(
                (int)MathF.Ceiling(0.19685039f * dm.Xdpi),
                (int)MathF.Ceiling(0.19685039f * dm.Ydpi));

            // At 420 dpi, 0.19685039 × 420 = 82.7, which rounds up to 83 px per side.
            _game.CornerInsetsSize = cornerInsetsSize;
            _game.Margin = margin;
            // Requests a new layout so the resized banner container takes effect.
            _mainLayout.RequestLayout();
        }

        /// <summary>
        /// Removes the banner container and recomputes the margins, but leaves _bannerView and
        /// _bannerMargin as they are.
        /// </summary>
        void AdProvider_BannerAdDestroyed(object sender, EventArgs e)
        {
            if (_bannerContainer != null)
            {
                _mainLayout.RemoveView(_bannerContainer);
                _bannerContainer = null;
                UpdateGameMargins();
            }
        }
    }
}
