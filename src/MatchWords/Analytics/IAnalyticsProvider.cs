/*
 * Contract for analytics backends reporting level starts and ends with a success flag.
 */
namespace MatchWords.Analytics
{
    interface IAnalyticsProvider
    {
        void Initialize();
        void StartLevel(AnalyticsLevel level);
        void EndLevel(AnalyticsLevel level, bool success);
    }
}
