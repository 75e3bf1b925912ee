/*
 * Fills the statistics popup with attendance-quota figures: attendance days, streak, streak bonus
 * multiplier, then either the overtime grapes remaining or the overtime multiplier, then today's
 * grapes and the total grapes. Values are read from the shared statistics objects once, in Load,
 * so the popup shows a snapshot taken when it is loaded.
 */
using System.Runtime.CompilerServices;
using NorreTo.Game.Controls;
using NorreTo.Game;
using MatchWords.Model;
using MatchWords.ViewModel;
using MatchWords.Controls;

namespace MatchWords.View
{
    public sealed class QuotaStatisticsScene : StatisticsScene
    {
        public QuotaStatisticsScene(GameBase game)
            : base(game)
        {
            // A 960 px tall frame fits the twelve caption and value rows.
            ScreenSize = new Size(680, 960);
        }

        public override void Load()
        {
            base.Load();

			AddCaption(LocalizableString.Localize("ATTENDANCE DAYS"));

			AddText(LocalizableString.Formattable($"{PlayerStatistics.Shared.StarQuotaDays}"));

			AddCaption(LocalizableString.Localize("STREAK"));

			AddText(LocalizableString.Formattable($"{PlayerStatistics.Shared.StarQuotaStreak}"));

            AddCaption(LocalizableString.Localize("STREAK BONUS MULTIPLIER"));

            AddText(LocalizableString.Formattable($"{StatisticsManager.Instance.StarQuotaBonusMultiplier}X"));

			// While some quota remains, the remaining count is shown. When it reaches zero or
			// below, the overtime multiplier is shown instead.
			if (StatisticsManager.Instance.StarQuotaRemaining > 0)
			{
				AddCaption(LocalizableString.Localize("OVERTIME GRAPES REMAINING"));

	            AddText(LocalizableString.Formattable($"{StatisticsManager.Instance.StarQuotaRemaining:#,0}"));
            }
			else
			{
				AddCaption(LocalizableString.Localize("OVERTIME MULTIPLIER"));

                AddText(LocalizableString.Formattable($"{StatisticsManager.Instance.OvertimeMultiplier}X"));
	        }
            
            AddCaption(LocalizableString.Localize("GRAPES TODAY"));

            AddText(LocalizableString.Formattable($"{StatisticsManager.Instance.StarsDisplayCount:#,0}"));

            AddCaption(LocalizableString.Localize("TOTAL GRAPES"));

            AddText(LocalizableString.Formattable($"{PlayerStatistics.Shared.TotalStars:#,0}"));
        }
    }
}
