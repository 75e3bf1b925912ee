using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Provides data about a touch or a mouse button.
	/// </summary>
	public class PointerEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of <see cref="PointerEventArgs"/>.
		/// </summary>
		/// <param name="state">The stage of the event.</param>
		/// <param name="pointerId">The identifier of the touch or mouse.</param>
		/// <param name="screenPosition">The position in window pixels.</param>
		/// <param name="touchIndex">The index of the touch among the active touches.</param>
		/// <param name="touchCount">The number of active touches.</param>
		/// <param name="isMouse"><c>true</c> if the event comes from a mouse.</param>
		/// <param name="pointerButton">The mouse buttons that are down, or were released for an ended event.</param>
		public PointerEventArgs(PointerEventState state, int pointerId, Vector2 screenPosition, int touchIndex, int touchCount, bool isMouse, PointerButtons pointerButton)
		{
			State = state;
			PointerId = pointerId;
			ScreenPosition = screenPosition;
			TouchIndex = touchIndex;
			TouchCount = touchCount;
			IsMouse = isMouse;
			PointerButton = pointerButton;
		}

		/// <summary>
		/// Gets the stage of the event.
		/// </summary>
		public PointerEventState State { get; }

		/// <summary>
		/// Gets the identifier of the touch or mouse.
		/// </summary>
		public int PointerId { get; }

		/// <summary>
		/// Gets the index of the touch among the active touches.
		/// </summary>
		public int TouchIndex { get; }

		/// <summary>
		/// Gets the number of active touches.
		/// </summary>
		public int TouchCount { get; }

		/// <summary>
		/// Gets the position in window pixels.
		/// </summary>
		public Vector2 ScreenPosition { get; }

		/// <summary>
		/// Gets a value indicating whether the event comes from a mouse.
		/// </summary>
		public bool IsMouse { get; }

		/// <summary>
		/// Gets the mouse buttons of the event.
		/// </summary>
		public PointerButtons PointerButton { get; }

		/// <summary>
		/// Gets a value indicating whether the event was delivered to the control that captured the pointer.
		/// </summary>
		public bool IsPointerCaptured { get; internal set; }

		/// <summary>
		/// Returns the position of the pointer in the coordinates of <paramref name="relativeTo"/>.
		/// </summary>
		/// <param name="relativeTo">The control or scene whose coordinates are wanted.</param>
		public Vector2 GetPosition(Control relativeTo)
		{
			return Vector2.Transform(ScreenPosition, Matrix.Invert(relativeTo.GetWorldMatrix()));
		}
	}
}
