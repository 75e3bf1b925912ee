// Stand-in for Android.Views: the activity's window, views and view groups with focus, insets, keys and the display.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    public enum LayoutInDisplayCutoutMode
    {
        Default = 0,
        ShortEdges = 1,
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 0x1,
        Top = 0x30,
        Bottom = 0x50,
    }

    public enum FocusSearchDirection
    {
        Forward = 2,
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    /// <summary>
    /// A key press or release.
    /// </summary>
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    /// <summary>
    /// The area of the screen that is hidden by a cutout; a desktop window has none.
    /// </summary>
    public class DisplayCutout : Java.Lang.Object
    {
        public int SafeInsetLeft { get; }

        public int SafeInsetTop { get; }

        public int SafeInsetRight { get; }

        public int SafeInsetBottom { get; }
    }

    /// <summary>
    /// The parts of the window that system bars or cutouts cover.
    /// </summary>
    public class WindowInsets : Java.Lang.Object
    {
        public DisplayCutout DisplayCutout { get; }
    }

    /// <summary>
    /// The display the window is on.
    /// </summary>
    public class Display : Java.Lang.Object
    {
        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            var metrics = new DisplayMetrics();
            outMetrics.WidthPixels = metrics.WidthPixels;
            outMetrics.HeightPixels = metrics.HeightPixels;
            outMetrics.Density = metrics.Density;
            outMetrics.Xdpi = metrics.Xdpi;
            outMetrics.Ydpi = metrics.Ydpi;
        }
    }

    public interface IWindowManager : Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>
    /// The layout attributes of a window.
    /// </summary>
    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    /// <summary>
    /// The top-level window of an activity: its decor view holds the content view, and it knows
    /// which view has the focus.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        private readonly Widget.FrameLayout _decorView;

        internal Window(Context context)
        {
            _decorView = new Widget.FrameLayout(context);
            _decorView.Attach(this);
        }

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        public View DecorView => _decorView;

        public View CurrentFocus { get; private set; }

        internal IWindowManager WindowManager { get; } = new DefaultWindowManager();

        internal IBinder Token { get; } = new Binder();

        internal WindowInsets Insets { get; } = new WindowInsets();

        internal void SetContentView(View view)
        {
            _decorView.RemoveAllViews();
            _decorView.AddView(view);
        }

        internal void SetFocus(View view)
        {
            var previous = CurrentFocus;
            if (previous == view) return;
            CurrentFocus = view;
            previous?.OnFocusChanged(false, FocusSearchDirection.Forward, null);
            view?.OnFocusChanged(true, FocusSearchDirection.Forward, null);
        }

        private sealed class DefaultWindowManager : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    /// <summary>
    /// An element of the user interface.
    /// </summary>
    public class View : Java.Lang.Object
    {
        private ViewStates _visibility;
        private IOnApplyWindowInsetsListener _insetsListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public ViewGroup Parent { get; internal set; }

        public Drawable Background { get; set; }

        public float TranslationY { get; set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public WindowInsets RootWindowInsets => AttachedWindow?.Insets;

        public IBinder WindowToken => AttachedWindow?.Token;

        public bool IsFocused => AttachedWindow != null && AttachedWindow.CurrentFocus == this;

        internal Window AttachedWindow { get; private set; }

        public ViewStates Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                if (value != ViewStates.Visible) ClearFocus();
            }
        }

        /// <summary>
        /// Empty in this stub, so Background stays as it was; Android sets a color drawable as the
        /// background.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
        }

        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener)
        {
            _insetsListener = listener;
            // The listener is called at once here when the view is attached; Android calls it only
            // when insets are next dispatched.
            if (AttachedWindow != null) listener?.OnApplyWindowInsets(this, AttachedWindow.Insets);
        }

        /// <summary>
        /// The listener is dropped in this stub and never called; Android keeps it and calls it
        /// when the system UI visibility changes.
        /// </summary>
        public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener listener)
        {
        }

        public bool RequestFocus()
        {
            // Unlike Android, focusability is not checked: any visible, attached view takes the
            // focus.
            if (AttachedWindow == null || Visibility != ViewStates.Visible) return false;
            AttachedWindow.SetFocus(this);
            return true;
        }

        public void ClearFocus()
        {
            if (IsFocused) AttachedWindow.SetFocus(null);
        }

        /// <summary>
        /// Empty here, as the stub has no layout pass; Android schedules one.
        /// </summary>
        public void RequestLayout()
        {
        }

        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

        protected internal virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal virtual void Attach(Window window)
        {
            AttachedWindow = window;
            _insetsListener?.OnApplyWindowInsets(this, window.Insets);
        }

        internal virtual void Detach()
        {
            ClearFocus();
            OnDetachedFromWindow();
            AttachedWindow = null;
        }

        public interface IOnApplyWindowInsetsListener : Runtime.IJavaObject
        {
            WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
        }

        public interface IOnSystemUiVisibilityChangeListener : Runtime.IJavaObject
        {
            void OnSystemUiVisibilityChange(StatusBarVisibility visibility);
        }
    }

    /// <summary>
    /// A view that holds other views.
    /// </summary>
    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public int ChildCount => _children.Count;

        /// <summary>
        /// An index out of range throws here; Android's getChildAt returns null for it.
        /// </summary>
        public View GetChildAt(int index) => _children[index];

        /// <summary>
        /// A child without layout parameters is added with null here; Android gives it the group's
        /// default parameters.
        /// </summary>
        public void AddView(View child) => AddView(child, -1, child.LayoutParameters);

        public void AddView(View child, LayoutParams layoutParams) => AddView(child, -1, layoutParams);

        public void AddView(View child, int index, LayoutParams layoutParams)
        {
            // Android throws IllegalStateException with this message; this stub throws
            // InvalidOperationException.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = layoutParams;
            child.Parent = this;
            _children.Insert(index < 0 ? _children.Count : index, child);
            if (AttachedWindow != null) child.Attach(AttachedWindow);
        }

        public void RemoveView(View view)
        {
            if (!_children.Remove(view)) return;
            if (view.AttachedWindow != null) view.Detach();
            view.Parent = null;
        }

        public void RemoveAllViews()
        {
            while (_children.Count > 0) RemoveView(_children[_children.Count - 1]);
        }

        internal override void Attach(Window window)
        {
            base.Attach(window);
            foreach (var child in _children.ToArray()) child.Attach(window);
        }

        internal override void Detach()
        {
            foreach (var child in _children.ToArray()) child.Detach();
            base.Detach();
        }

        /// <summary>
        /// How a child wants to be laid out in its parent.
        /// </summary>
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        /// <summary>
        /// Layout parameters with margins.
        /// </summary>
        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height)
                : base(width, height)
            {
            }

            public int LeftMargin, TopMargin, RightMargin, BottomMargin;

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeAction
    {
        Done = 6,
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    /// <summary>
    /// The soft keyboard. Here the window's text input is the keyboard, and it types into the
    /// focused text view whether or not it is shown; this only records whether it is.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsAcceptingText { get; private set; }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            if (!view.IsFocused) return false;
            IsAcceptingText = true;
            return true;
        }

        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = IsAcceptingText;
            IsAcceptingText = false;
            return windowToken != null && wasShown;
        }
    }
}
