using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// The attributes that text is drawn with.
	/// </summary>
	public struct TextDrawAttributes
	{
		/// <summary>
		/// The colour of the text.
		/// </summary>
		public Color Color;
	}
}
