/*
 * A developer menu with two buttons: one resets MasterFeed, and the other posts a fixed batch of
 * sample activity messages to it. Each message is built as a new object and handed to PostMessage
 * in a set order, so the feed receives them one after another.
 */
using MatchWords.Controls;
using MatchWords.Model.PlayFab;
using MatchWords.ViewModel;

namespace MatchWords.View
{
    /// <summary>
    /// Represents a test menu screen for developers.
    /// </summary>
    public sealed class DeveloperFeedTestScene : MenuScene<bool>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperFeedTestScene"/> class.
        /// </summary>
        public DeveloperFeedTestScene(NorreTo.Game.GameBase game) : base(game) { }

        /// <inheritdoc/>
        public override void Load()
        {
            base.Load();

            AddButton("RESET FEEDS", null, null, ResetFeeds);
            AddButton("POST ACTIVITIES", null, null, PostActivities);
        }

        /// <inheritdoc/>
        public override void OnNavigatedTo(NorreTo.Game.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UpdateView();
        }

        private void UpdateView()
        {
        }

        private static void ResetFeeds()
        {
            MasterFeed.Instance.Reset();
        }

        private static void PostActivities()
        {
            // The signed-in client's own PlayFab id; it is the sender of each message that carries
            // a display name.
            string otherSenderId = PlayFabClient.Instance.PlayFabId;
            
            // The first six messages come in pairs, each sent once from the fixed id with no name
            // and once from the client's id with a name: a ScoreMilestone with 1000000, then
            // DailyLeaderboard entries with 1 and 2.
            ActivityMessage message = new()
            {
                SenderId = "00000000",
                SenderName = null,
                MessageId = ActivityMessageId.ScoreMilestone,
                MessageData = 1000000,
            };
            MasterFeed.Instance.PostMessage(message);

            // A new instance is assigned each time, so each PostMessage call gets its own object
            // rather than a changed copy of an earlier one.
            message = new()
            {
                SenderId = otherSenderId,
                SenderName = "Test Player",
                MessageId = ActivityMessageId.ScoreMilestone,
                MessageData = 1000000,
            };
            MasterFeed.Instance.PostMessage(message);

            message = new()
            {
                SenderId = "00000000",
                SenderName = null,
                MessageId = ActivityMessageId.DailyLeaderboard,
                MessageData = 1,
            };
            MasterFeed.Instance.PostMessage(message);

            message = new()
            {
                SenderId = otherSenderId,
                SenderName = "Test Player",
                MessageId = ActivityMessageId.DailyLeaderboard,
                MessageData = 1,
            };
            MasterFeed.Instance.PostMessage(message);

            message = new()
            {
                SenderId = "00000000",
                SenderName = null,
                MessageId = ActivityMessageId.DailyLeaderboard,
                MessageData = 2,
            };
            MasterFeed.Instance.PostMessage(message);

            message = new()
            {
                SenderId = otherSenderId,
                SenderName = "Test Player",
                MessageId = ActivityMessageId.DailyLeaderboard,
                MessageData = 2,
            };
            MasterFeed.Instance.PostMessage(message);

            // The three high-five messages set no MessageData, so it keeps its default value.
            message = new()
            {
                SenderId = "00000000",
                SenderName = null,
                MessageId = ActivityMessageId.HighFive,
            };
            // HighFive and HighFiveBack come from the fixed id, and the last HighFive comes from a
            // different fixed id with its own name, making nine messages in all.
            MasterFeed.Instance.PostMessage(message);

            message = new()
            {
                SenderId = "00000000",
                SenderName = null,
                MessageId = ActivityMessageId.HighFiveBack,
            };
            MasterFeed.Instance.PostMessage(message);

            message = new()
            {
                SenderId = "774B223C3FFC52F7",
                SenderName = "BadPlayer",
                MessageId = ActivityMessageId.HighFive,
            };
            MasterFeed.Instance.PostMessage(message);
        }
    }
}
