/*
 * Recognizes a hidden sequence of multi-finger taps or mouse-button clicks. HandlePointerEvent
 * turns each gesture, from first press until everything is released, into one number. For touch
 * that number is the highest finger index plus one; for mouse it is the OR of the pressed button
 * values. HandleInput matches each number against the sequence in order: a wrong number stops
 * matching until Reset, and a number equal to ResetInputValue resets. After the sequence
 * completes, each further non-reset gesture raises OnSequenceComplete again.
 */
using System;
using NorreTo.Game;

namespace MatchWords.View
{
    internal sealed class TapSequenceGestureRecognizer
    {
        /// <summary>
        /// The sequence must be non-empty, since HandleInput reads its first element.
        /// </summary>
        internal TapSequenceGestureRecognizer(params int[] sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            _sequence = sequence;
            _sequenceIndex = 0;
            _isSequenceValid = true;
        }

        internal bool IsComplete
        {
            get { return _isSequenceComplete; }

            set { _isSequenceComplete = value; }
        }

        internal Action OnSequenceComplete;

        /// <summary>
        /// Checked before matching, so this value can never count as a sequence step.
        /// </summary>
        internal int ResetInputValue = 3;

        internal void Reset()
        {
            _sequenceIndex = 0;
            _isSequenceValid = true;
            _isSequenceComplete = false;
        }

        /// <summary>
        /// Abandons the gesture in progress without reporting it.
        /// </summary>
        internal void HandlePointerLost()
        {
            _isGesturePossible = false;
        }

        /// <summary>
        /// Returns true when the event starts or belongs to a gesture, and false for events outside
        /// one.
        /// </summary>
        internal bool HandlePointerEvent(PointerEventArgs e)
        {
            bool result;

            if (e.IsMouse)
            {
                if (!_isGesturePossible)
                {
                    if (e.State == PointerEventState.Began)
                    {
                        _isGesturePossible = true;
                        _gestureInput = (int)e.PointerButton;

                        result = true;
                    }
                    else
                        result = false;
                }
                else
                {
                    if (e.State == PointerEventState.Began)
                    {
                        var input = _gestureInput | (int)e.PointerButton;
                        // The value only grows: a press that adds no new bit leaves it as it is.
                        if (input > _gestureInput)
                            _gestureInput = input;
                    }
                    else if (e.State == PointerEventState.Ended && e.TouchCount == 0)
                    {
                        _isGesturePossible = false;
                        HandleInput(_gestureInput);
                    }

                    result = true;
                }
            }
            else
            {
                if (!_isGesturePossible)
                {
                    if (e.State == PointerEventState.Began)
                    {
                        _isGesturePossible = true;
                        // The first finger gives 1, and each later finger raises the value to its
                        // index plus one, so two fingers give 2.
                        _gestureInput = e.TouchIndex + 1;
                        _touchesDown = e.TouchCount;

                        result = true;
                    }
                    else
                        result = false;
                }
                else
                {
                    // When one of two touches is ended, XNA reports that all touches are ended.
                    // As soon as the second finger is removed from the screen, XNA reports that the first finger is second now..
                    if (e.TouchIndex == 0)
                        _touchesDown = e.TouchCount;

                    if (e.State == PointerEventState.Began)
                    {
                        if (e.TouchIndex + 1 > _gestureInput)
                            _gestureInput = e.TouchIndex + 1;
                    }
                    else if (e.State == PointerEventState.Ended)
                    {
                        // Each release counts down, and the gesture is reported once the count
                        // reaches zero; first-finger events refresh the count.
                        _touchesDown--;
                        if (_touchesDown == 0)
                        {
                            _isGesturePossible = false;
                            HandleInput(_gestureInput);
                        }
                    }

                    result = true;
                }
            }

            return result;
        }

        internal void HandleInput(int input)
        {
            // Reset is checked first, so it works even after completion.
            if (input == ResetInputValue)
            {
                Reset();
                return;
            }

            if (_isSequenceComplete)
            {
                if (OnSequenceComplete != null)
                    OnSequenceComplete();

                return;
            }

            if (_isSequenceValid)
            {
                var expected = _sequence[_sequenceIndex];

                // For example, with sequence {1, 2}, input 1 moves to step 1 and input 2 completes
                // it and raises the callback. Input 1 followed by another 1 stops matching until a
                // 3 resets.
                if (input == expected)
                {
                    _sequenceIndex++;
                    if (_sequenceIndex >= _sequence.Length)
                    {
                        _isSequenceComplete = true;

                        if (OnSequenceComplete != null)
                            OnSequenceComplete();
                    }
                }
                else
                    _isSequenceValid = false;
            }
        }

        private int[] _sequence;
        private int _sequenceIndex;
        private bool _isSequenceValid;
        private bool _isGesturePossible;
        private int _gestureInput;
        private int _touchesDown;
        private bool _isSequenceComplete;
    }
}
