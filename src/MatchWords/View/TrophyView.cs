/*
 * Shows a trophy count as rows of icons that carry like digits: five levels of four slots, where a
 * fourth item in one level becomes one item of the next. Load builds the levels and links each to
 * the next. Setting Count rebuilds the rows from zero, and AddTrophies feeds items into the lowest
 * level. Every level gets the full control bounds and centres its icons on the bottom edge, and
 * levels are drawn from the highest down.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    public sealed class TrophyView : Control
    {
        const int LevelCount = 5;
        const int ItemsToCompleteLevel = 4;
        /// <summary>
        /// Index 0 is the lowest level. The entries are created in Load, so Reset, AddTrophies and
        /// layout need Load to have run first.
        /// </summary>
        readonly LevelView[] _levels = new LevelView[LevelCount];
        /// <summary>
        /// Total added since the last Reset, kept apart from the level counts, which hold only what
        /// is left after carrying.
        /// </summary>
        int _trophyCount;

        public TrophyView()
        {
        }

        ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        public int Count
        {
            get
            {
                return _trophyCount;
            }
            set
            {
                // Setting the same value does nothing. Any other value clears every level and adds
                // from zero, so lowering the count also works.
                if (value != _trophyCount)
                {
                    Reset();
                    AddTrophies(value);
                }
            }
        }

        public void Reset()
        {
            _trophyCount = 0;
            for (int i = 0; i < LevelCount; i++)
            {
                _levels[i].ItemCount = 0;
            }
            InvalidateLayout();
        }

        /// <summary>
        /// Returns the lowest level holding fewer than FullCount-1 items, that is, with at least
        /// two free slots. For example, counts 3 and 1 give 1, because level 0 holds 3 of 4. If no
        /// level qualifies, the result is 0.
        /// </summary>
        public int GetNextTrophy()
        {
            int level = 0;
            for (int i = 0; i < LevelCount; i++)
            {
                if (_levels[i].ItemCount < _levels[i].FullCount-1)
                {
                    level = i;
                    break;
                }
            }
            return level;
        }

        public void AddTrophies(int trophies)
        {
            // Trophies enter at level 0 and carry upward. For example, adding 13 to empty levels
            // leaves level 0 with 1 and level 1 with 3, since 13 = 3*4 + 1.
            AddTrophiesWithCarry(_levels[0], trophies);
            _trophyCount += trophies;
            InvalidateLayout();
        }

        /// <summary>
        /// Recursive carry: each time a level reaches FullCount, it passes one item to NextLevel
        /// and keeps the remainder. The top level has no NextLevel, so its carries end at the null
        /// check and its own count still wraps by FullCount.
        /// </summary>
        void AddTrophiesWithCarry(LevelView levelView, int trophyCount)
        {
            if (levelView == null)
                return;

            levelView.ItemCount += trophyCount;
            while(levelView.ItemCount >= levelView.FullCount)
            {
                AddTrophiesWithCarry(levelView.NextLevel, 1);
                levelView.ItemCount -= levelView.FullCount;
            }
        }

        public override void Load()
        {
            base.Load();

            for (int i = 0; i < LevelCount; i++)
            {
                _levels[i] = new LevelView
                {
                    ItemTexture = Theme.TrophyTextures[i],
                    FullCount = ItemsToCompleteLevel
                };
                // Each level after the first is linked from its predecessor, forming the carry
                // chain.
                if (i > 0)
                {
                    _levels[i - 1].NextLevel = _levels[i];
                }
            }
        }

        public override void Measure()
        {
            base.Measure();
            for (int i = 0; i < LevelCount; i++)
            {
                // All levels share the same render bounds, so their rows line up on one bottom
                // edge.
                _levels[i].Bounds = RenderBounds;
            }
        }

        public override void Arrange()
        {
            base.Arrange();

            for (int i = 0; i < LevelCount; i++)
            {
                _levels[i].Arrange();
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // Drawn from the highest level down, so the lowest level's icons are drawn last and
            // appear on top.
            for (int i = (LevelCount-1); i >= 0; i--)
            {
                _levels[i].Draw(context);
            }
        }

        sealed class LevelView
        {
            public int ItemCount;
            public int FullCount;
            public Rectangle Bounds;
            public TextureAsset ItemTexture;

            public LevelView NextLevel;
            Vector2 _startPosition;
            Vector2 _deltaPosition;

            public void Arrange()
            {
                // Icons are spaced by the texture width w. Start X is (Width - ItemCount*w + w)/2,
                // the first icon's centre under the bottom-centre origin used when drawing. For
                // example, Width 400, w 50 and 3 items place icons at 150, 200 and 250.
                _deltaPosition = new Vector2(ItemTexture.Width, 0);
                float width = ItemCount * _deltaPosition.X;
                _startPosition = new Vector2((Bounds.Width - width + _deltaPosition.X) / 2, Bounds.Bottom);
            }

            /// <summary>
            /// Uses the start position cached by Arrange, so Arrange must run again after ItemCount
            /// changes. Reset and AddTrophies ensure this by invalidating the layout.
            /// </summary>
            public void Draw(DrawContext context)
            {
                var nextPosition = _startPosition;
                for (int i = 0; i < ItemCount; i++)
                {
                    context.DrawTexture(
                        ItemTexture,
                        nextPosition,
                        color: Color.White,
                        rotation: Angle.Zero,
                        origin: Origin.BottomCenter,
                        scale: Vector2.One);
                    nextPosition += _deltaPosition;
                }
            }
        }
    }
}
