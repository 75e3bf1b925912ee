/*
 * Choices a game menu can return; implicit values, Cancel being zero.
 */
namespace MatchWords.View
{
    public enum GameMenuResult
    {
        Cancel,
        Exit,
        Help
    }
}
