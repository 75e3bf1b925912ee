// Stand-in for Android.App: the activity, its attribute, the application, the instrumentation that drives an activity's lifecycle, and notifications (recorded to the log, as the device would show them).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Util;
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

    public enum NotificationImportance
    {
        Default = 3,
    }

    /// <summary>
    /// A category of notifications that the user can turn on and off.
    /// </summary>
    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// What the status bar shows.
    /// </summary>
    public sealed class Notification : Java.Lang.Object
    {
        private readonly string _title;
        private readonly string _text;

        private Notification(string channelId, int smallIcon, string title, string text)
        {
            ChannelId = channelId;
            SmallIcon = smallIcon;
            _title = title;
            _text = text;
        }

        internal string ChannelId { get; }

        internal int SmallIcon { get; }

        public override string ToString() => $"{_title}: {_text}";

        public sealed class Builder : Java.Lang.Object
        {
            private readonly string _channelId;
            private int _smallIcon;
            private string _title;
            private string _text;

            public Builder(Context context, string channelId)
            {
                _channelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                _smallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Notification Build() => new Notification(_channelId, _smallIcon, _title, _text);
        }
    }

    /// <summary>
    /// Shows notifications. Here the device's status bar is its log: a notification is written
    /// there when it is posted.
    /// </summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                _channels[channel.Id] = channel;
            }
        }

        /// <summary>
        /// Posts the notification, replacing one shown with the same tag and id. As on Android 8
        /// and later, one without a small icon is refused, and one whose channel was never created
        /// is dropped.
        /// </summary>
        public void Notify(string tag, int id, Notification notification)
        {
            if (notification.SmallIcon == 0) throw new ArgumentException("Invalid notification (no valid small icon): " + notification);
            lock (_channels)
            {
                if (!_channels.ContainsKey(notification.ChannelId))
                {
                    Log.Info("NotificationService", $"No Channel found for tag={tag}, id={id}, channel={notification.ChannelId}");
                    return;
                }
            }

            Log.Info("NotificationService", $"SHOW tag={tag} id={id} channel={notification.ChannelId}: {notification}");
        }
    }
}
