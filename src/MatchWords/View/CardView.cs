/*
 * Draws a playing card from a Card model and animates it. The constructor links the model back to
 * this view and picks its theme. Load must run before Update or Draw, because it creates the text
 * infos and the hint sprite list they use. Each frame, Update advances the wobble, bounce, pulse
 * and hint sprite animations. Draw folds those values into its own transform, draws the card in
 * local coordinates around the origin, then restores the caller's transform. Draw also copies
 * title, corner and hint changes from the model.
 */
using NorreTo.Game;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace MatchWords.View
{
    public sealed class CardView : Sprite
    {
        public CardView(Card card)
        {
            _card = card;
            card.View = this;
            CardTheme = Theme.CardThemes[card.CardThemeId];
        }

        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Setting this also calls Pulse, so assigning true restarts the pulse from scale 1 and
        /// false resets it.
        /// </summary>
        public bool IsMatched
        {
            get => _isMatched;
            set
            {
                _isMatched = value;
                Pulse(value);
            }
        }

        public override void Load()
        {
            base.Load();

            // The null check lets repeated Load calls keep the existing text infos and hint
            // sprites.
            if(_titleDrawInfo == null)
            {
                _titleDrawInfo = new TextDrawInfo(Theme.CardNormalFont);
                _cornerDrawInfos[(int)Card.CardCorner.TopLeft] = new TextDrawInfo(Theme.CardNormalFont);
                _cornerDrawInfos[(int)Card.CardCorner.TopRight] = new TextDrawInfo(Theme.CardNormalFont);
                _cornerDrawInfos[(int)Card.CardCorner.BottomLeft] = new TextDrawInfo(Theme.CardNormalFont);
                _cornerDrawInfos[(int)Card.CardCorner.BottomRight] = new TextDrawInfo(Theme.CardNormalFont);
                _hintSprites = new List<HintSprite>();
            }
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if(_wobbleRotateAnimation.IsRunning)
            {
                _wobbleRotateAnimation.Update(gameTime);
                _wobbleRotation = Angle.FromRadians(_wobbleRotateAnimation.Value);
            }

            if(_bounceTranslateAnimation.IsRunning)
            {
                _bounceTranslateAnimation.Update(gameTime);
                _bounceTranslation = _bounceTranslateAnimation.Value;
            }

            // Hint sprites are advanced here, which drives the letter pop-in that UpdateHint
            // starts.
            for(var i = 0; i < _hintSprites.Count; i++)
            {
                var hintSprite = _hintSprites[i];
                hintSprite.InternalUpdate(gameTime);
            }

            if(_pulseAnimation.IsRunning)
            {
                _pulseAnimation.Update(gameTime);
                _pulseScale = _pulseAnimation.Value;
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            // The caller's transform and opacity are saved so the batch can be restarted with them
            // at the end, for whatever is drawn after this card.
            var inheritedTransformMatrix = context.InheritedTransformMatrix;
            var inheritedOpacity         = context.InheritedOpacity;

            context.EndDraw();

            // Scale, rotation and translation are applied in that order, before the inherited
            // matrix. The pulse multiplies the scale, the wobble adds to the rotation and the
            // bounce adds to the translation, so these effects never overwrite the sprite's own
            // Scale, Rotation or Translation.
            var transformMatrix = Matrix.CreateScale(Scale.X * _pulseScale, Scale.Y * _pulseScale, 1) *
                        Matrix.CreateRotationZ(Rotation.Radians + _wobbleRotation.Radians) * 
                        Matrix.CreateTranslation(Position.X + Translation.X + _bounceTranslation.X, Position.Y + Translation.Y + _bounceTranslation.Y, 0) * 
                        inheritedTransformMatrix;
            
            context.BeginDraw(transformMatrix, inheritedOpacity * Opacity);

            var position = Vector2.Zero;

            // Text infos are reassigned only when the model's string differs from the last copy.
            // The cached corners start null, so the first non-null corner turns on corner mode,
            // which replaces the centered title or icon.
            if(_title != _card.Title)
            {
                _titleDrawInfo.Text = _card.Title;
                _title = _card.Title;
            }

            for(var i = 0; i < _corners.Length; i++)
            {
                if(_corners[i] != _card.Corners[i])
                {
                    _cornerDrawInfos[i].Text = _card.Corners[i];
                    _corners[i] = _card.Corners[i];
                    _hasCorners = true;
                }
            }

            var rect = new Rectangle((int)(position.X - (Size.Width * 0.5f)), (int)(position.Y - (Size.Width * 0.5f)), Size.Width, Size.Height);

            var textColor = IsMatched ? Color.White : Theme.BlackColor;

            // Matched cards swap which layer carries the theme color: the card texture is tinted
            // over a white background instead of the background being tinted, and the text turns
            // white.
            if(IsMatched)
            {
                context.DrawTexture(Theme.CardBackgroundTexture, position, Color.White, Angle.Zero, Origin.Center, Vector2.One);
                context.DrawTexture(CardTheme.Texture, position, CardTheme.Color, Angle.Zero, Origin.Center, Vector2.One);
            }
            else
            {
                context.DrawTexture(Theme.CardBackgroundTexture, position, CardTheme.Color, Angle.Zero, Origin.Center, Vector2.One);
                context.DrawTexture(CardTheme.Texture, position, Color.White, Angle.Zero, Origin.Center, Vector2.One);                
            }

            if(_hasCorners)
            {
                // Corner labels sit 26% of the width from the center on each axis, e.g. 52 px for
                // a 200 px card.
                var offset = Size.Width * 0.26f;

                context.DrawText(_cornerDrawInfos[(int)Card.CardCorner.TopLeft], position + new Vector2(-offset, -offset), textColor, Origin, Vector2.One);
                context.DrawText(_cornerDrawInfos[(int)Card.CardCorner.TopRight], position + new Vector2(offset, -offset), textColor, Origin, Vector2.One);
                context.DrawText(_cornerDrawInfos[(int)Card.CardCorner.BottomLeft], position + new Vector2(-offset, offset), textColor, Origin, Vector2.One);
                context.DrawText(_cornerDrawInfos[(int)Card.CardCorner.BottomRight], position + new Vector2(offset, offset), textColor, Origin, Vector2.One);
            }
            else
            {
                if(CardTheme.Icon != null)
                    context.DrawTexture(CardTheme.Icon, new Vector2(position.X, rect.Y + 108), textColor, Angle.Zero, Origin.Center, Vector2.One);
                else
                    context.DrawText(_titleDrawInfo, new Vector2(position.X, rect.Y + 108), textColor, Origin, Vector2.One);
            }

            // UpdateHint runs only when the model's ChangeVersion moves. The synced value starts
            // at 0, so a card whose version is already nonzero syncs on its first draw.
            if(_syncedChangeVersion != _card.ChangeVersion)
            {
                UpdateHint(_card.Hint);
                _syncedChangeVersion = _card.ChangeVersion;
            }

            // Hint size is recomputed only when the sprite count changes. The scale is capped at
            // 1.45 and otherwise fits the row into 300 px. For example, 4 letters get 66x101,
            // while 8 letters get 300/368 ≈ 0.815 and 37x57.
            if(_hintSprites.Count != _cachedHintSpritesCount)
            {
                if(_hintSprites.Count > 0)
                {
                    var sizeScale = Math.Min(1.45f, 300.0f / (46 * _hintSprites.Count));
                    _hintSize = new Size((int)(46 * sizeScale), (int)(70 * sizeScale));
                }

                _cachedHintSpritesCount = _hintSprites.Count;
            }

            // An X offset of (w - w*n)/2 centers the row of center-origin sprites, e.g. -129.5 for
            // 8 sprites 37 px wide. Y is zero with corners, otherwise a quarter of the card height
            // below center.
            _hintStartOffset = new Vector2((_hintSize.Width - (_hintSize.Width * _hintSprites.Count)) * 0.5f, _hasCorners ? 0 : (Size.Height * 0.25f));

            for(var i = 0; i < _hintSprites.Count; i++)
            {
                var hintSprite = _hintSprites[i];
                
                hintSprite.Size = _hintSize;
                hintSprite.Position = new Vector2(position.X + _hintStartOffset.X + _hintSize.Width * i, position.Y + _hintStartOffset.Y);
                
                hintSprite.InternalDraw(context, gameTime);
            }

            // Draw the aging line
            var bonusPercentRemaining = _card.BonusPercentRemaining;

            // The red bar starts 40 px in from the left edge, 55% of the way down. Its length is
            // (Width - 80) times the remaining fraction, so a 200 px card at 0.5 draws 60 px. A
            // fraction of zero or less draws nothing.
            if(bonusPercentRemaining > 0)
            {
                context.DrawLine(new Vector2(rect.Left + 40, rect.Top + (0.55f * rect.Height)), 
                                 Angle.Zero, 
                                 (rect.Width - 80) * bonusPercentRemaining, 
                                 Theme.RedColor, 
                                 8);
            }

            context.EndDraw();
            context.BeginDraw(inheritedTransformMatrix, inheritedOpacity);           
        }

        private void UpdateHint(string hint)
        {
            if(string.IsNullOrEmpty(hint))
            {
                _hintSprites.Clear();
            }
            else
            {
                // Sprites are rebuilt only when the letter count changes; otherwise they are
                // reused, so unchanged letters keep their state.
                if(hint.Length != _hintSprites.Count)
                {
                    _hintSprites.Clear();
                    
                    for(var i = 0; i < hint.Length; i++)
                    {
                        var hintSprite = new HintSprite()
                        {
                            Font = Theme.SmallFont,
                            Origin = NorreTo.Game.Origin.Center,
                            BackgroundColor = Theme.BlackColor,
                        };

                        _hintSprites.Add(hintSprite);
                    }
                }

                for(var i = 0; i < hint.Length; i++)
                {
                    // A '-' marks an unrevealed slot, with no letter and a black background.
                    if(hint[i] == '-')
                    {
                        _hintSprites[i].Letter = null;
                        _hintSprites[i].BackgroundColor = Theme.BlackColor;
                    }
                    else if(string.CompareOrdinal(_hintSprites[i].Letter, 0, hint, i, 1) != 0)
                    {
                        // A letter that differs from the sprite's current one is set, and a null
                        // Letter on a new sprite compares as different. On ChangeVersion 1 the
                        // letter appears plain; later it turns red and shrinks from 4x to 1x over
                        // 250 ms.
                        _hintSprites[i].Letter = hint.Substring(i, 1);

                        if(_card.ChangeVersion == 1)
                        {
                            _hintSprites[i].BackgroundColor = Theme.BlackColor;
                        }
                        else
                        {
                            _hintSprites[i].BackgroundColor = Theme.RedColor;
                            _hintSprites[i].ScaleFrom(new Vector2(4, 4), Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), easingFunction: new CubicEase(EasingMode.EaseOut));
                        }
                    }
                    else
                    {
                        // Unchanged letters go back to black, which clears the red from the
                        // previous change.
                        _hintSprites[i].BackgroundColor = Theme.BlackColor;
                    }
                }
            }
        }

        public void Shake()
        {
            // Full steps are 150/6 = 25 ms, with 12.5 ms half steps at each end, so the whole
            // shake lasts 150 ms. The swing is ±7 px, then ±3.5 px, ending at zero.
            var duration = TimeSpan.FromMilliseconds(150);
            var fullStepDuration = (duration / 6);
            var halfStepDuration = (duration / 6) / 2;

            StopAnimation();

            // Each step starts the next from its action callback, so the steps run one after
            // another.
            TranslateFromDelta(Vector2.Zero, new Vector2(-7, 0), TimeSpan.Zero, halfStepDuration, action: () =>
            TranslateFromDelta(new Vector2(-7, 0), new Vector2(7, 0), TimeSpan.Zero, fullStepDuration, action: () =>
            TranslateFromDelta(new Vector2(7, 0), new Vector2(-7, 0), TimeSpan.Zero, fullStepDuration, action: () =>
            TranslateFromDelta(new Vector2(-7, 0), new Vector2(7, 0), TimeSpan.Zero, fullStepDuration, action: () =>
            TranslateFromDelta(new Vector2(7, 0), new Vector2(-3.5f, 0), TimeSpan.Zero, fullStepDuration, action: () =>
            TranslateFromDelta(new Vector2(-3.5f, 0), new Vector2(3.5f, 0), TimeSpan.Zero, fullStepDuration, action: () =>
            TranslateFromDelta(new Vector2(3.5f, 0), Vector2.Zero, TimeSpan.Zero, halfStepDuration, easingFunction: new LinearEase()),
            easingFunction: new LinearEase()),
            easingFunction: new LinearEase()),
            easingFunction: new LinearEase()),
            easingFunction: new LinearEase()),
            easingFunction: new LinearEase()),
            easingFunction: new LinearEase());
        }

        public void Collect(Vector2 to, Angle rotation)
        {
            // Setting IsMatched starts the pulse, but StopAnimation right after stops it again,
            // leaving only the matched colors.
            IsMatched = true;
            StopAnimation();
            
            // The card first grows to 1.1 times its scale over 250 ms. Then it moves to the
            // target, turns to the given angle and shrinks to zero together over 350 ms. The
            // move's callbacks set SortOrder to 100 and hide the card.
            ScaleTo(Scale * 1.1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), action: () =>
            {
                TranslateTo(to, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), endAction: () => { SortOrder = 100; }, action: () => { IsVisible = false; }, easingFunction: new CubicEase(EasingMode.EaseOut));
                RotateTo(rotation, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), easingFunction: new CubicEase(EasingMode.EaseOut));
                ScaleTo(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(350), easingFunction: new LinearEase());
            }, easingFunction: new CubicEase(EasingMode.EaseOut));
        }

        /// <summary>
        /// True eases from 1 to 1.05 over 250 ms and then hands over to PulseLoop; false stops the
        /// animation and resets the factor that Draw multiplies into the scale.
        /// </summary>
        public void Pulse(bool pulse)
        {
            if(pulse)
            {
                var scaleTo = 1.05f;

                _pulseAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
                _pulseAnimation.Start(1, scaleTo, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), () => PulseLoop(scaleTo), null);
            }
            else
            {
                _pulseAnimation.Stop();
                _pulseScale = 1f;
            }
        }

        /// <summary>
        /// Each cycle waits 1000 ms, eases back to 1 over 500 ms, grows to scaleTo again over 500
        /// ms and then calls itself, so the pulse repeats until it is stopped.
        /// </summary>
        private void PulseLoop(float scaleTo)
        {
            _pulseAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            _pulseAnimation.Start(scaleTo, 1, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(500), () =>
            {
                _pulseAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
                _pulseAnimation.Start(1, scaleTo, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(500), () => PulseLoop(scaleTo), null);
            }, null);
        }

        /// <summary>
        /// Turning off eases both offsets back to zero over 50 ms and passes no callbacks, so no
        /// further Wobble or Bounce cycle is chained.
        /// </summary>
        public void Vibrate(bool vibrate)
        {
            if(vibrate)
            {
                Wobble();
                Bounce();
            }
            else
            {
                var duration = TimeSpan.FromMilliseconds(50);

                _wobbleRotateAnimation.Start(_wobbleRotation.Radians, 0, TimeSpan.Zero, duration, null, null);
                _bounceTranslateAnimation.Start(_bounceTranslation, Vector2.Zero, TimeSpan.Zero, duration, null, null);
            }
        }

        /// <summary>
        /// Besides the base animations, the three custom offsets are reset to neutral so that no
        /// leftover wobble, bounce or pulse stays in the Draw transform.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();

            _bounceTranslateAnimation.Stop();
            _bounceTranslation = Vector2.Zero;

            _wobbleRotateAnimation.Stop();
            _wobbleRotation = Angle.Zero;

            _pulseAnimation.Stop();
            _pulseScale = 1f;
        }

        private void Wobble()
        {
            // One cycle rocks from 0 to 0.01 rad, swings across to -0.01 taking twice as long, and
            // returns to 0, then recurses with a newly drawn duration.
            var duration = GetDurationWithVariance(25, 5);

            _wobbleRotateAnimation.Start(0, 0.01f, TimeSpan.Zero, duration, () =>
            _wobbleRotateAnimation.Start(0.01f, -0.01f, TimeSpan.Zero, duration + duration, () =>
            _wobbleRotateAnimation.Start(-0.01f, 0, TimeSpan.Zero, duration, () => Wobble(), null), null), null);
        }

        private void Bounce()
        {
            // Lifts the card 2 px and back, each leg 50 ms with random variance, then recurses.
            var duration = GetDurationWithVariance(50, 10);
            var bounceTo = new Vector2(0, -2);

            _bounceTranslateAnimation.Start(Vector2.Zero, bounceTo, TimeSpan.Zero, duration, () =>
            _bounceTranslateAnimation.Start(bounceTo, Vector2.Zero, TimeSpan.Zero, duration, () => Bounce(), null), null);
        }

        private TimeSpan GetDurationWithVariance(double durationMs, double variationMs)
        {
            // The variance term is variationMs times (NextSingle - 0.5); with NextSingle in 0..1,
            // Wobble's values of 25 and 5 give 22.5 to 27.5 ms.
            return TimeSpan.FromMilliseconds(durationMs + variationMs * (_Random.NextSingle() - 0.5f));
        }

        private static readonly FastRandom _Random = new FastRandom(87753uL);

        private readonly Card _card;

        private TextDrawInfo                 _titleDrawInfo;
        /// <summary>
        /// Indexed by Card.CardCorner cast to int; _corners holds the last strings copied into
        /// them.
        /// </summary>
        private readonly TextDrawInfo[]      _cornerDrawInfos = new TextDrawInfo[4];
        private bool                         _hasCorners;

        private string                       _title;
        private readonly string[]            _corners = new string[4];

        /// <summary>
        /// The last ChangeVersion pushed into the hint sprites, compared against the model in Draw.
        /// </summary>
        private int                          _syncedChangeVersion;
        private List<HintSprite>             _hintSprites;
        private Size                         _hintSize;
        private Vector2                      _hintStartOffset;
        /// <summary>
        /// The sprite count that the current _hintSize was computed for.
        /// </summary>
        private int                          _cachedHintSpritesCount;

        private readonly ThemeManager.CardTheme            CardTheme;

        private FloatAnimation               _wobbleRotateAnimation = new FloatAnimation(null);
        private Vector2Animation             _bounceTranslateAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private bool                         _isMatched = false;
        private Angle                        _wobbleRotation;
        private Vector2                      _bounceTranslation;

        private FloatAnimation              _pulseAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        /// <summary>
        /// Factor multiplied into both scale axes in Draw; a value of 1 means no pulse.
        /// </summary>
        private float                       _pulseScale = 1;
    }
}
