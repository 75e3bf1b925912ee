// Stand-in for Android.Widget: the frame layout and the editable text view that typed text reaches through its input filters.
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    /// <summary>
    /// A view group that stacks its children.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height, GravityFlags gravity)
                : base(width, height)
            {
                Gravity = gravity;
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    /// <summary>
    /// A view that shows text; its text changes go through its input filters.
    /// </summary>
    public class TextView : View
    {
        private string _text = string.Empty;
        private IInputFilter[] _filters = System.Array.Empty<IInputFilter>();

        public TextView(Context context)
            : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set => Replace(0, _text.Length, value ?? string.Empty);
        }

        public ImeAction ImeOptions { get; set; }

        public InputTypes InputType { get; set; }

        public int MaxLines { get; private set; }

        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? throw new ArgumentNullException(nameof(filters));

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public virtual void OnEditorAction(ImeAction actionCode)
        {
        }

        protected virtual void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
        }

        /// <summary>
        /// Replaces the characters from <paramref name="start"/> to <paramref name="end"/> with
        /// <paramref name="text"/>, as each input filter lets it through.
        /// </summary>
        internal void Replace(int start, int end, string text)
        {
            ICharSequence source = new Java.Lang.String(text);
            foreach (var filter in _filters)
            {
                var filtered = filter.FilterFormatted(source, 0, source.Length(), new SpannableStringBuilder(new Java.Lang.String(_text)), start, end);
                if (filtered != null) source = filtered;
            }

            var inserted = source.ToString();
            _text = _text.Substring(0, start) + inserted + _text.Substring(end);
            Selection = start + inserted.Length;
            OnTextChanged(new Java.Lang.String(_text), start, end - start, inserted.Length);
        }

        internal int Selection { get; private protected set; }
    }

    /// <summary>
    /// A text view that the user edits.
    /// </summary>
    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length) throw new IndexOutOfRangeException();
            Selection = index;
        }
    }
}
