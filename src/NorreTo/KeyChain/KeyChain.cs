namespace NorreTo.KeyChain
{
    using System;
    using NorreTo.PlatformServices;

    /// <summary>
    /// Keeps secret byte values for one service, apart from the game's own settings file, in the
    /// device's local settings store.
    /// </summary>
    public sealed class KeyChain
    {
        private readonly ISettingsService _store = new LocalSettingsService();
        private readonly string _service;

        /// <param name="service">The name that keeps this key chain's values apart from others.</param>
        public KeyChain(string service)
        {
            if (String.IsNullOrWhiteSpace(service))
            {
                throw new ArgumentNullException(nameof(service));
            }

            _service = service;
        }

        public bool TryGetValue(string key, out byte[] value)
        {
            value = null;
            if (_store.TryGetValue(GetStoreKey(key), out string text))
            {
                value = Convert.FromBase64String(text);
                return true;
            }

            return false;
        }

        public void SetValue(string key, byte[] value)
        {
            _store.SetValue(GetStoreKey(key), value == null ? null : Convert.ToBase64String(value));
        }

        public void RemoveValue(string key)
        {
            _store.RemoveValue(GetStoreKey(key));
        }

        private string GetStoreKey(string key)
        {
            return "keychain:" + _service + ":" + key;
        }
    }
}
