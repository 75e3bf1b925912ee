/*
 * Text box that draws the theme's console button texture as a background behind its text, reaching
 * past the box's render bounds.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.View;

namespace MatchWords.Controls
{
    public sealed class ScreenTextBox : TextBox
    {
        private ThemeManager Theme => ThemeManager.Instance;
        private Rectangle _backgroundBounds;
        public Scale9TextureAsset BackgroundTexture;

        public ScreenTextBox()
        {

        }

        public override void Arrange()
        {
            base.Arrange();

            // Recomputed on every Arrange. Inflate grows the box by 25 pixels on the left and
            // right and 20 on top and bottom, so a 200x40 box gets a 250x80 background.
            _backgroundBounds = RenderBounds;
            _backgroundBounds.Inflate(25, 20);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Drawn before base.Draw, so the text goes over it.
            context.DrawTexture(Theme.ConsoleTextButtonTexture, _backgroundBounds, Color.White);
            base.Draw(context, gameTime);
        }
    }
}
