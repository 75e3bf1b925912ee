/*
 * Defines the protocol's response bodies and its request and response headers, each writing itself
 * as numbered members and reading back one member at a time by key. Three bodies carry only an
 * integer error code; SyncProgressResponse also nests a statistics record and two optional league
 * records as sub-objects. The headers leave a member out when it holds its default, so a header
 * read without that member keeps the default. Each class numbers its members in its own MemberKey,
 * so the same number can mean different fields in different classes.
 */
using NorreTo.Cloud;
using NorreTo.Messaging;
using NorreTo.Serialization;

namespace MatchWords.Model.Protocol
{
	#region PostActivityResponse

	/// <summary>
	/// Carries only the error code, under key 1.
	/// </summary>
	internal sealed class PostActivityResponse : MessageBody
	{
		public int ErrorCode;

		protected override void InitializeMembers()
		{
			ErrorCode = 0;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
					ErrorCode = reader.ReadValueAsInt32();
					break;
			}
		}

		private static class MemberKey
		{
			public const int ErrorCode = 1;
		}
	}

	#endregion

	#region SyncProgressResponse

	internal sealed class SyncProgressResponse : MessageBody
	{
		public int ErrorCode;
		public StatisticsRecord.PlayerStatistics PlayerStatistics;
		public StatisticsRecord.DeviceStatistics DeviceStatistics;
		public LeagueInfo CurrentLeagueInfo;
		public LeagueInfo PreviousLeagueInfo;

		protected override void InitializeMembers()
		{
			ErrorCode = 0;
			PlayerStatistics = null;
			DeviceStatistics = null;
			CurrentLeagueInfo = null;
			PreviousLeagueInfo = null;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.ErrorCode, ErrorCode);

			// The statistics member is written on every call, even when both statistics fields are
			// null, unlike the league members.
			writer.WriteStartMember(MemberKey.StatisticsRecord);
			StatisticsRecord.WriteTo(writer, PlayerStatistics, DeviceStatistics);
			writer.WriteEndMember();

			// Null league records are left out, so on reading the matching field keeps the null
			// from InitializeMembers.
			if (CurrentLeagueInfo != null)
			{
				writer.WriteStartMember(MemberKey.CurrentLeagueInfo);
				CurrentLeagueInfo.WriteTo(writer);
				writer.WriteEndMember();
			}

			if (PreviousLeagueInfo != null)
			{
				writer.WriteStartMember(MemberKey.PreviousLeagueInfo);
				PreviousLeagueInfo.WriteTo(writer);
				writer.WriteEndMember();
			}
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
					ErrorCode = reader.ReadValueAsInt32();
					break;

				case MemberKey.StatisticsRecord:
					// A single member fills both statistics fields through the out parameters.
					StatisticsRecord.ReadFrom(reader, out PlayerStatistics, out DeviceStatistics);
					break;

				case MemberKey.CurrentLeagueInfo:
					// A new LeagueInfo is read first and assigned only once ReadFrom returns, so
					// an exception inside it leaves the field unchanged.
					LeagueInfo currentLeagueInfo = new LeagueInfo();
					currentLeagueInfo.ReadFrom(reader);
					CurrentLeagueInfo = currentLeagueInfo;
					break;

				case MemberKey.PreviousLeagueInfo:
					LeagueInfo previousLeagueInfo = new LeagueInfo();
					previousLeagueInfo.ReadFrom(reader);
					PreviousLeagueInfo = previousLeagueInfo;
					break;
			}
		}

		private static class MemberKey
		{
			public const int ErrorCode = 1;
			/// <summary>
			/// Keys 20 to 22 belong to the nested sub-objects, away from the error code at 1.
			/// </summary>
			public const int StatisticsRecord = 20;
			public const int CurrentLeagueInfo = 21;
			public const int PreviousLeagueInfo = 22;
		}
	}

	#endregion

    #region SendPlayerMessageResponse

	internal sealed class SendPlayerMessageResponse : MessageBody
	{
		public int ErrorCode;

		protected override void InitializeMembers()
		{
			// Unlike the other bodies here, this one also runs the base InitializeMembers before
			// resetting its own field.
			base.InitializeMembers();

			ErrorCode = 0;
		}

		protected override void WriteMembers(IObjectWriter writer)
		{
			writer.WriteMember(MemberKey.ErrorCode, ErrorCode);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
					ErrorCode = reader.ReadValueAsInt32();
					break;
			}
		}

		private static class MemberKey
		{
			public const int ErrorCode = 1;
		}
	}

	#endregion

	#region RequestHeader

	public sealed class RequestHeader : MessageHeader
	{
		/// <summary>
		/// The internal constructor confines creation to this assembly.
		/// </summary>
		internal RequestHeader()
		{
		}

		public int ProtocolVersion { get; internal set; }

		public Authorization Authorization { get; internal set; }

		protected override void WriteMembers(IObjectWriter writer)
		{
			// A version of 0 is not written, and a header read without it keeps 0.
			if (ProtocolVersion != default(int))
				writer.WriteMember(MemberKey.ProtocolVersion, ProtocolVersion);

			if (this.Authorization != null)
				writer.WriteMember(MemberKey.Authorization, this.Authorization.GetBytes());
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ProtocolVersion:
					ProtocolVersion = reader.ReadValueAsInt32();
					break;

				case MemberKey.Authorization:
					// When the reader returns null, Authorization keeps its previous value.
					byte[] authorization = reader.ReadValueAsBytes(16384);
					if (authorization != null)
					{
						this.Authorization = new Authorization(authorization);
					}
					break;
			}
		}

		private static class MemberKey
		{
			public const int ProtocolVersion = 1;
			public const int Authorization = 2;
		}
	}

	#endregion

	#region ResponseHeader

	public sealed class ResponseHeader : MessageHeader
	{
		internal ResponseHeader()
		{
		}

		public ResponseErrorCode ErrorCode { get; internal set; }

		protected override void WriteMembers(IObjectWriter writer)
		{
			// The default ResponseErrorCode (numeric 0) is not written, so its absence reads back
			// as that default.
			if (this.ErrorCode != default(ResponseErrorCode))
				writer.WriteMember(MemberKey.ErrorCode, (int)this.ErrorCode);
		}

		protected override void ReadMember(IObjectReader reader)
		{
			switch (reader.MemberKey)
			{
				case MemberKey.ErrorCode:
					// The cast does no range check, so an error code with no named
					// ResponseErrorCode is kept as its number.
					this.ErrorCode = (ResponseErrorCode)reader.ReadValueAsInt32();
					break;
			}
		}

		private static class MemberKey
		{
			public const int ErrorCode = 1;
		}
	}

	#endregion
}
