using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace NorreTo.Game
{
	/// <summary>
	/// The base of a game made of scenes: it lays the scenes out on a virtual canvas stretched to
	/// the window, turns touches and the mouse into pointer events for the current scene, and
	/// updates and draws the scenes of the navigation stack.
	/// </summary>
	public abstract class GameBase : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// The identifier of the mouse pointer, apart from the touch identifiers.
		/// </summary>
		private const int MousePointerId = -1;

		/// <summary>
		/// Initializes a new instance of <see cref="GameBase"/>.
		/// </summary>
		protected GameBase()
		{
			_graphics = new GraphicsDeviceManager(this);
			_gameThreadContext = new GameThreadSynchronizationContext();
			Navigation = new NavigationService();
			TouchPoints = new TouchPoints();
			Assets = new AssetManager(this);
			// MonoGame for Android registers the view the game draws in; the Android stand-in's view plays it here.
			Services.AddService(typeof(Android.Views.View), new AndroidGameView(this));
			LetterboxColor = Color.Black;
			IsMouseVisible = true;
		}

		/// <summary>
		/// Gets the navigation service that holds the stack of scenes.
		/// </summary>
		public NavigationService Navigation { get; }

		/// <summary>
		/// Gets the assets of the game.
		/// </summary>
		public AssetManager Assets { get; }

		/// <summary>
		/// Gets the markers shown where the screen is touched.
		/// </summary>
		public TouchPoints TouchPoints { get; }

		/// <summary>
		/// Gets or sets the size of the canvas that scenes are laid out on.
		/// </summary>
		public Size VirtualSize { get; set; }

		/// <summary>
		/// Gets or sets how the canvas is stretched to the window.
		/// </summary>
		public Stretch SceneStretch { get; set; }

		/// <summary>
		/// Gets or sets the colour of the window around the scenes.
		/// </summary>
		public Color LetterboxColor { get; set; }

		/// <summary>
		/// Gets or sets the space, in pixels, that the canvas keeps from the edges of the window,
		/// such as for a display cutout or a banner.
		/// </summary>
		public Thickness Margin { get; set; }

		/// <summary>
		/// Gets or sets the size, in pixels, of the corners of the window that the game keeps clear.
		/// </summary>
		public Size CornerInsetsSize { get; set; }

		/// <summary>
		/// Gets a value indicating whether the game fills the screen.
		/// </summary>
		protected virtual bool IsFullScreen
		{
			get { return false; }
		}

		/// <summary>
		/// Starts the game loop and returns at once, as the game does on Android, where the
		/// activity that calls it goes on with its own start.
		/// </summary>
		/// <remarks>
		/// MonoGame for desktops runs the loop inside <c>Run</c> until the game ends. So the loop is
		/// posted to the caller's looper (its synchronization context), which runs it once the
		/// caller returns to it, as the game view does on Android; with no looper it runs on a
		/// thread of its own.
		/// </remarks>
		public new void Run()
		{
			var looper = SynchronizationContext.Current;
			if (looper != null)
			{
				looper.Post(_ => base.Run(), null);
			}
			else
			{
				new Thread(() => base.Run()) { Name = "Game loop" }.Start();
			}
		}

		/// <summary>
		/// Returns a task that completes on the thread of the game loop, at its next update.
		/// </summary>
		public Task ContinueOnGameThreadAsync()
		{
			var completion = new TaskCompletionSource<bool>();
			_gameThreadContext.Post(_ => completion.SetResult(true), null);
			return completion.Task;
		}

		/// <summary>
		/// Handles the back key: goes back to the previous scene, or leaves the game from the first.
		/// </summary>
		public void HandleBackPressed()
		{
			_gameThreadContext.Post(_ =>
			{
				if (Navigation.CanNavigateBack)
				{
					Navigation.NavigateBack();
				}
				else
				{
					Exit();
				}
			}, null);
		}

		/// <summary>
		/// Called before the graphics device and content are set up.
		/// </summary>
		protected virtual void OnInitialize()
		{
		}

		/// <summary>
		/// Called once the content is loaded, before the first update.
		/// </summary>
		protected virtual void OnStart()
		{
		}

		/// <summary>
		/// Called when the game comes back from the background; tells the current scene.
		/// </summary>
		protected virtual void OnResume()
		{
			Navigation.CurrentScene?.OnResume();
		}

		/// <summary>
		/// Called when the orientation of the display changes.
		/// </summary>
		/// <param name="orientation">The new orientation.</param>
		protected virtual void OnOrientationChanged(Orientation orientation)
		{
		}

		/// <summary>
		/// Called when the game is about to end.
		/// </summary>
		/// <param name="sender">The game.</param>
		/// <param name="args">The event data.</param>
		protected virtual void OnExiting(object sender, EventArgs args)
		{
		}

		/// <inheritdoc/>
		protected override void OnExiting(object sender, ExitingEventArgs args)
		{
			base.OnExiting(sender, args);
			OnExiting(sender, (EventArgs)args);
		}

		/// <inheritdoc/>
		protected override void OnActivated(object sender, EventArgs args)
		{
			base.OnActivated(sender, args);
			if (_wasDeactivated)
			{
				_wasDeactivated = false;
				OnResume();
			}
		}

		/// <inheritdoc/>
		protected override void OnDeactivated(object sender, EventArgs args)
		{
			_wasDeactivated = true;
			base.OnDeactivated(sender, args);
		}

		/// <inheritdoc/>
		protected override void Initialize()
		{
			// Continuations of the game's tasks come back to the game loop.
			SynchronizationContext.SetSynchronizationContext(_gameThreadContext);
			_gameThreadContext.GameThread = Thread.CurrentThread;

			OnInitialize();

			if (VirtualSize.Width <= 0 || VirtualSize.Height <= 0)
			{
				VirtualSize = new Size(_graphics.PreferredBackBufferWidth, _graphics.PreferredBackBufferHeight);
			}

			if (IsFullScreen)
			{
				// A borderless window over the whole display, which needs no window manager.
				var displayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
				_graphics.PreferredBackBufferWidth = displayMode.Width;
				_graphics.PreferredBackBufferHeight = displayMode.Height;
				Window.IsBorderless = true;
				Window.Position = Point.Zero;
			}
			else
			{
				// A window with the shape of the canvas, at half its size.
				_graphics.PreferredBackBufferWidth = VirtualSize.Width / 2;
				_graphics.PreferredBackBufferHeight = VirtualSize.Height / 2;
			}

			_graphics.ApplyChanges();
			Window.OrientationChanged += (sender, e) => OnOrientationChanged(ToOrientation(Window.CurrentOrientation));

			base.Initialize();
		}

		/// <inheritdoc/>
		protected override void LoadContent()
		{
			base.LoadContent();
			_drawContext = new DrawContext(GraphicsDevice);
			_touchPointsBatch = new SpriteBatch(GraphicsDevice);
		}

		/// <inheritdoc/>
		protected override void BeginRun()
		{
			base.BeginRun();
			OnStart();
		}

		/// <inheritdoc/>
		protected override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			_gameThreadContext.RunPending();
			SoundService.Instance.Update(gameTime);
			HandleInput();
			Navigation.Update(gameTime);
			UpdateSceneBounds();

			foreach (var scene in Navigation.Scenes)
			{
				if (scene.Visible)
				{
					scene.UpdateLayout();
					scene.Update(gameTime);
				}
			}

			TouchPoints.Update(gameTime);
		}

		/// <inheritdoc/>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(LetterboxColor);
			// Scenes shown since the update are placed before they are drawn.
			UpdateSceneBounds();

			foreach (var scene in Navigation.Scenes)
			{
				if (scene.Visible)
				{
					scene.UpdateLayout();
					scene.DrawScene(_drawContext, gameTime);
					_drawContext.EndDraw();
				}
			}

			if (TouchPoints.Enabled)
			{
				_touchPointsBatch.Begin();
				TouchPoints.Draw(_touchPointsBatch, new Vector2(_sceneScale));
				_touchPointsBatch.End();
			}

			base.Draw(gameTime);
		}

		/// <summary>
		/// Places the canvas of the scenes inside the window less its margin, stretched as
		/// <see cref="SceneStretch"/> says and centred.
		/// </summary>
		private void UpdateSceneBounds()
		{
			var viewport = GraphicsDevice.Viewport;
			var margin = Margin;
			var areaWidth = viewport.Width - margin.Horizontal;
			var areaHeight = viewport.Height - margin.Vertical;
			float scale;
			switch (SceneStretch)
			{
				case Stretch.Horizontal:
					scale = areaWidth / VirtualSize.Width;
					break;
				case Stretch.Vertical:
					scale = areaHeight / VirtualSize.Height;
					break;
				case Stretch.Uniform:
					scale = Math.Min(areaWidth / VirtualSize.Width, areaHeight / VirtualSize.Height);
					break;
				default:
					scale = 1.0f;
					break;
			}

			var offset = new Vector2(margin.Left + (areaWidth - VirtualSize.Width * scale) * 0.5f, margin.Top + (areaHeight - VirtualSize.Height * scale) * 0.5f);
			var screenMatrix = Matrix.CreateScale(scale, scale, 1.0f) * Matrix.CreateTranslation(offset.X, offset.Y, 0.0f);
			var windowBounds = new Rectangle((int)Math.Floor(-offset.X / scale), (int)Math.Floor(-offset.Y / scale), (int)Math.Ceiling(viewport.Width / scale), (int)Math.Ceiling(viewport.Height / scale));
			_sceneScale = scale;

			foreach (var scene in Navigation.Scenes)
			{
				if (scene.Size != VirtualSize)
				{
					scene.Size = VirtualSize;
					scene.IsLayoutValid = false;
				}

				scene.SetWindowBounds(windowBounds, screenMatrix);
			}
		}

		/// <summary>
		/// Turns the touches and the mouse buttons into pointer events for the current scene.
		/// </summary>
		private void HandleInput()
		{
			var touches = TouchPanel.GetState();
			var activeTouches = 0;
			foreach (var touch in touches)
			{
				if (touch.State != TouchLocationState.Released)
				{
					activeTouches++;
				}
			}

			for (var i = 0; i < touches.Count; i++)
			{
				var touch = touches[i];
				switch (touch.State)
				{
					case TouchLocationState.Pressed:
						DispatchPointerEvent(new PointerEventArgs(PointerEventState.Began, touch.Id, touch.Position, i, activeTouches, false, PointerButtons.None));
						break;
					case TouchLocationState.Moved:
						DispatchPointerEvent(new PointerEventArgs(PointerEventState.Moved, touch.Id, touch.Position, i, activeTouches, false, PointerButtons.None));
						break;
					case TouchLocationState.Released:
						DispatchPointerEvent(new PointerEventArgs(PointerEventState.Ended, touch.Id, touch.Position, i, activeTouches, false, PointerButtons.None));
						break;
				}
			}

			if (!IsActive)
			{
				return;
			}

			var mouse = Mouse.GetState();
			var buttons = (mouse.LeftButton == ButtonState.Pressed ? PointerButtons.Left : PointerButtons.None) |
				(mouse.RightButton == ButtonState.Pressed ? PointerButtons.Right : PointerButtons.None) |
				(mouse.MiddleButton == ButtonState.Pressed ? PointerButtons.Middle : PointerButtons.None);
			var position = new Vector2(mouse.X, mouse.Y);
			var pressed = buttons & ~_mouseButtons;
			var released = _mouseButtons & ~buttons;
			var count = CountButtons(buttons);

			if (released != PointerButtons.None)
			{
				DispatchPointerEvent(new PointerEventArgs(PointerEventState.Ended, MousePointerId, position, 0, count, true, released));
			}

			if (pressed != PointerButtons.None)
			{
				DispatchPointerEvent(new PointerEventArgs(PointerEventState.Began, MousePointerId, position, CountButtons(_mouseButtons & buttons), count, true, pressed));
			}
			else if (buttons != PointerButtons.None && position != _mousePosition)
			{
				DispatchPointerEvent(new PointerEventArgs(PointerEventState.Moved, MousePointerId, position, 0, count, true, buttons));
			}

			_mouseButtons = buttons;
			_mousePosition = position;
		}

		/// <summary>
		/// Shows the touch marker of a pointer event and hands the event to the current scene.
		/// </summary>
		private void DispatchPointerEvent(PointerEventArgs e)
		{
			if (TouchPoints.Enabled)
			{
				if (e.State == PointerEventState.Began && !TouchPoints.TryGetValue(e.PointerId, out _))
				{
					var point = new TouchPoint { Position = e.ScreenPosition };
					TouchPoints[e.PointerId] = point;
					point.FadeIn();
				}
				else if (e.State == PointerEventState.Moved && TouchPoints.TryGetValue(e.PointerId, out var point))
				{
					point.Position = e.ScreenPosition;
				}
				else if (e.State == PointerEventState.Ended && e.TouchCount == 0)
				{
					TouchPoints.Remove(e.PointerId);
				}
			}

			Navigation.CurrentScene?.DispatchPointerEvent(e);
		}

		private static int CountButtons(PointerButtons buttons)
		{
			var count = 0;
			for (var value = (int)buttons; value != 0; value &= value - 1)
			{
				count++;
			}

			return count;
		}

		private static Orientation ToOrientation(DisplayOrientation orientation)
		{
			switch (orientation)
			{
				case DisplayOrientation.LandscapeLeft:
					return Orientation.LandscapeLeft;
				case DisplayOrientation.LandscapeRight:
					return Orientation.LandscapeRight;
				default:
					return Orientation.Portrait;
			}
		}

		/// <summary>
		/// Runs the work posted to it on the thread of the game loop, at the start of each update.
		/// </summary>
		private sealed class GameThreadSynchronizationContext : SynchronizationContext
		{
			public Thread GameThread;

			public override void Post(SendOrPostCallback d, object state)
			{
				_pending.Enqueue(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == GameThread)
				{
					d(state);
				}
				else
				{
					using (var done = new ManualResetEventSlim())
					{
						Post(s => { try { d(s); } finally { done.Set(); } }, state);
						done.Wait();
					}
				}
			}

			public void RunPending()
			{
				// Only the work there at the start runs now; work it posts waits for the next update.
				for (var count = _pending.Count; count > 0 && _pending.TryDequeue(out var action); count--)
				{
					action();
				}
			}

			private readonly ConcurrentQueue<Action> _pending = new ConcurrentQueue<Action>();
		}

		private readonly GraphicsDeviceManager _graphics;
		private readonly GameThreadSynchronizationContext _gameThreadContext;
		private DrawContext _drawContext;
		private SpriteBatch _touchPointsBatch;
		private float _sceneScale = 1.0f;
		private bool _wasDeactivated;
		private PointerButtons _mouseButtons;
		private Vector2 _mousePosition;
	}
}
