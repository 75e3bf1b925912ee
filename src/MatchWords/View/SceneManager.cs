using NorreTo.Game;
using NorreTo.Game.Effects;

namespace MatchWords.View
{
    /// <summary>
    /// Provides access to the game scenes.
    /// </summary>
    public static class SceneManager
    {
        /// <summary>
        /// Prepares all of the cached game scenes.
        /// </summary>
        /// <param name="game"></param>
        public static void Initialize(GameMain game)
        {
            // Each scene is marked cached so one instance is reused across navigations; Initialize
            // must run before any property here is read, or they are null.
            StartScene = new StartScene(game) { IsCached = true };
            PlayScene = new PlayScene(game) { IsCached = true };
            GameOverScene = new GameOverScene(game) { IsCached = true };
            // Calling Initialize again replaces every instance, and code still holding the old
            // scenes keeps using them.
            GameMenu = new GameMenu(game) { IsCached = true };
        }

        /// <summary>
        /// Gets the cached <see cref="StartScene"/> instance.
        /// </summary>
        public static StartScene StartScene { get; private set; }

        /// <summary>
        /// Gets the cached <see cref="PlayScene"/> instance.
        /// </summary>
        public static PlayScene PlayScene { get; private set; }

        /// <summary>
        /// Gets the cached <see cref="GameOverScene"/> instance.
        /// </summary>
        public static GameOverScene GameOverScene { get; private set; }

        /// <summary>
        /// Gets the cached <see cref="GameMenu"/> instance.
        /// </summary>
        public static GameMenu GameMenu { get; private set; }
    }
}
