using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Provides detailed information about a <see cref="NorreTo.Game.Controls.TextBox.TextChanging" /> event.
    /// </summary>
    public class TextChangingEventArgs : EventArgs
    {
        /// <summary>
        /// The value of the text box before the edit.
        /// </summary>
        public readonly string BeforeText;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextChangingEventArgs"/> class.
        /// </summary>
        /// <param name="beforeText">The value of the text box before the edit.</param>
        /// <param name="afterText">The value of the text box after the edit.</param>
        public TextChangingEventArgs(string beforeText, string afterText)
        {
            // AfterText starts as the native value, so a handler that leaves it alone accepts the
            // edit.
            BeforeText = beforeText;
            AfterText = afterText;
        }

        /// <summary>
        /// Gets or sets the value of the text box after the edit.
        /// </summary>
        /// <remarks>
        /// If the <see cref="NorreTo.Game.Controls.TextBox.TextChanging" /> event handler modifies the text
        /// this property can be used to change the intended value after the edit.
        /// </remarks>
        public string AfterText { get; set; }
    }

    /// <summary>
    /// Provides detailed information about a <see cref="NorreTo.Game.Controls.TextBox.BeforeBeginEdit" /> event.
    /// </summary>
    public class BeforeBeginEditEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes an instance of the <see cref="BeforeBeginEditEventArgs"/> class.
        /// </summary>
        public BeforeBeginEditEventArgs()
        {
            // Default to allowing edits.
            this.CancelEdit = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to prevent the edit from beginning.
        /// </summary>
        public bool CancelEdit { get; set; }
    }

    /// <summary>
    /// A control that allows the user to edit text.
    /// </summary>
    public class TextBox : Control
    {
        /// <summary>
        /// The font used to draw the text.
        /// </summary>
        private FontAsset _font;

        /// <summary>
        /// The text that is currently displayed in the control.
        /// </summary>
        private string _text;

        /// <summary>
        /// Processed text information.
        /// </summary>
        private TextDrawInfo _drawInfo;

        /// <summary>
        /// <c>true</c> if the <see cref="TextBox"/> is ready to receive text input; otherwise,
        /// <c>false</c>.
        /// </summary>
        private bool _isEditing;

        /// <summary>
        /// <c>true</c> if the caret is visible; otherwise, <c>false</c>.
        /// </summary>
        private bool _isCaretVisible;

        /// <summary>
        /// The height of the caret, in pixels.
        /// </summary>
        private int _caretHeight;

        /// <summary>
        /// The time interval between caret visibility toggles.
        /// </summary>
        private readonly TimeSpan _caretBlinkRate;

        /// <summary>
        /// The time when the caret will next change its visibility.
        /// </summary>
        private TimeSpan _nextCaretBlinkTime;

        /// <summary>
        /// The current time within the game, used to count downtime.
        /// </summary>
        private TimeSpan _totalGameTime;

        /// <summary>
        /// The container that holds the native text box.
        /// </summary>
        private NativeTextBox _nativeTextBox;

        /// <summary>
        /// The manager for input methods.
        /// </summary>
        private InputMethodManager _nativeInputMethodManager;

        /// <summary>
        /// Occurs when <see cref="BeginEdit"/> is called.
        /// </summary>
        /// <remarks>
        /// This event allows the edit to be cancelled before it starts.
        /// </remarks>
        public event EventHandler<BeforeBeginEditEventArgs> BeforeBeginEdit;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBox"/> class.
        /// </summary>
        public TextBox()
        {
            this.HitTestVisible = true;
            this.TextOrigin = Origin.MiddleLeft;
            _text = string.Empty;
            // -1 means unlimited. The native input filter treats any negative value the same way.
            this.MaxLength = -1;
            // The caret toggles every 530 ms while editing.
            _caretBlinkRate = TimeSpan.FromMilliseconds(530.0);
        }

        /// <summary>
        /// Occurs when the text is changed by the user.
        /// </summary>
        public event EventHandler<TextChangingEventArgs> TextChanging;

        /// <summary>
        /// Gets or sets the image used for the control's background.
        /// </summary>
        public Scale9TextureAsset BackgroundImage { get; set; }

        /// <summary>
        /// Gets or sets the font used to draw the value of the text box.
        /// </summary>
        public FontAsset Font
        {
            get => _font;
            set
            {
                // Font must not be null: the measurements below call into it directly.
                if (value == _font) return;

                _font = value;
                // The draw info is bound to a font, so it is rebuilt and given the current text.
                // This also picks up text set before any font.
                _drawInfo = new TextDrawInfo(value) { Text = _text };
                var xHeight = value.MeasureString("X").Y;
                var ascenderHeight = value.MeasureString("y").Y - value.MeasureString("x").Y;
                // If "X" measures 20, "x" 20 and "y" 26, the caret is 20 + 2 × 6 = 32 px, rounded
                // up to whole pixels.
                _caretHeight = (int)MathF.Ceiling(xHeight + 2 * ascenderHeight);
            }
        }

        /// <summary>
        /// Gets or sets the text value of the text box.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                // Null is rejected. The empty string is the cleared state.
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (value == _text) return;

                _text = value;
                // Draw info exists only once a font is set. The Font setter copies the text over
                // at that point.
                if (_drawInfo != null) _drawInfo.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the origin of the text.
        /// </summary>
        public Origin TextOrigin { get; set; }

        /// <summary>
        /// Gets or sets a value identifying the type of text the user is editing.
        /// </summary>
        public TextInputType InputType { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of characters allowed.
        /// </summary>
        /// <remarks>
        /// Gets or sets a value that describes the maximum number of characters that are
        /// permitted in the text box. Use -1 for unlimited characters.
        /// </remarks>
        public int MaxLength { get; set; }

        /// <summary>
        /// Determines whether the specified Unicode code point is allowed.
        /// </summary>
        /// <param name="codePoint">The code point to check.</param>
        /// <returns><c>true</c> if the code point is allowed; otherwise, <c>false</c>.</returns>
        private bool IsValidCodePoint(int codePoint)
        {
            // Printable ASCII characters.
            return (codePoint >= 32 && codePoint < 127);
        }

        /// <summary>
        /// Handles text changed in the native text box.
        /// </summary>
        /// <param name="newText">The new text value.</param>
        private void TextChanged(string newText)
        {
            // Handlers see the old and new values and may replace AfterText. A null AfterText
            // throws from the Text setter.
            var e = new TextChangingEventArgs(_text, newText);
            this.TextChanging?.Invoke(this, e);
            this.Text = e.AfterText;

            // The caret is shown again after each edit so it does not blink off while typing.
            ResetCaret();
        }

        /// <summary>
        /// Gives focus to the text box, allowing keyboard input.
        /// </summary>
        public void BeginEdit()
        {
            // Give subscribers an opportunity to cancel the edit.
            var e = new BeforeBeginEditEventArgs();
            this.BeforeBeginEdit?.Invoke(this, e);
            // A cancelled edit leaves the native box hidden and _isEditing unchanged.
            if (e.CancelEdit) return;

            // If the native text box is shown, the edit session begins.
            if (PlatformBeginEdit())
            {
                _isEditing = true;
                ResetCaret();
            }
        }

        /// <summary>
        /// Releases focus from the text box, stopping keyboard input.
        /// </summary>
        /// <remarks>
        /// This method can be called programmatically to force edit mode to end. The text
        /// box may also end editing if the native UI text box is dismissed.
        /// </remarks>
        public void EndEdit()
        {
            // This is reached from several native callbacks as well as from game code. Once the
            // native box is hidden, further calls only clear _isEditing.
            PlatformEndEdit();
            _isEditing = false;
        }

        /// <summary>
        /// Ensures that the caret is visible and assigns a new blink time.
        /// </summary>
        private void ResetCaret()
        {
            _isCaretVisible = true;
            // Uses the time stored by the last Update, because native callbacks arrive without a
            // GameTime.
            _nextCaretBlinkTime = _totalGameTime + _caretBlinkRate;
        }

        /// <summary>
        /// Called when the control's state is updated.
        /// </summary>
        /// <param name="gameTime">The game timer for the frame.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Kept for ResetCaret, which runs outside Update.
            _totalGameTime = gameTime.TotalGameTime;
            
            if (_isEditing && gameTime.TotalGameTime >= _nextCaretBlinkTime)
            {
                _isCaretVisible = !_isCaretVisible;
                // The next toggle is measured from this frame's time, so each blink lasts at least
                // 530 ms.
                _nextCaretBlinkTime = gameTime.TotalGameTime + _caretBlinkRate;
            }
        }

        /// <summary>
        /// Called when the control's state is drawn.
        /// </summary>
        /// <param name="context">Provides drawing services.</param>
        /// <param name="gameTime">The game timer for the frame.</param>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            context.DrawTexture(this.BackgroundImage, this.RenderBounds, this.BackgroundColor);

            var baseRenderBounds = this.RenderBounds;
            // 10 px of padding on each side, so the width shrinks by 20.
            baseRenderBounds.X += 10;
            baseRenderBounds.Width -= 20;

            // Determining rendering scale and available size.
            var size = _drawInfo.Measure;
            var scale = this.Scale;
            var scaledWidth = size.X * scale.X;
            if (scaledWidth > baseRenderBounds.Width)
            {
                // Text too wide for the padded bounds shrinks by one factor on both axes, so it
                // keeps its proportions.
                scale *= baseRenderBounds.Width / (size.X * scale.X);
                scaledWidth = size.X * scale.X;
            }
            var scaledHeight = size.Y * scale.Y;

            // Drawing the text.
            var textLocation = new Vector2(
                baseRenderBounds.X + this.TextOrigin.X * (baseRenderBounds.Width - scaledWidth),
                baseRenderBounds.Y + this.TextOrigin.Y * (baseRenderBounds.Height - scaledHeight));
            context.DrawText(_drawInfo, textLocation, this.ForegroundColor, Origin.TopLeft, scale);

            if (_isEditing && _isCaretVisible)
            {
                var caretHeight = _caretHeight * scale.Y;
                // The caret sits at the right end of the text and is centred on the TextOrigin.Y
                // point of the text. It is floored to whole pixels to stay sharp.
                var caretStart = new Vector2(MathF.Floor(textLocation.X + scaledWidth), MathF.Floor(textLocation.Y + this.TextOrigin.Y * scaledHeight - caretHeight * 0.5f));
                // A vertical line 3 px thick, scaled with the text height.
                context.DrawLine(caretStart, Angle.QuarterCircle, caretHeight, this.ForegroundColor, 3.0f);
            }
        }

        /// <summary>
        /// Called a pointer event occurs.
        /// </summary>
        /// <param name="e">Event data.</param>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (e.State == PointerEventState.Began)
            {
                // While this control is the scene's modal control, a touch outside it ends editing
                // and a touch inside does nothing. Otherwise any touch starts editing.
                if (this.Scene.ModalControl == this)
                {
                    if (!this.HitTest(e)) this.EndEdit();
                }
                else
                {
                    this.BeginEdit();
                }
            }

            // Every pointer event is reported as handled.
            return true;
        }

        /// <summary>
        /// Initializes the textbox.
        /// </summary>
        public override void Load()
        {
            base.Load();

            _nativeInputMethodManager = (InputMethodManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService(Context.InputMethodService);
            _nativeTextBox = new NativeTextBox(this, Microsoft.Xna.Framework.Game.Activity);
            var layoutInfo = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // The margin and TranslationY move the native view 200 px upward. It only receives
            // keyboard input; Draw renders the visible text.
            layoutInfo.SetMargins(0, -200, 0, 0);
            _nativeTextBox.TranslationY = -200;
            // Gone until BeginEdit, so it does not take focus or show a keyboard before then.
            _nativeTextBox.Visibility = ViewStates.Gone;
            // Requires Platform.Initialize to have run first.
            Platform.RootLayout.AddView(_nativeTextBox, layoutInfo);
        }

        /// <summary>
        /// Releases resources associated with the textbox.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            // The view is removed before the field is cleared. Detaching calls EndEdit, which
            // still needs the native box to hide the keyboard.
            Platform.RootLayout.RemoveView(_nativeTextBox);
            // With the field null, PlatformBeginEdit and PlatformEndEdit do nothing until Load
            // runs again.
            _nativeTextBox = null;
        }

        /// <summary>
        /// Requests that the platform shows a native text box for text input.
        /// </summary>
        /// <returns><c>true</c> if the native interface was shown; otherwise, <c>false</c>.</returns>
        private bool PlatformBeginEdit()
        {
            var result = false;
            if (_nativeTextBox != null && _nativeTextBox.Visibility != ViewStates.Visible)
            {
                // The native copy now equals Text, so the resulting OnTextChanged raises no
                // TextChanging.
                _nativeTextBox.Text = _text;
                // Puts the native cursor at the end, which matches where Draw places the caret.
                _nativeTextBox.SetSelection(_text.Length);
                _nativeTextBox.SetInputType(this.InputType);
                _nativeTextBox.Visibility = ViewStates.Visible;
                _nativeTextBox.RequestFocus();
                _nativeInputMethodManager.ShowSoftInput(_nativeTextBox, ShowFlags.Implicit);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Requests that the platform hides any visible native text boxes.
        /// </summary>
        private void PlatformEndEdit()
        {
            // Only acts while the box is visible. The keyboard is hidden while the window token is
            // still valid.
            if (_nativeTextBox != null && _nativeTextBox.Visibility == ViewStates.Visible)
            {
                _nativeInputMethodManager.HideSoftInputFromWindow(_nativeTextBox.WindowToken, HideSoftInputFlags.None);
                _nativeTextBox.ClearFocus();
                _nativeTextBox.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// A native text box.
        /// </summary>
        internal sealed class NativeTextBox : EditText
        {
            /// <summary>
            /// The flag for android keyboards that prevents full-screen mode.
            /// </summary>
            private const ImeAction IME_FLAG_NO_EXTRACT_UI = (ImeAction)0x10000000;

            /// <summary>
            /// The <see cref="TextBox"/> instance to interact with.
            /// </summary>
            private readonly TextBox _textBox;

            public NativeTextBox(TextBox textBox, Context context)
                : base(context)
            {
                if (textBox == null) throw new ArgumentNullException(nameof(textBox));
                _textBox = textBox;
                // The filter is a separate Java object, so this view holds no reference to itself
                // in a field.
                this.SetFilters(new IInputFilter[] { new NativeInputFilter(this) });
                this.SetMaxLines(1);
                // Done shows a completion key whose action ends editing through OnEditorAction.
                this.ImeOptions = ImeAction.Done | IME_FLAG_NO_EXTRACT_UI;
            }

            /// <summary>
            /// Configures the keyboard type to require the specified data type.
            /// </summary>
            /// <param name="inputType">The type of data the keyboard will allow.</param>
            public void SetInputType(TextInputType inputType)
            {
                switch (inputType)
                {
                    case TextInputType.Number:
                        this.InputType = InputTypes.ClassNumber;
                        break;
                    case TextInputType.Email:
                        this.InputType = InputTypes.ClassText | InputTypes.TextVariationWebEmailAddress;
                        break;
                    default:
                        this.InputType = InputTypes.ClassText;
                        break;
                }

                // No-suggestions is added for every input type, including the default.
                this.InputType |= InputTypes.TextFlagNoSuggestions;
            }

            /// <summary>
            /// Called when the text box gains or loses focus.
            /// </summary>
            /// <param name="gainFocus"><c>true</c> if the text box gained focus; otherwise, <c>false</c>.</param>
            /// <param name="direction">The direction focus was moved in.</param>
            /// <param name="previouslyFocusedRect">The rectangle of the previously focused view.</param>
            protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
            {
                // Losing focus for any reason ends the edit.
                if (!gainFocus)
                {
                    _textBox?.EndEdit();
                }

                base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
            }


            /// <summary>
            /// Called when text is changed and displayed.
            /// </summary>
            /// <param name="text">The character sequence to display.</param>
            /// <param name="start">The first character affected.</param>
            /// <param name="lengthBefore">The number of characters replaced.</param>
            /// <param name="lengthAfter">The number of characters added.</param>
            protected override void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
            {
                // The comparison skips changes that only echo the managed text, such as the copy
                // made in PlatformBeginEdit.
                if (_textBox != null && _textBox.Text != this.Text)
                {
                    _textBox.TextChanged(this.Text);
                }

                base.OnTextChanged(text, start, lengthBefore, lengthAfter);
            }

            /// <summary>
            /// Called before the input method handles a key event.
            /// </summary>
            /// <param name="keyCode">The key that was pressed.</param>
            /// <param name="e">Detailed information about the key event.</param>
            public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
            {
                // Checks only the key code, so both the press and the release of Back call
                // EndEdit. The event still goes on to the base class.
                if (e.KeyCode == Keycode.Back)
                {
                    _textBox?.EndEdit();
                }

                return base.OnKeyPreIme(keyCode, e);
            }

            /// <summary>
            /// Called when the user requests to complete text input.
            /// </summary>
            /// <param name="actionCode">The action initiated.</param>
            public override void OnEditorAction(ImeAction actionCode)
            {
                _textBox?.EndEdit();
                base.OnEditorAction(actionCode);
            }

            /// <summary>
            /// Called when the text box is removed from the window.
            /// </summary>
            protected override void OnDetachedFromWindow()
            {
                base.OnDetachedFromWindow();
                _textBox?.EndEdit();
            }
            
            /// <summary>
            /// Encapsulates filtering code an a class so the text box does not actually store
            /// a reference to itself in a field, which would cause a memory leak.
            /// </summary>
            private sealed class NativeInputFilter : Java.Lang.Object, IInputFilter
            {
                /// <summary>
                /// A predefined empty character sequence.
                /// </summary>
                private static readonly Java.Lang.String EmptyString = new Java.Lang.String(string.Empty);

                /// <summary>
                /// The parent native text box.
                /// </summary>
                private NativeTextBox _nativeTextBox;

                /// <summary>
                /// Initializes a new instance of the <see cref="NativeInputFilter"/> class.
                /// </summary>
                /// <param name="parent">The parent native text box.</param>
                internal NativeInputFilter(NativeTextBox parent)
                {
                    _nativeTextBox = parent;
                }

                /// <summary>
                /// Filters characters.
                /// </summary>
                /// <param name="source">The character sequence to filter from.</param>
                /// <param name="start">The beginning of text to examine in the source.</param>
                /// <param name="end">The end of the text to examine in the source.</param>
                /// <param name="dest">The existing text span.</param>
                /// <param name="dstart">The start of the replacement region.</param>
                /// <param name="dend">The end of the replacement range.</param>
                /// <returns>The character sequence to keep, or <c>null</c> to keep the string unmodified.</returns>
                /// <remarks>
                /// Use this method to apply filters or limits to input text.
                /// </remarks>
                public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, Android.Text.ISpanned dest, int dstart, int dend)
                {
                    // Returning null tells Android to keep the source unchanged.
                    if (_nativeTextBox == null) return null;

                    // Strip out disallowed characters.
                    Java.Lang.ICharSequence keepOriginal = null;
                    var keepEnd = end;
                    // Only 32 to 126 pass. Each UTF-16 unit is tested separately, so both halves
                    // of a surrogate pair are removed.
                    Predicate<int> codePointAllowed = _nativeTextBox._textBox.IsValidCodePoint;
                    if (source is Android.Text.SpannableStringBuilder spanBuilder)
                    {
                        // Walking backwards means a deletion never shifts an index not yet
                        // visited. keepEnd tracks the end of what survives.
                        for (var i = (end - 1); i >= start; --i)
                        {
                            if (!codePointAllowed((int)source.CharAt(i)))
                            {
                                // A spannable source is edited in place and returned as the
                                // result.
                                if (keepOriginal == null) keepOriginal = spanBuilder;
                                spanBuilder.Delete(i, i + 1);
                                --keepEnd;
                            }
                        }
                    }
                    else
                    {
                        Android.Text.SpannableStringBuilder builder = null;
                        for (var i = (end - 1); i >= start; --i)
                        {
                            if (!codePointAllowed((int)source.CharAt(i)))
                            {
                                // Other sources are copied lazily, only when the first rejected
                                // character appears.
                                if (keepOriginal == null) keepOriginal = builder = new Android.Text.SpannableStringBuilder(source);
                                builder.Delete(i, i + 1);
                                --keepEnd;
                            }
                        }
                    }

                    // Strip out extra characters past the configured limit.
                    var maxLength = _nativeTextBox._textBox.MaxLength;
                    // Final length = existing length − replaced span + kept input. Dest 8,
                    // replacing 2, keeping 5 gives 11. With MaxLength 10, keepEnd drops by 1.
                    var resultLength = dest.Length() - (dend - dstart) + (keepEnd - start);
                    if (maxLength >= 0 && resultLength > maxLength)
                    {
                        var lengthBehind = resultLength - maxLength;
                        keepEnd -= lengthBehind;
                        if (keepEnd > start)
                        {
                            if (keepOriginal == null)
                            {
                                keepOriginal = source.SubSequenceFormatted(start, keepEnd);
                            }
                            else
                            {
                                keepOriginal = keepOriginal.SubSequenceFormatted(start, keepEnd);
                            }
                        }
                        else
                        {
                            // When none of the new input fits, the whole insertion is dropped.
                            keepOriginal = EmptyString;
                        }
                    }

                    // Null here means every character was accepted and the length fits.
                    return keepOriginal;
                }
            }            
        }
    }
}
