namespace NorreTo.PlatformServices
{
    using Android.App;
    using Android.Content;
    using Android.Provider;
    using System;
    using System.IO.IsolatedStorage;
    using System.Text;

    /// <summary>
    /// Provides mechanisms for uniquely identifying the device the application is running on.
    /// </summary>
    public static class DeviceIdentification
    {
        /// <summary>
        /// Retrieves a unique identifier based on the provided unique application name.
        /// </summary>
        /// <remarks>
        /// <para>https://developer.xamarin.com/recipes/android/other_ux/device_information/get_a_unique_device_id/.</para>
        /// </remarks>
        /// <param name="applicationName">The name of the application requesting its device identifier.</param>
        /// <returns>A unique <see cref="DeviceIdentifier"/> corresponding to the current device, or <c>null</c> if none is available.</returns>
        public static DeviceIdentifier GetDeviceIdentifierForApplication(string applicationName)
        {
            // 1. Device's unique system value.
            // Settings.Secure.AndroidId
            string androidId = Android.Provider.Settings.System.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
            // Without an Android id no identifier is produced, and callers get null.
            if (String.IsNullOrEmpty(androidId))
            {
                return null;
            }

            // The application name is prefixed so that different applications on the same device
            // get different identifiers.
            return DeviceIdentifier.FromSystemUniqueBytes(Encoding.UTF8.GetBytes(applicationName + androidId));
        }
    }
}
