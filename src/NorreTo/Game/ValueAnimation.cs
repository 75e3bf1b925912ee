using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Animates a value from a start value to an end value over a duration, after a delay.
	/// </summary>
	/// <typeparam name="T">The type of the animated value.</typeparam>
	public abstract class ValueAnimation<T>
	{
		/// <summary>
		/// Initializes a new instance of <see cref="ValueAnimation{T}"/>.
		/// </summary>
		/// <param name="easingFunction">The easing function, or <c>null</c> for a constant rate.</param>
		protected ValueAnimation(IEasingFunction easingFunction)
		{
			EasingFunction = easingFunction;
		}

		/// <summary>
		/// Gets or sets the easing function, or <c>null</c> for a constant rate. It is read on every update.
		/// </summary>
		public IEasingFunction EasingFunction { get; set; }

		/// <summary>
		/// Gets a value indicating whether the animation is waiting for its delay or running.
		/// </summary>
		public bool IsRunning
		{
			get { return _isRunning; }
		}

		/// <summary>
		/// Gets the current value. It is the start value until the delay has passed.
		/// </summary>
		public T Value
		{
			get { return _value; }
		}

		/// <summary>
		/// Called with the value each time the animation changes it, before any completion action.
		/// </summary>
		internal Action<T> ValueChanged;

		/// <summary>
		/// Starts animating the value, replacing an animation already running without calling its actions.
		/// </summary>
		/// <param name="from">The start value.</param>
		/// <param name="to">The end value.</param>
		/// <param name="delay">The time to wait before the value starts to change.</param>
		/// <param name="duration">The time the value takes to go from start to end.</param>
		/// <param name="completionAction">Invoked when the value reaches its end.</param>
		/// <param name="endAction">Invoked after <paramref name="completionAction"/> when the value reaches its end.</param>
		public void Start(T from, T to, TimeSpan delay, TimeSpan duration, Action completionAction = null, Action endAction = null)
		{
			Start(from, to, delay, duration, null, completionAction, endAction, false);
		}

		/// <summary>
		/// Starts animating the value, with an action invoked when the delay has passed.
		/// </summary>
		internal void Start(T from, T to, TimeSpan delay, TimeSpan duration, Action startAction, Action completionAction, Action endAction, bool repeat)
		{
			_from = from;
			_to = to;
			_value = from;
			_delay = delay;
			_duration = duration;
			_startAction = startAction;
			_completionAction = completionAction;
			_endAction = endAction;
			_repeat = repeat;
			_isStarted = false;
			// The times count from the first update, which supplies the game time.
			_startTime = null;
			_isRunning = true;
		}

		/// <summary>
		/// Stops the animation where it is, without calling its actions.
		/// </summary>
		public void Stop()
		{
			_isRunning = false;
		}

		/// <summary>
		/// Advances the animation.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of the game's time.</param>
		public void Update(GameTime gameTime)
		{
			if (!_isRunning)
			{
				return;
			}

			var now = gameTime.TotalGameTime;
			if (_startTime == null)
			{
				_startTime = now + _delay;
			}

			if (now < _startTime.Value)
			{
				return;
			}

			if (!_isStarted)
			{
				_isStarted = true;
				_startAction?.Invoke();
				// The start action may have started another animation on this instance.
				if (!_isRunning || _isStarted == false)
				{
					return;
				}
			}

			var elapsed = now - _startTime.Value;
			if (elapsed >= _duration)
			{
				SetValue(_to);
				if (_repeat)
				{
					_startTime = now;
					return;
				}

				_isRunning = false;
				// Read before invoking, as either action may start the animation again.
				var completionAction = _completionAction;
				var endAction = _endAction;
				completionAction?.Invoke();
				endAction?.Invoke();
			}
			else
			{
				var amount = (float)(elapsed.TotalSeconds / _duration.TotalSeconds);
				var easingFunction = EasingFunction;
				if (easingFunction != null)
				{
					amount = easingFunction.Ease(amount);
				}

				SetValue(Interpolate(_from, _to, amount));
			}
		}

		/// <summary>
		/// Returns the value at <paramref name="amount"/> between two values.
		/// </summary>
		/// <param name="from">The start value.</param>
		/// <param name="to">The end value.</param>
		/// <param name="amount">0 for the start value and 1 for the end value; it may overshoot.</param>
		protected abstract T Interpolate(T from, T to, float amount);

		private void SetValue(T value)
		{
			_value = value;
			ValueChanged?.Invoke(value);
		}

		private T _from;
		private T _to;
		private T _value;
		private TimeSpan _delay;
		private TimeSpan _duration;
		private TimeSpan? _startTime;
		private bool _isRunning;
		private bool _isStarted;
		private bool _repeat;
		private Action _startAction;
		private Action _completionAction;
		private Action _endAction;
	}
}
