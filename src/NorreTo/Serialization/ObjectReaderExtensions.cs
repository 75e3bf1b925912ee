using System;

namespace NorreTo.Serialization
{
    /// <summary>
    /// Reads the values that <see cref="ObjectWriter"/> writes as 64-bit integers.
    /// </summary>
    public static class ObjectReaderExtensions
    {
        public static DateTime ReadValueAsDateTime(this IObjectReader reader)
        {
            return DateTime.FromBinary(reader.ReadValueAsInt64());
        }

        public static TimeSpan ReadValueAsTimeSpan(this IObjectReader reader)
        {
            return new TimeSpan(reader.ReadValueAsInt64());
        }
    }
}
