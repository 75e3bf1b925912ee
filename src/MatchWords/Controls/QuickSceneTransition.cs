/*
 * Scene transition that finishes at once: Start calls OnComplete immediately, and Stop and Update
 * have nothing to do.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchWords.Controls
{
    public class QuickSceneTransition : SceneTransition
    {
        public QuickSceneTransition()
        {
        }

        public override void Start()
        {
            OnComplete();
        }

        public override void Stop()
        {
        }

        protected override void Update(GameTime gameTime)
        {
        }
    }
}
