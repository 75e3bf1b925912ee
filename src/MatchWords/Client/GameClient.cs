/*
 * Turns each game request into a signed call to the game's server and turns the outcome into a
 * single error code. Each public method builds a request body and an empty response body for one
 * message name, then hands them to SendAsync. The short overload first looks up the current
 * player's credentials. The long one picks the signing key, sends through MessageClient to
 * ServerAddress and maps the outcome. Only when that send succeeds does a method take the error
 * code the server put in the response body; otherwise the send's own code wins. A refused token
 * invalidates the player's credentials before Unauthorized is returned.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using NorreTo.Cloud;
using NorreTo.Diagnostics;
using NorreTo.Messaging;
using MatchWords.Model;
using MatchWords.Model.PlayFab;
using MatchWords.Model.Protocol;
using MatchWords.ViewModel;

namespace MatchWords.Client
{
    /// <summary>
    /// Sends the game's messages to its server. Each request carries the player's access token and
    /// is signed with the app secret and the player's proof key; the reply is checked with the same
    /// key. Failures come back as error codes, never as exceptions.
    /// </summary>
    public sealed class GameClient
    {
        /// <summary>
        /// The one shared client; the constructor below is private, so callers always go through
        /// this field.
        /// </summary>
        internal static readonly GameClient Instance = new GameClient();

        /// <summary>
        /// Written into every request header by SendAsync.
        /// </summary>
        const int ProtocolVersion = 1;
        /// <summary>
        /// Fixed bytes that start every signing key; the player's proof key, when one is given, is
        /// appended after them.
        /// </summary>
        static readonly byte[] AppSecret = Encoding.UTF8.GetBytes("MatchWords");
        /// <summary>
        /// One service serves every send; SendAsync asks it for a new signer factory on each call,
        /// keyed for that call.
        /// </summary>
        static readonly MessageSignerService Signers = new MessageSignerService();

        GameClient()
        {
        }

        /// <summary>
        /// The address of the game's server. Nothing is sent while it is not set.
        /// </summary>
        public static Uri ServerAddress { get; set; }

        /// <summary>
        /// Asks for a token for the player the credentials name, or for a new player when they name
        /// none; with a link code, for the player who owns that code.
        /// </summary>
        internal async Task<RequestSecurityTokenResult> RequestSecurityTokenAsync(byte[] accessToken, byte[] proofKey, string userId, ulong linkCode)
        {
            var request = new RequestSecurityTokenRequest { UserId = userId, LinkCode = linkCode };
            var response = new RequestSecurityTokenResponse();
            // Uses the overload that takes credentials directly, so the caller chooses the token
            // and key. A null access token sends no Authorization, and a null proof key signs with
            // the app secret alone.
            ErrorCode errorCode = await SendAsync("RequestSecurityToken", accessToken, proofKey, request, response);
            // A failed send keeps its own code; only a successful send lets the server's
            // per-message code through.
            if (errorCode == GameClientErrorCode.Success)
            {
                errorCode = (int)response.ErrorCode;
            }
            // The token fields are copied from the response even when the send failed, so
            // ErrorCode is what tells whether they came from the server.
            return new RequestSecurityTokenResult
            {
                ErrorCode = errorCode,
                AccessToken = response.AccessToken,
                ProofKey = response.ProofKey,
                UserId = response.UserId,
                LinkCode = response.LinkCode
            };
        }

        internal async Task<SyncProgressResponse> SyncProgressAsync(SyncProgressRequest request)
        {
            // A device id the caller already set is kept; only a null one is filled from the
            // settings.
            request.DeviceId ??= Settings.Instance.DeviceId;
            var response = new SyncProgressResponse();
            int errorCode = await SendAsync("SyncProgress", request, response);
            // A send failure overwrites the body's code, so callers read one field; after a
            // successful send the server's own code stays as it came.
            if (errorCode != GameClientErrorCode.Success)
            {
                response.ErrorCode = errorCode;
            }
            return response;
        }

        internal async Task<QueryLeagueInfoResult> TryQueryLeagueInfoAsync(int leagueId)
        {
            var response = new LeagueResponse();
            int errorCode = await SendAsync("League", new LeagueRequest { LeagueId = leagueId }, response);
            // The server's code is used after a successful send and the send's code otherwise; the
            // league info is taken from the response either way.
            return new QueryLeagueInfoResult
            {
                ErrorCode = errorCode == GameClientErrorCode.Success ? response.ErrorCode : errorCode,
                CurrentLeagueInfo = response.CurrentLeagueInfo,
                PreviousLeagueInfo = response.PreviousLeagueInfo
            };
        }

        internal async Task<ErrorCode> TryReportPlayerAsync(string fromPlayFabId, string fromDisplayName, string regardingPlayFabId, string regardingDisplayName, ModerationIssueType issueType)
        {
            var request = new ModerationRequest
            {
                FromPlayFabId = fromPlayFabId,
                FromDisplayName = fromDisplayName,
                RegardingPlayFabId = regardingPlayFabId,
                RegardingDisplayName = regardingDisplayName,
                IssueType = issueType
            };
            var response = new ModerationResponse();
            int errorCode = await SendAsync("Moderation", request, response);
            return errorCode == GameClientErrorCode.Success ? response.ErrorCode : errorCode;
        }

        internal async Task<ErrorCode> TrySendPlayerMessageAsync(string fromPlayFabId, string fromDisplayName, string toPlayFabId, PlayerMessageId messageId)
        {
            var request = new SendPlayerMessageRequest
            {
                FromPlayFabId = fromPlayFabId,
                FromDisplayName = fromDisplayName,
                ToPlayFabId = toPlayFabId,
                MessageId = messageId
            };
            var response = new SendPlayerMessageResponse();
            int errorCode = await SendAsync("SendPlayerMessage", request, response);
            return errorCode == GameClientErrorCode.Success ? response.ErrorCode : errorCode;
        }

        /// <summary>
        /// Activity of the player's friends posted after the timestamp.
        /// </summary>
        internal async Task<QueryActivityResult> TryQueryActivityAsync(long timestamp, string playFabId)
        {
            var response = new QueryActivityResponse();
            int errorCode = await SendAsync("QueryActivity", new QueryActivityRequest { Timestamp = timestamp, PlayFabId = playFabId }, response);
            return new QueryActivityResult
            {
                ErrorCode = errorCode == GameClientErrorCode.Success ? response.ErrorCode : errorCode,
                ActivityMessages = response.Messages
            };
        }

        internal async Task<ErrorCode> TryPostActivityAsync(string fromPlayFabId, string fromDisplayName, ActivityMessageId messageId, int messageData)
        {
            var request = new PostActivityRequest
            {
                FromPlayFabId = fromPlayFabId,
                FromDisplayName = fromDisplayName,
                MessageId = messageId,
                MessageData = messageData
            };
            var response = new PostActivityResponse();
            int errorCode = await SendAsync("PostActivity", request, response);
            return errorCode == GameClientErrorCode.Success ? response.ErrorCode : errorCode;
        }

        async Task<ErrorCode> SendAsync(string message, MessageBody request, MessageBody response)
        {
            // Credentials are looked up anew on every call rather than kept in this class.
            var credentials = await PlayerCredentials.GetCurrentAsync();
            return await SendAsync(message, credentials.AccessToken, credentials.ProofKey, request, response);
        }

        /// <summary>
        /// Does the actual send and never throws: transport success maps to Success or
        /// UpdateRequired, an HTTP 401 to Unauthorized, and any other exception to NetworkError.
        /// </summary>
        async Task<ErrorCode> SendAsync(string message, byte[] accessToken, byte[] proofKey, MessageBody request, MessageBody response)
        {
            try
            {
                // Without an access token the header carries no Authorization at all.
                var header = new RequestHeader
                {
                    ProtocolVersion = ProtocolVersion,
                    Authorization = accessToken != null ? new Authorization(accessToken) : null
                };
                var responseHeader = new ResponseHeader();
                // The signer key is either the app secret alone or the app secret followed by the
                // proof key; the same factory goes to MessageClient with the bodies.
                var signers = proofKey != null ? Signers.Create(AppSecret, proofKey) : Signers.Create(AppSecret);
                // MessageClient fills responseHeader and response in place, which is why the next
                // line can read the header; nothing after this await needs the caller's context.
                await new MessageClient(ServerAddress).SendAsync(message, header, request, responseHeader, response, signers).ConfigureAwait(false);
                // Only UpdateRequired is told apart; any other header code counts as Success here
                // and leaves the body's own code to the caller.
                return responseHeader.ErrorCode == ResponseErrorCode.UpdateRequired ? GameClientErrorCode.UpdateRequired : GameClientErrorCode.Success;
            }
            catch (HttpRequestException x) when (x.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                Trace.Write(TraceId.Network, "Credentials refused");
                // Invalidated here, so every message sent through SendAsync gets this handling
                // without repeating it.
                PlayerCredentials.InvalidateCredentials();
                return GameClientErrorCode.Unauthorized;
            }
            catch (Exception x)
            {
                // Every other failure, whatever its source, is traced and reported as
                // NetworkError, so callers only ever see codes.
                Trace.WriteException(TraceId.Network, x);
                return GameClientErrorCode.NetworkError;
            }
        }
    }
}
