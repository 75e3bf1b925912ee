using NorreTo.Game;

namespace MatchWords.View
{
    /// <summary>
    /// Represents the control that sequentially starts developer mode when tapping a specific region.
    /// </summary>
    internal sealed class DeveloperModeControl : Control
    {
        /// <summary>
        /// The sequence values go straight to the recognizer; their meaning is defined there.
        /// </summary>
        private readonly TapSequenceGestureRecognizer _gestureRecognizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeveloperModeControl"/> class.
        /// </summary>
        /// <param name="sequence">The tap sequence that opens developer mode.</param>
        public DeveloperModeControl(params int[] sequence)
        {
            _gestureRecognizer = new(sequence) { OnSequenceComplete = OnSequenceComplete };
            HitTestVisible = true;
        }

        /// <summary>
        /// This is fire-and-forget; the returned task is not awaited.
        /// </summary>
        private void OnSequenceComplete() { new DeveloperModeScene(Scene.Game).ShowAsync(); }
        
        /// <inheritdoc/>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Returning false leaves the pointer event unhandled, so controls underneath still get
            // every tap that counts toward the sequence.
            _gestureRecognizer.HandlePointerEvent(e);
            return false;
        }

        /// <inheritdoc/>
        public override void HandlePointerLost()
        {
            _gestureRecognizer.HandlePointerLost();
        }
    }
}
