/*
 * Collects an analytics event name and its parameters into an Android Bundle for
 * FirebaseAnalyticsProvider to send. Each SetParameter overload writes one typed entry and returns
 * the same event, so parameters are added by chaining. Setting the same name twice leaves the
 * later value in the Bundle.
 */
using System;
using Android.OS;

namespace MatchWords.Analytics
{
    public sealed class FirebaseAnalyticsEvent
    {
        public FirebaseAnalyticsEvent(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Name = name;
            Bundle = new Bundle();
        }

        internal string Name { get; }

        internal Bundle Bundle { get; }

        /// <summary>
        /// Both name and value must be non-null here; the numeric overloads check only the name.
        /// </summary>
        public FirebaseAnalyticsEvent SetParameter(string name, string value)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            if (value == null)
                throw new ArgumentNullException("value");

            Bundle.PutString(name, value);

            return this;
        }

        /// <summary>
        /// int arguments resolve to this overload rather than the double one, so they are stored as
        /// longs.
        /// </summary>
        public FirebaseAnalyticsEvent SetParameter(string name, long value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Bundle.PutLong(name, value);

            return this;
        }

        public FirebaseAnalyticsEvent SetParameter(string name, double value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Bundle.PutDouble(name, value);

            return this;
        }
    }
}
