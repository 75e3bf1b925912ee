using System;
using System.Collections.Generic;

namespace NorreTo.Game
{
	/// <summary>
	/// The top level object that contains a list of animation sequences.
	/// </summary>
	public sealed class Animation
	{
		/// <summary>
		/// Initializes a new instance of <see cref="Animation"/>.
		/// </summary>
		public Animation()
		{
			// There is always at least one sequence, so Add has a current sequence to append to.
			_sequences = new List<AnimationSequence>(10);
			_sequences.Add(new AnimationSequence(this));
		}

		/// <summary>
		/// Gets a value indicating whether the animation is playing or not.
		/// </summary>
		public bool IsRunning
		{
			get { return _isRunning; }
		}

		/// <summary>
		/// Adds an <see cref="Action"/> to be invoked simultaneously within the current sequence.
		/// </summary>
		/// <param name="action">The animation action to invoke as part of the current sequence.</param>
		/// <returns>The <see cref="Animation"/> so that actions can be chained together.</returns>
		public Animation FireAndForget(Action action)
		{
			if (action is null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			// Reports completion right after the action returns, so the sequence does not wait on
			// it.
			return Add(completionAction => {
				action();
				completionAction();
			});
		}

		/// <summary>
		/// Adds an <see cref="AnimationAction"/> to be invoked simultaneously within the current sequence.
		/// </summary>
		/// <param name="action">The animation action to invoke as part of the current sequence.</param>
		/// <returns>The <see cref="Animation"/> so that actions can be chained together.</returns>
		public Animation FireAndForget(AnimationAction action)
		{
			if (action is null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			return Add(completionAction =>
			{
				// The action gets a no-op completion callback, and when it actually finishes is
				// ignored.
				action(() => { });
				completionAction();
			});
		}

		/// <summary>
		/// Adds an <see cref="Animation"/> to be invoked simultaneously within the current sequence.
		/// </summary>
		/// <param name="animation">The animation to invoke as part of the current sequence.</param>
		/// <returns>The <see cref="Animation"/> so that actions can be chained together.</returns>
		public Animation FireAndForget(Animation animation)
		{
			if (animation is null)
			{
				throw new ArgumentNullException(nameof(animation));
			}

			return Add(completionAction => {
				// The nested animation is started but not waited on; it runs on independently.
				animation.Start();
				completionAction();
			});
		}

		/// <summary>
		/// Adds an <see cref="AnimationAction"/> to be invoked simultaneously within the current sequence.
		/// </summary>
		/// <param name="action">The animation action to invoke as part of the current sequence.</param>
		/// <returns>The <see cref="Animation"/> so that actions can be chained together.</returns>
		public Animation Add(AnimationAction action)
		{
			if (action is null)
			{
				throw new ArgumentNullException(nameof(action));
			}

			// Actions in the last sequence start together, and the sequence ends when all of them
			// have reported completion.
			_sequences[_sequences.Count - 1].Add(action);
			return this;
		}

		/// <summary>
		/// Adds the action for the specified <see cref="Animation"/>, starts its animation,
		/// and waits until the animation completes before returning control.
		/// </summary>
		/// <param name="animation">The <see cref="Animation"/> to play.</param>
		/// <returns></returns>
		public Animation Add(Animation animation)
		{
			if (animation is null)
			{
				throw new ArgumentNullException(nameof(animation));
			}

			var action = new AnimationAction(completionAction => {
				// The nested animation reports back through a single field, so it can wait for
				// only one parent at a time, and the most recent start overwrites it. It reports
				// only when it ends without looping and without being stopped.
				animation._completionAction = completionAction;
				animation.Start();
			});

			_sequences[_sequences.Count - 1].Add(action);
			return this;
		}

		/// <summary>
		/// Instructs the animation sequencing engine to start a new animation sequence after
		/// the previous one completes.
		/// </summary>
		/// <returns></returns>
		public Animation AndThen()
		{
			_sequences.Add(new AnimationSequence(this));
			return this;
		}

		/// <summary>
		/// Repeats the animation when it completes. If <see cref="Stop"/> is called,
		/// the animation will stop in an orderly fashion.
		/// </summary>
		/// <param name="loop">Indicates if the animation should repeat othre than when <see cref="Stop"/> is called.</param>
		/// <returns></returns>
		public Animation Loop(bool loop = true)
		{
			_loop = loop;
			return this;
		}

		/// <summary>
		/// Starts the animation.
		/// </summary>
		public Animation Start()
		{
			_isRunning = true;
			_executingSequenceIndex = 0;
			_sequences[0].Start();
			return this;
		}

		/// <summary>
		/// Stops the animation.
		/// </summary>
		public void Stop()
		{
			// Only clears the flag. Running actions carry on, but when the current sequence
			// finishes no further sequence starts and the completion action is not called.
			_isRunning = false;
		}
		
		/// <summary>
		/// Internal method called when all of the actions for the sequence complete.
		/// </summary>
		internal void OnSequenceComplete()
		{
			if (_isRunning)
			{
				_executingSequenceIndex++;

				if (_executingSequenceIndex < _sequences.Count) {
					// Start next sequence.
					_sequences[_executingSequenceIndex].Start();
				}
				else if (_loop) {
					// repeat the animations
					_executingSequenceIndex = 0;
					_sequences[0].Start();
				}
				else {
					// end of animation
					_isRunning = false;
					_completionAction?.Invoke();
				}
			}
		}

		private List<AnimationSequence> _sequences;
		private int _executingSequenceIndex;
		private bool _loop;
		private bool _isRunning;
		private Action _completionAction;
	}

	/// <summary>
	/// Represents a collection of actions that are run simultaneously.
	/// </summary>
	internal sealed class AnimationSequence
	{
		/// <summary>
		/// Initializes a new instance of <see cref="AnimationSequence"/>.
		/// </summary>
		/// <param name="animation">The animation that this sequence is part of.</param>
		internal AnimationSequence(Animation animation)
		{
			_animation = animation;
			_actions = new List<AnimationAction>(10);
		}

		/// <summary>
		/// Adds an action to be run as part of the sequence.
		/// </summary>
		/// <param name="action"></param>
		/// <returns></returns>
		public AnimationSequence Add(AnimationAction action)
		{
			_completionCount++;
			_actions.Add(action);
			return this;
		}

		/// <summary>
		/// Starts the sequence.
		/// </summary>
		public void Start()
		{
			// The count is reset before invoking actions because an action may complete
			// synchronously inside Invoke, as FireAndForget does. The last completion can then
			// start the next sequence from inside this loop.
			_completionCount = _actions.Count;

			foreach (var action in _actions)
			{
				action?.Invoke(OnActionComplete);
			}
		}

		private void OnActionComplete()
		{
			_completionCount--;
			
			// A sequence with no actions never gets here, so an empty sequence, such as one from a
			// trailing AndThen, leaves the animation running at that step.
			if (_completionCount == 0)
			{
				_animation.OnSequenceComplete();
			}
		}

		private List<AnimationAction> _actions;
		private int _completionCount;
		private Animation _animation;
	}
}
