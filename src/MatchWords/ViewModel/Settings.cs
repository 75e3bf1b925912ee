/*
 * Holds the game's global settings in a lazily created singleton whose every change is written
 * straight to one binary file in per-user isolated storage. Instance builds the object by first
 * filling in defaults and then letting Read overwrite whichever keyed members the stored file
 * contains, so a missing file or a key absent from it leaves the default in place. Each property
 * setter compares the new value with the stored one and, only when they differ, calls
 * UpdateAndNotify, which rewrites the whole file through Write and WriteSettings and then raises
 * PropertyChanged. One lock object guards creation, reading, writing and Clear.
 */
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using NorreTo.PlatformServices;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;
using MatchWords.Model;

namespace MatchWords.ViewModel
{
    // Defines the global game settings; stores values in isolated storage.
    // Settings are saved to isolated storage whenever a value changes.
    internal sealed class Settings : INotifyPropertyChanged
    {
        /// <summary>
        /// Two-minute default set by InitializeDefaultSettings; a stored InterstitialPacingInterval
        /// entry replaces it when the file is read.
        /// </summary>
        internal static readonly TimeSpan InterstitialPacingIntervalDefaultValue = TimeSpan.FromMinutes(2);
        internal const int LastTutorialLevel = 5;
        internal const int FirstDailyChallengeLevel = 2;
        internal const int FirstAdLevelDefaultValue = 13;
        internal const int ExpertLevel = 20;
        internal const int ReplenishHintCount = 5;
        /// <summary>
        /// Same value as the first ad level default, 13.
        /// </summary>
        internal const int FirstRewardedAdLevel = FirstAdLevelDefaultValue;
        internal const int OnboardingOptionDefaultValue = 0;
        /// <summary>
        /// Evaluates to 3, two levels before the last tutorial level, 5.
        /// </summary>
        internal const int LatestOnboardingTriggerLevel = LastTutorialLevel - 2;
        internal const int FirstLeagueMonitorLevel = 20;

        /// <summary>
        /// Null until Instance first runs, and null again after Clear, which makes the next access
        /// rebuild from defaults and the file.
        /// </summary>
        private static Settings _LazySingleton;
        private static readonly object _syncObject = new object();

        /// <summary>
        /// These four flags and the static IsCaptureModeEnabled are plain fields that WriteSettings
        /// never stores, so their values last only for the life of the process.
        /// </summary>
        internal bool IsSyncEnabled = true;
        internal bool IsFeedEnabled = true;
        internal bool IsChangeLevelEnabled;
        internal bool HasFetchedRemoteConfig;
        int _firstAdLevel;
        Version _upgradeVersion;
        BitArraySetting _hintFlags;
        bool _isRemoveAdsPurchased;
        bool? _isRemoveAdsPurchasedOverride;
        internal static bool IsCaptureModeEnabled;
        bool _isSoundEnabled;
        string _playerId;
        ulong _linkCode;
        long _serverFeedTimestamp;
        long _localFeedTimestamp;
        int _lastLeaderboardPage;
        byte[] _accessToken;  // Session access token authorized by the server
        byte[] _proofKey;     // Proof key paired with the current access token
        byte[] _deviceId;
        int _nextRewardedAdLevel;
        TimeSpan _interstitialPacingInterval;
        int _onboardingOption;

        // These settings keys are saved to isolated storage, so once released they must never change.
        private static class SettingsKey
        {
            /// <summary>
            /// Obsolete keys stay reserved so their numbers are never reused; ReadSetting has no
            /// case for them, so such entries in an older file assign nothing.
            /// </summary>
            internal const int Obsolete_LevelNumber = 1;
            internal const int Obsolete_StarCount = 2;
            internal const int Obsolete_HintCount = 3;
            internal const int Obsolete_NextTrophyStarCount = 4;
            internal const int UpgradeVersion = 5;
            internal const int Obsolete_TrophyCount = 6;
            internal const int DailyRewardPeriod = 7;
            internal const int DailySessionCount = 8;
            internal const int HintFlags = 9;
            internal const int Obsolete_TotalScore = 10;
            internal const int Obsolete_PurchaseCount = 11;
            internal const int IsRemoveAdsPurchased = 12;
            internal const int IsSoundEnabled = 13;
            internal const int PlayerId = 14;
            internal const int Obsolete_DailyChallengeNumber = 15;
            internal const int ServerFeedTimestamp = 16;
            internal const int LastLeaderboardPage = 19;
            internal const int AccessToken = 20;
            internal const int ProofKey = 21;
            internal const int DeviceId = 22;
            internal const int LocalFeedTimestamp = 23;
            internal const int IsRemoveAdsPurchasedOverride = 24;
            internal const int LinkCode = 25;
            internal const int NextRewardedAdLevel = 26;
            internal const int FirstAdLevel = 27;
            internal const int InterstitialPacingInterval = 28; // Length of time
            internal const int OnboardingOption = 29;
        }

        private Settings()
        { }

        internal static Settings Instance
        {
            get
            {
                // Creation runs under the lock so two threads can't each build and read their own
                // copy; Read takes the same lock again on this thread, which the reentrant C# lock
                // allows.
                lock (_syncObject)
                {
                    Settings settings = _LazySingleton;
                    if (settings == null)
                    {
                        settings = new Settings();
                        settings.InitializeDefaultSettings();
                        settings.Read();
                        // Assigned only after Read returns, so if reading the file throws, the
                        // exception leaves this getter with the singleton still null and the next
                        // access tries again.
                        _LazySingleton = settings;
                    }
                    return settings;
                }
            }
        }

        internal int FirstAdLevel
        {
            get
            {
                return _firstAdLevel;
            }
            set
            {
                // Setters of this shape act only on a real change, because each change costs a
                // full rewrite of the settings file plus a PropertyChanged event.
                if (_firstAdLevel != value)
                {
                    _firstAdLevel = value;
                    UpdateAndNotify("FirstAdLevel");
                }
            }
        }

        internal Version UpgradeVersion
        {
            get
            {
                return _upgradeVersion;
            }
            set
            {
                // Version overloads != to compare component values, so assigning an equal but
                // distinct Version causes no write.
                if (_upgradeVersion != value)
                {
                    _upgradeVersion = value;
                    UpdateAndNotify("UpgradeVersion");
                }
            }
        }

        /// <summary>
        /// There is no setter; the flags object was built with a callback that calls
        /// UpdateAndNotify("HintFlags"), so changes it reports through that callback are saved like
        /// the other settings.
        /// </summary>
        internal BitArraySetting HintFlags { get { return _hintFlags; } }

        internal bool IsRemoveAdsPurchased
        {
            get
            {
                // When the override has a value it wins for reads; the setter below still changes
                // only the underlying purchased flag, so a write may leave what this getter
                // returns unchanged.
                if (_isRemoveAdsPurchasedOverride.HasValue)
                    return _isRemoveAdsPurchasedOverride.Value;
                return _isRemoveAdsPurchased;
            }
            set
            {
                if (_isRemoveAdsPurchased != value)
                {
                    _isRemoveAdsPurchased = value;
                    UpdateAndNotify("IsRemoveAdsPurchased");
                }
            }
        }

        // When null, the natural value is used. When it has a value, it overrides _isRemoveAdsPurchased.
        internal bool? IsRemoveAdsPurchasedOverride
        {
            get
            {
                return _isRemoveAdsPurchasedOverride;
            }
            set
            {
                // Nullable comparison: moving from null to true or false counts as a change, and
                // so does going back to null.
                if (_isRemoveAdsPurchasedOverride != value)
                {
                    _isRemoveAdsPurchasedOverride = value;
                    UpdateAndNotify("IsRemoveAdsPurchasedOverride");
                }
            }
        }

        internal bool IsSoundEnabled
        {
            get
            {
                return _isSoundEnabled;
            }
            set
            {
                if (_isSoundEnabled != value)
                {
                    _isSoundEnabled = value;
                    UpdateAndNotify("IsSoundEnabled");
                }
            }
        }

        internal string PlayerId
        {
            get
            {
                return _playerId;
            }
            set
            {
                // String != compares contents, so assigning an equal string causes no write.
                if (_playerId != value)
                {
                    _playerId = value;
                    UpdateAndNotify("PlayerId");
                }
            }
        }

        internal ulong LinkCode
        {
            get
            {
                return _linkCode;
            }
            set
            {
                if (_linkCode != value)
                {
                    _linkCode = value;
                    UpdateAndNotify("LinkCode");
                }
            }
        }

        internal long ServerFeedTimestamp
        {
            get
            {
                return _serverFeedTimestamp;
            }
            set
            {
                if (_serverFeedTimestamp != value)
                {
                    _serverFeedTimestamp = value;
                    UpdateAndNotify("ServerFeedTimestamp");
                }
            }
        }

        internal long LocalFeedTimestamp
        {
            get
            {
                return _localFeedTimestamp;
            }
            set
            {
                if (_localFeedTimestamp != value)
                {
                    _localFeedTimestamp = value;
                    UpdateAndNotify("LocalFeedTimestamp");
                }
            }
        }

        internal int LastLeaderboardPage
        {
            get
            {
                return _lastLeaderboardPage;
            }
            set
            {
                if (_lastLeaderboardPage != value)
                {
                    _lastLeaderboardPage = value;
                    UpdateAndNotify("LastLeaderboardPage");
                }
            }
        }

        internal byte[] AccessToken
        {
            get { return _accessToken; }
            set
            {
                // Arrays are compared with ByteArrayComparer.Equals instead of the == operator,
                // which on arrays would compare references only.
                if (!ByteArrayComparer.Equals(value, _accessToken))
                {
                    _accessToken = value;
                    UpdateAndNotify("AccessToken");
                }
            }
        }

        internal byte[] ProofKey
        {
            get { return _proofKey; }
            set
            {
                if (!ByteArrayComparer.Equals(value, _proofKey))
                {
                    _proofKey = value;
                    UpdateAndNotify("ProofKey");
                }
            }
        }

        internal byte[] DeviceId
        {
            get { return _deviceId; }
            set
            {
                if (!ByteArrayComparer.Equals(value, _deviceId))
                {
                    _deviceId = value;
                    UpdateAndNotify("DeviceId");
                }
            }
        }

        internal int NextRewardedAdLevel
        {
            get { return _nextRewardedAdLevel; }
            set
            {
                if (_nextRewardedAdLevel != value)
                {
                    _nextRewardedAdLevel = value;
                    UpdateAndNotify("NextRewardedAdLevel");
                }
            }
        }

        internal TimeSpan InterstitialPacingInterval
        {
            get { return _interstitialPacingInterval; }
            set
            {
                // TimeSpan compares by tick count, so an equal interval causes no write.
                if (_interstitialPacingInterval != value)
                {
                    _interstitialPacingInterval = value;
                    UpdateAndNotify("InterstitialPacingInterval");
                }
            }
        }

        internal int OnboardingOption
        {
            get { return _onboardingOption; }
            set
            {
                if (_onboardingOption != value)
                {
                    _onboardingOption = value;
                    UpdateAndNotify("OnboardingOption");
                }
            }
        }

        /// <summary>
        /// Runs before Read, so every value set here is the one that survives when the file is
        /// missing or lacks that key; fields not assigned here, such as _nextRewardedAdLevel, start
        /// at their type default of 0.
        /// </summary>
        private void InitializeDefaultSettings()
        {
            // Version() is 0.0, which WriteSettings stores as "0.0" and ReadSetting parses back to
            // an equal value.
            _upgradeVersion = new Version();
            // Created here rather than in a field initializer, which could not capture this; the
            // callback routes flag changes into the same write-and-notify path as the setters.
            _hintFlags = new BitArraySetting(() => UpdateAndNotify("HintFlags"));
            _isRemoveAdsPurchased = false;
            _isRemoveAdsPurchasedOverride = null;
            _isSoundEnabled = true;
            _playerId = null;
            _serverFeedTimestamp = 0;
            _localFeedTimestamp = 0;
            _lastLeaderboardPage = 0;
            _accessToken = null;
            _proofKey = null;
            _deviceId = null;

            _linkCode = 0;
            _firstAdLevel = FirstAdLevelDefaultValue;
            _interstitialPacingInterval = InterstitialPacingIntervalDefaultValue;
            _onboardingOption = OnboardingOptionDefaultValue;
        }

        private void WriteSettings(IObjectWriter writer)
        {
            // The version is stored as its string form and read back through the Version(string)
            // constructor, which throws on a malformed string.
            writer.WriteMember(SettingsKey.UpgradeVersion, _upgradeVersion.ToString());
            writer.WriteMember(SettingsKey.HintFlags, _hintFlags.ToBytes());
            writer.WriteMember(SettingsKey.IsRemoveAdsPurchased, _isRemoveAdsPurchased);
            // The override is written only when it has a value; a file without this key reads back
            // as null because defaults run before Read.
            if (_isRemoveAdsPurchasedOverride.HasValue)
                writer.WriteMember(SettingsKey.IsRemoveAdsPurchasedOverride, _isRemoveAdsPurchasedOverride.Value);
            writer.WriteMember(SettingsKey.IsSoundEnabled, _isSoundEnabled);
            writer.WriteMember(SettingsKey.PlayerId, _playerId);
            writer.WriteMember(SettingsKey.ServerFeedTimestamp, _serverFeedTimestamp);
            writer.WriteMember(SettingsKey.LocalFeedTimestamp, _localFeedTimestamp);
            writer.WriteMember(SettingsKey.LastLeaderboardPage, _lastLeaderboardPage);
            writer.WriteMember(SettingsKey.AccessToken, _accessToken);
            writer.WriteMember(SettingsKey.ProofKey, _proofKey);
            writer.WriteMember(SettingsKey.DeviceId, _deviceId);

            writer.WriteMember(SettingsKey.LinkCode, _linkCode);
            writer.WriteMember(SettingsKey.NextRewardedAdLevel, _nextRewardedAdLevel);
            writer.WriteMember(SettingsKey.FirstAdLevel, _firstAdLevel);
            writer.WriteMember(SettingsKey.InterstitialPacingInterval, _interstitialPacingInterval);
            writer.WriteMember(SettingsKey.OnboardingOption, _onboardingOption);
        }

        private void ReadSetting(int key, IObjectReader reader)
        {
            // Values are assigned straight to backing fields, bypassing the setters, so loading
            // neither rewrites the file nor raises PropertyChanged; a key with no case changes no
            // field.
            switch (key)
            {
                case SettingsKey.UpgradeVersion:
                    _upgradeVersion = new Version(reader.ReadValueAsString(64));
                    break;
                case SettingsKey.HintFlags:
                    // The existing flags object, with its callback, is loaded in place instead of
                    // being replaced, so later flag changes still persist.
                    _hintFlags.FromBytes(reader.ReadValueAsBytes(32));
                    break;
                case SettingsKey.IsRemoveAdsPurchased:
                    _isRemoveAdsPurchased = reader.ReadValueAsBoolean();
                    break;
                case SettingsKey.IsRemoveAdsPurchasedOverride:
                    // Reading this key gives the override a value; it stays null only when the key
                    // is absent.
                    _isRemoveAdsPurchasedOverride = reader.ReadValueAsBoolean();
                    break;
                case SettingsKey.IsSoundEnabled:
                    _isSoundEnabled = reader.ReadValueAsBoolean();
                    break;
                case SettingsKey.PlayerId:
                    _playerId = reader.ReadValueAsString(64);
                    break;
                case SettingsKey.ServerFeedTimestamp:
                    _serverFeedTimestamp = reader.ReadValueAsInt64();
                    break;
                case SettingsKey.LocalFeedTimestamp:
                    _localFeedTimestamp = reader.ReadValueAsInt64();
                    break;
                case SettingsKey.LastLeaderboardPage:
                    _lastLeaderboardPage = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.AccessToken:
                    _accessToken = reader.ReadValueAsBytes(16384);
                    break;
                case SettingsKey.ProofKey:
                    _proofKey = reader.ReadValueAsBytes(16384);
                    break;
                case SettingsKey.DeviceId:
                    _deviceId = reader.ReadValueAsBytes(16384);
                    break;
                case SettingsKey.LinkCode:
                    _linkCode = reader.ReadValueAsUInt64();
                    break;
                case SettingsKey.NextRewardedAdLevel:
                    _nextRewardedAdLevel = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.FirstAdLevel:
                    _firstAdLevel = reader.ReadValueAsInt32();
                    break;
                case SettingsKey.InterstitialPacingInterval:
                    _interstitialPacingInterval = reader.ReadValueAsTimeSpan();
                    break;
                case SettingsKey.OnboardingOption:
                    _onboardingOption = reader.ReadValueAsInt32();
                    break;
            }
        }

        private void Read()
        {
            lock (_syncObject)
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Without a file, the defaults from InitializeDefaultSettings stand.
                    if (file.FileExists(SettingsPath))
                    {
                        using (IsolatedStorageFileStream stream = file.OpenFile(SettingsPath, System.IO.FileMode.Open))
                        {
                            IObjectReader reader = new PortableBinaryObjectReader(stream);
                            // If ReadStartObject returns false, no member is applied and the
                            // defaults stand.
                            if (reader.ReadStartObject())
                            {
                                // Members are applied in file order until ReadNextMemberKey
                                // reports no more; ReadSetting consumes each key's value.
                                while (reader.ReadNextMemberKey())
                                    ReadSetting(reader.MemberKey, reader);
                                reader.ReadEndObject();
                            }
                        }
                    }
                }
            }
        }

        private void Write()
        {
            lock (_syncObject)
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create truncates the existing file, so each write stores every
                    // persisted setting from memory, not just the changed one.
                    using (IsolatedStorageFileStream stream = file.OpenFile(SettingsPath, System.IO.FileMode.Create))
                    {
                        IObjectWriter writer = new PortableBinaryObjectWriter(stream);
                        writer.WriteStartObject();
                        WriteSettings(writer);
                        writer.WriteEndObject();
                        // Flush pushes any bytes the writer still holds to the stream before the
                        // using blocks dispose it.
                        writer.Flush();
                    }
                }
            }
        }

        private const string SettingsPath = "settings.pbon";

        /// <summary>
        /// Deletes the stored file and drops the singleton, so the next Instance access rebuilds
        /// from defaults. It uses the same lock as Read and Write, so it can't interleave with a
        /// load or save in progress.
        /// </summary>
        public static void Clear()
        {
            lock (_syncObject)
            {
                using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (file.FileExists(SettingsPath))
                        file.DeleteFile(SettingsPath);
                }
                _LazySingleton = null;
            }
        }

        /// <summary>
        /// Raised with the property's name after each saved change; values loaded by ReadSetting do
        /// not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void UpdateAndNotify(string propertyName)
        {
            // The file is written before handlers run, so a handler already sees the saved state.
            Write();
            // Copying the delegate to a local keeps a handler removed on another thread between
            // the check and the call from making it null.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
