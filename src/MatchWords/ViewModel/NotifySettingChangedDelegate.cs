/*
 * Parameterless void callback type for setting-change notifications.
 */
namespace MatchWords.ViewModel
{
    delegate void NotifySettingChangedDelegate();
}
