// Stand-in for Android.Content: contexts, intents (recorded to the log, not opened) and the clipboard.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Content
{
    /// <summary>
    /// Access to the application's environment: its package, resources and system services.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";

        private static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>
        {
            [ClipboardService] = new ClipboardManager(),
            [InputMethodService] = new InputMethodManager(),
            [NotificationService] = new Android.App.NotificationManager(),
        };

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public PackageManager PackageManager => PackageManager.Instance;

        public string PackageName => PackageManager.Instance.PackageName;

        public Resources Resources => Resources.Instance;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return SystemServices.TryGetValue(name, out var service) ? service : null;
        }

        public Drawable GetDrawable(int id) => new Drawable(id);

        /// <summary>
        /// Starts the activity the intent names. No other application runs here, so what it would
        /// open is written to the log.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            // Android throws ActivityNotFoundException when no activity matches the intent; this
            // stub never throws.
            Log.Info("ActivityManager", "START " + intent);
        }
    }

    /// <summary>
    /// Reads the content providers of the device.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewDocument = 0x80000,
        ClearWhenTaskReset = 0x80000,
        MultipleTask = 0x8000000,
        NoHistory = 0x40000000,
    }

    /// <summary>
    /// A description of an operation to perform, such as viewing an address.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// Android's Intent shows extras only as "(has extras)"; this stub writes each extra's name
        /// and value.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string> { "act=" + Action };
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            foreach (var extra in _extras)
            {
                var value = extra.Value is string[] values ? "[" + string.Join(", ", values) + "]" : (string)extra.Value;
                parts.Add(extra.Key + "=" + value);
            }

            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    /// <summary>
    /// Clipped data: one or more items of text.
    /// </summary>
    public class ClipData : Java.Lang.Object
    {
        private readonly List<Item> _items = new List<Item>();

        private ClipData(Item item)
        {
            _items.Add(item);
        }

        public int ItemCount => _items.Count;

        /// <summary>
        /// The label is dropped in this stub; Android keeps it in the clip's description.
        /// </summary>
        public static ClipData NewPlainText(string label, string text) => new ClipData(new Item(text));

        public Item GetItemAt(int index) => _items[index];

        public class Item : Java.Lang.Object
        {
            public Item(string text)
            {
                Text = text;
            }

            public string Text { get; }
        }
    }

    /// <summary>
    /// The device's clipboard, which holds one clip.
    /// </summary>
    public class ClipboardManager : Java.Lang.Object
    {
        public bool HasPrimaryClip => PrimaryClip != null;

        public ClipData PrimaryClip { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        KeyboardHidden = 0x20,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        SensorPortrait = 12,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0,
    }

    /// <summary>
    /// What the manifest of an installed package says about it.
    /// </summary>
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }
    }

    /// <summary>
    /// Information about the installed package: the game's own, read from the AndroidManifest.xml
    /// that is installed beside the program.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        private readonly Lazy<PackageInfo> _package = new Lazy<PackageInfo>(ReadManifest);

        internal string PackageName => _package.Value.PackageName;

        /// <summary>
        /// Android looks the name up among installed packages; this stub knows only the program's
        /// own package and ignores the flags.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != PackageName) throw new NameNotFoundException(packageName);
            return _package.Value;
        }

        private static PackageInfo ReadManifest()
        {
            const string AndroidNamespace = "http://schemas.android.com/apk/res/android";
            var path = System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            var manifest = System.Xml.Linq.XDocument.Load(path).Root;
            return new PackageInfo
            {
                PackageName = (string)manifest.Attribute("package"),
                VersionName = (string)manifest.Attribute(System.Xml.Linq.XName.Get("versionName", AndroidNamespace)),
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The application's resources and the display they are chosen for.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public DisplayMetrics DisplayMetrics => new DisplayMetrics();
    }
}
