/*
 * Holds and draws one leaderboard row. A row is either a zone marker (a centered label with an
 * icon on each side) or a player row with rank, name and score in the list view's three columns.
 * Text is formatted once in the constructors, and Draw only picks colors and positions. The _zone
 * value sets the color: -1 red, 1 green, anything else the normal text color.
 */
using System;
using NorreTo.Game;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;
using PlayFab.ClientModels;

namespace MatchWords.View
{
    internal sealed class LeaderboardListViewItem
    {
        /// <summary>
        /// Builds a marker row. The board marker uses zone 0 and so draws in the normal text color;
        /// any other type throws.
        /// </summary>
        internal LeaderboardListViewItem(LeaderboardListViewItemType itemType)
        {
            string zoneText;

            switch (itemType)
            {
                case LeaderboardListViewItemType.BoardZone:
                    zoneText = LocalizableString.Localize("BOARD OF DIRECTORS");
                    IsBoardZone = true;
                    _zone = 0;
                    break;

                case LeaderboardListViewItemType.PromotionZone:
                    zoneText = LocalizableString.Localize("PROMOTION ZONE");
                    IsPromotionZone = true;
                    _zone = 1;
                    break;

                case LeaderboardListViewItemType.DemotionZone:
                    zoneText = LocalizableString.Localize("DEMOTION ZONE");
                    IsDemotionZone = true;
                    _zone = -1;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("itemType");
            }

            BitmapFontAsset font = Theme.ScreenNormalFont;
            // Rank and score stay empty, because the marker branch of Draw uses only the name
            // text.
            _rankDrawInfo = new TextDrawInfo(font) { Text = null };
            _nameDrawInfo = new TextDrawInfo(font) { Text = zoneText };
            // Each icon sits 30 units beyond its end of the centered label; for example, a label
            // 200 wide gives an offset of 130 from the center.
            _iconOffset = _nameDrawInfo.Measure.X * 0.5f + 30;
            _scoreDrawInfo = new TextDrawInfo(font) { Text = null };
        }

        /// <summary>
        /// Builds a player row; zone is the zone the binding loop was in when the row was added.
        /// </summary>
        internal LeaderboardListViewItem(PlayerLeaderboardEntry leaderboardEntry, int zone, bool isSelf, bool isFriend, bool isRewarded)
        {
            PlayFabId = leaderboardEntry.PlayFabId;
            IsSelf = isSelf;
            IsFriend = isFriend;
            IsRewarded = isRewarded;
            _zone = zone;

            // Players without a display name get one generated from their PlayFab id.
            string displayName = leaderboardEntry.DisplayName ?? PlayFabClient.GenerateAnonymousPlayerName(leaderboardEntry.PlayFabId);
            BitmapFontAsset font = Theme.ScreenNormalFont;
            // "#,0" groups thousands in the current culture with no decimals, for example 12345 as
            // "12,345" under an English culture.
            string statValue = leaderboardEntry.StatValue.ToString("#,0", LocalizableString.CurrentCulture);
            _rankDrawInfo = new TextDrawInfo(font) { Text = (leaderboardEntry.Position + 1).ToString("#,0", LocalizableString.CurrentCulture) };
            _nameDrawInfo = new TextDrawInfo(font) { Text = displayName };
            _scoreDrawInfo = new TextDrawInfo(font) { Text = statValue };
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        internal string DisplayName
        {
            get { return _nameDrawInfo.Text; }
            set { _nameDrawInfo.Text = value; }
        }

        internal void Draw(DrawContext context, Rectangle bounds, Rectangle[] columnBounds, Vector2 scale)
        {
            Color color = _zone == -1 ? Theme.RedColor : _zone == 1 ? Theme.GreenColor : Theme.ScreenTextColor;
            
            if (IsPromotionZone || IsDemotionZone || IsBoardZone)
            {
                Point center = bounds.Center;
                Vector2 position = center.ToVector2();

                // Demotion markers use their own icon; promotion and board markers share one.
                TextureAsset texture = IsDemotionZone ? Theme.DemoZoneIconTexture : Theme.PromoZoneIconTexture;

                context.DrawText(_nameDrawInfo, bounds, color, Origin.Center, scale);
                context.DrawTexture(texture, new Vector2(position.X - _iconOffset, position.Y), color, Angle.Zero, Origin.MiddleRight, scale);
                context.DrawTexture(texture, new Vector2(position.X + _iconOffset, position.Y), color, Angle.Zero, Origin.MiddleLeft, scale);
            }
            else
            {
                bool isSelf = IsSelf;

                // The current player's row is filled with the zone color and its text is drawn in
                // the screen color, reversing the usual scheme.
                if (isSelf)
                    context.DrawRectangle(bounds, color);

                Color textColor = isSelf ? Theme.ScreenColor : Theme.ScreenTextColor;
                Color leaderboardColor = isSelf ? Theme.ScreenColor : color;

                if (IsRewarded)
                {
                    // The rank is drawn over the award icon in the opposite color to the icon:
                    // screen color on a normal row, zone color on the current player's row.
                    Color awardColor = isSelf ? color : Theme.ScreenColor;

                    context.DrawTexture(Theme.AwardIconTexture, columnBounds[0].Center.ToVector2(), leaderboardColor, Angle.Zero, new Origin(0.5f, 0.4f), scale);
                    context.DrawText(_rankDrawInfo, columnBounds[0], awardColor, Origin.Center, scale);
                }
                else
                    context.DrawText(_rankDrawInfo, columnBounds[0], leaderboardColor, Origin.Center, scale);

                context.DrawText(_nameDrawInfo, columnBounds[1], textColor, Origin.MiddleLeft, scale);
                context.DrawText(_scoreDrawInfo, columnBounds[2], textColor, Origin.MiddleRight, scale);
            }
        }

        private readonly bool IsPromotionZone;
        private readonly bool IsDemotionZone;
        private readonly bool IsBoardZone;
        private readonly bool IsRewarded;

        private TextDrawInfo _rankDrawInfo;
        private TextDrawInfo _nameDrawInfo;
        private TextDrawInfo _scoreDrawInfo;
        private int _zone;
        private float _iconOffset;

        /// <summary>
        /// Null on marker rows; LeaderboardListView uses that to ignore taps on them.
        /// </summary>
        internal readonly string PlayFabId;
        internal readonly bool IsSelf;
        internal readonly bool IsFriend;
    }
}
