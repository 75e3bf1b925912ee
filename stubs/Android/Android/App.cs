// Stand-in for Android.App: the activity, its attribute, the application and the instrumentation that drives an activity's lifecycle.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Declares an activity in the manifest.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }

        public bool AlwaysRetainTaskState { get; set; }

        public Content.PM.LaunchMode LaunchMode { get; set; }

        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    /// <summary>
    /// The application as a whole.
    /// </summary>
    public class Application : Context
    {
        private static readonly Application Current = new Application();

        /// <summary>
        /// Gets the application's context.
        /// </summary>
        public static new Context Context => Current;

        public override Context ApplicationContext => Current;
    }

    /// <summary>
    /// One screen of the application, with its window.
    /// </summary>
    public class Activity : Context
    {
        public Activity()
        {
            Window = new Window(this);
        }

        public Window Window { get; }

        public IWindowManager WindowManager => Window.WindowManager;

        public View CurrentFocus => Window.CurrentFocus;

        public bool IsFinishing { get; private set; }

        public void SetContentView(View view) => Window.SetContentView(view);

        /// <summary>
        /// Runs the action on the main thread: at once when called there, else as the main
        /// looper's next message.
        /// </summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new Handler(Looper.MainLooper).Post(action);
            }
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }
    }

    /// <summary>
    /// What the system uses to drive an activity through its lifecycle.
    /// </summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.OnCreate(icicle);

        public void CallActivityOnStart(Activity activity) => activity.OnStart();

        public void CallActivityOnResume(Activity activity) => activity.OnResume();

        public void CallActivityOnPause(Activity activity) => activity.OnPause();

        public void CallActivityOnStop(Activity activity) => activity.OnStop();

        public void CallActivityOnDestroy(Activity activity) => activity.OnDestroy();
    }
}
