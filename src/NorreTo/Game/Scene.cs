using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A screen of the game: the root control of a tree, laid out on the virtual canvas of the game
	/// and shown through the <see cref="NavigationService"/>.
	/// </summary>
	public class Scene : Control
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Scene"/>.
		/// </summary>
		/// <param name="game">The game that shows the scene.</param>
		public Scene(GameBase game)
		{
			Game = game;
			HitTestVisible = true;
			if (game != null)
			{
				Size = game.VirtualSize;
			}
		}

		/// <summary>
		/// Gets the game that shows the scene.
		/// </summary>
		public GameBase Game { get; }

		/// <summary>
		/// Gets the navigation service of the game.
		/// </summary>
		public NavigationService Navigation
		{
			get { return Game.Navigation; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the scene stays loaded when it is left, to be shown again.
		/// </summary>
		public bool IsCached { get; set; }

		/// <summary>
		/// Gets the whole window in the coordinates of the scene; it may reach beyond the virtual canvas.
		/// </summary>
		public Rectangle WindowBounds { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the scene is at the top of the navigation stack.
		/// </summary>
		public bool HasFocus
		{
			get { return Navigation.CurrentScene == this; }
		}

		/// <summary>
		/// Gets or sets the control that receives every pointer event of the scene, wherever it is.
		/// </summary>
		public Control ModalControl
		{
			get { return _modalControl; }
			set
			{
				_modalControl = value;
				_isModalBackgroundBlurred = false;
				_isModalTouchHidden = true;
			}
		}

		/// <summary>
		/// Sets the control that receives every pointer event of the scene.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="blurBackground"><c>true</c> to cover the rest of the scene with <paramref name="overlayColor"/>.</param>
		/// <param name="overlayColor">The colour that covers the rest of the scene.</param>
		/// <param name="hideOnTouch"><c>true</c> to hide from the rest of the scene the events that the control does not handle.</param>
		public void SetModalControl(Control control, bool blurBackground = false, Color overlayColor = default, bool hideOnTouch = true)
		{
			_modalControl = control;
			_isModalBackgroundBlurred = blurBackground;
			_modalOverlayColor = overlayColor;
			_isModalTouchHidden = hideOnTouch;
		}

		/// <summary>
		/// Called when the scene becomes the current scene.
		/// </summary>
		/// <param name="e">The event data.</param>
		public virtual void OnNavigatedTo(NavigationEventArgs e)
		{
		}

		/// <summary>
		/// Called when the scene stops being the current scene.
		/// </summary>
		/// <param name="e">The event data.</param>
		public virtual void OnNavigatedFrom(NavigationEventArgs e)
		{
		}

		/// <summary>
		/// Called before the scene stops being the current scene.
		/// </summary>
		/// <param name="e">The event data.</param>
		/// <returns><c>false</c> to stay on the scene.</returns>
		public virtual bool OnNavigatingFrom(NavigationEventArgs e)
		{
			return true;
		}

		/// <summary>
		/// Called when the game comes back from the background while the scene is current.
		/// </summary>
		public virtual void OnResume()
		{
		}

		/// <summary>
		/// Sees each pointer event of the scene before its controls do.
		/// </summary>
		/// <param name="e">The event data.</param>
		/// <returns><c>true</c> if the event was consumed.</returns>
		protected virtual bool PreviewPointerEvent(PointerEventArgs e)
		{
			return false;
		}

		/// <summary>
		/// Called when the window changes size.
		/// </summary>
		/// <param name="windowBounds">The whole window in the coordinates of the scene.</param>
		protected virtual void OnWindowSizeChanged(Rectangle windowBounds)
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether the layout of the scene is up to date.
		/// </summary>
		internal bool IsLayoutValid { get; set; }

		/// <summary>
		/// Gets or sets the matrix from the coordinates of the scene to window pixels.
		/// </summary>
		internal Matrix ScreenMatrix { get; set; } = Matrix.Identity;

		/// <inheritdoc/>
		internal override Matrix GetWorldMatrix()
		{
			return GetLocalMatrix() * ScreenMatrix;
		}

		/// <summary>
		/// Places the scene in the window.
		/// </summary>
		internal void SetWindowBounds(Rectangle windowBounds, Matrix screenMatrix)
		{
			ScreenMatrix = screenMatrix;
			if (windowBounds != WindowBounds)
			{
				WindowBounds = windowBounds;
				IsLayoutValid = false;
				OnWindowSizeChanged(windowBounds);
			}
		}

		/// <summary>
		/// Measures and arranges the scene if its layout is out of date.
		/// </summary>
		internal void UpdateLayout()
		{
			if (!IsLayoutValid)
			{
				// A second measure lets parents read the sizes that children worked out in the
				// first, as an auto-sized stack does with text blocks.
				MeasureTree();
				MeasureTree();
				ArrangeTree();
				// What the passes invalidate themselves, as a parent does with the children it
				// has just placed, is laid out by them.
				IsLayoutValid = true;
			}
		}

		/// <summary>
		/// Draws the scene, with the modal control over its overlay.
		/// </summary>
		internal void DrawScene(DrawContext context, GameTime gameTime)
		{
			var modalControl = _modalControl;
			var overlay = _isModalBackgroundBlurred && modalControl != null && modalControl.Parent != null;
			context.SkippedControl = overlay ? modalControl : null;
			DrawTree(context, gameTime, ScreenMatrix, 1.0f);
			context.SkippedControl = null;

			if (overlay)
			{
				context.SetTransform(GetWorldMatrix(), Opacity);
				context.DrawRectangle(WindowBounds, _modalOverlayColor);

				var opacity = 1.0f;
				for (var parent = modalControl.Parent; parent != null; parent = parent.Parent)
				{
					opacity *= parent.Opacity;
				}

				modalControl.DrawTree(context, gameTime, modalControl.Parent.GetWorldMatrix(), opacity);
			}
		}

		/// <summary>
		/// Delivers a pointer event: to the preview, then to the control that captured the
		/// pointer, the modal control, or the controls under the pointer.
		/// </summary>
		internal bool DispatchPointerEvent(PointerEventArgs e)
		{
			if (PreviewPointerEvent(e))
			{
				return true;
			}

			if (e.State == PointerEventState.Began)
			{
				_pointerRecipients[e.PointerId] = new List<Control>();
			}

			bool handled;
			if (_capturedControls.TryGetValue(e.PointerId, out var captured))
			{
				e.IsPointerCaptured = true;
				handled = captured.HandlePointerEvent(e);
				e.IsPointerCaptured = false;
			}
			else if (_modalControl != null)
			{
				handled = _modalControl.HandlePointerEvent(e) || _isModalTouchHidden || HandlePointerEvent(e);
			}
			else
			{
				handled = HandlePointerEvent(e);
			}

			// A lifted pointer cannot stay captured.
			if (e.State == PointerEventState.Ended)
			{
				_capturedControls.Remove(e.PointerId);
				_pointerRecipients.Remove(e.PointerId);
			}

			return handled;
		}

		/// <summary>
		/// Notes a control that was handed an event of a pointer.
		/// </summary>
		internal void AddPointerRecipient(int pointerId, Control control)
		{
			if (_pointerRecipients.TryGetValue(pointerId, out var recipients))
			{
				recipients.Add(control);
			}
		}

		/// <summary>
		/// Sends the later events of a pointer to a control. The controls that were handed the
		/// pointer before, other than those that hold the control, lose it.
		/// </summary>
		internal void CapturePointer(Control control, int pointerId)
		{
			var losers = new List<Control>();
			if (_capturedControls.TryGetValue(pointerId, out var previous) && previous != control)
			{
				losers.Add(previous);
			}

			if (_pointerRecipients.TryGetValue(pointerId, out var recipients))
			{
				losers.AddRange(recipients);
				recipients.Clear();
			}

			_capturedControls[pointerId] = control;
			foreach (var loser in losers.Distinct())
			{
				if (!IsSelfOrAncestor(loser, control))
				{
					loser.HandlePointerLost();
				}
			}
		}

		private static bool IsSelfOrAncestor(Control ancestor, Control control)
		{
			for (; control != null; control = control.Parent)
			{
				if (control == ancestor)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Releases a pointer captured by a control.
		/// </summary>
		internal void ReleasePointer(Control control, int pointerId)
		{
			if (_capturedControls.TryGetValue(pointerId, out var captured) && captured == control)
			{
				_capturedControls.Remove(pointerId);
			}
		}

		private readonly Dictionary<int, Control> _capturedControls = new Dictionary<int, Control>();
		private readonly Dictionary<int, List<Control>> _pointerRecipients = new Dictionary<int, List<Control>>();
		private Control _modalControl;
		private bool _isModalBackgroundBlurred;
		private bool _isModalTouchHidden = true;
		private Color _modalOverlayColor;
	}
}
