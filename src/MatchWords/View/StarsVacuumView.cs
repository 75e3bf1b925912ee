/*
 * Row of three star sprites near the bottom of the control, which Animate sends flying up toward
 * the horizontal center. Load creates the sprites, Measure sizes them and Arrange places them; a
 * sprite batch updates and draws them, so Load must run first. Arrange also stores the center for
 * Animate to aim at.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    internal sealed class StarsVacuumView : Control
    {
        public StarsVacuumView()
        {
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _starSprites = new[]
                           {
                               new StarSprite
                               {
                                   Origin = Origin.Center,
                                   IsVisible = false
                               },
                               new StarSprite
                               {
                                   Origin = Origin.Center,
                                   IsVisible = false
                               },
                               new StarSprite
                               {
                                   Origin = Origin.Center,
                                   IsVisible = false
                               }
                           };

            _starSpriteBatch = new SpriteBatch<StarSprite>(_starSprites.Length);
            // The middle star, index 0, is added to the batch last.
            _starSpriteBatch.Add(_starSprites[2]);
            _starSpriteBatch.Add(_starSprites[1]);
            _starSpriteBatch.Add(_starSprites[0]);
        }

        public override void Measure()
        {
            base.Measure();
            foreach (StarSprite starSprite in _starSprites)
            {
                starSprite.Size = new Size(60);
            }
        }

        public override void Arrange()
        {
            base.Arrange();

            Rectangle bounds = RenderBounds;
            Vector2 center = bounds.Center.ToVector2();
            _center = center;

            // 30 is half the 60-unit star size, so with centered origins the stars' bottoms meet
            // the control's bottom edge.
            var y = bounds.Bottom - 30;

            // Index 0 is the middle star, 1 the left and 2 the right, each 70 apart, so Animate(2)
            // launches the middle and left ones.
            _starSprites[0].Position = new Vector2(center.X, y);
            _starSprites[1].Position = new Vector2(center.X - 70, y);
            _starSprites[2].Position = new Vector2(center.X + 70, y);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _starSpriteBatch.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            _starSpriteBatch.Draw(context, gameTime);
        }

        public void Animate(int count)
        {
            // count must be 0 to 3, the number of sprites.
            for (int i = 0; i < count; i++)
            {
                StarSprite starSprite = _starSprites[i];
                // Targets are offsets. The X part brings each star to the center (for example +70
                // for the left one), and the Y part lifts it one control height. Each later star
                // takes 150 ms longer: 1000, 1150, then 1300 ms.
                starSprite.FlyUp(new Vector2(_center.X - starSprite.Position.X, -Size.Height),
                    TimeSpan.FromMilliseconds(1000 + i * 150));
            }
        }

        private SpriteBatch<StarSprite> _starSpriteBatch;
        private StarSprite[] _starSprites;
        private Vector2 _center;
    }
}
