/*
 * Tracks the player's daily star quota, streak bonus and one-shot rewards on top of the shared
 * player statistics record. Update is the driver: it detects a new game day, resets the quota
 * baseline to the current star total, then checks whether today's quota is met and, the first time
 * it is, records the quota day and streak and stores a pending bonus. That bonus, a
 * new-neighborhood flag and a rank-based daily reward wait in fields until the matching claim
 * method hands them out once and clears them. Queued star counts let the display totals lag behind
 * the real ones while stars are shown being collected.
 */
using System;
using System.Linq;
using NorreTo.Diagnostics;
using static MatchWords.Model.StatisticsRecord;

namespace MatchWords.ViewModel
{
    internal sealed class StatisticsManager
    {
        public static readonly StatisticsManager Instance = new StatisticsManager();
        public readonly double OvertimeMultiplier = 1.5;

        const int FirstDayStarQuota = 30;
        const int DailyStarQuota = 9;
        const int DailyStarQuotaPoints = 5000;

        int _quotaBonusScore;
        string _quotaBonusDescription;
        int _quotaBonusIncreasingMultiplier; // Would the quota bonus increase without hitting a cap? Is it a streak increase?
        bool _isNewNeighborhood;
        int _queuedStarCount; // Amount of anticipated collected stars queued to be collected sequentially
        string _dailyRewardDescription;
        int _dailyRewardValue;

        //Note: Private constructor accessible only via the singleton pattern.
        private StatisticsManager()
        { }

        public int StarQuotaRemaining { get; private set; }

        int StarQuotaCollected { get; set; }

        public int StarQuotaBonusMultiplier { get; private set; }

        public bool IsInOvertime { get; private set; }

        private static int GetStarQuotaBonusMultiplier(int starQuotaStreak)
        {
            // Streak 0 gives 1, 1 gives 2, and 2 or more give 3; a negative streak is held at 1.
            return Math.Clamp(starQuotaStreak + 1, 1, 3);
        }

        public void Update()
        {
            MatchWords.Model.StatisticsRecord.PlayerStatistics playerStats = PlayerStatistics.Shared;

            // Taken from the streak before this update, so a bonus earned below uses the
            // multiplier in force before the streak changes.
            StarQuotaBonusMultiplier = GetStarQuotaBonusMultiplier(playerStats.StarQuotaStreak);

            // Detect new day rollover
            int today = DateTimeExtensions.GetGameDayNumber();

            if (playerStats.DayNumber != today)
            {
                // Day number 0 means the record was never set, so both records are initialised
                // before the rollover steps.
                if (playerStats.DayNumber == 0) // Start of game, not next day
                {
                    PlayerStatistics.InitValue(PlayerStatistics.Shared, today);
                    PlayerStatistics.InitValue(PlayerStatistics.Device, 5);
                    playerStats = PlayerStatistics.Shared;
                }
                else
                {
                    LocalPlayerFeed.Instance.SetUpdateTrigger(true);
                }

                int starCount = playerStats.TotalStars;

                NeighborhoodSelector.Instance.SelectNext();
                // Stars counted toward today's quota are those above this baseline, the star total
                // at the start of the day.
                PlayerStatistics.SetValue(PlayerStatistics.Shared, dayNumber: today, starQuotaBaseline: starCount);

                playerStats = PlayerStatistics.Shared;
                // Goes through the Settings setter, so a change is saved to storage at once.
                Settings.Instance.NextRewardedAdLevel = 0;
            }
            else
            {
                LocalPlayerFeed.Instance.SetUpdateTrigger(false);
            }

            int dailyStarQuota = DailyStarQuota;
            if (playerStats.DayNumber == playerStats.StartDay) // First day special quota
                dailyStarQuota = FirstDayStarQuota;
            // Example: baseline 100, daily quota 9 and 105 stars leave 4 remaining; 112 stars give
            // 0, never a negative count.
            int starQuotaRemaining = Math.Max(0, playerStats.StarQuotaBaseline + dailyStarQuota - playerStats.TotalStars);
            if (playerStats.StarQuotaDayNumber != today && starQuotaRemaining <= 0)
            {
                // Example: quota last met on day 40 and today 41 gives 0, so the streak grows; day
                // 38 gives 2 and resets the streak to 0; a first-ever quota counts as gap 0, and a
                // negative gap skips crediting.
                int gapDayCount = playerStats.StarQuotaDayNumber == 0 ? 0 : today - playerStats.StarQuotaDayNumber - 1;
                if (gapDayCount >= 0)
                {
                    int starQuotaStreak = gapDayCount == 0 ? playerStats.StarQuotaStreak + 1 : 0;
                    PlayerStatistics.SetValue(PlayerStatistics.Shared, starQuotaDayNumber: today, starQuotaDays: playerStats.StarQuotaDays + 1, starQuotaStreak: starQuotaStreak);
                    playerStats = PlayerStatistics.Shared;
                    // Example: a previous streak of 1 gives multiplier 2 and a bonus of 10000.
                    _quotaBonusScore = DailyStarQuotaPoints * StarQuotaBonusMultiplier;
                    _quotaBonusDescription = LocalizableString.Localize("QUOTA BONUS");
                    _quotaBonusIncreasingMultiplier = GetStarQuotaBonusMultiplier(starQuotaStreak);
                    // Kept only when the new streak raises the multiplier: streak 1 to 2 moves it
                    // from 2 to 3 and is kept, while 2 to 3 stays at 3 and becomes 0, as does any
                    // reset.
                    if (_quotaBonusIncreasingMultiplier <= StarQuotaBonusMultiplier)
                        _quotaBonusIncreasingMultiplier = 0;

                    var timeToRemind = DateTime.Today.AddDays(1).AddHours(19);
                    NotificationService.Instance.TryScheduleLocalNotification("com.draritia.matchwords.dailychallenge", timeToRemind, LocalizableString.Localize("Wordjamacallit Time!"),
                        LocalizableString.Formattable($"Complete your grape quota soon to save your {starQuotaStreak + 1}-day streak!"));
                }
            }

            // The flag is set only here and cleared by ClaimNewNeighborhood, so an unlock is
            // reported once even if Update runs again before it is claimed.
            if (NeighborhoodSelector.Instance.TryUnlockNext())
                _isNewNeighborhood = true;

            StarQuotaCollected = Math.Max(0, playerStats.TotalStars - playerStats.StarQuotaBaseline);
            StarQuotaRemaining = Math.Max(0, playerStats.StarQuotaBaseline + dailyStarQuota - playerStats.TotalStars);
            IsInOvertime = StarQuotaRemaining == 0;
        }

        public ulong GetScoreMilestone()
        {
            ulong totalScore = PlayerStatistics.Shared.TotalScore;
            ulong scoreMilestone = 0;
            if (totalScore >= 50000)
            {
                scoreMilestone = 50000;
                if (totalScore >= 250000)
                {
                    scoreMilestone = 250000;
                    if (totalScore >= 1000000)
                    {
                        // Past one million the milestone is the total rounded down to a whole
                        // million: 3,456,789 gives 3,000,000, 300,000 gives 250,000 and anything
                        // under 50,000 gives 0.
                        scoreMilestone = (totalScore / 1000000) * 1000000;
                    }
                }
            }
            return scoreMilestone;
        }

        public bool TryClaimQuotaBonus(out int bonus, out string description, out int increasingMultiplier)
        {
            // A pending bonus exists only after Update credited a quota; the fields are cleared so
            // it is handed out once.
            if (_quotaBonusScore > 0)
            {
                bonus = _quotaBonusScore;
                description = _quotaBonusDescription;
                increasingMultiplier = _quotaBonusIncreasingMultiplier;
                _quotaBonusScore = 0;
                _quotaBonusDescription = null;
                _quotaBonusIncreasingMultiplier = 0;
                return true;
            }
            else
            {
                bonus = 0;
                description = null;
                increasingMultiplier = 0;
                return false;
            }
        }

        public bool ClaimNewNeighborhood()
        {
            bool isNewNeighborhood = _isNewNeighborhood;
            if (isNewNeighborhood)
                _isNewNeighborhood = false;
            return isNewNeighborhood;
        }

        /// <summary>
        /// Example: 7 collected, 2 remaining and 3 queued show 4 stars and 5 remaining; each
        /// ClaimStar moves one across until the display matches the real counts.
        /// </summary>
        public int StarsDisplayCount { get { return Math.Max(0, StarQuotaCollected - _queuedStarCount); } }

        public int QuotaDisplayCount { get { return Math.Max(0, StarQuotaRemaining + _queuedStarCount); } }

        public void QueueCollectedStars(int count)
        {
            // Replaces, rather than adds to, any count still queued.
            _queuedStarCount = count;
        }

        public int GetQueuedStars()
        {
            return _queuedStarCount;
        }

        public void ClaimStar()
        {
            if (_queuedStarCount > 0)
                _queuedStarCount--;
        }

        public void QueueDailyReward(int rank)
        {
            _dailyRewardValue = 0;
            _dailyRewardDescription = null;
            // Only ranks 1 to 3 pay out; any other rank leaves value 0 and no description, so
            // TryClaimDailyReward returns false.
            switch (rank)
            {
                case 1:
                    _dailyRewardValue = 25000;
                    break;
                case 2:
                    _dailyRewardValue = 15000;
                    break;
                case 3:
                    _dailyRewardValue = 10000;
                    break;
            }
            if (_dailyRewardValue > 0)
                _dailyRewardDescription = LocalizableString.Formattable($"YOU WERE #{rank} ON YESTERDAY'S COFFEE BREAK!");
        }

        public bool TryClaimDailyReward(out int bonus, out string description)
        {
            bool result = false;
            // Both fields are cleared whether or not there was a reward, so a second call returns
            // false until QueueDailyReward runs again.
            bonus = _dailyRewardValue;
            description = _dailyRewardDescription;
            _dailyRewardValue = 0;
            _dailyRewardDescription = null;
            if (bonus > 0)
                result = true;
            return result;
        }
    }
}
