// Stand-in for Android.Provider.Settings: the system settings that the device holds, here the device's Android id.
using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace Android.Provider
{
    /// <summary>
    /// Global device settings.
    /// </summary>
    public sealed class Settings
    {
        public class Secure
        {
            public const string AndroidId = "android_id";
        }

        public class System
        {
            /// <summary>
            /// Reads a setting. The Android id is 64 bits in hex, fixed for this machine and user.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != Secure.AndroidId) return null;

                var machineId = global::System.IO.File.Exists("/etc/machine-id") ? global::System.IO.File.ReadAllText("/etc/machine-id").Trim() : global::System.Environment.MachineName;
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(machineId + "/" + global::System.Environment.UserName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }
}
