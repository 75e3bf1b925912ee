/*
 * Shows a vertical hint bar that fills from the bottom in proportion to a hint count, full at ten
 * or more. The HintCount setter turns the count into a pixel height, and Draw copies only that
 * many bottom rows of the bar texture over a background image.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    public sealed class HintMeter : Control
    {
        private const int FullCount = 10;
        /// <summary>
        /// Height in pixels of a completely full bar, and the number of texture rows Draw may copy.
        /// </summary>
        private const int FullLine = 138;

        private int _fillLine;
        private int _hintCount;

        public HintMeter()
        {
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public int HintCount
        {
            get => _hintCount;
            set
            {
                // The fill height is worked out in integer pixels. For example, a count of 4 gives
                // 138 * 4 / 10 = 55 rows. A count of 0 or a negative count gives 0, and Draw then
                // shows only the background.
                _hintCount = value;
                if (value >= FullCount)
                {
                    _fillLine = FullLine;
                }
                else if (value >= 1)
                {
                    _fillLine = FullLine * value / FullCount;
                }
                else
                {
                    _fillLine = 0;
                }
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            context.DrawTexture(Theme.HintMeterBackgroundTexture, Vector2.Zero);
            if (HintCount >= FullCount)
            {
                // At ten hints or more the whole bar texture is drawn at its offset of 13, 14
                // inside the background.
                context.DrawTexture(Theme.HintMeterBarTexture, new Vector2(13f, 14f));
            }
            else if (HintCount >= 1)
            {
                // Only the bottom _fillLine rows of the bar texture are drawn, moved down by the
                // empty rows, so the bar fills from the bottom.
                context.DrawTexture(Theme.HintMeterBarTexture, new Vector2(13f, 14f + FullLine - _fillLine), new Rectangle(0, FullLine - _fillLine, 26, _fillLine));
            }
        }
    }
}
