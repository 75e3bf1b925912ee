/*
 * Schedules local reminders with an Android Handler on the main looper. Each id keeps at most one
 * pending post, and scheduling that id again withdraws the earlier post before adding the new one.
 * When the delay runs out, the post shows the built notification through NotificationManager,
 * tagged with the id.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using NorreTo.Diagnostics;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Local reminders: one pending notification per id, replaced when the id is scheduled again.
    /// Android posts each at its time.
    /// </summary>
    internal sealed class NotificationService
    {
        public static readonly NotificationService Instance = new NotificationService();

        const string ChannelId = "reminders";

        /// <summary>
        /// Bound to the main looper, so posted actions run on the main thread.
        /// </summary>
        readonly Handler _handler = new Handler(Looper.MainLooper);

        /// <summary>
        /// Maps each id to the action last posted for it, so a later schedule can find it and
        /// remove it.
        /// </summary>
        readonly Dictionary<string, Action> _pending = new Dictionary<string, Action>();

        NotificationService()
        {
        }

        /// <summary>
        /// Schedules the notification; a time already past is refused.
        /// </summary>
        public bool TryScheduleLocalNotification(string id, DateTime when, string title, string body)
        {
            if (string.IsNullOrEmpty(id) || when <= DateTime.Now)
            {
                return false;
            }

            var context = Application.Context;
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Created on every call so the channel exists before a notification is built for it.
            notificationManager.CreateNotificationChannel(new NotificationChannel(ChannelId, LocalizableString.Localize("Reminders"), NotificationImportance.Default));
            var notification = new Notification.Builder(context, ChannelId)
                .SetSmallIcon(Resource.Mipmap.icon)
                .SetContentTitle(title)
                .SetContentText(body)
                .Build();
            // Tag id with number 0 means a later post for the same id replaces the notification
            // already shown.
            Action post = () => notificationManager.Notify(id, 0, notification);

            lock (_pending)
            {
                if (_pending.TryGetValue(id, out var earlier))
                {
                    _handler.RemoveCallbacks(earlier);
                }

                _pending[id] = post;
                // The delay is the time left until when; for example, 90 seconds ahead gives 90000
                // ms.
                _handler.PostDelayed(post, (long)(when - DateTime.Now).TotalMilliseconds);
            }

            Trace.Write($"Notification {id} at {when:u}: {title} {body}");
            return true;
        }
    }
}
