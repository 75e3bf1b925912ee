using System;

namespace NorreTo.Game
{
	/// <summary>
	/// Provides data about a navigation between scenes.
	/// </summary>
	public class NavigationEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of <see cref="NavigationEventArgs"/>.
		/// </summary>
		/// <param name="navigationMode">How the scene was reached or left.</param>
		public NavigationEventArgs(NavigationMode navigationMode)
		{
			NavigationMode = navigationMode;
		}

		/// <summary>
		/// Gets how the scene was reached or left.
		/// </summary>
		public NavigationMode NavigationMode { get; }
	}
}
