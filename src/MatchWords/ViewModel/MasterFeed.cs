/*
 * Merges activity messages from a local player feed, a server feed and a remote player feed into
 * one list that is kept sorted and saved to isolated storage as a portable binary file. The first
 * call that needs the list loads the saved file through EnsureInit. UpdateAsync runs at most once
 * per 30 seconds: it pulls each source in turn, tracing and skipping any that fail, then sorts,
 * rewrites the file and recounts unread messages. Every read and change of the list, the dirty
 * flag and the unread count happens under one lock object, and each write drops messages older
 * than local midnight at the start of yesterday.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Serialization.PortableBinary;
using MatchWords.Model.PlayFab;

namespace MatchWords.ViewModel
{
    internal sealed class MasterFeed
    {
        public static readonly MasterFeed Instance = new MasterFeed();

        /// <summary>
        /// Set after the first load attempt whether or not reading succeeded, so a file that fails
        /// to read is not retried and the feed keeps whatever was read before the failure.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// UTC ticks of the expiry cutoff; while it is still zero no message counts as expired,
        /// until a read or write refreshes it.
        /// </summary>
        private long _expirationTimestamp;
        /// <summary>
        /// True when the list holds changes the file does not yet have; WriteFile clears it.
        /// </summary>
        private bool _isDirty;
        private readonly GameTimer _delayedWriteTimer;
        private const string FeedPath = "feed.pbon";
        private readonly object _syncObject = new object();
        private readonly List<ActivityMessage> _messages = new List<ActivityMessage>();
        /// <summary>
        /// Earliest time UpdateAsync will fetch again; MinValue lets the first call through.
        /// </summary>
        private DateTime _nextUpdateTime = DateTime.MinValue;
        
        private MasterFeed()
        {
            _delayedWriteTimer = new GameTimer();
        }
        
        public int UnreadCount { get; private set; }
        
        public IEnumerable<ActivityMessage> GetMessages()
        {
            lock (_syncObject)
            {
                // A copy taken under the lock, so callers can enumerate it while other threads
                // change the list.
                return _messages.ToArray();
            }
        }
        
        public void PostMessage(ActivityMessage message)
        {
            // A null message is ignored without even loading the saved feed.
            if (message != null)
            {
                // The trace logs the timestamp the message arrived with, before it is replaced
                // below.
                Trace.Write(1571885146u, string.Format("{0} ({1}) {2} {3} {4}", message.SenderId, message.SenderName, message.MessageId, message.MessageData, message.Timestamp));
                this.EnsureInit();
                lock (this._syncObject)
                {
                    // The local receive time replaces any sender timestamp, so a posted message
                    // sorts by when it was posted here and is kept until the end of the following
                    // local day.
                    message.Timestamp = DateTime.UtcNow.Ticks;
                    this._messages.Add(message);
                    this._isDirty = true;
                    // OnUpdated runs inside this lock, so the sort, the write and the recount see
                    // no partial changes from other threads.
                    this.OnUpdated();
                }
            }
        }
        
        public async Task UpdateAsync()
        {
            // The throttle check and the new deadline are set together under the lock, before any
            // await, so a second call within 30 seconds returns at once; the lock cannot be held
            // across the awaits below.
            lock (this._syncObject)
            {
                DateTime utcNow = DateTime.UtcNow;
                if (utcNow <= this._nextUpdateTime)
                    return;
                this._nextUpdateTime = utcNow.AddSeconds(30.0);
            }
            // Loads the saved file before fetched messages are added, so saved messages are not
            // lost when the next write replaces the file.
            this.EnsureInit();
            // Each source has its own try, so one failing fetch does not stop the other two, and
            // messages already added from earlier sources stay in the list.
            try
            {
                this.AddMessages(await LocalPlayerFeed.Instance.GetMessages());
            }
            catch (Exception ex)
            {
                Trace.Write(1700826941U, ex);
            }
            try
            {
                List<ActivityMessage> messages = await ServerFeed.Instance.GetMessages();
                this.AddMessages(messages);
            }
            catch (Exception ex)
            {
                Trace.Write(3434329989U, ex);
            }
            try
            {
                List<ActivityMessage> messages = await RemotePlayerFeed.Instance.GetMessages();
                this.AddMessages(messages);
            }
            catch (Exception ex)
            {
                Trace.Write(3144281293U, ex);
            }
            lock (this._syncObject)
            {
                // The list is sorted, saved and recounted only when some source added a message or
                // another change is still pending.
                if (!this._isDirty)
                    return;
                this.OnUpdated();
            }
        }
        
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // A write queued by MarkDirty can only run when this is called with game time.
            this._delayedWriteTimer.Update(gameTime);
        }
        
        /// <summary>
        /// For changes made to messages outside this class: instead of saving now, it queues
        /// WriteFileIfDirty two seconds later on the game timer.
        /// </summary>
        public void MarkDirty()
        {
            lock (this._syncObject)
            {
                this._isDirty = true;
                this._delayedWriteTimer.Clear();
                // The callback checks the flag again, so if another path has already saved in the
                // meantime, the queued write does nothing.
                this._delayedWriteTimer.DelaySeconds(2.0, () => this.WriteFileIfDirty());
            }
        }
        
        public void MarkAsRead()
        {
            Trace.Write(1906460321U);
            lock (this._syncObject)
            {
                foreach (ActivityMessage message in this._messages)
                {
                    if (!message.IsRead)
                    {
                        message.IsRead = true;
                        this._isDirty = true;
                    }
                    else if (this.IsExpired(message))
                        this._isDirty = true;
                }
                this.UnreadCount = 0;
                this.WriteFileIfDirty();
            }
        }
        
        public void MarkAsUnread()
        {
            Trace.Write(499228922U);
            lock (this._syncObject)
            {
                foreach (ActivityMessage message in this._messages)
                {
                    // HasHighFived is cleared together with IsRead, so each message returns fully
                    // to its unread state.
                    if (message.IsRead || message.HasHighFived)
                    {
                        message.IsRead = false;
                        message.HasHighFived = false;
                        this._isDirty = true;
                    }
                }
                // Every message is now unread, so the count is simply the list size.
                this.UnreadCount = this._messages.Count;
                this.WriteFileIfDirty();
            }
        }
        
        public void Reset()
        {
            Trace.Write(2980486460U);
            lock (this._syncObject)
            {
                // Clears the list, the saved file and the local and server feeds; _isInitialized
                // stays true, so the deleted file is not reloaded.
                this._messages.Clear();
                this.UnreadCount = 0;
                this.DeleteFile();
                LocalPlayerFeed.Instance.Reset();
                ServerFeed.Instance.Reset();
                // Lets the next UpdateAsync fetch at once instead of waiting out the 30-second
                // throttle.
                this._nextUpdateTime = DateTime.MinValue;
                this._delayedWriteTimer.Clear();
                // The file is gone and the list is empty, so nothing is left to save.
                this._isDirty = false;
            }
        }
        
        public void RemovePlayer(string playFabId)
        {
            lock (this._syncObject)
            {
                // Removes every message with the given sender id; the unread count is recomputed
                // from what remains, and the file is written only if something was removed or
                // another change was pending.
                if (this._messages.RemoveAll(message => message.SenderId == playFabId) > 0)
                    this._isDirty = true;
                this.UnreadCount = this._messages.FindAll(message => !message.IsRead).Count;
                this.WriteFileIfDirty();
            }
        }
        
        private void EnsureInit()
        {
            // ReadFile adds messages through AddMessages, which takes this same lock again; that
            // works because a lock is reentrant on the thread that already holds it.
            lock (this._syncObject)
            {
                if (this._isInitialized)
                    return;
                Trace.Write(3456334783U);
                try
                {
                    this.ReadFile();
                    this.UnreadCount = this._messages.FindAll(message => !message.IsRead).Count;
                }
                catch (Exception ex)
                {
                    Trace.Write(943228619U, ex);
                }
                finally
                {
                    // AddMessages set the flag while reading, but the list now matches the file,
                    // so the flag is cleared.
                    this._isDirty = false;
                    this._isInitialized = true;
                }
            }
        }
        
        /// <summary>
        /// Appends messages in the order given, without removing duplicates or sorting; a null
        /// sequence and null entries are skipped, and sorting is left to OnUpdated.
        /// </summary>
        private void AddMessages(IEnumerable<ActivityMessage> messages)
        {
            if (messages == null)
                return;
            Trace.Write(2869427928U);
            lock (this._syncObject)
            {
                foreach (ActivityMessage message in messages)
                {
                    if (message != null)
                    {
                        Trace.Write(3271221709U, string.Format("{0} ({1}) {2} {3} {4}", message.SenderId, message.SenderName, message.MessageId, message.MessageData, message.Timestamp));
                        this._messages.Add(message);
                        this._isDirty = true;
                    }
                }
            }
        }
        
        private void OnUpdated()
        {
            Trace.Write(3636062973U);
            // Read messages come first, then unread, each group oldest first: read at 5, unread at
            // 1 and read at 3 end up as read 3, read 5, unread 1. Equal timestamps compare as 0
            // and List.Sort is not stable, so such messages may swap places.
            this._messages.Sort((a, b) => a.IsRead != b.IsRead ? (a.IsRead ? -1 : 1) : (a.Timestamp != b.Timestamp ? (a.Timestamp < b.Timestamp ? -1 : 1) : 0));
            // Always writes, even when nothing changed, which also drops expired messages before
            // they are counted.
            this.WriteFile();
            int unreadCount = 0;
            foreach (ActivityMessage message in this._messages)
                unreadCount += message.IsRead ? 0 : 1;
            this.UnreadCount = unreadCount;
        }
        
        private void ReadFile()
        {
            // The cutoff is refreshed first, so messages that expired while saved are dropped as
            // they are read.
            this.UpdateExpirationTimestamp();
            using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!userStoreForApplication.FileExists(FeedPath))
                    return;
                using (IsolatedStorageFileStream file = userStoreForApplication.OpenFile(FeedPath, FileMode.Open))
                {
                    PortableBinaryObjectReader objectReader = new PortableBinaryObjectReader(file);
                    // A missing file or a stream that does not begin with an object leaves the
                    // list unchanged.
                    if (!objectReader.ReadStartObject())
                        return;
                    while (objectReader.ReadNextMemberKey())
                    {
                        // Member key 1 holds the message array, the same layout WriteFile
                        // produces.
                        if (objectReader.MemberKey == 1)
                        {
                            List<ActivityMessage> messages = new List<ActivityMessage>();
                            if (objectReader.ReadStartArray())
                            {
                                while (objectReader.MoveToNextArrayValue())
                                {
                                    ActivityMessage activityMessage = new ActivityMessage();
                                    activityMessage.ReadFrom(objectReader);
                                    if (!this.IsExpired(activityMessage))
                                        messages.Add(activityMessage);
                                }
                                objectReader.ReadEndArray();
                            }
                            // If no array starts, an empty list is added and the feed stays as it
                            // was.
                            this.AddMessages(messages);
                        }
                    }
                    objectReader.ReadEndObject();
                }
            }
        }
        
        private void WriteFileIfDirty()
        {
            lock (this._syncObject)
            {
                Trace.Write(473812065U);
                // Used by the mark and remove paths and by the delayed timer, so unchanged feeds
                // are not rewritten.
                if (!this._isDirty)
                    return;
                this.WriteFile();
            }
        }
        
        private void WriteFile()
        {
            lock (this._syncObject)
            {
                Trace.Write(473812066U);
                // The flag is cleared and expired messages are pruned from memory as well as from
                // the file, so list and file match after the call.
                this._isDirty = false;
                this.UpdateExpirationTimestamp();
                this._messages.RemoveAll(message => this.IsExpired(message));
                using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create truncates any existing file, so the whole list is written
                    // each time.
                    using (IsolatedStorageFileStream file = userStoreForApplication.OpenFile(FeedPath, FileMode.Create))
                    {
                        PortableBinaryObjectWriter objectWriter = new PortableBinaryObjectWriter(file);
                        objectWriter.WriteStartObject();
                        objectWriter.WriteStartMember(1);
                        objectWriter.WriteStartArray();
                        foreach (ActivityMessage message in this._messages)
                            message.WriteTo(objectWriter);
                        objectWriter.WriteEndArray();
                        objectWriter.WriteEndMember();
                        objectWriter.WriteEndObject();
                        objectWriter.Flush();
                    }
                }
            }
        }
        
        private void DeleteFile()
        {
            lock (this._syncObject)
            {
                using (IsolatedStorageFile userStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (userStoreForApplication.FileExists(FeedPath))
                        userStoreForApplication.DeleteFile(FeedPath);
                }
            }
        }
        
        private void UpdateExpirationTimestamp()
        {
            // Local midnight at the start of yesterday, converted to UTC. For example, at 15:00 on
            // day D in a zone two hours ahead of UTC, the cutoff is 00:00 local on day D-1, which
            // is 22:00 UTC on day D-2; messages from days D-1 and D are kept.
            this._expirationTimestamp = DateTime.Today.AddDays(-1.0).ToUniversalTime().Ticks;
        }
        
        private bool IsExpired(ActivityMessage message)
        {
            // Strictly earlier than the cutoff; a message stamped exactly at the cutoff is kept.
            // Both sides are UTC ticks, matching the DateTime.UtcNow.Ticks that PostMessage
            // stamps.
            return message.Timestamp < this._expirationTimestamp;
        }
    }
}
