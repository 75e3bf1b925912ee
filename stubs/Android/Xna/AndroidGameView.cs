// Stand-in for MonoGame for Android's game view: the View a game registers as a service, through which the main looper's messages run once a frame.
using Android.OS;
using Android.Util;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The view the game draws in. On Android, <c>Game.Run</c> returns at once and the view drives
    /// the game; here the main looper runs the game loop as one of its messages, and the view
    /// runs the looper's other messages once a frame, so the game's thread stays the main thread.
    /// </summary>
    public class AndroidGameView : Android.Views.View
    {
        public AndroidGameView(Game game)
            : base(Game.Activity)
        {
            Game = game;
            game.Components.Add(new MainLooperComponent(game));
        }

        /// <summary>
        /// Gets the game this view shows.
        /// </summary>
        public Game Game { get; }

        private sealed class MainLooperComponent : GameComponent
        {
            public MainLooperComponent(Game game)
                : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                var bounds = Game.Window.ClientBounds;
                DisplayMetrics.ScreenWidth = bounds.Width;
                DisplayMetrics.ScreenHeight = bounds.Height;
                if (Looper.MainLooper.IsCurrentThread) Looper.MainLooper.RunPending();
            }
        }
    }
}
