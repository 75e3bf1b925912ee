using System;

namespace NorreTo.Game.Controls
{
	/// <summary>
	/// Provides data about the page that a <see cref="FlipView"/> moved to; the page is its
	/// <see cref="FlipView.SelectedPageIndex"/>.
	/// </summary>
	public class FlipViewNavigationEventArgs : EventArgs
	{
	}
}
