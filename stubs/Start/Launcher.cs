// Stand-in for the part of Android that launches an app: it creates the launcher activity, drives its lifecycle, and is the device's touch screen, back key and soft keyboard.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Start
{
    /// <summary>
    /// Launches the app of an assembly as Android would, on the thread of the main looper.
    /// </summary>
    public sealed class Launcher
    {
        private readonly Instrumentation _instrumentation = new Instrumentation();
        private bool _resumed;

        /// <summary>
        /// Gets the launcher activity once it is created.
        /// </summary>
        public Activity Activity { get; private set; }

        /// <summary>
        /// Gets the game that the activity created.
        /// </summary>
        public Game Game { get; private set; }

        /// <summary>
        /// Creates the activity marked <c>[Activity(MainLauncher = true)]</c> in the app's assembly
        /// and brings it to the front: created, started, resumed and focused. The game then runs
        /// when the main looper runs.
        /// </summary>
        public void Launch(Assembly app)
        {
            var activityType = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity = (Activity)Activator.CreateInstance(activityType);
            _instrumentation.CallActivityOnCreate(Activity, null);

            Game = FindGameView(Activity.Window.DecorView).Game;
            Game.Activated += (sender, e) => Resume();
            Game.Deactivated += (sender, e) => Pause();
            Game.Exiting += (sender, e) =>
            {
                Pause();
                Looper.MainLooper.Quit();
            };
            Game.Window.KeyDown += OnKeyDown;
            Game.Window.TextInput += OnTextInput;

            Resume();
        }

        /// <summary>
        /// Destroys the activity, which ends the process as the activity decides.
        /// </summary>
        public void Destroy()
        {
            _instrumentation.CallActivityOnDestroy(Activity);
        }

        private void Resume()
        {
            if (_resumed) return;
            _resumed = true;
            _instrumentation.CallActivityOnStart(Activity);
            _instrumentation.CallActivityOnResume(Activity);
            Activity.OnWindowFocusChanged(true);
        }

        private void Pause()
        {
            if (!_resumed) return;
            _resumed = false;
            Activity.OnWindowFocusChanged(false);
            _instrumentation.CallActivityOnPause(Activity);
            _instrumentation.CallActivityOnStop(Activity);
        }

        private static AndroidGameView FindGameView(View view)
        {
            if (view is AndroidGameView gameView) return gameView;
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    var found = FindGameView(group.GetChildAt(i));
                    if (found != null) return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Escape is the back key: the focused view sees it first; an open soft keyboard takes it
        /// to close; otherwise it goes to the activity.
        /// </summary>
        private void OnKeyDown(object sender, InputKeyEventArgs e)
        {
            if (e.Key != Keys.Escape) return;

            var focus = Activity.CurrentFocus;
            if (focus != null)
            {
                var inputMethod = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                var keyboardShown = inputMethod.IsAcceptingText;
                if (focus.OnKeyPreIme(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back)) || keyboardShown)
                {
                    inputMethod.HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
                    return;
                }
            }

            Activity.OnBackPressed();
        }

        /// <summary>
        /// The window's text input is the soft keyboard: it types into the focused text box, and
        /// Enter is the keyboard's action key.
        /// </summary>
        private void OnTextInput(object sender, TextInputEventArgs e)
        {
            if (Activity.CurrentFocus is not EditText editText) return;

            var at = editText.Selection;
            if (e.Key == Keys.Back)
            {
                if (at > 0) editText.Replace(at - 1, at, string.Empty);
            }
            else if (e.Key == Keys.Enter)
            {
                editText.OnEditorAction((ImeAction)((int)editText.ImeOptions & 0xff));
            }
            else if (!char.IsControl(e.Character))
            {
                editText.Replace(at, at, e.Character.ToString());
            }
        }
    }
}
