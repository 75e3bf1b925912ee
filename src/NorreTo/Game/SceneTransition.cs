using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Shows the change from one scene to another.
	/// </summary>
	public abstract class SceneTransition
	{
		/// <summary>
		/// Gets the scene that is shown by the transition.
		/// </summary>
		public Scene SceneIn { get; private set; }

		/// <summary>
		/// Gets the scene that is left by the transition, or <c>null</c> if there is none.
		/// </summary>
		public Scene SceneOut { get; private set; }

		/// <summary>
		/// Gets the direction of the transition.
		/// </summary>
		public SceneTransitionMode TransitionMode { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the transition is running.
		/// </summary>
		internal bool IsRunning { get; private set; }

		/// <summary>
		/// Starts the transition, which calls <see cref="OnComplete"/> when it is done.
		/// </summary>
		public abstract void Start();

		/// <summary>
		/// Stops the transition.
		/// </summary>
		public abstract void Stop();

		/// <summary>
		/// Advances the transition.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		protected abstract void Update(GameTime gameTime);

		/// <summary>
		/// Finishes the transition: the scene shown becomes visible and the scene left is hidden.
		/// </summary>
		protected virtual void OnComplete()
		{
			IsRunning = false;
			if (SceneOut != null)
			{
				SceneOut.Visible = false;
			}

			SceneIn.Visible = true;
		}

		/// <summary>
		/// Runs the transition between two scenes.
		/// </summary>
		internal void Run(Scene sceneIn, Scene sceneOut, SceneTransitionMode transitionMode)
		{
			SceneIn = sceneIn;
			SceneOut = sceneOut;
			TransitionMode = transitionMode;
			IsRunning = true;
			Start();
		}

		/// <summary>
		/// Stops the transition if it is still running.
		/// </summary>
		internal void InternalStop()
		{
			if (IsRunning)
			{
				IsRunning = false;
				Stop();
			}
		}

		/// <summary>
		/// Advances the transition while it runs.
		/// </summary>
		internal void InternalUpdate(GameTime gameTime)
		{
			Update(gameTime);
		}
	}
}
