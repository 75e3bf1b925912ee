// Stand-in for Android.Net.Uri: an address that an intent can open.
using System;

namespace Android.Net
{
    /// <summary>
    /// An immutable URI reference.
    /// </summary>
    public abstract class Uri : Java.Lang.Object
    {
        public static Uri Parse(string uriString)
        {
            return new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        }

        private sealed class StringUri : Uri
        {
            private readonly string _text;

            internal StringUri(string text)
            {
                _text = text;
            }

            public override string ToString() => _text;
        }
    }
}
