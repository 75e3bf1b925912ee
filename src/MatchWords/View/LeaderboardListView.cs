/*
 * Draws leaderboard rows in three columns (rank, name and score) that take 1/6, 3/6 and 2/6 of the
 * width less 20, and forwards taps on player rows. Load creates the column rectangles, Measure
 * sizes them, and DrawItem moves them to each row's Y before the row draws itself.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;

namespace MatchWords.View
{
    internal sealed class LeaderboardListView : ListView<LeaderboardListViewItem>
    {
        internal LeaderboardListView()
        {
            HitTestVisible = true;
        }

        public event EventHandler<LeaderboardListViewItem> LeaderboardEntryTapped;

        public override void Load()
        {
            base.Load();
            _columnBounds = new Microsoft.Xna.Framework.Rectangle[3];
        }

        public override void Measure()
        {
            base.Measure();

            // For example, width 720 gives an inner 700 and columns 116, 350 and 233 wide at X 0,
            // 116 and 466; integer division leaves 1 unit over.
            int innerWidth = Size.Width - 20;
            
            _columnBounds[0] = new Microsoft.Xna.Framework.Rectangle(0, 0, innerWidth / 6, ItemHeight);
            _columnBounds[1] = new Microsoft.Xna.Framework.Rectangle(_columnBounds[0].Right, 0, innerWidth * 3 / 6, ItemHeight);
            _columnBounds[2] = new Microsoft.Xna.Framework.Rectangle(_columnBounds[1].Right, 0, innerWidth * 2 / 6, ItemHeight);
        }

        protected override void DrawItem(LeaderboardListViewItem item, DrawContext context, Microsoft.Xna.Framework.GameTime gameTime, Microsoft.Xna.Framework.Rectangle bounds, Microsoft.Xna.Framework.Vector2 scale)
        {
            _columnBounds[0].Y = bounds.Y;
            _columnBounds[1].Y = bounds.Y;
            _columnBounds[2].Y = bounds.Y;
            item.Draw(context, bounds, _columnBounds, scale);
        }

        protected override void OnTapped(ListViewItemTappedEventArgs<LeaderboardListViewItem> e)
        {
            base.OnTapped(e);

            // Marker rows have no PlayFab id, so tapping them raises nothing.
            if (e.Item.PlayFabId != null)
                if (LeaderboardEntryTapped != null)
                    LeaderboardEntryTapped(this, e.Item);
        }

        private Microsoft.Xna.Framework.Rectangle[] _columnBounds;
    }
}
