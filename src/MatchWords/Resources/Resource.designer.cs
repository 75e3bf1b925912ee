// The Resource class that Android's build generates from Resources/ (ids as aapt assigns them).
namespace MatchWords
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int SplashScreen = 0x7f020000;
        }

        public partial class Mipmap
        {
            public const int icon = 0x7f030000;
        }

        public partial class String
        {
            public const int AppName = 0x7f040000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f050000;
        }
    }
}
