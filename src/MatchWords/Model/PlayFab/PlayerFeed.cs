/*
 * Builds one player's message feed out of the user-data records whose keys start with "@", and
 * writes it back as a single record. GetFeed parses each such record as JSON holding a "feed"
 * array, keeps the entry with the newest timestamp for each sender, drops Delete markers older
 * than 60 seconds, and records every key it read in KeysToRemove. Callers then change the feed
 * through AddMessage or RemoveAll and save GetUpdateData, which stores the whole feed under one
 * new "@" key created for this feed. Delete markers stay in the dictionary so they are saved, but
 * the count and enumeration skip them.
 */
using NorreTo.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace MatchWords.Model.PlayFab
{
	/// <summary>
	/// One feed entry; only one is kept per sender, because Key is the sender id.
	/// </summary>
	internal sealed class PlayerMessage
	{
		internal string SenderId;
		internal string SenderName;
		internal PlayerMessageId MessageId;
		internal long Timestamp;

		internal string Key
		{
			get { return SenderId; }
		}
	}

	internal sealed class PlayerFeed
	{
		private static readonly string UserMessageKeyPrefix = @"@";
		/// <summary>
		/// A Delete marker is kept this long so it still outranks older copies in other records;
		/// once older, GetFeed drops it.
		/// </summary>
		private static readonly TimeSpan MaxDeletedMessageLifetime = TimeSpan.FromSeconds(60);
		private Dictionary<string, PlayerMessage> _messages;
		private List<string> _keysToRemove;
		/// <summary>
		/// It is "@" plus a GUID in "N" format (32 hex digits, no hyphens), so it carries the
		/// prefix and a later GetFeed reads the saved record back.
		/// </summary>
		private string _updateKey;

		private PlayerFeed()
		{
		}

		internal static PlayerFeed GetFeed(IEnumerable<KeyValuePair<string, string>> userData)
		{
			PlayerFeed userFeed = new PlayerFeed();
			userFeed._messages = new Dictionary<string, PlayerMessage>();
			userFeed._keysToRemove = new List<string>();
			userFeed._updateKey = UserMessageKeyPrefix + Guid.NewGuid().ToString("N");

			List<string> obsoleteUserIDs = new List<string>();

			foreach (var keyValue in userData)
			{
				// Keys without the prefix are ignored; every prefixed key is recorded for removal,
				// even when its JSON yields no messages.
				if (keyValue.Key.StartsWith(UserMessageKeyPrefix))
				{
					userFeed._keysToRemove.Add(keyValue.Key);

					using (StringReader reader = new StringReader(keyValue.Value))
					{
						JsonReader jsonReader = new JsonReader(reader);
						if (jsonReader.ReadStartObject())
						{
							while (jsonReader.MoveToNextMember())
							{
								if (jsonReader.MemberKey == "feed" && jsonReader.ReadStartArray())
								{
									while (jsonReader.MoveToNextArrayValue())
									{
										if (jsonReader.ReadStartObject())
										{
											PlayerMessage userMessage = new PlayerMessage();

											while (jsonReader.MoveToNextMember())
											{
												switch (jsonReader.MemberKey)
												{
													case "fr":
														userMessage.SenderId = jsonReader.ReadValueAsString(64);
														break;

													case "nm":
														userMessage.SenderName = jsonReader.ReadValueAsString(64);
														break;

													case "tx":
														userMessage.MessageId = (PlayerMessageId)jsonReader.ReadValueAsInt32();
														break;

													case "ts":
														userMessage.Timestamp = jsonReader.ReadValueAsInt64();
														break;
												}
											}
											jsonReader.ReadEndObject();

											PlayerMessage oldMessage;
											// Only a strictly newer timestamp replaces the stored
											// entry: with a stored ts of 100, a copy at 100 is
											// ignored and one at 200 wins.
											if (userFeed._messages.TryGetValue(userMessage.Key, out oldMessage))
											{
												if (userMessage.Timestamp > oldMessage.Timestamp)
												{
													userFeed._messages[userMessage.Key] = userMessage;
												}
											}
											else
											{
												userFeed._messages.Add(userMessage.Key, userMessage);
											}

											// Timestamps are UTC ticks. A Delete marker stamped 90
											// seconds ago is listed for removal; one stamped 30
											// seconds ago is kept.
											if (userMessage.MessageId == PlayerMessageId.Delete && DateTime.UtcNow - new DateTime(userMessage.Timestamp, DateTimeKind.Utc) > MaxDeletedMessageLifetime)
											{
												obsoleteUserIDs.Add(userMessage.Key);
											}
										}
									}
									jsonReader.ReadEndArray();
								}
							}
							jsonReader.ReadEndObject();
						}
					}
				}
			}

			// The check is repeated because the marker listed above may have lost to a newer entry
			// from another record; a sender's entry is removed only while the kept entry is still
			// a Delete marker, and a sender listed twice finds nothing left the second time.
			foreach (var userID in obsoleteUserIDs)
			{
				PlayerMessage userMessage;
				if (userFeed._messages.TryGetValue(userID, out userMessage) && userMessage.MessageId == PlayerMessageId.Delete)
				{
					userFeed._messages.Remove(userID);
				}
			}

			return userFeed;
		}

		/// <summary>
		/// Delete markers are left out, matching what GetMessages yields.
		/// </summary>
		internal int MessageCount
		{
			get
			{
				int count = 0;

				foreach (var message in _messages)
				{
					if (message.Value.MessageId != PlayerMessageId.Delete)
					{
						count += 1;
					}
				}

				return count;
			}
		}

		/// <summary>
		/// This returns the list itself, not a copy.
		/// </summary>
		internal List<string> KeysToRemove
		{
			get
			{
				return _keysToRemove;
			}
		}

		/// <summary>
		/// This overwrites any entry for the sender, Delete marker included, and its current
		/// timestamp beats the older copies when the feed is merged again.
		/// </summary>
		internal void AddMessage(string senderPlayFabId, string senderDisplayName, PlayerMessageId messageId)
		{
			var message = new PlayerMessage()
			{
				SenderId = senderPlayFabId,	
				SenderName = senderDisplayName,	
				MessageId = messageId,
				Timestamp = DateTime.UtcNow.Ticks
			};

			_messages[senderPlayFabId] = message;
		}

		/// <summary>
		/// The results are produced lazily from the dictionary, so calling AddMessage while
		/// enumerating makes the enumerator throw InvalidOperationException.
		/// </summary>
		internal IEnumerable<PlayerMessage> GetMessages()
		{
			foreach (var item in _messages)
			{
				if (item.Value.MessageId != PlayerMessageId.Delete)
				{
					yield return item.Value;
				}
			}
		}

		/// <summary>
		/// Marks instead of removing, so the saved feed carries Delete markers that override older
		/// copies in other records. Each marker takes the current time, so it is newer than those
		/// copies and lives its 60 seconds from now.
		/// </summary>
		internal void RemoveAll()
		{
			foreach (var item in _messages)
			{
				item.Value.MessageId = PlayerMessageId.Delete;
				item.Value.Timestamp = DateTime.UtcNow.Ticks;
			}
		}

		/// <summary>
		/// Every entry is written, Delete markers included. The key is the same on every call for
		/// this feed, so saving twice stores under one key.
		/// </summary>
		internal Dictionary<string, string> GetUpdateData()
		{
			string feedString = PlayerFeed.GetString(_messages);

			Dictionary<string, string> updateData = new Dictionary<string, string>(1);
			updateData.Add(_updateKey, feedString);
			return updateData;
		}

		/// <summary>
		/// The output has the shape {"feed":[{"fr":id,"nm":name,"tx":number,"ts":ticks}, ...]},
		/// which is the layout GetFeed reads.
		/// </summary>
		private static string GetString(Dictionary<string, PlayerMessage> userFeed)
		{
			string text;

			using (StringWriter writer = new StringWriter())	
			{
				JsonWriter jsonWriter = new JsonWriter(writer);
				jsonWriter.WriteStartObject();
				jsonWriter.WriteStartMember("feed");
				jsonWriter.WriteStartArray();
				foreach (var keyValue in userFeed)
				{
					jsonWriter.WriteStartObject();
					jsonWriter.WriteMember("fr", keyValue.Value.SenderId);
					jsonWriter.WriteMember("nm", keyValue.Value.SenderName);
					jsonWriter.WriteMember("tx", (int)keyValue.Value.MessageId);
					jsonWriter.WriteMember("ts", keyValue.Value.Timestamp);
					jsonWriter.WriteEndObject();
				}
				jsonWriter.WriteEndArray();
				jsonWriter.WriteEndMember();
				jsonWriter.WriteEndObject();
				jsonWriter.Flush();

				text = writer.ToString();
			}

			return text;
		}
	}
}
