/*
 * Picks one level per day for the daily challenge. The day is counted in whole days from the Unix
 * epoch, using the local date three hours back. That day number serves as challenge number, seed
 * and level number of the level LevelSelector reads. IsAvailableToday compares it with the number
 * stored in player statistics.
 */
using System;

namespace MatchWords.ViewModel
{
    internal sealed class DailyChallengeSelector
    {
        #region Fields

        public static readonly DailyChallengeSelector Instance = new DailyChallengeSelector ();

        static readonly DateTime BaseDateTime = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        const int _FirstLevelNumber = 1001;
        const int _PermutationSequenceLength = 1747;

        #endregion

        #region Constructors

        DailyChallengeSelector ()
        {
        }

        #endregion

        #region Properties

        public bool IsAvailableToday
        {
            get 
            {
                if (PlayerStatistics.Shared.LevelNumber < Settings.FirstDailyChallengeLevel)
                {
                    // Don't show daily challenge until 2nd normal level is completed
                    // so we don't have to deal with tutorial levels
                    return false;
                }

                var todayChallengeNumber = GetChallengeNumber (GetToday ());
                return PlayerStatistics.Shared.DailyChallengeNumber != todayChallengeNumber;
            }
        }

        #endregion

        #region Methods

        public Level GetLevelToday ()
        {
            var today = GetToday ();
            var challengeNumber = GetChallengeNumber (today);
            var levelNumber = GetLevelNumber (challengeNumber);
            var level = LevelSelector.Instance.ReadLevel (levelNumber);
            level.Seed = challengeNumber;
            level.LevelNumber = challengeNumber;
            level.Title = LocalizableString.ToUpper (string.Format (LocalizableString.CurrentCulture, LocalizableString.Localize ("{0:MMMM d}"), today));
            return level;
        }

        #endregion

        #region Helpers

        public static DateTime GetToday ()
        {
            // Local time minus 3 hours decides the day, so at 02:00 the challenge still belongs to
            // the previous day. The date parts are then labelled UTC, so subtracting BaseDateTime
            // counts whole days.
            var now = DateTime.Now - TimeSpan.FromHours (3);
                
            return new DateTime (now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
        }

        public static int GetChallengeNumberToday ()
        {
            return GetChallengeNumber (GetToday ());
        }

        public static int GetChallengeNumberYesterday ()
        {
            return GetChallengeNumber (GetToday ()) - 1;
        }

        static int GetChallengeNumber (DateTime today)
        {
            var span = today - BaseDateTime;
            return (int)span.TotalDays;
        }

        /// <summary>
        /// Splits the day number into blocks of 1747 days. Each block uses its own permutation
        /// seeded by the block number, and odd blocks add 1. Day 20000 is block 11, index 783,
        /// giving 1001 + 2 × the permuted value at 783 + 1.
        /// </summary>
        static int GetLevelNumber (int challengeNumber)
        {
            int sequenceNumber = Math.DivRem (challengeNumber, _PermutationSequenceLength, out int sequenceIndex);

            int adjustment = sequenceNumber & 1;

            var sequence = RandomSequencePermutation.Create (_PermutationSequenceLength, sequenceNumber);

            return _FirstLevelNumber + (2 * sequence.GetValueAt (sequenceIndex)) + adjustment;
        }

        #endregion
    }
}
