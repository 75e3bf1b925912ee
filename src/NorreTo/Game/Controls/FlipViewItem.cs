namespace NorreTo.Game.Controls
{
	/// <summary>
	/// A page of a <see cref="FlipView"/>.
	/// </summary>
	public class FlipViewItem : Control
	{
		/// <summary>
		/// Initializes a new instance of <see cref="FlipViewItem"/>.
		/// </summary>
		public FlipViewItem()
		{
			HitTestVisible = true;
		}
	}
}
