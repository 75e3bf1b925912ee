// Stand-in for MonoGame for Android's AndroidGameActivity and its static Game.Activity.
using Android.OS;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The activity that hosts a game. Creating it makes it the game's activity.
    /// </summary>
    public class AndroidGameActivity : Android.App.Activity
    {
        internal static AndroidGameActivity Current;

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            Current = this;
            base.OnCreate(savedInstanceState);
        }
    }
}

/// <summary>
/// Gives <see cref="Microsoft.Xna.Framework.Game"/> the static Activity property that MonoGame for Android has.
/// </summary>
public static class AndroidGameExtensions
{
    extension(Microsoft.Xna.Framework.Game)
    {
        /// <summary>
        /// Gets the activity that hosts the game.
        /// </summary>
        public static Android.App.Activity Activity => Microsoft.Xna.Framework.AndroidGameActivity.Current;
    }
}
