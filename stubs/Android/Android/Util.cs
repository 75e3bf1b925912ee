// Stand-in for Android.Util: display metrics of the stand-in screen (the game window) and the system log.
namespace Android.Util
{
    /// <summary>
    /// Size and density of a display.
    /// </summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// The screen the stand-in device has: the game window once it exists, at the baseline
        /// density of 160 dots per inch.
        /// </summary>
        internal static int ScreenWidth = 480, ScreenHeight = 800;

        public DisplayMetrics()
        {
            WidthPixels = ScreenWidth;
            HeightPixels = ScreenHeight;
            Density = 1f;
            Xdpi = 160f;
            Ydpi = 160f;
        }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }

        public float Xdpi { get; set; }

        public float Ydpi { get; set; }
    }

    /// <summary>
    /// The system log. Here it writes to <see cref="System.Diagnostics.Trace"/>, with the tag as the
    /// category, where the start program or a test listens.
    /// </summary>
    public static class Log
    {
        public static int Info(string tag, string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg, tag);
            return 0;
        }
    }
}
