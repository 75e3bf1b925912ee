namespace NorreTo.PlatformServices
{
    using Android.App;
    using Android.OS;
    using System;
    using System.Globalization;

    /// <summary>
    /// Provides strings that describe the user's environment.
    /// </summary>
    public sealed class ApplicationIdentityService : IApplicationIdentityService
    {
        /// <summary>
        /// Gets a string identifying the device manufacturer and model.
        /// </summary>
        public string DeviceDescription => String.Format(CultureInfo.InvariantCulture, "{0} {1}", Build.Manufacturer, Build.Model);

        /// <summary>
        /// Gets a description of the operating system.
        /// </summary>
        public string OperatingSystem => String.Format(CultureInfo.InvariantCulture, "Android/{0}", Build.VERSION.Release);

        /// <summary>
        /// Gets the version of the current build of the application.
        /// </summary>
        public Version BuildVersion
        {
            get
            {
                // If there is no package info the version stays 0.0. A VersionName that is not a
                // valid version string makes the Version constructor throw.
                var version = new Version(0, 0);

                var packageInfo = Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Application.Context.ApplicationContext.PackageName, 0);
                if (packageInfo != null)
                {
                    version = new Version(packageInfo.VersionName);
                }

                // Missing build and revision parts are -1 in System.Version. They are filled with
                // 0 so ToString always prints four numbers; for example, "1.2" becomes 1.2.0.0.
                if (version.Build < 0)
                {
                    version = new Version(version.Major, version.Minor, 0, 0);
                }
                else if (version.Revision < 0)
                {
                    version = new Version(version.Major, version.Minor, version.Build, 0);
                }

                return version;
            }
        }

        /// <summary>
        /// Gets the type of the device, based on its screen size.
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                var result = DeviceType.Unknown;

                try
                {
                    var displayMetrics = Application.Context.ApplicationContext.Resources.DisplayMetrics;
                    // Physical inches are pixels divided by dpi. For example, 1920 px at 480 dpi
                    // is 4 inches, and a 4 by 2.25 inch screen has a diagonal of about 4.6, so it
                    // is classed as Mobile.
                    var yInches = displayMetrics.HeightPixels / displayMetrics.Ydpi;
                    var xInches = displayMetrics.WidthPixels / displayMetrics.Xdpi;
                    var diag = Math.Sqrt((xInches * xInches) + (yInches * yInches));
                    // A diagonal of 7 inches or more is treated as a tablet.
                    if (diag < 7.0)
                    {
                        result = DeviceType.Mobile;
                    }
                    else
                    {
                        result = DeviceType.Tablet;
                    }
                }
                catch { }

                return result;
            }
        }

        /// <summary>
        /// Indicates the version and build numbers of the application.
        /// </summary>
        public override string ToString()
        {
            var version = this.BuildVersion;
            return string.Format(CultureInfo.InvariantCulture, "Build: {1}.{2}.{3}.{4} {0} Device: {5} ({6})", this.OperatingSystem, version.Major, version.Minor, version.Build, version.Revision, this.DeviceDescription, this.DeviceType);
        }
    }
}
