// Stand-in for Android.Text: input filters, spanned text and the input types of a text view.
using System;
using System.Text;
using Java.Lang;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationWebEmailAddress = 0xd0,
        TextFlagNoSuggestions = 0x80000,
    }

    /// <summary>
    /// Text that may carry markup spans.
    /// </summary>
    public interface ISpanned : ICharSequence
    {
    }

    /// <summary>
    /// Filters what is about to replace a range of an editable text.
    /// </summary>
    public interface IInputFilter : Runtime.IJavaObject
    {
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    /// <summary>
    /// Text whose content can be changed.
    /// </summary>
    public class SpannableStringBuilder : Java.Lang.Object, ISpanned
    {
        private readonly StringBuilder _text;

        public SpannableStringBuilder(ICharSequence text)
        {
            _text = new StringBuilder(text.ToString());
        }

        public char CharAt(int index) => _text[index];

        public int Length() => _text.Length;

        public ICharSequence SubSequenceFormatted(int start, int end) => new SpannableStringBuilder(new Java.Lang.String(_text.ToString(start, end - start)));

        public SpannableStringBuilder Delete(int start, int end)
        {
            _text.Remove(start, end - start);
            return this;
        }

        public override string ToString() => _text.ToString();
    }
}
