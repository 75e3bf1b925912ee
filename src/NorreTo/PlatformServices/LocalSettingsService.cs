namespace NorreTo.PlatformServices
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO.IsolatedStorage;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Provides operations for managing locally stored configuration settings. This mechanism is useful for storing user settings that should be unique
    /// for each device the user uses.
    /// </summary>
    public sealed class LocalSettingsService : ISettingsService
    {
        /// <summary>
        /// An object that synchronizes access to state variables in this type.
        /// </summary>
        private static readonly object _syncObject = new object();

        /// <summary>
        /// The configuration settings in this instance.
        /// </summary>
        private static Dictionary<string, string> _settings;

        /// <summary>
        /// A value that indicates whether initialization of this instance has been done.
        /// </summary>
        private static bool _initialized = false;

        public LocalSettingsService()
        {
        }

        /// <summary>
        /// Attempts to retrieve a setting with the specified key name from this instance.
        /// </summary>
        /// <param name="key">The key of the setting to read.</param>
        /// <param name="value">Upon return, read result will be stored here.</param>
        /// <returns><c>true</c> if a setting with the specified key was read; otherwise, <c>false</c>.</returns>
        public bool TryGetValue(string key, out string value)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            // This unlocked check is only a fast path, since Initialize checks again under the
            // lock, so loading happens only once.
            if (!_initialized)
            {
                Initialize();
            }

            bool result;
            lock (_syncObject)
            {
                result = _settings.TryGetValue(key, out value);
            }

            return result;
        }

        /// <summary>
        /// Sets a value stored in this instance.
        /// </summary>
        /// <param name="key">The key of the value to set.</param>
        /// <param name="value">The value to set in this instance. <c>null</c> removes the key from the structure.</param>
        public void SetValue(string key, string value)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            if (!_initialized)
            {
                Initialize();
            }

            lock (_syncObject)
            {
                if (value == null)
                {
                    _settings.Remove(key);
                }
                else
                {
                    // Every change rewrites the whole file while the lock is held, so writes never
                    // interleave.
                    _settings[key] = value;
                }

                WriteSettings();
            }
        }

        /// <summary>
        /// Removes the specified key from the configuration settings list.
        /// </summary>
        /// <param name="key">The key of the setting to remove.</param>
        public void RemoveValue(string key)
        {
            if (String.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            if (!_initialized)
            {
                Initialize();
            }

            lock (_syncObject)
            {
                _settings.Remove(key);

                WriteSettings();
            }
        }

        /// <summary>
        /// Attempts to retrieve a setting with the specified key name from this instance.
        /// </summary>
        /// <param name="key">The key of the setting to read.</param>
        /// <param name="value">Upon return, read result will be stored here.</param>
        /// <returns><c>true</c> if a setting with the specified key was read; otherwise, <c>false</c>.</returns>
        public bool TryGetValue(string key, out bool value)
        {
            string sValue;
            var result = this.TryGetValue(key, out sValue);
            if (result)
            {
                // Only "1" reads as true. Any other stored string reads as false but still returns
                // true.
                value = sValue == "1";
                return result;
            }

            value = false;
            return result;
        }

        /// <summary>
        /// Sets a value stored in this instance.
        /// </summary>
        /// <param name="key">The key of the value to set.</param>
        /// <param name="value">The value to set</param>
        public void SetValue(string key, bool value)
        {
            if (value)
            {
                this.SetValue(key, "1");
            }
            else
            {
                this.SetValue(key, "0");
            }
        }

        /// <summary>
        /// Attempts to retrieve a setting with the specified key name from this instance.
        /// </summary>
        /// <param name="key">The key of the setting to read.</param>
        /// <param name="value">Upon return, read result will be stored here.</param>
        /// <returns><c>true</c> if a setting with the specified key was read; otherwise, <c>false</c>.</returns>
        public bool TryGetValue(string key, out int value)
        {
            value = 0;

            string sValue;
            var result = this.TryGetValue(key, out sValue);
            if (result)
            {
                // A value that does not parse returns false and leaves value set to 0.
                result = Int32.TryParse(sValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            }

            return result;
        }

        /// <summary>
        /// Sets a value stored in this instance.
        /// </summary>
        /// <param name="key">The key of the value to set.</param>
        /// <param name="value">The value to set</param>
        public void SetValue(string key, int value)
        {
            this.SetValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Clears all settings in this instance and deletes them from the storage media.
        /// </summary>
        public void ClearAllValues()
        {
            lock (_syncObject)
            {
                // The null check allows clearing before Initialize has run. The dictionary stays
                // initialized, but empty.
                _settings?.Clear();

                using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isolatedStorage.FileExists("settings"))
                    {
                        isolatedStorage.DeleteFile("settings");
                    }
                }
            }
        }

        /// <summary>
        /// Initializes all internal state of this type.
        /// </summary>
        private static void Initialize()
        {
            lock (_syncObject)
            {
                if (!_initialized)
                {
                    ReadSettings();
                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Reads settings from the storage medium and populates the settings dictionary.
        /// </summary>
        private static void ReadSettings()
        {
            var settings = new Dictionary<string, string>();

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists("settings"))
                {
                    using (var stream = store.OpenFile("settings", FileMode.Open))
                    {
                        using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                        {
                            while (!reader.EndOfStream)
                            {
                                var line = reader.ReadLine();
                                if (!string.IsNullOrWhiteSpace(line))
                                {
                                    // Each line is a key and a value separated by a tab. Lines
                                    // without exactly one tab are skipped, so a key or value
                                    // containing a tab is lost on reload.
                                    var keyValues = line.Split('\t');
                                    if (keyValues != null && keyValues.Length == 2)
                                    {
                                        // For a repeated key, the later line wins.
                                        settings[keyValues[0]] = keyValues[1];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            _settings = settings;
        }

        /// <summary>
        /// Writes the settings dictionary to the storage medium.
        /// </summary>
        private static void WriteSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates the file, so the full dictionary is written each time.
                using (var stream = store.OpenFile("settings", FileMode.Create))
                {
                    using (var writer = new System.IO.StreamWriter(stream, UTF8Encoding.UTF8))
                    {
                        foreach (var pair in _settings)
                        {
                            if (pair.Value != null)
                            {
                                // A newline would split the entry across lines on reload. The
                                // throw happens after earlier lines have been written and the file
                                // truncated, so the file ends up holding only part of the
                                // settings.
                                if (pair.Value.Contains("\n"))
                                {
                                    throw new InvalidOperationException("Setting value contains a terminating character.");
                                }

                                writer.WriteLine(pair.Key + "\t" + pair.Value);
                            }
                        }
                    }
                }
            }
        }
    }
}
