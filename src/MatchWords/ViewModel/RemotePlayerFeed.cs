/*
 * Fetches the player's feed from the PlayFab client and turns its high-five and high-five-back
 * messages into activity messages, dropping other kinds. If a feed came back, its messages are
 * then removed and the emptied feed is sent back through UpdatePlayerFeed. A null feed gives an
 * empty list with no update, and exceptions from either call reach the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MatchWords.Model.PlayFab;

namespace MatchWords.ViewModel
{
    internal sealed class RemotePlayerFeed
    {
        public static readonly RemotePlayerFeed Instance = new RemotePlayerFeed();

        private RemotePlayerFeed()
        {
        }
        
        public async Task<List<ActivityMessage>> GetMessages()
        {
            PlayerFeed playerFeed = await PlayFabClient.Instance.GetPlayerFeed();
            List<ActivityMessage> messages = new List<ActivityMessage>();
            if (playerFeed != null)
            {
                foreach (PlayerMessage playerMessage in playerFeed.GetMessages())
                {
                    if (playerMessage != null)
                    {
                        // Other message kinds map to the default id and are left out below.
                        ActivityMessageId activityMessageId = playerMessage.MessageId == PlayerMessageId.HighFive ? ActivityMessageId.HighFive : (playerMessage.MessageId == PlayerMessageId.HighFiveBack ? ActivityMessageId.HighFiveBack : default(ActivityMessageId));
                        if (activityMessageId != default(ActivityMessageId))
                            messages.Add(new ActivityMessage()
                            {
                                SenderId = playerMessage.SenderId,
                                SenderName = playerMessage.SenderName,
                                MessageId = activityMessageId,
                                Timestamp = playerMessage.Timestamp
                            });
                    }
                }
                // Every message is removed, including those of kinds that were not converted.
                playerFeed.RemoveAll();
                await PlayFabClient.Instance.UpdatePlayerFeed(playerFeed);
            }
            return messages;
        }
    }
}
