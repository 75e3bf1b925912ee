/*
 * Fetches the friends' activity posted after a stored timestamp, then advances that timestamp to
 * the newest message returned, so each message comes back once. Reset sets the timestamp to 0 so
 * the next fetch starts over.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchWords.Client;
using MatchWords.Model.PlayFab;

namespace MatchWords.ViewModel
{
    /// <summary>
    /// The activity the game's server holds for the player's friends. Each query asks only for
    /// what was posted after the newest message already fetched.
    /// </summary>
    internal sealed class ServerFeed
    {
        public static readonly ServerFeed Instance = new ServerFeed();

        readonly object _syncObject = new object();

        ServerFeed()
        {
        }

        public async Task<List<ActivityMessage>> GetMessages()
        {
            long timestamp;
            // Only the settings read and write are locked; the query runs between them, outside
            // the lock, since await is not allowed inside one.
            lock (_syncObject)
            {
                timestamp = Settings.Instance.ServerFeedTimestamp;
            }

            var result = await PlayFabClient.Instance.TryQueryActivityAsync(timestamp);
            var messages = new List<ActivityMessage>();
            // On failure the timestamp is left alone, so the same range is asked for next time.
            if (result.ErrorCode != ErrorCode.Success || result.ActivityMessages == null)
            {
                return messages;
            }

            foreach (var message in result.ActivityMessages)
            {
                messages.Add(message);
                // A stored 100 with messages at 120, 150 and 130 leaves 150; no messages leave
                // 100.
                if (message.Timestamp > timestamp)
                {
                    timestamp = message.Timestamp;
                }
            }

            lock (_syncObject)
            {
                Settings.Instance.ServerFeedTimestamp = timestamp;
            }

            return messages;
        }

        public void Reset()
        {
            lock (_syncObject)
            {
                Settings.Instance.ServerFeedTimestamp = 0;
            }
        }
    }
}
