/*
 * Plays an animated character whose spritesheets come from ThemeManager when Load runs, and runs
 * an idle loop in which the first two idle sheets hand off to each other through completion
 * callbacks. Touch, look and celebration sheets take over as the active sheet and return to that
 * loop when they finish. The push sheet is awaited instead and does not return to the loop. Update
 * ticks a GameTimer and then the active sheet, and Draw draws only the active sheet. Pointer input
 * goes through a tap recognizer, limited by a hit rectangle computed in Arrange. StopAnimation
 * cancels pending delays and stops and unloads every sheet.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.PlatformServices;
using MatchWords.Controls;
using MatchWords.Model;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchWords.View
{
    /// <summary>
    /// Represents the Bingo character, including its various animations.
    /// </summary>
    public sealed class BingoView : Control
    {
        /// <summary>
        /// Only entries 0 and 1 are ever played, so a non-null array needs at least two sheets once
        /// StartAnimation runs.
        /// </summary>
        private AnimatedSpritesheet[]? _idleAnimations;
        private AnimatedSpritesheet? _touchAnimation;
        private AnimatedSpritesheet? _pushAnimation;
        private AnimatedSpritesheet? _lookAnimation;
        private AnimatedSpritesheet? _celebrationAnimation;
        /// <summary>
        /// The sheet that Update advances, Draw renders and IsAnimating reports on; it is replaced
        /// just before each animation starts.
        /// </summary>
        private AnimatedSpritesheet? _activeAnimation;
        /// <summary>
        /// Used only to delay the start of the look animation; it advances in Update and is emptied
        /// by StopAnimation.
        /// </summary>
        private readonly GameTimer _gameTimer;
        private readonly TapGestureRecognizer _tapRecognizer;
        /// <summary>
        /// Stays at the default empty rectangle until the first Arrange, so HitTest finds no hits
        /// before layout.
        /// </summary>
        private Rectangle _hitRectangle;
        /// <summary>
        /// Passed to every Draw of the active sheet; only Flip sets it, and nothing sets it back.
        /// </summary>
        private FlipOptions _flipOptions;
        /// <summary>
        /// Created in Load, and the sound pickers dereference it, so they need Load to have run
        /// first.
        /// </summary>
        private RandomSequenceGenerator? _random;

        /// <summary>
        /// Initializes a new instance of the <see cref="BingoView"/> class.
        /// </summary>
        public BingoView(bool isInStartScene)
        {
            IsInStartScene = isInStartScene;
            // Only BeginGesture has an effect, so the touch animation starts when the pointer goes
            // down rather than on a finished tap; the other three handlers are empty.
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                BeginGesture = OnBeginGesture,
                EndGesture = OnEndGesture,
                Tapped = OnTapped,
                LongPressed = OnLongPressed,
            };
            _gameTimer = new();
            // Lets the control receive pointer events, which HitTest then restricts to the hit
            // rectangle.
            HitTestVisible = true;
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        /// <inheritdoc/>
        public override void Load()
        {
            base.Load();

            // Only references are kept here; each sheet is loaded just before it plays and
            // unloaded in StopAnimation.
            _idleAnimations = Theme.BingoIdleAnimatedSpritesheets;
            _touchAnimation = Theme.BingoTouchAnimatedSpritesheet;
            _pushAnimation = Theme.BingoPushAnimatedSpritesheet;
            _lookAnimation = Theme.BingoLookAnimatedSpritesheet;
            _celebrationAnimation = Theme.BingoCelebrationAnimatedSpritesheet;
            // Seeded from a fresh Random, so each Load gives a different shuffle order.
            _random = new RandomSequenceGenerator(new Random().Next(), false);
        }

        /// <inheritdoc/>
        public override void Arrange()
        {
            base.Arrange();

            // Corners are fixed fractions of the control size; for 960x1080 they are about (300,
            // 389.999) and (700.03, 849.96), giving a rectangle at (300, 389) of size 401x460,
            // since flooring the origin and ceiling the size covers the whole fractional area.
            var bingoRectanglePoint1 = new Vector2(Size.Width * 0.3125f, Size.Height * 0.36111f);
            var bingoRectanglePoint2 = new Vector2(Size.Width * 0.7292f, Size.Height * 0.787f);
            _hitRectangle = new Rectangle(
                (int)MathF.Floor(bingoRectanglePoint1.X),
                (int)MathF.Floor(bingoRectanglePoint1.Y),
                (int)MathF.Ceiling(bingoRectanglePoint2.X - bingoRectanglePoint1.X),
                (int)MathF.Ceiling(bingoRectanglePoint2.Y - bingoRectanglePoint1.Y));
        }

        /// <summary>
        /// Gets a value indicating whether an animation is in progress.
        /// </summary>
        public bool IsAnimating => _activeAnimation?.IsAnimating ?? false;

        /// <summary>
        /// Starts the character animation process.
        /// </summary>
        public void StartAnimation()
        {
            // Does nothing if Load has not set the idle sheets.
            DoIdleAnimation();
        }

        private void DoIdleAnimation()
        {
            if (_idleAnimations == null)
                return;

            _idleAnimations[0].Load();
            _activeAnimation = _idleAnimations[0];
            // Non-repeating, and its completion callback starts sheet 1, whose callback calls back
            // here, so the two sheets alternate until another animation or StopAnimation takes
            // over.
            _idleAnimations[0].StartAnimation(repeat: false, ContinueIdleAnimation);
        }

        private void ContinueIdleAnimation()
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // Reached only from sheet 0's callback, so the array is already known to be non-null
            // here.
            _idleAnimations[1].Load();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _activeAnimation = _idleAnimations[1];
            _idleAnimations[1].StartAnimation(repeat: false, DoIdleAnimation);
        }

        /// <summary>
        /// Plays the tap (tickle) animation.
        /// </summary>
        public void DoTouchAnimation()
        {
            if (_touchAnimation == null)
                return;

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            _touchAnimation.Load();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _activeAnimation = _touchAnimation;
            _touchAnimation.StartAnimation(repeat: false, DoIdleAnimation);
            // The sound starts together with the animation.
            SoundService.Instance.Play(GetTouchSound());
        }

        /// <summary>
        /// Position within the tickle sounds; it cycles 0, 1, 2.
        /// </summary>
        private int _touchSoundIndex = 0;
        private SoundEffectAsset GetTouchSound()
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // Shuffle runs at the start of each cycle of three. For example, calls one to three
            // play entries 0, 1 and 2, and the fourth call shuffles again and plays entry 0.
            if (_touchSoundIndex == 0)
                _random.Shuffle(Theme.BingoTickleSound);
#pragma warning restore CS8602 // Dereference of a possibly null reference.

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            var sound = Theme.BingoTickleSound[_touchSoundIndex];
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            // The fixed modulus means the array needs at least three entries and anything past
            // index 2 is never played.
            _touchSoundIndex = (_touchSoundIndex + 1) % 3;
            return sound;
        }

        /// <summary>
        /// Plays the start button push animation.
        /// </summary>
        /// <returns></returns>
        public async Task DoPushButtonAnimation()
        {
            if (_pushAnimation == null)
                return;

            // The control is disabled only while the push animation is awaited.
            Enabled = false;
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            _pushAnimation.Load();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _activeAnimation = _pushAnimation;
            // Two sounds start at once: the level start sound and a voice line from the shuffled
            // push set.
            SoundService.Instance.Play(Theme.LevelStartSound);
            SoundService.Instance.Play(GetPushButtonSound());
            // No idle callback follows, so the push sheet stays active afterwards and Draw keeps
            // leaving out the console texture until another animation starts.
            await _pushAnimation.PlayAnimationAsync();
            Enabled = true;
        }

        private int _pushButtonSoundIndex = 0;
        private SoundEffectAsset GetPushButtonSound()
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            if (_pushButtonSoundIndex == 0)
                _random.Shuffle(Theme.BingoStartSound);
#pragma warning restore CS8602 // Dereference of a possibly null reference.

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            var sound = Theme.BingoStartSound[_pushButtonSoundIndex];
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _pushButtonSoundIndex = (_pushButtonSoundIndex + 1) % 3;
            return sound;
        }

        /// <summary>
        /// Plays the look animation.
        /// </summary>
        public void DoLookAnimation()
        {
            if (_lookAnimation == null)
                return;

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // The sheet loads now but starts only after 750 ms of game time on _gameTimer; until
            // then the previous animation keeps playing, and StopAnimation's Clear cancels the
            // pending start.
            _lookAnimation.Load();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _gameTimer.Delay(TimeSpan.FromMilliseconds(750), () =>
            {
                _activeAnimation = _lookAnimation;
                _lookAnimation.StartAnimation(repeat: false, DoIdleAnimation);
                SoundService.Instance.Play(GetLookSound());
            });
        }

        private int _lookSoundIndex = 0;
        private SoundEffectAsset GetLookSound()
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // Same cycle of three with a shuffle at each wrap as the tickle sounds, here over the
            // grapes sounds.
            if (_lookSoundIndex == 0)
                _random.Shuffle(Theme.BingoGrapesSound);
#pragma warning restore CS8602 // Dereference of a possibly null reference.

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            var sound = Theme.BingoGrapesSound[_lookSoundIndex];
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _lookSoundIndex = (_lookSoundIndex + 1) % 3;
            return sound;
        }

        /// <summary>
        /// Plays the celebration animation.
        /// </summary>
        public void DoCelebrationAnimation()
        {
            if (_celebrationAnimation == null)
                return;

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            _celebrationAnimation.Load();
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _activeAnimation = _celebrationAnimation;
            // Returns to the idle loop, starting at sheet 0, when it finishes.
            _celebrationAnimation.StartAnimation(repeat: false, DoIdleAnimation);
            SoundService.Instance.Play(GetCelebrationSound());
        }

        private int _celebrationSoundIndex = 0;
        private SoundEffectAsset GetCelebrationSound()
        {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // Same cycle of three as the other pickers, over the celebration sounds.
            if (_celebrationSoundIndex == 0)
                _random.Shuffle(Theme.BingoBingoSound);
#pragma warning restore CS8602 // Dereference of a possibly null reference.

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            var sound = Theme.BingoBingoSound[_celebrationSoundIndex];
#pragma warning restore CS8602 // Dereference of a possibly null reference.
            _celebrationSoundIndex = (_celebrationSoundIndex + 1) % 3;
            return sound;
        }

        /// <inheritdoc/>
        public override void StopAnimation()
        {
            base.StopAnimation();
            // Cleared before unloading so a pending look start cannot fire on an unloaded sheet.
            _gameTimer.Clear();

            if (_idleAnimations != null)
            {
                foreach (var idleAnimation in _idleAnimations)
                {
                    // Each sheet is stopped before it is unloaded; a later play loads it again.
                    idleAnimation.StopAnimation();
                    idleAnimation.Unload();
                }
            }

            if (_touchAnimation != null)
            {
                _touchAnimation.StopAnimation();
                _touchAnimation.Unload();
            }

            if (_pushAnimation != null)
            {
                _pushAnimation.StopAnimation();
                _pushAnimation.Unload();
            }

            if (_lookAnimation != null)
            {
                _lookAnimation.StopAnimation();
                _lookAnimation.Unload();
            }

            if (_celebrationAnimation != null)
            {
                _celebrationAnimation.StopAnimation();
                _celebrationAnimation.Unload();
            }
        }

        /// <summary>
        /// Flips the view to face the opposite direction.
        /// </summary>
        public void Flip()
        {
            // Always sets a horizontal flip, so calling it twice still leaves the character
            // flipped.
            _flipOptions = FlipOptions.FlipHorizontally;
        }

        /// <inheritdoc/>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The timer runs first so that a delayed look start that fires in this frame sets
            // _activeAnimation, and the line below then updates that sheet in the same frame.
            _gameTimer.Update(gameTime);
            _activeAnimation?.Update(gameTime);
        }

        /// <inheritdoc/>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // In the start scene a still console texture is drawn at the origin at half scale
            // beneath the character, except while the push sheet is active.
            if (IsInStartScene && _activeAnimation != _pushAnimation)
            {
                context.DrawTexture(Theme.ConsoleStillTexture, Vector2.Zero, Color.White, Angle.Zero, Vector2.Zero, new Vector2(0.5f));
            }

            // Drawn after the console texture so the character appears on top.
            _activeAnimation?.Draw(context, gameTime, _flipOptions);
        }

        /// <inheritdoc/>
        public override bool HitTest(Vector2 point)
        {
            return _hitRectangle.Contains(point);
        }

        /// <inheritdoc/>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Every pointer event is passed to the recognizer, and its return value is returned.
            return _tapRecognizer.HandlePointerEvent(e);
        }

        /// <summary>
        /// Gets a value indicating whether this view is being shown in the startup scene.
        /// </summary>
        public readonly bool IsInStartScene;

        /// <summary>
        /// The only gesture that does anything: it plays the touch animation and a tickle sound.
        /// </summary>
        private void OnBeginGesture(PointerEventArgs e) { DoTouchAnimation(); }
        private void OnEndGesture(PointerEventArgs e) { }
        private void OnTapped(TappedEventArgs e) { }
        private void OnLongPressed() { }
    }
}
