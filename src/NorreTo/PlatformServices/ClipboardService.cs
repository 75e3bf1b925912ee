/*
 * Reads and writes plain text on the Android clipboard, running every clipboard call on the main
 * looper thread. The async entry points pass their synchronous workers to RunOnUiThreadAsync. That
 * method runs the work inline when the caller is already on the main thread. Otherwise it posts
 * the work to a Handler and completes a TaskCompletionSource, delivering the outcome through the
 * caller's SynchronizationContext if one was captured.
 */
namespace NorreTo.PlatformServices
{
    using System.Threading.Tasks;
    using Android.Content;
    using Android.OS;
    using Microsoft.Xna.Framework;


    internal static class ClipboardService
    {
        internal static async Task<string> GetTextAsync()
        {
            return await RunOnUiThreadAsync<string>(GetText);
        }

        private static string GetText()
        {
            string result = null;

            var activity = Game.Activity;
            ClipboardManager clipboard = (ClipboardManager)activity.GetSystemService(Context.ClipboardService);
            // Only the first item of the primary clip is read, and the result stays null when
            // there is no clip, no item or no item object.
            if (clipboard.HasPrimaryClip)
            {
                var clip = clipboard.PrimaryClip;
                if (clip != null)
                {
                    if (clip.ItemCount > 0)
                    {
                        var item = clip.GetItemAt(0);
                        if (item != null)
                        {
                            result = item.Text;
                        }
                    }
                }
            }

            return result;
        }

        internal static async Task CopyTextAsync(string text)
        {
            // RunOnUiThreadAsync always needs a result type, so a throwaway bool is returned and
            // ignored.
            await RunOnUiThreadAsync<bool>(() =>
            {
                CopyText(text);
                return true;
            });
        }

        private static void CopyText(string text)
        {
            var activity = Game.Activity;
            ClipboardManager clipboard = (ClipboardManager)activity.GetSystemService(Context.ClipboardService);
            var clip = ClipData.NewPlainText("text", text);
            clipboard.PrimaryClip = clip;
        }

        private static Task<TResult> RunOnUiThreadAsync<TResult>(System.Func<TResult> function)
        {
            // On the main thread the function runs synchronously and an already completed task is
            // returned.
            if (Looper.MainLooper.IsCurrentThread)
            {
                return Task.FromResult<TResult>(function());
            }
            else
            {
                // Captured on the calling thread before posting, so the outcome can be handed back
                // to that context rather than the main thread.
                var context = System.Threading.SynchronizationContext.Current;

                var tcs = new TaskCompletionSource<TResult>();
                new Handler(Looper.MainLooper).Post(() =>
                {
                    try
                    {
                        var result = function();
                        if (context == null)
                        {
                            tcs.TrySetResult(result);
                        }
                        else
                        {
                            context.Post(
                                state =>
                                {
                                    tcs.TrySetResult(result);
                                }, null);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Failures take the same route as results, so the awaiting caller receives
                        // the original exception from the task.
                        if (context == null)
                        {
                            tcs.TrySetException(ex);
                        }
                        else
                        {
                            context.Post(
                                state =>
                                {
                                    tcs.TrySetException(ex);
                                }, null);
                        }
                    }
                });

                return tcs.Task;
            }
        }
    }
}
