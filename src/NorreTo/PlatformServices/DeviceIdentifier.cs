namespace NorreTo.PlatformServices
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// An identifier for the device, derived from a value unique to the system so the raw value is not disclosed.
    /// </summary>
    public sealed class DeviceIdentifier
    {
        private readonly byte[] _bytes;

        private DeviceIdentifier(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>
        /// Creates an identifier from the SHA-256 hash of the system's unique bytes.
        /// </summary>
        public static DeviceIdentifier FromSystemUniqueBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            return new DeviceIdentifier(SHA256.HashData(bytes));
        }

        /// <summary>
        /// Returns a copy of the identifier's bytes.
        /// </summary>
        public byte[] ToByteArray()
        {
            return (byte[])_bytes.Clone();
        }

        public override string ToString()
        {
            return Convert.ToHexString(_bytes);
        }
    }
}
