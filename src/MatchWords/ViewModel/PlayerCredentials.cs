/*
 * Obtains and stores the game's own player credentials (access token, proof key, player ID and
 * link code), which PlayFabClient uses as its login ID. GetCurrentAsync answers from cached values
 * when all four are present; otherwise it asks GameClient for a security token once and shares
 * that single request among concurrent callers. LinkAsync does the same with a link code to move
 * this device to another player, wiping local game state first. The token and proof key are kept
 * both in a key chain and in Settings, and reads reconcile the two; the player ID and link code
 * live only in Settings. The completion sources and cache writes are guarded by _SyncObject.
 */
using System;
using System.Threading.Tasks;
using NorreTo;
using MatchWords.Client;
using MatchWords.Model;
using MatchWords.Model.Protocol;

namespace MatchWords.ViewModel
{
    sealed class PlayerCredentials
    {
        /// <summary>
        /// Non-null while a GetCurrentAsync request is running; concurrent callers share its task.
        /// </summary>
        static TaskCompletionSource<PlayerCredentials> _GetCredentialsTaskCompletionSource;
        /// <summary>
        /// Plays the same role for LinkAsync; it is separate from the get source, so a link and a
        /// get can run at the same time.
        /// </summary>
        static TaskCompletionSource<PlayerCredentials> _LinkCredentialsTaskCompletionSource;
        /// <summary>
        /// Key chain holding the token and proof key; Settings keeps a second copy of both.
        /// </summary>
        static readonly NorreTo.KeyChain.KeyChain CredentialsKeyChain = new NorreTo.KeyChain.KeyChain("com.draritia.matchwords");

        const string AccessTokenKey     = "accessToken";
        const string ProofKeyKey        = "proofKey";

        static readonly Object _SyncObject = new Object();

        public PlayerCredentials()
        {
        }

        public byte[] AccessToken
        {
            get;
            private set;
        }

        public byte[] ProofKey
        {
            get;
            private set;
        }

        public String PlayerId
        {
            get;
            private set;
        }

        /// <summary>
        /// Zero means no link code is known; TryGetCachedCredentials and CacheCredentials both
        /// treat 0 as absent.
        /// </summary>
        public UInt64 LinkCode
        {
            get;
            private set;
        }

        string _linkCodeDisplay;
        /// <summary>
        /// Built on first read from LinkCode with a Verhoeff check digit and then kept; LinkCode is
        /// only assigned when the object is built, so the cached text stays in step with it.
        /// </summary>
        public string LinkCodeDisplay
        {
            get
            {
                if (_linkCodeDisplay == null)
                {
                    _linkCodeDisplay = VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(LinkCode);
                }

                return _linkCodeDisplay;
            }
        }

        #region GetCurrentAsync

        /// <summary>
        /// Returns cached credentials at once when all four values exist; otherwise starts one
        /// token request and gives every caller the same task. The task never faults: on failure it
        /// carries the incomplete cached credentials, whose fields may be null or 0.
        /// </summary>
        public static Task<PlayerCredentials> GetCurrentAsync()
        {
            Task<PlayerCredentials> task;

            lock (_SyncObject)
            {
                if (_GetCredentialsTaskCompletionSource != null)
                {
                    task = _GetCredentialsTaskCompletionSource.Task;
                }
                else
                {
                    PlayerCredentials credentials;
                    if (TryGetCachedCredentials(out credentials))
                    {
                        task = Task.FromResult(credentials);
                    }
                    else
                    {
                        // We should generate credentials only once.
                        _GetCredentialsTaskCompletionSource = new TaskCompletionSource<PlayerCredentials>();
                        task = _GetCredentialsTaskCompletionSource.Task;
                        // The incomplete cached credentials are passed on so the request can reuse
                        // whatever token, key or ID already exists.
                        CompleteGetCurrentTask(credentials);
                    }
                }
            }

            return task;
        }

        /// <summary>
        /// Any exception is swallowed; the completion source still receives credentials, new ones
        /// on success and the originals otherwise.
        /// </summary>
        private static async void CompleteGetCurrentTask(PlayerCredentials credentials)
        {
            try
            {
                // Request a security token, which will create a player if necessary.
                var response = await GameClient.Instance.RequestSecurityTokenAsync(credentials.AccessToken, credentials.ProofKey, credentials.PlayerId, 0);
                // With link code 0 the request only creates or refreshes this player; if the
                // response carries no token or proof key, the existing ones are kept.
                if (response.ErrorCode == ErrorCode.Success)
                {
                    credentials = new PlayerCredentials
                    {
                        AccessToken = response.AccessToken ?? credentials.AccessToken,
                        ProofKey = response.ProofKey ?? credentials.ProofKey,
                        PlayerId = response.UserId,
                        LinkCode = response.LinkCode
                    };

                    // Rewrites both stores completely, so values left over from an earlier state
                    // cannot remain.
                    CacheCredentials(credentials);
                }
            }
            catch
            {
            }
            finally
            {
                // Notify waiting tasks, and allow a later attempt if we couldn't generate credentials.
                lock (_SyncObject)
                {
                    var completionSource = _GetCredentialsTaskCompletionSource;
                    // Cleared before SetResult, so the next GetCurrentAsync can retry after a
                    // failure or read the now-filled cache.
                    _GetCredentialsTaskCompletionSource = null;
                    completionSource.SetResult(credentials);
                }
            }
        }

        #endregion GetCurrentAsync

        #region LinkAsync

        /// <summary>
        /// Links this device to the player identified by linkCode. A call made while a link is
        /// running joins that link and its own linkCode is ignored. Cached credentials are read
        /// even when incomplete, since they identify the device in the request.
        /// </summary>
        public static Task<PlayerCredentials> LinkAsync(UInt64 linkCode)
        {
            Task<PlayerCredentials> task;

            lock (_SyncObject)
            {
                if (_LinkCredentialsTaskCompletionSource != null)
                {
                    task = _LinkCredentialsTaskCompletionSource.Task;
                }
                else
                {
                    PlayerCredentials credentials;
                    TryGetCachedCredentials(out credentials);

                    _LinkCredentialsTaskCompletionSource = new TaskCompletionSource<PlayerCredentials>();
                    task = _LinkCredentialsTaskCompletionSource.Task;
                    CompleteLinkTask(credentials, linkCode);
                }
            }

            return task;
        }

        private static async void CompleteLinkTask(PlayerCredentials credentials, UInt64 linkCode)
        {
            try
            {
                // Request a security token, with this device being linked to the specified player ID.
                var response = await GameClient.Instance.RequestSecurityTokenAsync(credentials.AccessToken, credentials.ProofKey, credentials.PlayerId, linkCode);
                // On success all local player state is discarded before the new identity is
                // stored: credentials, settings except DeviceId, statistics, saves, the feed, and
                // PlayFab's session and cached names.
                if (response.ErrorCode == ErrorCode.Success)
                {
                    // Preserve the Device ID.

                    var deviceId = Settings.Instance.DeviceId;

                    InvalidateCredentials();

                    Settings.Clear();

                    // Written back after Settings.Clear, which erases it; reading it first is what
                    // keeps the device identity across the link.
                    Settings.Instance.DeviceId = deviceId;

                    PlayerStatistics.Clear();

                    SaveManager.Instance.RemoveAll();

                    MasterFeed.Instance.Reset();

                    PlayFabClient.Instance.Logout();

                    credentials = new PlayerCredentials
                    {
                        AccessToken = response.AccessToken,
                        ProofKey = response.ProofKey,
                        PlayerId = response.UserId,
                        LinkCode = response.LinkCode
                    };

                    CacheCredentials(credentials);

                    // Runs after the new credentials are cached, so it works under the linked
                    // player; its outcome does not affect the result.
                    await SyncService.Instance.SyncAsync(true);
                }
            }
            catch
            {
            }
            finally
            {
                // Notify waiting tasks, and allow a later attempt if we couldn't generate credentials.
                lock (_SyncObject)
                {
                    var completionSource = _LinkCredentialsTaskCompletionSource;
                    _LinkCredentialsTaskCompletionSource = null;
                    completionSource.SetResult(credentials);
                }
            }
        }

        #endregion LinkAsync

        #region Credential cache management

        /// <summary>
        /// Returns true only when the token and proof key (both from the key chain), the player ID
        /// and a non-zero link code all exist; the out credentials are filled in every case with
        /// whatever was found. When the key chain lacks either value, the token and proof key come
        /// from Settings, but the method still returns false.
        /// </summary>
        private static bool TryGetCachedCredentials(out PlayerCredentials credentials)
        {
            byte[] accessToken;
            var hasAccessToken = CredentialsKeyChain.TryGetValue(AccessTokenKey, out accessToken);

            byte[] proofKey;
            var hasProofKey = CredentialsKeyChain.TryGetValue(ProofKeyKey, out proofKey);

            if (hasAccessToken && hasProofKey)
            {
                // Compare against the media-backed settings and resolve any differences.

                var settingsAccessToken = Settings.Instance.AccessToken;
                var settingsProofKey = Settings.Instance.ProofKey;

                // When the stores disagree, the key chain values are kept and Settings is reset,
                // which also loses its PlayerId and LinkCode. The method then returns false, so
                // the caller requests a fresh token.
                if (!ByteArrayComparer.Equals(accessToken, settingsAccessToken) || !ByteArrayComparer.Equals(proofKey, settingsProofKey))
                {
                    // We cannot use either credentials.

                    Settings.Instance.AccessToken = null;
                    Settings.Instance.ProofKey = null;
                    Settings.Instance.PlayerId = null;
                    Settings.Instance.LinkCode = 0;

                    // Cache the credentials in both stores for convenience.

                    Settings.Instance.AccessToken = accessToken;
                    Settings.Instance.ProofKey = proofKey;
                }
            }
            else
            {
                accessToken = Settings.Instance.AccessToken;
                proofKey = Settings.Instance.ProofKey;
            }

            var playerId = Settings.Instance.PlayerId;
            var hasPlayerId = !String.IsNullOrEmpty(playerId);
            var linkCode = Settings.Instance.LinkCode;
            var hasLinkCode = linkCode != 0;

            credentials = new PlayerCredentials
            {
                AccessToken = accessToken,
                ProofKey = proofKey,
                PlayerId = playerId,
                LinkCode = linkCode
            };

            return hasAccessToken && hasProofKey && hasPlayerId && hasLinkCode;
        }

        /// <summary>
        /// Clears both stores first and then writes only the values that are present, so fields
        /// that are null or 0 end up absent rather than keeping old values; a null argument simply
        /// wipes everything.
        /// </summary>
        private static void CacheCredentials(PlayerCredentials credentials)
        {
            lock (_SyncObject)
            {
                // Start with a clean slate.

                CredentialsKeyChain.RemoveValue(AccessTokenKey);
                CredentialsKeyChain.RemoveValue(ProofKeyKey);

                Settings.Instance.AccessToken = null;
                Settings.Instance.ProofKey = null;
                Settings.Instance.PlayerId = null;
                Settings.Instance.LinkCode = 0;

                if (credentials != null)
                {
                    if (credentials.AccessToken != null)
                    {
                        CredentialsKeyChain.SetValue(AccessTokenKey, credentials.AccessToken);
                        Settings.Instance.AccessToken = credentials.AccessToken;
                    }

                    if (credentials.ProofKey != null)
                    {
                        CredentialsKeyChain.SetValue(ProofKeyKey, credentials.ProofKey);
                        Settings.Instance.ProofKey = credentials.ProofKey;
                    }

                    if (!String.IsNullOrEmpty(credentials.PlayerId))
                    {
                        Settings.Instance.PlayerId = credentials.PlayerId;
                    }

                    if (credentials.LinkCode != 0)
                    {
                        Settings.Instance.LinkCode = credentials.LinkCode;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces only the access token, in both stores; a null token is ignored and the old one
        /// stays.
        /// </summary>
        internal static void RefreshAccessToken(byte[] accessToken)
        {
            if (accessToken != null)
            {
                lock (_SyncObject)
                {
                    // Cache the access token in both stores for convenience.

                    CredentialsKeyChain.SetValue(AccessTokenKey, accessToken);
                    Settings.Instance.AccessToken = accessToken;
                }
           }
        }

        /// <summary>
        /// Wipes both stores, so the next GetCurrentAsync finds nothing complete in the cache and
        /// requests new credentials.
        /// </summary>
        public static void InvalidateCredentials()
        {
            lock (_SyncObject)
            {
                CredentialsKeyChain.RemoveValue(AccessTokenKey);
                CredentialsKeyChain.RemoveValue(ProofKeyKey);

                Settings.Instance.AccessToken = null;
                Settings.Instance.ProofKey = null;
                Settings.Instance.PlayerId = null;
                Settings.Instance.LinkCode = 0;
            }
        }

        #endregion Credential cache management
    }
}
