/*
 * Ad lifecycle states from Uninitialized through loading and presenting to Dismissed.
 */
namespace MatchWords.ViewModel
{
    enum AdState
    {
        Uninitialized,
        Unloaded,
        Loading,
        LoadError,
        Loaded,
        Presenting,
        PresentError,
        Dismissed
    }
}
