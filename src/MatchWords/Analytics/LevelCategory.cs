/*
 * Level categories for analytics; Default aliases Main, so both equal zero.
 */
namespace MatchWords.Analytics
{
    enum LevelCategory
    {
        Main = 0,
        Default = Main,
        Daily = 1
    }
}
