using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Keeps the stack of scenes and moves between them.
	/// </summary>
	public sealed class NavigationService
	{
		/// <summary>
		/// Gets the scene at the top of the stack, or <c>null</c> before the first navigation.
		/// </summary>
		public Scene CurrentScene
		{
			get { return _entries.Count == 0 ? null : _entries[_entries.Count - 1].Scene; }
		}

		/// <summary>
		/// Gets a value indicating whether there is a scene to go back to.
		/// </summary>
		public bool CanNavigateBack
		{
			get { return _entries.Count > 1; }
		}

		/// <summary>
		/// Pushes a scene onto the stack and shows it with a transition. The scene is loaded
		/// before this returns.
		/// </summary>
		/// <param name="scene">The scene to show.</param>
		/// <param name="transition">The transition, which is played backwards when the scene is left.</param>
		public void NavigateTo(Scene scene, SceneTransition transition)
		{
			var sceneOut = CurrentScene;
			if (sceneOut != null && !sceneOut.OnNavigatingFrom(new NavigationEventArgs(NavigationMode.New)))
			{
				return;
			}

			if (!scene.IsLoaded)
			{
				scene.Load();
			}

			scene.IsLayoutValid = false;
			StopTransitions();
			_entries.Add(new Entry { Scene = scene, Transition = transition });

			sceneOut?.OnNavigatedFrom(new NavigationEventArgs(NavigationMode.New));
			// The transition runs before the scene hears of it, so a scene that navigates on from
			// its OnNavigatedTo leaves the stack as it would be without that.
			transition.Run(scene, sceneOut, SceneTransitionMode.Push);
			// Laid out first, so a scene placing its children on arrival finds them arranged.
			scene.UpdateLayout();
			scene.OnNavigatedTo(new NavigationEventArgs(NavigationMode.New));
		}

		/// <summary>
		/// Removes the current scene and returns to the scene below it. A scene that is not
		/// cached is unloaded.
		/// </summary>
		public void NavigateBack()
		{
			if (!CanNavigateBack)
			{
				return;
			}

			var entry = _entries[_entries.Count - 1];
			var sceneOut = entry.Scene;
			if (!sceneOut.OnNavigatingFrom(new NavigationEventArgs(NavigationMode.Back)))
			{
				return;
			}

			StopTransitions();
			_entries.RemoveAt(_entries.Count - 1);
			var sceneIn = CurrentScene;
			sceneIn.IsLayoutValid = false;

			sceneOut.OnNavigatedFrom(new NavigationEventArgs(NavigationMode.Back));
			entry.Transition.Run(sceneIn, sceneOut, SceneTransitionMode.Pop);
			if (!sceneOut.IsCached)
			{
				sceneOut.Unload();
			}

			sceneIn.OnNavigatedTo(new NavigationEventArgs(NavigationMode.Back));
		}

		/// <summary>
		/// Gets the scenes of the stack, from the bottom.
		/// </summary>
		internal IEnumerable<Scene> Scenes
		{
			get
			{
				foreach (var entry in _entries.ToArray())
				{
					yield return entry.Scene;
				}
			}
		}

		/// <summary>
		/// Advances the running transitions.
		/// </summary>
		internal void Update(GameTime gameTime)
		{
			foreach (var entry in _entries.ToArray())
			{
				if (entry.Transition.IsRunning)
				{
					entry.Transition.InternalUpdate(gameTime);
				}
			}
		}

		/// <summary>
		/// Stops the transitions that are still running, before another one starts.
		/// </summary>
		private void StopTransitions()
		{
			foreach (var entry in _entries)
			{
				entry.Transition.InternalStop();
			}
		}

		private sealed class Entry
		{
			public Scene Scene;
			public SceneTransition Transition;
		}

		private readonly List<Entry> _entries = new List<Entry>();
	}
}
