// Stand-in for Google Play's in-app review (Xamarin.Google.Android.Play.Core.Review): no store runs here, so the review sheet that Google Play would show is written to the log.
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using Android.OS;
using Android.Util;

namespace Xamarin.Google.Android.Play.Core.Review
{
    /// <summary>
    /// What a review flow needs to launch.
    /// </summary>
    public sealed class ReviewInfo : Java.Lang.Object
    {
        internal ReviewInfo(string packageName)
        {
            PackageName = packageName;
        }

        internal string PackageName { get; }
    }

    public interface IReviewManager
    {
        Task RequestReviewFlow();

        Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo);
    }

    public static class ReviewManagerFactory
    {
        public static IReviewManager Create(Context context) => new ReviewManager(context);

        private sealed class ReviewManager : IReviewManager
        {
            private readonly Context _context;

            public ReviewManager(Context context)
            {
                _context = context;
            }

            /// <summary>
            /// Completes on the main thread with the review info for the application.
            /// </summary>
            public Task RequestReviewFlow()
            {
                var task = new Task();
                new Handler(Looper.MainLooper).Post(() => task.Complete(true, new ReviewInfo(_context.PackageName)));
                return task;
            }

            /// <summary>
            /// Writes the review sheet over the activity to the log, then completes as the player would close it.
            /// </summary>
            public Task LaunchReviewFlow(Activity activity, ReviewInfo reviewInfo)
            {
                var task = new Task();
                new Handler(Looper.MainLooper).Post(() =>
                {
                    Log.Info("ReviewManager", "REVIEW SHEET for " + reviewInfo.PackageName + " over " + activity.GetType().Name);
                    task.Complete(true);
                });
                return task;
            }
        }
    }
}
