/*
 * Represents one row of the activity news feed. It wraps an ActivityMessage, builds its display
 * text once, and tracks whether the user may high-five the sender or high-five them back. It is
 * not a control: the owning list calls Measure to set Height, then Draw with column rectangles,
 * where column 0 holds the text and column 1 the high-five icon. A tap runs BeginTap, then
 * EndTap(success). The actions are disabled while the request is in progress, and a success marks
 * the message as high-fived and the feed as dirty.
 */
using System;
using Microsoft.Xna.Framework;
using MatchWords.ViewModel;
using MatchWords.Model.PlayFab;
using MatchWords.Controls;
using NorreTo.Game;

namespace MatchWords.View
{
    internal sealed class NewsFeedListViewItem
    {
        internal NewsFeedListViewItem(ActivityMessage message, bool isLocalPlayer)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            _activityMessage = message;

            _isLocalPlayer = isLocalPlayer;

            // The text is built once here, so later changes to the message's sender name or data
            // are not reflected in the row.
            var font = Theme.ScreenSmallFont;
            var text = GetMessageText(message, _isLocalPlayer);
            _textBlockDrawInfo = new TextBlockDrawInfo(font, text);

            UpdateState();
        }

        private ThemeManager Theme => ThemeManager.Instance;

        internal bool HasHighFived => _activityMessage.HasHighFived;

        internal bool CanHighFive { get; private set; }

        internal bool CanHighFiveBack { get; private set; }

        internal string SenderId => _activityMessage.SenderId;

        internal bool IsLocalPlayer => _isLocalPlayer;

        internal string SenderName => _activityMessage.SenderName;

        /// <summary>
        /// Disables both high-five actions until EndTap, so that a second tap cannot start another
        /// request while one is pending.
        /// </summary>
        internal void BeginTap()
        {
            SoundService.Instance.Play(Theme.HighFiveSound);

            _isHighFiveInProgress = true;
            UpdateState();
        }

        /// <summary>
        /// On failure the message is unchanged, so UpdateState restores the earlier flags and the
        /// icon reappears.
        /// </summary>
        internal void EndTap(bool success)
        {
            if (success)
            {
                _activityMessage.HasHighFived = true;
                MasterFeed.Instance.MarkDirty();
            }

            _isHighFiveInProgress = false;
            UpdateState();
        }

        private void UpdateState()
        {
            // Rows for the local player, rows already high-fived, and rows with a tap in flight
            // offer no action.
            if (_isHighFiveInProgress || _activityMessage.HasHighFived || _isLocalPlayer)
            {
                CanHighFive = false;
                CanHighFiveBack = false;
            }
            else
            {
                // Any other message type allows a high-five. A received HighFive allows only a
                // high-five back, and a HighFiveBack allows neither, which ends the exchange.
                CanHighFive = _activityMessage.MessageId != ActivityMessageId.HighFive && _activityMessage.MessageId != ActivityMessageId.HighFiveBack;
                CanHighFiveBack = _activityMessage.MessageId == ActivityMessageId.HighFive;
            }
        }

        /// <summary>
        /// MessageData holds the score for milestones and the place for daily leaderboard messages.
        /// Unrecognised message types give an empty string.
        /// </summary>
        private static string GetMessageText(ActivityMessage message, bool isLocalPlayer)
        {
            string text;

            switch (message.MessageId)
            {
                case ActivityMessageId.HighFive:
                    text = LocalizableString.Formattable($"...{GetSenderName(message)} high fived!");
                    break;

                case ActivityMessageId.HighFiveBack:
                    text = LocalizableString.Formattable($"...{GetSenderName(message)} high fived you back.");
                    break;

                case ActivityMessageId.ScoreMilestone:
                    if (isLocalPlayer)
                        text = LocalizableString.Formattable($"...You hit {FormatScore(message.MessageData)} points!");
                    else
                        text = LocalizableString.Formattable($"...{GetSenderName(message)} hit {FormatScore(message.MessageData)} points!");
                    break;

                case ActivityMessageId.DailyLeaderboard:
                    int place = message.MessageData;
                    if (isLocalPlayer)
                    {
                        if (place == 1)
                        {
                            text = LocalizableString.Localize("...You won yesterday's coffee break!");
                        }
                        else
                        {
                            text = LocalizableString.Formattable($"...You were #{message.MessageData} on yesterday's coffee break");
                        }
                    }
                    else
                    {
                        if (place == 1)
                        {
                            text = LocalizableString.Formattable($"...{GetSenderName(message)} won yesterday's coffee break!");
                        }
                        else
                        {
                            text = LocalizableString.Formattable($"...{GetSenderName(message)} was #{message.MessageData} on yesterday's coffee break");
                        }
                    }
                    break;

                default:
                    text = string.Empty;
                    break;
            }

            return text;
        }

        /// <summary>
        /// When the sender has no name, a name generated from SenderId is shown instead.
        /// </summary>
        private static string GetSenderName(ActivityMessage message)
        {
            string senderName;

            if (string.IsNullOrEmpty(message.SenderName))
                senderName = PlayFabClient.GenerateAnonymousPlayerName(message.SenderId);
            else
                senderName = message.SenderName;

            return senderName;
        }

        /// <summary>
        /// For 1e9 and above, the score is truncated to one decimal place: 1,234,567,890 gives
        /// floor(12.34…)/10 = 1.2 billion, and 1,050,000,000 gives "1 billion". Millions use
        /// integer division, so 5,999,999 gives "5 million". Smaller scores get group separators.
        /// </summary>
        private static string FormatScore(int score)
        {
            if (score >= 1000000000)
                return LocalizableString.Formattable($"{Math.Floor(score / 100000000.0) / 10.0:#.#} billion");

            if (score >= 1000000)
                return LocalizableString.Formattable($"{score / 1000000:#} million");

            return score.ToString("#,#");
        }

        internal void Measure(Rectangle[] columnBounds, Thickness padding)
        {
            // The text wraps to the width of column 0, and the row height is the wrapped text
            // height plus the vertical padding.
            _textBlockDrawInfo.Measure(columnBounds[0].Width, 1.0f);

            Height = _textBlockDrawInfo.Size.Height + (int)padding.Vertical;
        }

        internal void Draw(DrawContext context, Rectangle bounds, Rectangle[] columnBounds, Vector2 scale)
        {
            // Unread messages use the highlight colour, and the icon is drawn in the same colour.
            var foregroundColor = (_activityMessage.IsRead) ? Theme.ScreenTextColor : Theme.ScreenHighlightColor;

            _textBlockDrawInfo.Draw(context, columnBounds[0], foregroundColor, NorreTo.Game.Origin.MiddleLeft);

            // The icon is shown only when an action is available. It is centred in column 1 and
            // uses the caller's scale.
            if (CanHighFive || CanHighFiveBack)
                context.DrawTexture(Theme.HighFiveIconTexture, columnBounds[1].Center.ToVector2(), foregroundColor, Angle.Zero, Origin.Center, scale, FlipOptions.None);
        }

        private readonly ActivityMessage _activityMessage;
        private readonly TextBlockDrawInfo _textBlockDrawInfo;
        private readonly bool _isLocalPlayer;
        /// <summary>
        /// Public field written by Measure and read by the owning list for row layout.
        /// </summary>
        internal int Height;

        private bool _isHighFiveInProgress;
    }
}
