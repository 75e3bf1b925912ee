namespace NorreTo.PlatformServices
{
    /// <summary>
    /// Stores named string, bool and int settings on the device.
    /// </summary>
    public interface ISettingsService
    {
        bool TryGetValue(string key, out string value);

        void SetValue(string key, string value);

        bool TryGetValue(string key, out bool value);

        void SetValue(string key, bool value);

        bool TryGetValue(string key, out int value);

        void SetValue(string key, int value);

        void RemoveValue(string key);

        void ClearAllValues();
    }
}
