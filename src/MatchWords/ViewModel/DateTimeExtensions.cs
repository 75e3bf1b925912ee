using System;

namespace MatchWords.ViewModel
{
    internal static class DateTimeExtensions
    {
        #region Fields

        static readonly DateTime MondayBaseDateTime = new DateTime (2000, 1, 3, 0, 0, 0, DateTimeKind.Utc);

        #endregion

        #region Methods

        /// <summary>
        /// The day rolls over at 3 a.m. local time rather than midnight.
        /// </summary>
        internal static DateTime GetGameDateOnly ()
        {
            // Offset by 3 hours so people one timezone over (e.g. USA East coast) can still
            // finish the previous day's daily combo during those hours
            var now = DateTime.Now - TimeSpan.FromHours (3);

            return new DateTime (now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
        }

        internal static int GetGameDayNumber ()
        {
            // Counted from a Monday, so day 0, 7, 14 and so on fall on Mondays.
            var span = GetGameDateOnly () - MondayBaseDateTime;

            return (int)span.TotalDays;
        }

        public static int GetGameWeekNumber ()
        {
            var span = GetGameDateOnly () - MondayBaseDateTime;
            // Integer division makes each week run Monday to Sunday.
            return (int)(span.TotalDays / 7.0);
        }

        #endregion
    }
}
