using System;
using System.Collections.Generic;
using NorreTo.Diagnostics;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// Local reminders: one pending notification per id, replaced when the id is scheduled again.
    /// </summary>
    internal sealed class NotificationService
    {
        public static readonly NotificationService Instance = new NotificationService();

        readonly Dictionary<string, (DateTime When, string Title, string Body)> _pending
            = new Dictionary<string, (DateTime When, string Title, string Body)>();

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

            lock (_pending)
            {
                _pending[id] = (when, title, body);
            }

            Trace.Write($"Notification {id} at {when:u}: {title} {body}");
            return true;
        }
    }
}
