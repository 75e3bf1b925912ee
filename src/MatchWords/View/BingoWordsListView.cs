/*
 * Renders one row per game word in a list. Each item's constructor builds black outline text and
 * colored fill text for the word, plus an optional match-count label, and schedules when the row
 * appears and when its scale-up starts. BingoWordsListView sends the list's per-item update hook
 * to each item's Update, which advances the item's timer and animation, and its DrawItem override
 * to the item's Draw.
 */
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using System;

namespace MatchWords.View
{
	internal sealed class BingoWordsListViewItem
	{
		internal BingoWordsListViewItem(GameWord gameWord, TimeSpan textDelay, TimeSpan checkmarkDelay)
		{
			_gameWord = gameWord;

			var title = gameWord.ToString();
			string combo = null;

			// The combo label exists only for repeated matches: MatchCount 3 gives "3x", while 0
			// or 1 leaves it null and Draw skips it.
			if(gameWord.MatchCount > 1)
				combo = $"{gameWord.MatchCount}x";

			_textColor   = gameWord.MatchCount > 0 ? Theme.YellowColor : Theme.WhiteColor;
			_textDrawInfo = new TextDrawInfo(ThemeManager.Instance.TitleLargeFont)
			{
				Text = title,
			};
			_outlineTextDrawInfo = new TextDrawInfo(ThemeManager.Instance.TitleLargeOutlineFont)
			{
				Text = title,
			};

			_comboDrawInfo = new TextDrawInfo(ThemeManager.Instance.TitleNormalFont)
			{
				Text = combo,
			};
			_outlineComboDrawInfo = new TextDrawInfo(ThemeManager.Instance.TitleNormalOutlineFont)
			{
				Text = combo,
			};

			// A positive textDelay keeps the row hidden until the timer fires, which happens only
			// as Update advances the timer; zero or negative shows it at once.
			if(textDelay > TimeSpan.Zero)
			{
				_isTextVisble = false;
				_gameTimer.Delay(textDelay, () => _isTextVisble = true);
			}
			else
				_isTextVisble = true;

			_scale = Vector2.Zero;
			// The row grows from scale zero to one over 400 ms after checkmarkDelay; the callback
			// turns the icon on only for matched words.
			_scaleAnimation.Start(Vector2.Zero, Vector2.One, checkmarkDelay, TimeSpan.FromMilliseconds(400), null, () => _isCheckVisible = gameWord.MatchCount > 0);
		}
	
		private ThemeManager Theme => ThemeManager.Instance;

		internal void Update(GameTime gameTime)
		{
			_gameTimer.Update(gameTime);

			if(_scaleAnimation.IsRunning)
			{
				_scaleAnimation.Update(gameTime);
				_scale = _scaleAnimation.Value;
			}
		}

		internal void Draw(DrawContext context, GameTime gameTime, Rectangle bounds, Vector2 scale)
		{
			if(_isTextVisble)
			{
				// Bounds are measured at unit scale, so the combo anchor 20 px left of the word
				// and the icon anchor stay fixed while the glyphs scale.
				var textBounds = _textDrawInfo.GetTextBounds(bounds, Origin.Center, Vector2.One);
				var comboPosition = new Vector2(textBounds.Left - 20, bounds.Center.Y);

				// Each outline pass comes before its fill so the colored text sits on top of the
				// black outline.
				context.DrawText(_outlineTextDrawInfo, bounds, Theme.BlackColor, Origin.Center, _scale);

				if(_comboDrawInfo.Text != null)
					context.DrawText(_outlineComboDrawInfo, comboPosition, Theme.BlackColor, Origin.MiddleRight, _scale);

				context.DrawText(_textDrawInfo, bounds, _textColor, Origin.Center, _scale);

				if(_comboDrawInfo.Text != null)
					context.DrawText(_comboDrawInfo, comboPosition, Theme.LightBlueColor, Origin.MiddleRight, _scale);

				if(_isCheckVisible)
				{
					var checkPosition = new Vector2(textBounds.Right + 3, bounds.Center.Y);
					// Extra words get a plus icon and the others a checkmark, anchored 3 px right
					// of the word.
					context.DrawTexture(_gameWord.IsExtra ? Theme.PlusIconTexture : Theme.CheckmarkIconTexture, checkPosition, Color.White, Angle.Zero, Origin.MiddleLeft, _scale);
				}
			}
		}

		private readonly Vector2Animation _scaleAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
		private GameTimer _gameTimer = new GameTimer();

		private TextDrawInfo _textDrawInfo;
		private TextDrawInfo _outlineTextDrawInfo;
		private TextDrawInfo _comboDrawInfo;
		private TextDrawInfo _outlineComboDrawInfo;

		private Color   _textColor;
		private bool    _isTextVisble;
		private bool    _isCheckVisible;
		private GameWord _gameWord;
		private Vector2 _scale;
	}

	internal sealed class BingoWordsListView : ListView<BingoWordsListViewItem>
	{
		internal BingoWordsListView()
		{
			UpdateItem = OnUpdateItem;
		}

		private void OnUpdateItem(BingoWordsListViewItem item, GameTime gameTime)
		{
			item.Update(gameTime);
		}

		protected override void DrawItem(BingoWordsListViewItem item, DrawContext context, GameTime gameTime, Rectangle bounds, Vector2 scale)
		{
			item.Draw(context, gameTime, bounds, scale);
		}
	}
}
