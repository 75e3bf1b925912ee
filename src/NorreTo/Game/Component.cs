using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A part of a composite element.
	/// </summary>
	public abstract class Component
	{
		/// <summary>
		/// Updates the component.
		/// </summary>
		/// <param name="gameTime"></param>
		public abstract void Update(GameTime gameTime);
	}
}
