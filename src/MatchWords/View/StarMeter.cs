/*
 * Draws a score bar with three star markers and animates it as the score rises. Measure uses the
 * star thresholds to scale the bar, so the full 580-pixel width stands for a quarter more than the
 * three-star score, and places each star along it. Setting CurrentScore keeps the old score,
 * restarts the bar's growth animation and pops any star whose threshold was just crossed. Update
 * advances those animations, and Draw renders the settled bar, the growing slice and the stars.
 * Taps and long presses run the TappedAction and LongPressedAction delegates.
 */
using System;
using NorreTo.Game;
using MatchWords.Controls;
using Microsoft.Xna.Framework;

namespace MatchWords.View;

public sealed class StarMeter : Control
{
    private int _oneStarScore;
    private int _twoStarScore;
    private int _threeStarScore;
    private int _maxScore;

    private FloatAnimation _scoreAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
    private FloatAnimation _oneStarAnimation = new FloatAnimation(new BackEase(EasingMode.EaseOut));
    private FloatAnimation _twoStarAnimation = new FloatAnimation(new BackEase(EasingMode.EaseOut));
    private FloatAnimation _threeStarAnimation = new FloatAnimation(new BackEase(EasingMode.EaseOut));
    /// <summary>
    /// Draw uses these star scales. They are copied from their animations only while those run, and
    /// ResetScore sets them to 1.
    /// </summary>
    private float _oneStarScale;
    private float _twoStarScale;
    private float _threeStarScale;
    private Vector2 _oneStarPosition;
    private Vector2 _twoStarPosition;
    private Vector2 _threeStarPosition;
    private Vector2 _meterPosition;
    private int _meterWidth;

    public System.Action TappedAction;
    public System.Action LongPressedAction;
    private TapGestureRecognizer _tapRecognizer;
    private int _currentScore;
    private int _previousScore;


    public StarMeter()
    {
        HitTestVisible = true;
        _tapRecognizer = new TapGestureRecognizer(this)
        {
            Tapped = OnTapped,
            LongPressed = OnLongPressed
        };
    }

    private ThemeManager Theme => ThemeManager.Instance;

    public int OneStarScore
    {
        get => _oneStarScore;
        set
        {
            _oneStarScore = value;
            InvalidateLayout();
        }
    }

    public int TwoStarScore
    {
        get => _twoStarScore;
        set
        {
            _twoStarScore = value;
            InvalidateLayout();
        }
    }

    public int ThreeStarScore
    {
        get => _threeStarScore;
        set
        {
            _threeStarScore = value;
            InvalidateLayout();
        }
    }

    public int CurrentScore
    {
        get => _currentScore;
        set
        {
            if (value != _currentScore)
            {
                _previousScore = _currentScore;
                _currentScore = value;

                // The animation value runs 0 to 1 across the gain from the previous score to the
                // new one when drawn, so the bar grows over half a second.
                _scoreAnimation.Start(0, 1, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));

                var animationDelay = TimeSpan.Zero;

                // Each crossed threshold starts its star pop, staggered by 100 ms. Jumping from 0
                // past the two-star score pops the first star at once and the second one 100 ms
                // later.
                if (_previousScore < _oneStarScore && _currentScore >= _oneStarScore)
                {
	                AnimateStar(_oneStarAnimation, animationDelay);
	                animationDelay += TimeSpan.FromMilliseconds(100);
                }

                if (_previousScore < _twoStarScore && _currentScore >= _twoStarScore)
                {
	                AnimateStar(_twoStarAnimation, animationDelay);
	                animationDelay += TimeSpan.FromMilliseconds(100);
                }

                if (_previousScore < _threeStarScore && _currentScore >= _threeStarScore)
                {
	                AnimateStar(_threeStarAnimation, animationDelay);
                }
            }
        }
    }

    /// <summary>
    /// Grows the star from scale 1 to 2 over 250 ms with a back ease-in. The completion callback
    /// then swaps to a cubic ease-out and shrinks it back to 1 over another 250 ms. The easing is
    /// set before each Start because one animation object serves both halves.
    /// </summary>
    private void AnimateStar(FloatAnimation starAnimation, TimeSpan delay)
    {
	    starAnimation.EasingFunction = new BackEase(EasingMode.EaseIn);
	    starAnimation.Start(1, 2, delay, TimeSpan.FromMilliseconds(250), () =>
	    {
		    starAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
		    starAnimation.Start(2, 1, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));
	    });
    }

    /// <summary>
    /// Sets the score without animation. With previous and current equal, the growing slice in Draw
    /// has zero width and no stars pop.
    /// </summary>
    public void ResetScore(int score)
    {
        _currentScore = score;
        _previousScore = score;

        _oneStarScale = 1;
        _twoStarScale = 1;
        _threeStarScale = 1;
    }

    public override void Measure()
    {
        base.Measure();

        var bounds = RenderBounds;

        _meterPosition = new Vector2(bounds.X + 25, bounds.Y + 29);
        _meterWidth = 580;
        // The bar ends a quarter beyond the three-star score, so that star sits at 80 percent of
        // the width. With a three-star score of 1000, the maximum is 1250, and a 400-point
        // one-star marker lands 185.6 pixels along.
        _maxScore = (int)(_threeStarScore * 1.25f);

        _oneStarPosition = new Vector2(_meterPosition.X + (float)_oneStarScore / _maxScore * _meterWidth, _meterPosition.Y);
        _twoStarPosition = new Vector2(_meterPosition.X + (float)_twoStarScore / _maxScore * _meterWidth, _meterPosition.Y);
        _threeStarPosition = new Vector2(_meterPosition.X + (float)_threeStarScore / _maxScore * _meterWidth, _meterPosition.Y);
    }

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);

        if (_scoreAnimation.IsRunning)
        {
            _scoreAnimation.Update(gameTime);
        }

        if (_oneStarAnimation.IsRunning)
        {
	        _oneStarAnimation.Update(gameTime);
	        _oneStarScale = _oneStarAnimation.Value;
        }
        
        if (_twoStarAnimation.IsRunning)
        {
	        _twoStarAnimation.Update(gameTime);
	        _twoStarScale = _twoStarAnimation.Value;
        }

        if (_threeStarAnimation.IsRunning)
        {
	        _threeStarAnimation.Update(gameTime);
	        _threeStarScale = _threeStarAnimation.Value;
        }
        
        _tapRecognizer.Update(gameTime);
    }

    public override void Draw(DrawContext context, GameTime gameTime)
    {
        base.Draw(context, gameTime);

        context.DrawTexture(Theme.RatingBackgroundTexture, Vector2.Zero);

        // A zero three-star score gives a zero maximum, and then neither the bar nor the stars are
        // drawn.
        if (_maxScore > 0)
        {
            // Both widths are capped at the meter width, since scores can pass the maximum. With
            // previous 500, current 750, maximum 1250 and the animation halfway, the settled width
            // is 232 and the animated one is 290.
            var previousScorePixelWidth = Math.Min(_meterWidth, (int)((long)(_previousScore * _meterWidth) / _maxScore));
            var scorePixelWidth = Math.Min(_meterWidth, (int)((long)((_previousScore + (CurrentScore - _previousScore) * _scoreAnimation.Value) * _meterWidth) / _maxScore));

            if (previousScorePixelWidth < _meterWidth)
            {
	            // Draws only the slice between the settled and animated widths. It uses the same x
	            // offset on screen and in the source rectangle, so the texture is revealed rather
	            // than stretched.
	            context.DrawTexture(
		            Theme.RatingBarTexture, 
		            _meterPosition + new Vector2(previousScorePixelWidth, 0), 
		            color: Color.White, 
		            Angle.Zero, 
		            Origin.MiddleLeft, 
		            Vector2.One, 
		            FlipOptions.None, 
		            new Rectangle(previousScorePixelWidth, 0, scorePixelWidth - previousScorePixelWidth, Theme.RatingBarTexture.Height));
            }
            
            context.DrawTexture(
                Theme.RatingBarTexture, 
                _meterPosition, 
                color: Color.White, 
                Angle.Zero, 
                Origin.MiddleLeft, 
                Vector2.One, 
                FlipOptions.None, 
                new Rectangle(0, 0, previousScorePixelWidth, Theme.RatingBarTexture.Height));
            
            // A star fills as soon as CurrentScore reaches its threshold, before the bar's growth
            // gets there.
            DrawStar(context, _oneStarPosition, CurrentScore >= OneStarScore, _oneStarScale);
            DrawStar(context, _twoStarPosition, CurrentScore >= TwoStarScore, _twoStarScale);
            DrawStar(context, _threeStarPosition, CurrentScore >= ThreeStarScore, _threeStarScale);
        }
    }

    private static void DrawStar(DrawContext context, Vector2 position, bool isFilled, float scale)
    {
		if (isFilled)
        {
            context.DrawTexture(
                ThemeManager.Instance.RatingStarFilledTexture, 
                position, 
                Color.White,  
                Angle.Zero, 
                Origin.Center, 
                new Vector2(scale));
        }
        else
        {
            context.DrawTexture(
                ThemeManager.Instance.RatingStarEmptyTexture, 
                position, 
                Color.White, 
                Angle.Zero, 
                Origin.Center,  
                new Vector2(scale));

        }
	}

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        return _tapRecognizer.HandlePointerEvent(e);
    }

    private void OnTapped(TappedEventArgs e)
    {
        TappedAction?.Invoke();
    }

    private void OnLongPressed()
    {
        LongPressedAction?.Invoke();
    }
}
