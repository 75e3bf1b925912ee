/*
 * Lets the player send feedback by email, open the game's Play Store page, or start Google Play's
 * in-app review, with each action started from the running game Activity. A single shared instance
 * holds a fixed product name and support address. SendEmail builds a subject tagged with operating
 * system, build version and device, then starts a send intent. LaunchAppStoreRating opens a market
 * URI built from the installed package name, with task flags chosen by API level. RequestReview
 * asks for review info asynchronously, and a nested completion listener starts the review flow
 * only when that request succeeds.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using Android.OS;
using NorreTo.PlatformServices;
using Xamarin.Google.Android.Play.Core.Review;

namespace MatchWords.ViewModel
{
    public sealed class FeedbackManager
    {
        /// <summary>
        /// The constructor is private, so this is the only instance.
        /// </summary>
        public static readonly FeedbackManager Instance
            = new FeedbackManager(
                "Wordjamacallit",
                "support@wordgame.example",
                "APP_STORE_ID");

        private string _productName;
        private string _emailAddress;
        private string _appStoreId;

        private FeedbackManager(
            string productName,
            string emailAddress,
            string appStoreId)
        {
            _productName = productName;
            _emailAddress = emailAddress;
            _appStoreId = appStoreId;
        }

        public void SendEmail(string topic, string body = null)
        {
            var applicationIdentityService = new ApplicationIdentityService();
            var subject = string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} [{2} {3}.{4}.{5}.{6} ({7})]",
                _productName,
                topic,
                applicationIdentityService.OperatingSystem,
                applicationIdentityService.BuildVersion.Major,
                applicationIdentityService.BuildVersion.Minor,
                applicationIdentityService.BuildVersion.Build,
                applicationIdentityService.BuildVersion.Revision,
                applicationIdentityService.DeviceDescription);

            //https://developer.android.com/guide/components/intents-common.html#ComposeEmail
            var intent = new Intent(Intent.ActionSend);
            // ExtraEmail expects an array of recipient addresses, even for one recipient.
            intent.PutExtra(Intent.ExtraEmail, new string[] { _emailAddress });
            intent.PutExtra(Intent.ExtraSubject, subject);
            // A null or empty body adds no text extra, so the mail app opens with an empty
            // message.
            if (!string.IsNullOrEmpty(body))
            {
                intent.PutExtra(Intent.ExtraText, body);
            }

            // The rfc822 type limits the apps offered to those that handle email messages.
            intent.SetType("message/rfc822");

            // The intent is started from the game Activity, not from the application context.
            Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
        }

        public void LaunchAppStoreRating()
        {
            // The store URI uses the package name of the installed app.
            var uriText = FormattableString.Invariant($"market://details?id={Application.Context.ApplicationContext.PackageName}");
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uriText));
            // NoHistory keeps the store screen off the back stack once the player leaves it.
            intent.AddFlags(ActivityFlags.NoHistory);
            intent.AddFlags(ActivityFlags.MultipleTask);
            // NewDocument exists only from API 21; older devices get ClearWhenTaskReset instead.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                intent.AddFlags(ActivityFlags.NewDocument);
            }
            else
            {
                intent.AddFlags(ActivityFlags.ClearWhenTaskReset);
            }

            Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
        }

        public void RequestReview()
        {
            // Google Play shows its review sheet when the request succeeds; a failed request asks nothing.
            var reviewManager = ReviewManagerFactory.Create(Application.Context);
            // The listener keeps the same manager, because the review flow must be launched by the
            // manager that made the request.
            reviewManager.RequestReviewFlow().AddOnCompleteListener(new ReviewRequestListener(reviewManager));
        }

        /// <summary>
        /// Derives from Java.Lang.Object so the Java task API can call this as a native listener.
        /// </summary>
        private sealed class ReviewRequestListener : Java.Lang.Object, IOnCompleteListener
        {
            private readonly IReviewManager _reviewManager;

            internal ReviewRequestListener(IReviewManager reviewManager)
            {
                _reviewManager = reviewManager;
            }

            public void OnComplete(Task task)
            {
                if (task.IsSuccessful)
                {
                    // On success the task result is the ReviewInfo, which the review flow needs
                    // together with the game Activity.
                    _reviewManager.LaunchReviewFlow(Microsoft.Xna.Framework.Game.Activity, (ReviewInfo)task.Result);
                }
            }
        }
    }
}
