/*
 * Holds one activity notification as a message body that the messaging layer turns into numbered
 * members and back. InitializeMembers gives every field its empty value, WriteMembers emits the
 * fields under the keys in MemberKey, and ReadMember sets the one field matching the key the
 * reader is positioned on. The two flags are written only when true, so a message built from
 * InitializeMembers and then read keeps false for any flag not present.
 */
using NorreTo.Messaging;
using NorreTo.Serialization;
using System;

namespace MatchWords.Model.PlayFab
{
	#region ActivityMessage

	internal sealed class ActivityMessage : MessageBody
	{
		internal string SenderId;
		internal string SenderName;
		internal ActivityMessageId MessageId;
		internal int MessageData;
		internal long Timestamp;
		internal bool IsRead;
		internal bool HasHighFived;

		/// <summary>
		/// The sender id doubles as the key, so two messages from the same sender share one key.
		/// </summary>
		internal string Key
		{
			get { return SenderId; }
		}

		protected override void InitializeMembers()
		{
			SenderId = null;
			SenderName = null;
			MessageId = default(ActivityMessageId);
			MessageData = 0;
			Timestamp = default(long);
			IsRead = false;
			HasHighFived = false;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.SenderId, SenderId);
			writer.WriteMember(MemberKey.SenderName, SenderName);
			writer.WriteMember(MemberKey.MessageId, (int)MessageId);
			writer.WriteMember(MemberKey.MessageData, MessageData);
			writer.WriteMember(MemberKey.Timestamp, Timestamp);

			// Skipping false flags keeps the output smaller, and it relies on a reader starting
			// from false.
			if (IsRead)
			{
				writer.WriteMember(MemberKey.IsRead, IsRead);
			}

			if (HasHighFived)
			{
				writer.WriteMember(MemberKey.HasHighFived, HasHighFived);
			}
		}

		protected override void ReadMember(IObjectReader reader)
		{
			// A key not listed here sets no field.
			switch (reader.MemberKey)
			{
				case MemberKey.SenderId:
					SenderId = reader.ReadValueAsString(64);
					break;

				case MemberKey.SenderName:
					SenderName = reader.ReadValueAsString(64);
					break;

				case MemberKey.MessageId:
					// The cast does no range check, so a number with no named ActivityMessageId is
					// stored as it is.
					MessageId = (ActivityMessageId)reader.ReadValueAsInt32();
					break;

				case MemberKey.MessageData:
					MessageData = reader.ReadValueAsInt32();
					break;

				case MemberKey.Timestamp:
					Timestamp = reader.ReadValueAsInt64();
					break;

				case MemberKey.IsRead:
					IsRead = reader.ReadValueAsBoolean();
					break;

				case MemberKey.HasHighFived:
					HasHighFived = reader.ReadValueAsBoolean();
					break;
			}
		}

		/// <summary>
		/// DateTime.MinValue.Ticks is 0, which is older than any real tick timestamp.
		/// </summary>
		internal void Expire()
		{
			this.Timestamp = DateTime.MinValue.Ticks;
		}

		/// <summary>
		/// These numbers are what appears in written data, so changing one stops existing data from
		/// reading into that field.
		/// </summary>
		private static class MemberKey
		{
			public const int SenderId = 1;
			public const int SenderName = 2;
			public const int MessageId = 3;
			public const int MessageData = 4;
			public const int Timestamp = 5;
			public const int IsRead = 6;
			public const int HasHighFived = 7;
		}
	}

    #endregion
}
