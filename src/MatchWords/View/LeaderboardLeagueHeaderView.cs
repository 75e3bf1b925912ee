/*
 * Builds the header above a league leaderboard: the league name, a promotion or title-retention
 * line, and a countdown to the league's end, stacked and followed by a separator line. Load
 * creates the three labels, so it must run before SetLeagueInfo. SetLeagueInfo fills the labels
 * from a LeagueInfo, or clears them when given null. Measure gives each label the full width and a
 * fixed height, and Arrange stacks them top-centred with 10 px gaps.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.Model;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    internal sealed class LeaderboardLeagueHeaderView : Control
    {
        public LeaderboardLeagueHeaderView()
        {}

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _titleLabel = new Label
            {
                Font = Theme.ScreenNormalFont,
                ForegroundColor = Theme.ScreenTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center
            };
            AddChild(_titleLabel);

            _promotionLabel = new Label
            {
                Font = Theme.ScreenCaptionFont,
                ForegroundColor = Theme.ScreenTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center
            };
            AddChild(_promotionLabel);

            _timerLabel = new CountdownLabel
            {
                Font = Theme.ScreenCaptionFont,
                ForegroundColor = Theme.ScreenTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center
            };
            AddChild(_timerLabel);
        }

        /// <summary>
        /// isHistory switches the wording between past tense for a finished league and future
        /// tense, and it also picks the countdown's expired text.
        /// </summary>
        public void SetLeagueInfo(LeagueInfo leagueInfo, bool isHistory)
        {
            if (leagueInfo != null)
            {
                _titleLabel.Text = LeagueService.GetLeagueDisplayName(leagueInfo.LeagueId);

                // A positive PromotionRank takes precedence. DemotionRank is checked only when
                // there is no promotion, and its line shows DemotionRank - 1. For example,
                // DemotionRank 11 gives "TOP 10 WILL KEEP TITLE". When both values are zero or
                // negative, the line reads "NO PROMOTIONS".
                if (leagueInfo.PromotionRank > 0)
                {
                    if (isHistory)
                        _promotionLabel.Text = LocalizableString.Formattable($"TOP {leagueInfo.PromotionRank} WERE PROMOTED");
                    else
                        _promotionLabel.Text = LocalizableString.Formattable($"TOP {leagueInfo.PromotionRank} WILL BE PROMOTED");
                }
                else if (leagueInfo.DemotionRank > 0)
                {
                    if (isHistory)
                        _promotionLabel.Text = LocalizableString.Formattable($"TOP {leagueInfo.DemotionRank - 1} KEPT TITLE");
                    else
                        _promotionLabel.Text = LocalizableString.Formattable($"TOP {leagueInfo.DemotionRank - 1} WILL KEEP TITLE");
                }
                else
                {
                    _promotionLabel.Text = LocalizableString.Formattable($"NO PROMOTIONS");
                }

                // The countdown targets the league's end time. Its expired text reads "FINAL
                // RESULTS" for history and "RESULTS PENDING" for a league still awaiting results.
                _timerLabel.UtcEventTime = leagueInfo.UtcEndTime;

                if (isHistory)
                    _timerLabel.ExpiredText = LocalizableString.Localize("FINAL RESULTS");
                else
                    _timerLabel.ExpiredText = LocalizableString.Localize("RESULTS PENDING");
            }
            else
            {
                // With no league, all three labels are emptied so that stale data from a previous
                // league is not shown.
                _titleLabel.Text = null;
                _promotionLabel.Text = null;
                _timerLabel.Clear();
            }
        }

        public override void Measure()
        {
            base.Measure();
            _titleLabel.Size = new Size(Size.Width, 40);
            _promotionLabel.Size = new Size(Size.Width, 30);
            _timerLabel.Size = new Size(Size.Width, 30);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = Bounds.Center.ToVector2();
            _titleLabel.Position = new Vector2(center.X, 20);
            _promotionLabel.Position = new Vector2(center.X, _titleLabel.Bounds.Bottom + 10);
            _timerLabel.Position = new Vector2(center.X, _promotionLabel.Bounds.Bottom + 10);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // The separator is drawn after base.Draw, along the bottom edge of the view and 5 px
            // thick.
            base.Draw(context, gameTime);

            // Draw separator
            context.DrawLine(new Vector2(0, Size.Height), new Vector2(Size.Width, Size.Height), Theme.ScreenTextColor, 5f);
        }

        private Label _titleLabel;
        private Label _promotionLabel;
        private CountdownLabel _timerLabel;
    }
}
