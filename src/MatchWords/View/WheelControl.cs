/*
 * Implements a letter wheel for spelling words by dragging. Letters sit evenly on a circle, and
 * one captured pointer adds a letter when it enters that letter's hit circle and removes the
 * newest one when it slides back to the previous letter. Lifting the pointer ends the word. The
 * text is kept in a StringBuilder next to parallel arrays of selected sprites and one line per
 * step. Load must run before SetChoices or layout, since it creates the sprite batch, lines,
 * shuffle button and timer. A finished word goes to SelectionEnded and to the task from
 * GetWordAsync, and a looping hand animation along dashed lines can demonstrate a word.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.PlatformServices;
using MatchWords.Controls;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
    public sealed class WheelControl : Control
    {
        const int MaxInputLength = 15; // Max a user can type in
        SpriteBatch<LetterSprite> _letterSpriteBatch;
        readonly Line[] _selectionLines = new Line[MaxInputLength];
        LetterSprite[] _letterSprites;
        /// <summary>
        /// Dashed lines for the hint path, one per step, drawn in the selection colour at half
        /// strength.
        /// </summary>
        readonly TextureLine[] _demoLines = new TextureLine[MaxInputLength];
        readonly StringBuilder _selection = new StringBuilder();
        /// <summary>
        /// Sprites in selection order, parallel to _selectionLines; used to recognise sliding back
        /// to the previous letter.
        /// </summary>
        readonly LetterSprite[] _selectionLetters = new LetterSprite[MaxInputLength];
        /// <summary>
        /// Index of the newest entry in _selectionLetters and _selectionLines, or -1 when nothing
        /// is selected.
        /// </summary>
        int _selectionIndex = -1;

        Vector2 _center;
        float _letterPositionRadius;
        /// <summary>
        /// Radius of the circle that hit-test centres sit on: half the diameter, so it lies outside
        /// the 0.36 circle the letters are drawn on.
        /// </summary>
        float _letterHitTargetsRadius;
        /// <summary>
        /// Hit radius given to the neighbours of the touched letter and to selected letters, so the
        /// finger can pass between close letters.
        /// </summary>
        float _reducedLetterHitTargetRadius;
        float _normalLetterHitTargetRadius;
        float _controlHitTestRadius;
        /// <summary>
        /// Stored squared so HitTest can compare without a square root.
        /// </summary>
        float _controlHitTestRadiusSquared;
        bool _isSelectionInProgress;
        /// <summary>
        /// Letter last handled under the pointer; the same letter is not processed again until the
        /// pointer reaches another one.
        /// </summary>
        LetterSprite _activeSelection;
        /// <summary>
        /// While a drag is running, only events from this pointer are processed.
        /// </summary>
        int _activePointerId;
        ShuffleButton _shuffleButton;
        GameTimer _gameTimer;
        Color _selectionColor;
        /// <summary>
        /// Completed with the next finished word; replaced by each GetWordAsync call.
        /// </summary>
        TaskCompletionSource<string> _tcs;
        /// <summary>
        /// Word for the hint, kept so Arrange and Shuffle can rebuild it; StopAnimation clears it.
        /// </summary>
        string _helpWord;
        Animation _helpAnimation;
        Vector2 _handPosition;
        Vector2Animation _handAnimation = new Vector2Animation(null);

        public WheelControl()
        {
            HitTestVisible = true;
        }

        ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        /// <summary>
        /// Besides setting the base flag, the setter makes every letter and the shuffle button
        /// fully opaque on both enable and disable. It needs Load to have created those objects.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                foreach (var letter in _letterSprites)
                {
                    letter.Opacity = 1;
                }
                _shuffleButton.Opacity = 1;
            }
        }

        public bool IsShuffleEnabled
        {
            get
            {
                return _shuffleButton.Visible;
            }
            set
            {
                _shuffleButton.Visible = value;
            }
        }

        /// <summary>
        /// The null checks let the colour be set before Load, which then uses the stored value.
        /// Demo lines get the colour at half strength.
        /// </summary>
        public Color SelectionColor
        {
            get
            {
                return _selectionColor;
            }
            set
            {
                _selectionColor = value;
                if(_selectionLines[0] != null)
                {
                    foreach (var selectionLine in _selectionLines)
                    {
                        selectionLine.Color = value;
                    }
                }
                if (_demoLines[0] != null)
                {
                    foreach (var demoLine in _demoLines)
                    {
                        demoLine.Color = value*0.5f;
                    }
                }
                if (_letterSprites != null)
                {
                    foreach (var letterSprite in _letterSprites)
                    {
                        letterSprite.SelectionColor = value;
                    }
                }

            }
        }

        public string Selection
        {
            get;
            private set;
        }

        public event EventHandler<string> SelectionChanged;
        public event EventHandler<string> SelectionEnded;

        /// <summary>
        /// Old letters leave the batch and any selection is cleared first; a null array stops
        /// there.
        /// </summary>
        public void SetChoices(string[] letters, int seed=0)
        {
            _letterSpriteBatch.Clear();
            ClearSelection();
            if (letters == null)
                return;

            _letterSprites = new LetterSprite[letters.Length];
            for (int i = 0; i < letters.Length; i++)
            {
                var letterSprite = new LetterSprite
                {
                    Font = Theme.WheelFont,
                    Letter = letters[i],
                    Origin = Origin.Center,
                    SelectionColor = _selectionColor,
                };
                _letterSprites[i] = letterSprite;
                _letterSpriteBatch.Add(letterSprite);
            }

            // A positive seed shuffles the order reproducibly, so the same seed puts letters in
            // the same slots. Zero or a negative seed keeps the given order.
            if (seed > 0)
            {
                var rnd = new RandomSequenceGenerator(seed, false);
                rnd.Shuffle(_letterSprites);
            }

            // Slot 0 is at the top (-pi/2), and slots advance clockwise on screen, where Y grows
            // downward. For example, four letters sit at the top, right, bottom and left.
            float angle = MathHelper.Pi * -0.5f;
            float deltaAngle = MathHelper.TwoPi / letters.Length;
            for (int i = 0; i < letters.Length; i++)
            {
                var letter = _letterSprites[i];
                letter.Position = new Vector2(
                    _center.X + (float) (_letterPositionRadius * Math.Cos(angle)), 
                    _center.Y + (float) (_letterPositionRadius * Math.Sin(angle)));
                letter.HitTestCenter = new Vector2(
                    _center.X + (float) (_letterHitTargetsRadius * Math.Cos(angle)), 
                    _center.Y + (float) (_letterHitTargetsRadius * Math.Sin(angle)));
                angle = MathHelper.WrapAngle(angle + deltaAngle);
            }

            // The reduced radius shrinks as letters are added: 90 for eight or more, 105 for
            // seven, otherwise the same 120 as normal.
            _normalLetterHitTargetRadius = 120f;
            if (letters.Length >= 8)
            {
                _reducedLetterHitTargetRadius = 90f;
            }
            else if (letters.Length >= 7)
            {
                _reducedLetterHitTargetRadius = 105f;
            }
            else
            {
                _reducedLetterHitTargetRadius = 120f;
            }

            // All targets start at the normal radius; HandlePointerEvent applies the reduced one
            // only around the touched letter.
            ResetHitTargets();
            InvalidateLayout();
            // Raised even without a change, so listeners see the empty selection after new letters
            // are set.
            if (SelectionChanged != null)
                SelectionChanged(this, Selection);
        }

        /// <summary>
        /// Stops the hint, reorders the letters with a fresh random seed and gives each sprite its
        /// new slot before animating. The hint is rebuilt 450 ms later through the game timer, and
        /// a shuffle sound plays.
        /// </summary>
        public void Shuffle()
        {
            _helpAnimation?.Stop();
            _handAnimation.Stop();
            _gameTimer.Clear();

            var rnd = new RandomSequenceGenerator(new Random().Next(), false);
            rnd.Shuffle(_letterSprites);

            float angle = MathHelper.Pi * -0.5f;
            float deltaAngle = MathHelper.TwoPi / _letterSprites.Length;
            for (int i = 0; i < _letterSprites.Length; i++)
            {
                var letter = _letterSprites[i];

                var originalPosition = letter.Position;
                letter.Position = new Vector2(
                    _center.X + (float)(_letterPositionRadius * Math.Cos(angle)),
                    _center.Y + (float)(_letterPositionRadius * Math.Sin(angle)));
                letter.HitTestCenter = new Vector2(
                    _center.X + (float)(_letterHitTargetsRadius * Math.Cos(angle)),
                    _center.Y + (float)(_letterHitTargetsRadius * Math.Sin(angle)));

                // The first leg starts 15*i ms late and lasts 200-15*i ms, so every letter reaches
                // the centre at 200 ms; for example, index 2 starts at 30 ms and moves for 170 ms.
                // Its completion then moves the letter from the centre to its new slot after a 150
                // ms wait, over 150 ms.
                letter.TranslateFromDelta(
                    originalPosition - letter.Position, _center - letter.Position,
                    TimeSpan.FromMilliseconds(15 * i), 
                    TimeSpan.FromMilliseconds(200 - 15*i), 
                    null, 
                    () => 
                    {
                        letter.TranslateFromDelta(_center - letter.Position, Vector2.Zero, TimeSpan.FromMilliseconds(150), TimeSpan.FromMilliseconds(150));
                    }, 
                    null, 
                    false);

                // The letter shrinks to zero over 50 ms after a 150 ms wait, then grows back to
                // full size with the same timing.
                letter.ScaleTo(Vector2.Zero, 
                    TimeSpan.FromMilliseconds(150), 
                    TimeSpan.FromMilliseconds(50), 
                    null, 
                    () => {letter.ScaleTo(Vector2.One, TimeSpan.FromMilliseconds(150), TimeSpan.FromMilliseconds(50));}, 
                    null, 
                    false);

                angle = MathHelper.WrapAngle(angle + deltaAngle);
            }

            // Running button animations are stopped before new ones start. Rotation and scale each
            // run two chained 350 ms steps, and the final callbacks set rotation to zero and scale
            // to one.
            _shuffleButton.StopAnimation();
            _shuffleButton.RotateToDelta(-Angle.HalfCircle, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), null, () =>
            {
                _shuffleButton.RotateToDelta(Angle.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), null, () => {_shuffleButton.Rotation = Angle.Zero;});
            });
            _shuffleButton.ScaleTo(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), null, () =>
            {
                _shuffleButton.ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), null, () => {_shuffleButton.Scale = Vector2.One;});
            });

            _gameTimer.DelayMilliseconds(450, RestartHelpAnimation);
            SoundService.Instance.Play(Theme.ShuffleSound);
        }

        /// <summary>
        /// Acts only when the selected state changes, so repeated calls do not restart a scale
        /// animation. A zero duration sets the scale at once; otherwise it animates to 1.2 when
        /// selected or back to 1 when not.
        /// </summary>
        void SelectLetterSprite(LetterSprite letterSprite, bool selected, double selectMs=0, double unselectMs=0)
        {
            const float SelectedScale = 1.2f;

            var selectedScale = new Vector2(SelectedScale);

            if (letterSprite.IsSelected != selected)
            {
                letterSprite.IsSelected = selected;
                if (selected)
                {
                    if (selectMs == 0)
                    {
                        letterSprite.Scale = selectedScale;
                    }
                    else
                    {
                        letterSprite.ScaleTo(selectedScale, TimeSpan.Zero, TimeSpan.FromMilliseconds(selectMs));
                    }
                }
                else
                {
                    if (unselectMs == 0)
                    {
                        letterSprite.Scale = Vector2.One;
                    }
                    else
                    {
                        letterSprite.ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(unselectMs));
                    }
                }
            }
        }

        /// <summary>
        /// Resets the text, the index and every slot, and hides all selection lines. Letters scale
        /// back over 100 ms, and all hit radii return to normal.
        /// </summary>
        void ClearSelection()
        {
            _selection.Length = 0;
            Selection = string.Empty;

            _selectionIndex = -1;
            for (int i = 0; i < MaxInputLength; i++)
            {
                _selectionLetters[i] = null;
                _selectionLines[i].Visible = false;
            }
            foreach (var letter in _letterSprites)
            {
                if (letter != null)
                    SelectLetterSprite(letter, false, 0, 100);
            }

            ResetHitTargets();
        }

        /// <summary>
        /// The task and the event get the word before ClearSelection empties Selection.
        /// TrySetResult has no effect on a task that is already completed, so a second word without
        /// a new GetWordAsync reaches only the event.
        /// </summary>
        void EndSelection()
        {
            _tcs?.TrySetResult(Selection);
            SelectionEnded?.Invoke(this, Selection);
            ClearSelection();
        }

        /// <summary>
        /// The sound is chosen by text length after the change, so a third single-character letter
        /// plays WheelSelectSound[2].
        /// </summary>
        void OnSelectionAdded()
        {
            if (_selection.Length > 0)
            {
                var sound = Theme.WheelSelectSound[_selection.Length - 1];
                SoundService.Instance.Play(sound);
            }

            UpdateSelection();
        }

        /// <summary>
        /// The sound is chosen by the length left after removal; for example, going from three
        /// letters to two plays WheelUnselectSound[1], and removing the only letter plays nothing.
        /// </summary>
        void OnSelectionRemoved()
        {
            if (_selection.Length > 0)
            {
                var sound = Theme.WheelUnselectSound[_selection.Length - 1];
                SoundService.Instance.Play(sound);
            }

            UpdateSelection();
        }

        void UpdateSelection()
        {
            Selection = _selection.ToString();
            if(SelectionChanged != null)
                SelectionChanged(this, Selection);
        }

        public override void Load()
        {
            base.Load();

            _letterSpriteBatch = new SpriteBatch<LetterSprite>();
            // An empty array lets layout, Enabled and ClearSelection run before SetChoices.
            _letterSprites = new LetterSprite[0];

            for (int i = 0; i < _selectionLines.Length; i++)
            {
                _selectionLines[i] = new Line
                {
                    Color = _selectionColor, 
                    Thickness = 6, 
                    Visible = false,
                };
                _demoLines[i] = new TextureLine
                {
                    Texture = Theme.DashedLineTexture,
                    Color = _selectionColor*0.5f,
                    Visible = false,
                };
            }

            // Touching the button runs Shuffle.
            _shuffleButton = new ShuffleButton()
            {
                Origin = Origin.Center,
                Icon = Theme.ShuffleIconTexture,
                ForegroundColor = Theme.BlackColor,
                TouchedAction = Shuffle,
            };
            AddChild(_shuffleButton);

            _gameTimer = new GameTimer();
        }

        public override void Measure()
        {
            base.Measure();

            // Sizes come from the smaller side. For example, a 600x800 control gives 105 px
            // letters, letters on a 216 px radius, hit centres on a 300 px radius and a 360 px
            // radius for the whole control. The letter hit radii set in SetChoices are fixed pixel
            // values.
            var diameter = Math.Min(Size.Width, Size.Height);
            var letterSize = new Size((int) (diameter * 0.175f));
            foreach (var letter in _letterSprites)
            {
                letter.Size = letterSize;
            }

            _letterPositionRadius = diameter * 0.36f;
            _letterHitTargetsRadius = diameter / 2;
            _controlHitTestRadius = ((diameter * 0.5f) * 1.2f);
            _controlHitTestRadiusSquared = _controlHitTestRadius * _controlHitTestRadius;

            _shuffleButton.Size = new Size(120);
        }

        public override void Arrange()
        {
            base.Arrange();

            _center = RenderBounds.Center.ToVector2();
            _shuffleButton.Position = _center;

            // Letters set before the first layout, or kept through a resize, move to the new
            // centre and radius.
            float angle = MathHelper.Pi * -0.5f;
            float deltaAngle = MathHelper.TwoPi / _letterSprites.Length;
            for (int i = 0; i < _letterSprites.Length; i++)
            {
                var letter = _letterSprites[i];
                letter.Position = new Vector2(
                    _center.X + (float)(_letterPositionRadius * Math.Cos(angle)),
                    _center.Y + (float)(_letterPositionRadius * Math.Sin(angle)));
                letter.HitTestCenter = new Vector2(
                    _center.X + (float)(_letterHitTargetsRadius * Math.Cos(angle)),
                    _center.Y + (float)(_letterHitTargetsRadius * Math.Sin(angle)));
                angle = MathHelper.WrapAngle(angle + deltaAngle);
            }

            // The hint is rebuilt because its hand path and demo lines hold letter positions taken
            // when it was built.
            RestartHelpAnimation();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _gameTimer.Update(gameTime);
            _letterSpriteBatch.Update(gameTime);
            // The hand moves only while its animation runs, so between segments it stays where the
            // last one left it.
            if (_handAnimation.IsRunning)
            {
                _handAnimation.Update(gameTime);
                _handPosition = _handAnimation.Value;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            context.DrawTexture(
                Theme.WheelBackgroundTexture, 
                _center, 
                Color.White * 1.0f,
                Angle.Zero, 
                Origin.Center, 
                Vector2.One);

            // Dashed demo lines are drawn only while the hint loops, beneath the selection lines
            // and the letters.
            if (_helpAnimation != null && _helpAnimation.IsRunning)
            {
                foreach (var demoLine in _demoLines)
                {
                    demoLine.Draw(context);
                }
            }

            foreach (var line in _selectionLines)
            {
                line.Draw(context);
            }

            _letterSpriteBatch.Draw(context, gameTime);
        }

        public override void DrawForeground(DrawContext context, GameTime gameTime)
        {
            base.DrawForeground(context, gameTime);

            if (_helpAnimation != null && _helpAnimation.IsRunning)
            {
                // Drawn in the foreground pass, above the letters, with the origin on the top edge
                // at 0.2 of the texture's width.
                context.DrawTexture(Theme.HandIconTexture, _handPosition, Color.White, Angle.Zero, new Origin(0.2f, 0f), Vector2.One);
            }
        }

        /// <summary>
        /// A circle 1.2 times the wheel radius, so touches just outside the drawn wheel still
        /// count; HandlePointerEvent uses it to cancel a drag that leaves.
        /// </summary>
        public override bool HitTest(Vector2 point)
        {
            var delta = point - _center;
            return delta.LengthSquared() <= _controlHitTestRadiusSquared;
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Children such as the shuffle button get the event first unless the pointer is
            // captured. Any touch index other than 0 is ignored.
            if((e.IsPointerCaptured == false && base.HandlePointerEvent(e))
                || e.TouchIndex != 0)
                return false;

            // During a drag, events from any other pointer are refused.
            if (_isSelectionInProgress)
            {
                if (_activePointerId != e.PointerId)
                    return false;
            }

            if (e.State == PointerEventState.Began)
            {
                if(!_isSelectionInProgress)
                {
                    // A drag starts only when none is running, and the pointer is captured so its
                    // later events come here.
                    _activePointerId = e.PointerId;
                    _isSelectionInProgress = true;
                    _activeSelection = null;
                    CapturePointer(e.PointerId);
                }
                else
                {
                    return false;
                }
            }
            else if (e.State == PointerEventState.Ended)
            {
                // Ended is handled even when no drag is running, and it ends the current word,
                // which may be empty.
                _isSelectionInProgress = false;
                _activeSelection = null;
                ReleasePointer(e.PointerId);
                EndSelection();
                return true;
            }
            if (!_isSelectionInProgress)
                return false;

            var pos = e.GetPosition(this);

            // Make sure point is within the wheel
            if (!HitTest(pos))
            {
                // Are we tracking a selection?
                if (_activeSelection != null)
                {
                    // Cancel active selection, which clears all existing selections as well.
                    _isSelectionInProgress = false;
                    _activeSelection = null;
                    ReleasePointer(e.PointerId);
                    ClearSelection();
                    SelectionChanged?.Invoke(this, Selection);
                    SoundService.Instance.Play(Theme.DeselectWordSound);
                }
                // Outside the wheel the event is consumed either way. If no letter has been
                // touched yet, the drag stays active.
                return true;
            }

            if(_selectionIndex >= 0)
            {
                // The open end of the newest line follows the finger.
                _selectionLines[_selectionIndex].B = pos;
            }

            // The first letter hit is taken. If a second letter is also hit, the choice switches
            // to whichever letter, of all of them, has its drawn position nearest the finger.
            // findClosest ends up true whenever any letter was hit.
            LetterSprite targetLetterSprite = null;
            int index = 0;
            bool findClosest = false;
            for (int i = 0; i < _letterSprites.Length; i++)
            {
                var letterSprite = _letterSprites[i];
                if (letterSprite.HitTest(pos))
                {
                    if (findClosest)
                    {
                        float minDistance = float.MaxValue;
                        for (int j = 0; j < _letterSprites.Length; j++)
                        {
                            var candidateSprite = _letterSprites[j];
                            var distance = (pos - candidateSprite.Position).LengthSquared();
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                index = j;
                                targetLetterSprite = candidateSprite;
                            }
                        }
                        break;
                    }
                    else
                    {
                        targetLetterSprite = letterSprite;
                        index = i;
                        findClosest = true;
                    }
                }
            }

            // Runs only when the finger reaches a letter other than the last one handled, so
            // resting on a letter does nothing.
            if (findClosest && targetLetterSprite != _activeSelection)
            {
                // Neighbours wrap around the ring; for example, with 6 letters, index 0 has
                // neighbours 5 and 1. Neighbours and selected letters get the reduced radius, all
                // others the normal one.
                int nextIndex = index + 1;
                if (nextIndex >= _letterSprites.Length)
                    nextIndex = 0;
                int prevIndex = index - 1;
                if (prevIndex < 0)
                    prevIndex = _letterSprites.Length - 1;
                for (int i = 0; i < _letterSprites.Length; i++)
                {
                    var letterSprite = _letterSprites[i];
                    if(i == prevIndex || i == nextIndex || _letterSprites[i].IsSelected)
                    {
                        letterSprite.HitTestRadius = _reducedLetterHitTargetRadius;
                    }
                    else
                    {
                        letterSprite.HitTestRadius = _normalLetterHitTargetRadius;
                    }
                }
                // An unselected letter is appended: the previous line is pinned to this letter's
                // centre and a new line starts here.
                if (!targetLetterSprite.IsSelected)
                {
                    SelectLetterSprite(targetLetterSprite, true);

                    if (_selectionIndex >= 0)
                        _selectionLines[_selectionIndex].B = targetLetterSprite.Position;
                    _selectionIndex++;
                    _selection.Append(targetLetterSprite.Letter);
                    _selectionLetters[_selectionIndex] = targetLetterSprite;
                    var selectionLine = _selectionLines[_selectionIndex];
                    selectionLine.A = targetLetterSprite.Position;
                    selectionLine.B = targetLetterSprite.Position;
                    selectionLine.Visible = true;

                    OnSelectionAdded();
                }
                else if (_selectionIndex > 0 && targetLetterSprite == _selectionLetters[_selectionIndex - 1])
                {
                    // Sliding back onto the letter before the newest removes the newest. Its line
                    // is hidden and as many characters as its Letter holds are cut, so
                    // multi-character letters go whole. Touching any other selected letter changes
                    // nothing.
                    var letterSprite = _selectionLetters[_selectionIndex];
                    SelectLetterSprite(letterSprite, false);
                    
                    _selectionLetters[_selectionIndex] = null;
                    _selectionLines[_selectionIndex].Visible = false;
                    _selectionIndex--;

                    var letterCount = letterSprite.Letter.Length;
                    _selection.Length -= letterCount;

                    OnSelectionRemoved();
                }
                // Recorded in every case, so this letter is not handled again until the finger
                // moves to another one.
                _activeSelection = targetLetterSprite;
            }
            return true;
        }

        /// <summary>
        /// The null check lets this run before Load.
        /// </summary>
        void ResetHitTargets()
        {
            if (_letterSprites != null)
            {
                foreach (var letter in _letterSprites)
                {
                    letter.HitTestRadius = _normalLetterHitTargetRadius;
                }
            }
        }

        /// <summary>
        /// Only the task from the latest call is completed, and that happens on the next
        /// EndSelection.
        /// </summary>
        public Task<string> GetWordAsync()
        {
            _tcs = new TaskCompletionSource<string>();
            return _tcs.Task;
        }

        public void ShowHelpAnimation(string word)
        {
            _helpWord = word;
            var segmentDuration = TimeSpan.FromMilliseconds(500);
            var letterSprites = new List<LetterSprite>();
            // Each word character takes the first wheel letter not yet taken whose first
            // character is that character, so a repeated letter is passed once per copy.
            foreach (char letter in word)
            {
                foreach(var letterSprite in _letterSprites)
                {
                    if(letterSprite.Letter[0] == letter && !letterSprites.Contains(letterSprite))
                    {
                        letterSprites.Add(letterSprite);
                        break;
                    }
                }
            }

            _helpAnimation?.Stop();
            _handAnimation?.Stop();
            _gameTimer.Clear();
            // Lines of an earlier, longer hint are hidden, so only this word's path is drawn.
            foreach (var demoLine in _demoLines)
            {
                demoLine.Visible = false;
            }

            var animation = new Animation();

            var lastLetter = letterSprites[0];
            for (int i = 1; i < letterSprites.Count; i++)
            {
                IEasingFunction easingFunction;
                TimeSpan delay;
                if(i == 1)
                {
                    // The hand starts on the first letter and waits there 500 ms before the first
                    // segment.
                    _handPosition = lastLetter.Position;
                    delay = segmentDuration;
                    easingFunction = new CubicEase(EasingMode.EaseIn);
                }
                else if(i == (letterSprites.Count - 1))
                {
                    // AndThen makes each later segment start after the previous one finishes.
                    animation.AndThen();
                    delay = TimeSpan.Zero;
                    easingFunction = new CubicEase(EasingMode.EaseIn);
                }
                else
                {
                    animation.AndThen();
                    delay = TimeSpan.Zero;
                    easingFunction = new CubicEase(EasingMode.EaseIn);
                }
                var letter = letterSprites[i];
                AddHelpAnimationSegment(animation, lastLetter, letter, delay, segmentDuration, easingFunction);

                var demoLine = _demoLines[i-1];
                demoLine.A = lastLetter.Position;
                demoLine.B = letter.Position;
                demoLine.Visible = true;

                lastLetter = letter;
            }

            // Each loop ends with a 500 ms pause before it repeats. The pause runs on _gameTimer,
            // the timer that Shuffle, StopAnimation and this method clear.
            animation.AndThen().Add(complete =>
            {
                _gameTimer.Delay(segmentDuration, complete);
            });

            animation.Loop().Start();
            _helpAnimation = animation;

        }

        /// <summary>
        /// The segment's completion callback is passed to the hand animation, so the sequence
        /// advances when the hand arrives. The shared _handAnimation is reconfigured for each
        /// segment, since segments run one at a time.
        /// </summary>
        void AddHelpAnimationSegment(Animation animation, LetterSprite from, LetterSprite to, TimeSpan delay, TimeSpan duration, IEasingFunction ease)
        {
            animation.Add(callback =>
            {
                _handAnimation.EasingFunction = ease;
                _handAnimation.Start(from.Position, to.Position, delay, duration, callback, null);
            });
        }

        /// <summary>
        /// Rebuilds the hint only if one was shown and not stopped since.
        /// </summary>
        void RestartHelpAnimation()
        {
            if(_helpWord != null)
            {
                ShowHelpAnimation(_helpWord);
            }
        }

        /// <summary>
        /// Clearing _helpWord stops Arrange and Shuffle from bringing the hint back.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();
            _helpWord = null;
            _helpAnimation?.Stop();
            _handAnimation.Stop();
            _gameTimer.Clear();
        }
    }
}
