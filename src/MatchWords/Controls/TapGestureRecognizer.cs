/*
 * Turns pointer input on one control into begin, end, tap and long-press callbacks. A press
 * captures the pointer and starts a gesture. Moving more than 30 units from the start, or off the
 * control, cancels the gesture. A release while the gesture is still possible fires Tapped if the
 * point still hits the control. Update fires LongPressed once 500 ms pass with the gesture still
 * possible, so it must be called every frame for long presses to occur.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchWords.Controls
{
	public class TappedEventArgs : EventArgs
	{
		public TappedEventArgs(int tapCount, PointerEventArgs e)
		{
			TapCount = tapCount;
			PointerEventArgs = e;
		}

		public int TapCount { get; }
		public PointerEventArgs PointerEventArgs { get; }
	}

	public sealed class TapGestureRecognizer
	{
		/// <summary>
		/// A squared distance: 900 means 30 units, compared against squared distances to avoid a
		/// square root.
		/// </summary>
		const float TouchSlopDistanceSquared = 900.0f;

		public Action<PointerEventArgs> BeginGesture;
		public Action<PointerEventArgs> EndGesture;
		public Action<TappedEventArgs> Tapped;
		public Action LongPressed;

		private static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);
		private readonly Control _control;
		private bool _isGesturePossible;
		/// <summary>
		/// The earliest time a new press may start a gesture, set to the start time plus
		/// MinimumTapTime on each start.
		/// </summary>
		private DateTime _gestureEndTime;
		private int _capturedPointerId;
		private Vector2 _gestureScreenPosition;
		private PointerEventArgs _lastPointerEventArgs;
		private DateTime _longPressTriggerTime;

		public TapGestureRecognizer(Control control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			_control = control;
			_gestureEndTime = DateTime.MinValue;
			MinimumTapTime = TimeSpan.FromMilliseconds(250.0f);
		}

		public TimeSpan MinimumTapTime { get; set; }

		public bool HandlePointerEvent(PointerEventArgs e)
		{
			switch (e.State)
			{
				case PointerEventState.Began:
					// A new gesture starts only from the first touch or when no gesture is in progress,
					// and not before the minimum tap time of the previous one has passed.
					if ((e.TouchIndex == 0 || !_isGesturePossible) && DateTime.UtcNow >= _gestureEndTime)
					{
						_capturedPointerId = e.PointerId;
						_control.CapturePointer(e.PointerId);

						_gestureScreenPosition = e.ScreenPosition;
						_isGesturePossible = true;

						_longPressTriggerTime = DateTime.UtcNow + LongPressDelay;
						_gestureEndTime = DateTime.UtcNow + MinimumTapTime;
						_lastPointerEventArgs = e;
						OnBeginGesture(e);
					}
					break;

				case PointerEventState.Moved:
					if (e.PointerId == _capturedPointerId)
					{
						if (_isGesturePossible)
						{
							_lastPointerEventArgs = e;
							var distanceSquared = Vector2.DistanceSquared(e.ScreenPosition, _gestureScreenPosition);
							// Leaving the control or moving beyond the slop cancels the gesture,
							// and the pointer is released so capture ends together with the
							// gesture.
							if (!_control.HitTest(e) || distanceSquared > TouchSlopDistanceSquared)
							{
								_isGesturePossible = false;
								_control.ReleasePointer(e.PointerId);
								OnEndGesture(e);
							}
						}
					}
					break;

				case PointerEventState.Ended:
					if (e.PointerId == _capturedPointerId)
					{
						_lastPointerEventArgs = e;
						// The pointer is released on every matching release, even when the gesture
						// was already cancelled.
						_control.ReleasePointer(e.PointerId);

						if (_isGesturePossible)
						{
							_isGesturePossible = false;
							// Tapped fires before EndGesture, so a tap handler runs while the
							// pressed scale is still applied.
							OnTapped(e);
							OnEndGesture(e);
						}
					}
					break;
			}

			// Every event is reported as handled, including events for pointers other than the
			// captured one.
			return true;
		}

		public void Update(GameTime gameTime)
		{
			// The flag is cleared first, so the long press fires only once and a later release
			// does not count as a tap.
			if (_isGesturePossible && DateTime.UtcNow >= _longPressTriggerTime)
			{
				_isGesturePossible = false;
				OnLongPress();
				OnEndGesture(_lastPointerEventArgs);
			}
		}

		private void OnBeginGesture(PointerEventArgs e)
		{
			BeginGesture?.Invoke(e);
		}

		private void OnEndGesture(PointerEventArgs e)
		{
			EndGesture?.Invoke(e);
		}

		private void OnTapped(PointerEventArgs e)
		{
			// A release that no longer hits the control gives no tap; the tap count is always 1.
			if (_control.HitTest(e))
			{
				Tapped?.Invoke(new TappedEventArgs(1, e));
			}
		}

		private void OnLongPress()
		{
			LongPressed?.Invoke();
		}
	}
}
