/*
 * Round-trips protocol messages through the portable binary writer and reader, checking nested
 * records, UTC times, null versus empty strings and arrays, skipped unknown members and reader
 * limits. Each test writes into a MemoryStream through Write, which rewinds it so that Reader
 * reads from the start. Other tests check that an inspector sees exactly the bytes written and
 * read, and that PlayerFeed merges stored JSON records and removal markers. The last test checks
 * that MessageClient exchanges signed messages over HTTP with an HMAC signer that rejects a
 * flipped bit. The nested signer classes take one key from the factory, so both sides compute the
 * same signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MatchWords.Model;
using MatchWords.Model.PlayFab;
using MatchWords.Model.Protocol;
using NorreTo.Cloud;
using NorreTo.Messaging;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;
using Xunit;

namespace MatchWords.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// Runs the callback against a fresh writer and then rewinds to position 0; without the
        /// rewind a reader would start at the end and find nothing.
        /// </summary>
        static MemoryStream Write(Action<PortableBinaryObjectWriter> write)
        {
            var stream = new MemoryStream();
            write(new PortableBinaryObjectWriter(stream));
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// The reader reads from wherever the stream currently stands, so callers pass a stream
        /// that is already rewound.
        /// </summary>
        static PortableBinaryObjectReader Reader(MemoryStream stream) => new PortableBinaryObjectReader(stream);

        [Fact]
        public void SyncProgressResponseRoundTripsNestedRecordsAndLeague()
        {
            // The explicit UTC kind lets the asserts below check that the kind survives the round
            // trip, not only the ticks.
            var endTime = new DateTime(2026, 12, 20, 18, 0, 0, DateTimeKind.Utc);
            // PreviousLeagueInfo is left unset, and the reader is expected to give it back as null
            // rather than as an empty LeagueInfo.
            var sent = new SyncProgressResponse
            {
                ErrorCode = -2,
                PlayerStatistics = new StatisticsRecord.PlayerStatistics(42, 3000000000UL, 7, 1, 9, 3, 100, 101, 14, 2, 1, 5, 100, 4, 2, 2500UL, 99, 1, 5, 12),
                DeviceStatistics = new StatisticsRecord.DeviceStatistics(17UL, 3, 0, 2),
                CurrentLeagueInfo = new LeagueInfo { LeagueId = 5, LeaguePeriod = 12, StatisticName = "league_5", UtcEndTime = endTime, PromotionRank = 3, DemotionRank = 28 },
            };

            var received = new SyncProgressResponse();
            // Passing sent.WriteTo as the callback pairs the message's own WriteTo with its own
            // ReadFrom.
            received.ReadFrom(Reader(Write(sent.WriteTo)));

            Assert.Equal(-2, received.ErrorCode);
            // TotalScore, ScoreMilestone and SyncVersion are written as ulong and read as uint.
            Assert.Equal(3000000000UL, received.PlayerStatistics.TotalScore);
            Assert.Equal(2500UL, received.PlayerStatistics.ScoreMilestone);
            Assert.Equal(17UL, received.DeviceStatistics.SyncVersion);
            Assert.Equal(42, received.PlayerStatistics.LevelNumber);
            Assert.Equal(12, received.PlayerStatistics.LeaguePeriod);
            Assert.Equal(2, received.DeviceStatistics.ResetNumber);
            Assert.Equal("league_5", received.CurrentLeagueInfo.StatisticName);
            Assert.Equal(28, received.CurrentLeagueInfo.DemotionRank);
            Assert.Equal(endTime, received.CurrentLeagueInfo.UtcEndTime);
            Assert.Equal(DateTimeKind.Utc, received.CurrentLeagueInfo.UtcEndTime.Kind);
            Assert.Null(received.PreviousLeagueInfo);
        }

        [Fact]
        public void ActivityMessagesInAnArrayKeepNullApartFromEmpty()
        {
            // The first message has an empty SenderId, a null SenderName and long.MinValue as its
            // timestamp; the array encoding must keep empty and null apart, and HasHighFived,
            // never set, must read back false.
            var sent = new QueryActivityResponse
            {
                Messages = new List<ActivityMessage>
                {
                    new ActivityMessage { SenderId = "", SenderName = null, MessageId = ActivityMessageId.HighFive, Timestamp = long.MinValue, IsRead = true },
                    new ActivityMessage { SenderId = "p2", SenderName = "Åsa", MessageData = -1 },
                },
            };

            var received = new QueryActivityResponse();
            received.ReadFrom(Reader(Write(sent.WriteTo)));

            Assert.Equal(2, received.Messages.Count);
            Assert.Equal("", received.Messages[0].SenderId);
            Assert.Null(received.Messages[0].SenderName);
            Assert.Equal(ActivityMessageId.HighFive, received.Messages[0].MessageId);
            Assert.Equal(long.MinValue, received.Messages[0].Timestamp);
            Assert.True(received.Messages[0].IsRead);
            Assert.False(received.Messages[0].HasHighFived);
            Assert.Equal("Åsa", received.Messages[1].SenderName);
            Assert.Equal(-1, received.Messages[1].MessageData);

            var empty = new QueryActivityResponse();
            // A response whose Messages was never assigned is expected to read back as an empty
            // list, not as null.
            empty.ReadFrom(Reader(Write(new QueryActivityResponse().WriteTo)));
            Assert.Empty(empty.Messages);
        }

        [Fact]
        public void UnknownMembersAndUnreadValuesAreSkipped()
        {
            // Hand-builds an object with an unknown member 99 between known members 1 and 3.
            // Member 99 holds a nested object with a 300-byte blob and an array of an int, an
            // empty array and a null string, and a loose value 7 follows the end of the outer
            // object.
            var stream = Write(writer =>
            {
                writer.WriteStartObject();
                writer.WriteMember(1, "p1");
                writer.WriteStartMember(99);
                writer.WriteStartObject();
                writer.WriteMember(1, new byte[300]);
                writer.WriteStartMember(2);
                writer.WriteStartArray();
                writer.WriteValue(5);
                writer.WriteStartArray();
                writer.WriteEndArray();
                writer.WriteValue((string)null);
                writer.WriteEndArray();
                writer.WriteEndMember();
                writer.WriteEndObject();
                writer.WriteEndMember();
                writer.WriteMember(3, (int)ActivityMessageId.HighFiveBack);
                writer.WriteMember(6, true);
                writer.WriteEndObject();
                writer.WriteValue(7);
            });
            var reader = Reader(stream);

            var message = new ActivityMessage();
            // ReadFrom has to skip all of member 99, nested array included, to reach members 3 and
            // 6.
            message.ReadFrom(reader);

            Assert.Equal("p1", message.SenderId);
            Assert.Equal(ActivityMessageId.HighFiveBack, message.MessageId);
            Assert.True(message.IsRead);
            // Reading stops at the end of the object; what follows is still there to read.
            Assert.Equal(7, reader.ReadValueAsInt32());
        }

        [Fact]
        public void ReaderRejectsValuesPastTheirQuotaOrWidth()
        {
            // An empty stream has no object to start, so ReadStartObject returns false instead of
            // throwing.
            Assert.False(Reader(new MemoryStream()).ReadStartObject());

            // A 65-character SenderId writes without error but is over the reader's quota, so
            // reading it throws InvalidDataException.
            var tooLong = new ActivityMessage { SenderId = new string('x', 65) };
            Assert.Throws<InvalidDataException>(() => new ActivityMessage().ReadFrom(Reader(Write(tooLong.WriteTo))));

            // ulong.MaxValue does not fit a uint and -1 does not fit a ulong. The second assert
            // only passes if the first failed read still consumed its value, so the next read
            // meets -1.
            var reader = Reader(Write(writer =>
            {
                writer.WriteValue(ulong.MaxValue);
                writer.WriteValue(-1);
            }));
            Assert.Throws<OverflowException>(() => reader.ReadValueAsUInt32());
            Assert.Throws<OverflowException>(() => reader.ReadValueAsUInt64());
        }

        [Fact]
        public void InspectorReceivesEveryByteWritten()
        {
            // Comparing the collected chunks with the stream shows that the writer, and then the
            // reader, report every byte once and in order.
            var inspector = new RecordingInspector();
            var stream = new MemoryStream();
            var message = new ActivityMessage { SenderId = "p1", SenderName = "Name", Timestamp = 638000000000000000 };
            message.WriteTo(new PortableBinaryObjectWriter(stream) { Inspector = inspector });

            Assert.Equal(stream.ToArray(), inspector.Bytes.ToArray());

            var readInspector = new RecordingInspector();
            stream.Position = 0;
            new ActivityMessage().ReadFrom(new PortableBinaryObjectReader(stream) { Inspector = readInspector });
            Assert.Equal(stream.ToArray(), readInspector.Bytes.ToArray());
        }

        [Fact]
        public void PlayerFeedSavesAndLoadsItsMessagesAsJson()
        {
            // An empty dictionary yields a feed with no stored records, so GetUpdateData yields
            // one new record whose key is reused below.
            var feed = PlayerFeed.GetFeed(new Dictionary<string, string>());
            feed.AddMessage("p1", "Ann \"A\"", PlayerMessageId.HighFive);
            var saved = feed.GetUpdateData().Single();
            Assert.StartsWith("{\"feed\":[{\"fr\":\"p1\",", saved.Value);

            // This record hides a decoy feed under x and has a null name, an unknown extra member
            // and tx 2. Only the top-level feed is expected to load, with tx 2 read as
            // HighFiveBack and ts as the Timestamp.
            var other = "{\"x\":{\"feed\":[1]},\"feed\":[{\"fr\":\"p2\",\"nm\":null,\"tx\":2,\"extra\":[{}],\"ts\":5}]}";
            // The name entry is not JSON and is ignored; only the two feed records appear in
            // KeysToRemove, in the order given.
            var loaded = PlayerFeed.GetFeed(new Dictionary<string, string> { { saved.Key, saved.Value }, { "@2", other }, { "name", "not json" } });

            // Ordering by SenderId puts p1 first and p2 second, whatever order the feed returns
            // them in.
            var messages = loaded.GetMessages().OrderBy(m => m.SenderId).ToList();
            Assert.Equal(2, messages.Count);
            Assert.Equal("Ann \"A\"", messages[0].SenderName);
            Assert.Equal(PlayerMessageId.HighFive, messages[0].MessageId);
            Assert.Null(messages[1].SenderName);
            Assert.Equal(PlayerMessageId.HighFiveBack, messages[1].MessageId);
            Assert.Equal(5, messages[1].Timestamp);
            Assert.Equal(new[] { saved.Key, "@2" }, loaded.KeysToRemove);

            // Removing a message older than a minute saves a marker that still wins over a copy
            // of it in a record written meanwhile.
            var copy = "{\"feed\":[{\"fr\":\"p3\",\"nm\":\"Bo\",\"tx\":1,\"ts\":" + DateTime.UtcNow.AddMinutes(-5).Ticks + "}]}";
            var read = PlayerFeed.GetFeed(new Dictionary<string, string> { { "@3", copy } });
            read.RemoveAll();
            var removed = read.GetUpdateData().Single();
            // The feed holds both the copy under @4 and the saved marker, and it shows no
            // messages, so the marker outweighs the copy.
            Assert.Empty(PlayerFeed.GetFeed(new Dictionary<string, string> { { "@4", copy }, { removed.Key, removed.Value } }).GetMessages());
        }

        [Fact]
        public async Task MessageClientPostsASignedRequestAndReadsTheSignedResponse()
        {
            // Binding to port 0 lets the system pick a free port, which is read and released so
            // that HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var endpoint = new Uri("http://localhost:" + port + "/game/");
            // Client and server both get signers from this one factory, so they share the key and
            // their HMACs agree.
            var signers = new HmacSignerFactory(new byte[] { 1, 2, 3 });

            using var listener = new HttpListener();
            listener.Prefixes.Add(endpoint.ToString());
            listener.Start();
            // The server runs on a pool thread, so its asserts only surface when it is awaited
            // below.
            var server = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var header = new RequestHeader();
                var request = new LeagueRequest();
                MessageClient.ReadMessage(context.Request.InputStream, header, request, () => signers.CreateInstance());
                // The path shows that SendAsync appends its first argument to the endpoint's
                // /game/ base.
                Assert.Equal("/game/league", context.Request.Url.AbsolutePath);
                Assert.Equal(new byte[] { 9 }, header.Authorization.GetBytes());
                // Echoing the request's LeagueId back means the client's assert of 31 proves the
                // body went both ways.
                var response = new LeagueResponse { ErrorCode = 4, CurrentLeagueInfo = new LeagueInfo { LeagueId = request.LeagueId } };
                MessageClient.WriteMessage(context.Response.OutputStream, new ResponseHeader { ErrorCode = ResponseErrorCode.UpdateRequired }, response, signers.CreateInstance());
                context.Response.Close();
            });

            var responseHeader = new ResponseHeader();
            var responseBody = new LeagueResponse();
            await new MessageClient(endpoint).SendAsync("league", new RequestHeader { ProtocolVersion = 2, Authorization = new MatchWords.Model.Protocol.Authorization(new byte[] { 9 }) }, new LeagueRequest { LeagueId = 31 }, responseHeader, responseBody, signers);
            // Awaiting the server task rethrows any assert that failed inside it.
            await server;

            Assert.Equal(ResponseErrorCode.UpdateRequired, responseHeader.ErrorCode);
            Assert.Equal(4, responseBody.ErrorCode);
            Assert.Equal(31, responseBody.CurrentLeagueInfo.LeagueId);

            var tampered = new MemoryStream();
            MessageClient.WriteMessage(tampered, new ResponseHeader(), new LeagueResponse { ErrorCode = 1 }, signers.CreateInstance());
            // GetBuffer exposes the backing array, so one bit of byte 5 can be flipped in place;
            // reading must then fail the signature check.
            tampered.GetBuffer()[5] ^= 1;
            tampered.Position = 0;
            Assert.Throws<CryptographicException>(() => MessageClient.ReadMessage(tampered, new ResponseHeader(), new LeagueResponse(), () => signers.CreateInstance()));
        }

        /// <summary>
        /// Appends each reported slice of bytes so that the whole sequence can be compared with the
        /// stream's contents.
        /// </summary>
        sealed class RecordingInspector : ISerializationInspector
        {
            public readonly List<byte> Bytes = new List<byte>();

            public void AddContent(byte[] bytes, int offset, int count) => Bytes.AddRange(bytes.Skip(offset).Take(count));
        }

        sealed class HmacSignerFactory : IMessageSignerFactory
        {
            readonly byte[] _key;

            public HmacSignerFactory(byte[] key) => _key = key;

            /// <summary>
            /// Each call builds a fresh HMAC-SHA256 over the shared key, so every message starts
            /// from a clean hash state.
            /// </summary>
            public IMessageSigner CreateInstance() => new HmacSigner(IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, _key));
        }

        sealed class HmacSigner : IMessageSigner
        {
            readonly IncrementalHash _hash;

            public HmacSigner(IncrementalHash hash) => _hash = hash;

            public void AddContent(byte[] bytes, int offset, int count) => _hash.AppendData(bytes, offset, count);

            /// <summary>
            /// GetHashAndReset returns the MAC of all content added so far and clears the state for
            /// the next message.
            /// </summary>
            public byte[] Sign() => _hash.GetHashAndReset();

            public void VerifySignature(byte[] signature)
            {
                // FixedTimeEquals returns false for differing lengths as well as differing bytes,
                // and a null signature throws the same exception as a mismatch.
                if (signature == null || !CryptographicOperations.FixedTimeEquals(signature, Sign()))
                    throw new CryptographicException("Signature mismatch.");
            }

            public void Dispose() => _hash.Dispose();
        }
    }
}
