// Stand-in for the Java.Lang types of the Xamarin.Android binding: the base of every Java peer, boxed numbers and character sequences.
using System;

namespace Java.Lang
{
    /// <summary>
    /// Base class of objects that Android code holds; here it holds nothing but the managed object.
    /// </summary>
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        public static implicit operator Object(long value) => new Long(value);
    }

    /// <summary>
    /// A boxed Java long.
    /// </summary>
    public sealed class Long : Object
    {
        private readonly long _value;

        public Long(long value)
        {
            _value = value;
        }

        public override string ToString() => _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A readable sequence of characters.
    /// </summary>
    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        char CharAt(int index);

        int Length();

        ICharSequence SubSequenceFormatted(int start, int end);

        string ToString();
    }

    /// <summary>
    /// An immutable Java string.
    /// </summary>
    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public char CharAt(int index) => _value[index];

        public int Length() => _value.Length;

        public ICharSequence SubSequenceFormatted(int start, int end) => new String(_value.Substring(start, end - start));

        public override string ToString() => _value;
    }
}
