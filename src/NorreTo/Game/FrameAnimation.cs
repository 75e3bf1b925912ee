using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Represents a frame-based animation.
    /// </summary>
    internal sealed class FrameAnimation
    {
        /// <summary>
        /// The number of frames in the animation.
        /// </summary>
        private int _frameCount;

        /// <summary>
        /// The duration of each frame.
        /// </summary>
        private readonly TimeSpan _frameTimeSpan;

        /// <summary>
        /// The index of the first frame when looping.
        /// </summary>
        private readonly int _repeatStartFrame;

        /// <summary>
        /// The action invoked when an non-repeating animation is complete.
        /// </summary>
        private Action _completionAction;

        /// <summary>
        /// The amount of time remaining before the next frame.
        /// </summary>
        private TimeSpan _nextFrameTimer;

        /// <summary>
        /// The index of the current frame.
        /// </summary>
        public int FrameIndex;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FrameAnimation"/> class.
        /// </summary>
        /// <param name="frameCount">The number of frames that make up the animation.</param>
        /// <param name="framesPerSecond">The number of frames per second.</param>
        /// <param name="repeatStartFrame">The index of the first frame when looping.</param>
        public FrameAnimation(int frameCount, double framesPerSecond, int repeatStartFrame = 0)
        {
            _frameCount = frameCount;
            // The rate must be positive. At 12 fps each frame lasts about 83.3 ms. A rate of zero
            // gives infinity, which TimeSpan.FromSeconds rejects with OverflowException.
            _frameTimeSpan = TimeSpan.FromSeconds(1.0 / framesPerSecond);
            // Not checked against the frame count.
            _repeatStartFrame = repeatStartFrame;
        }

        /// <summary>
        /// Gets or sets the number of frames that make up the animation.
        /// </summary>
        public int FrameCount
        {
            get => _frameCount;
            set
            {
                _frameCount = value;
                // Index resets because the old index may lie past the end of a shorter sequence.
                // Timing and IsAnimating are left as they were.
                FrameIndex = 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the animation is in progress.
        /// </summary>
        public bool IsAnimating { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the animation is repeating indefinitely.
        /// </summary>
        public bool IsRepeating { get; private set; }

        /// <summary>
        /// Starts the animation.
        /// </summary>
        /// <remarks>
        /// If the animation is already in progress, it will be restarted.
        /// </remarks>
        public void StartAnimation(bool repeat = false, Action completionAction = null)
        {
            // Restarting replaces any earlier completion action without invoking it.
            FrameIndex = 0;
            // The first frame gets a full frame duration before the index moves.
            _nextFrameTimer = _frameTimeSpan;
            IsAnimating = true;
            IsRepeating = repeat;
            _completionAction = completionAction;
        }

        /// <summary>
        /// Halts the animation.
        /// </summary>
        public void StopAnimation()
        {
            IsAnimating = false;
            // Dropping the action means a stopped animation reports no completion until it is
            // started again.
            _completionAction = null;
        }

        /// <summary>
        /// Advances the animation by the elapsed time. At the last frame a repeating animation goes
        /// back to the repeat start frame; any other stops there and invokes its completion action.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!IsAnimating)
                return;

            _nextFrameTimer -= gameTime.ElapsedGameTime;
            while (_nextFrameTimer <= TimeSpan.Zero)
            {
                _nextFrameTimer += _frameTimeSpan;
                if (FrameIndex + 1 < _frameCount)
                {
                    ++FrameIndex;
                }
                else if (IsRepeating)
                {
                    FrameIndex = _repeatStartFrame;
                }
                else
                {
                    IsAnimating = false;
                    OnCompletion();
                    return;
                }
            }
        }

        /// <summary>
        /// Invokes the completion action.
        /// </summary>
        private void OnCompletion()
        {
            _completionAction?.Invoke();
        }
    }
}
