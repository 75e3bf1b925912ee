using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Content;

namespace NorreTo.Game
{
	/// <summary>
	/// A font that measures and draws a line of text.
	/// </summary>
	public abstract class FontAsset : Asset
	{
		/// <summary>
		/// Initializes a new instance of <see cref="FontAsset"/>.
		/// </summary>
		protected FontAsset(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Returns the size of <paramref name="text"/> drawn at scale 1; zero for <c>null</c>.
		/// </summary>
		public abstract Vector2 MeasureString(string text);

		/// <summary>
		/// Returns the size of <paramref name="text"/> drawn at scale 1; zero for <c>null</c>.
		/// </summary>
		public Vector2 MeasureString(StringBuilder text)
		{
			return MeasureString(text?.ToString());
		}

		/// <summary>
		/// Draws <paramref name="text"/> to a begun <paramref name="spriteBatch"/>. The origin is in measured units.
		/// </summary>
		public abstract void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth);

		/// <summary>
		/// Draws <paramref name="text"/> with the specified attributes, faded by <paramref name="opacity"/>.
		/// </summary>
		public void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, TextDrawAttributes attributes, float opacity, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			DrawString(spriteBatch, text, position, attributes.Color * opacity, rotation, origin, scale, effects, layerDepth);
		}
	}
}
