/*
 * Completes the scene change at once, with no animation, and on a push keeps the outgoing scene
 * visible so it still shows underneath.
 */
using NorreTo.Game;
using MatchWords.View;
using Microsoft.Xna.Framework;

namespace MatchWords.Controls
{
	public class PopoverSceneTransition : SceneTransition
	{
		public PopoverSceneTransition()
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

		protected override void OnComplete()
		{
			base.OnComplete();

			if (SceneOut != null && TransitionMode == SceneTransitionMode.Push)
			{
				SceneOut.Visible = true;
			}
		}
	}
}
