/*
 * Opens a URL by parsing it as an Android Uri and starting a view intent from the XNA game's
 * activity.
 */
using Android.App;
using Android.Content;
using Android.Net;

namespace MatchWords.View
{
    public static class UriNavigator
    {
        public static void NavigateToUrl(string url)
        {
            var uri = Uri.Parse(url);
            var intent = new Intent(Intent.ActionView, uri);

            Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
        }
    }
}
