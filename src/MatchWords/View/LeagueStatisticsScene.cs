/*
 * Fills the statistics popup with the player's league data: the league name, the current rank,
 * and, when current league info is available, a promotion or demotion status block and a live
 * countdown to the league's end. All rows are appended once in Load through the base class's
 * caption and text helpers. The status block picks at most one of three cases from the current
 * rank and the league's promotion and demotion thresholds, where a threshold of zero means that
 * threshold is not in use.
 */
using System;
using System.Runtime.CompilerServices;
using NorreTo.Game.Controls;
using NorreTo.Game;
using MatchWords.Model;
using MatchWords.ViewModel;
using MatchWords.Controls;

namespace MatchWords.View
{
    public sealed class LeagueStatisticsScene : StatisticsScene
    {
        public LeagueStatisticsScene(GameBase game)
            : base(game)
        {
            // A taller frame than the base class's 720x720 default leaves room for the extra
            // status and timer rows.
            ScreenSize = new Size(680, 830);
        }

        public override void Load()
        {
            base.Load();

            var leagueService = LeagueService.Instance;
            var currentRank = leagueService.CurrentRank;

            AddCaption(LocalizableString.Localize("TITLE"));
            AddText(leagueService.DisplayName);

            AddCaption(LocalizableString.Localize("RANK"));
            AddText(LocalizableString.Formattable($"{currentRank:#,0}"));

            LeagueInfo leagueInfo;
            if (leagueService.TryGetCurrentLeagueInfo(out leagueInfo))
            {
                // Trace with PromotionRank 10 and DemotionRank 50: rank 7 shows ELIGIBLE with "7 /
                // 10", rank 20 shows INELIGIBLE with target 10, and rank 60 shows DEMOTION
                // PENDING. With PromotionRank 0 and a rank above DemotionRank, no status rows are
                // added.
                if (leagueInfo.PromotionRank > 0 && currentRank <= leagueInfo.PromotionRank)
                {
                    AddCaption(LocalizableString.Localize("PROMOTION STATUS"));
                    AddText(LocalizableString.Formattable($"ELIGIBLE"), Theme.GreenColor);

					AddCaption(LocalizableString.Localize("PROMOTION RANK"));
					AddText(LocalizableString.Formattable($"{currentRank:#,0} / {leagueInfo.PromotionRank:#,0}"));
				}
                else if (leagueInfo.PromotionRank > 0 && (leagueInfo.DemotionRank == 0 || currentRank < leagueInfo.DemotionRank))
                {
                    AddCaption(LocalizableString.Localize("PROMOTION STATUS"));
                    AddText(LocalizableString.Formattable($"INELIGIBLE"));

                    AddCaption(LocalizableString.Localize("TARGET RANK"));
                    AddText(LocalizableString.Formattable($"{leagueInfo.PromotionRank:#,0}"));
                }
                else if (leagueInfo.DemotionRank > 0 && currentRank >= leagueInfo.DemotionRank)
                {
                    AddCaption(LocalizableString.Localize("STATUS"));
                    AddText(LocalizableString.Formattable($"DEMOTION PENDING"), Theme.RedColor);

                    AddCaption(LocalizableString.Localize("QUALIFYING RANK"));
                    AddText(LocalizableString.Formattable($"{leagueInfo.DemotionRank:#,0}"));
                }

                AddCaption(LocalizableString.Localize("TIME REMAINING"));

				// The height is the rounded-up measured height of one digit, so the timer row
				// takes one line of the normal font.
				var timer = new CountdownLabel
				{
					Size = new Size(-1, (int)Math.Ceiling(Theme.ScreenNormalFont.MeasureString("9").Y)),
					Font = Theme.ScreenNormalFont,
					ForegroundColor = Theme.ScreenTextColor,
					Origin = Origin.TopCenter,
					TextOrigin = Origin.Center,
                    UtcEventTime = leagueInfo.UtcEndTime
				};

				AddControl(timer, Thickness.None);
            }
        }
    }
}
