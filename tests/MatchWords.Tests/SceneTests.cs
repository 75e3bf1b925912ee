using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MatchWords.Controls;
using MatchWords.View;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;

namespace MatchWords.Tests
{
	[Collection("Game")]
	public class SceneTests
	{
		[Fact]
		public void HintBannerStaysUntilTheSameIdTogglesItAndThenReleasesItsWaiter()
		{
			var banner = new NotificationBannerView { Size = new Size(720, 100) };
			banner.Load();
			var shown = banner.ToggleAsync("TAP A CARD TO USE A HINT", "RevealHint");
			Tick(banner, 0, 100, 300, 1300);
			Assert.True(banner.Visible);
			Assert.False(shown.IsCompleted);

			// The same id hides it at once, and the waiter of the first toggle is released.
			Assert.True(banner.ToggleAsync("TAP A CARD TO USE A HINT", "RevealHint").IsCompleted);
			Tick(banner, 1400, 1500, 1800);
			Assert.True(shown.IsCompleted);
			Assert.False(banner.Visible);
		}

		[Fact]
		public void ScorePanelTakesTheNextMessageAfterItsAnimationIsStopped()
		{
			var screen = new ScreenView { Size = new Size(288, 105) };
			screen.Load();
			screen.QueueAnimation("LEVEL", "12", false);
			Tick(screen, 0, 100);
			screen.StopAnimation();

			// Nothing holds the panel any more, so the next message slides in at once.
			screen.QueueAnimation("BONUS", "50", false);
			var text = (Label)typeof(ScreenView).GetField("_animatedTextView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
			Assert.Equal("50", text.Text);
		}

		[Fact]
		public void TextButtonCreatedTransparentFadesInOnceLoaded()
		{
			var button = new TextButton { Font = ThemeManager.Instance.SmallFont, Text = "OK", Opacity = 0 };
			button.Load();
			button.FadeTo(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(200));
			Tick(button, 0, 100, 300);
			Assert.Equal(1f, button.Opacity);
		}

		[Fact]
		public void TextBlockDrawsRightAlignedLinesInsideItsBounds()
		{
			var block = new TextBlockDrawInfo(ThemeManager.Instance.SmallFont, "OK");
			block.Measure(200, 1f);
			var pixels = Render(200, context => block.Draw(context, new Rectangle(0, 0, 200, 60), Color.White, Origin.TopRight));

			// The line ends at the right edge of the bounds, so its ink lies in their right half.
			var columns = Enumerable.Range(0, pixels.Length).Where(i => pixels[i].A != 0).Select(i => i % 200).ToList();
			Assert.NotEmpty(columns);
			Assert.True(columns.Min() >= 100);
		}

		[Fact]
		public void WheelLettersFollowItsLayoutAndAHintPassesEachLetterOnce()
		{
			RunningGame.OnGameThread(() =>
			{
				// The colour is chosen before the wheel is loaded, and its letters before it is laid out.
				var wheel = new WheelControl { Size = new Size(480), SelectionColor = Color.Black };
				wheel.Load();
				wheel.SetChoices(new[] { "C", "T", "A" });
				wheel.Measure();
				wheel.Arrange();
				string word = null;
				wheel.SelectionEnded += (sender, selection) => word = selection;
				foreach (var (state, letter) in new[] { (PointerEventState.Began, 0), (PointerEventState.Moved, 2), (PointerEventState.Moved, 1), (PointerEventState.Ended, 1) })
				{
					var angle = -MathHelper.PiOver2 + letter * MathHelper.TwoPi / 3;
					var at = new Vector2(240) + 480 * 0.36f * new Vector2(MathF.Cos(angle), MathF.Sin(angle));
					wheel.HandlePointerEvent(new PointerEventArgs(state, 1, at, 0, 1, false, PointerButtons.None));
				}
				Assert.Equal("CAT", word);

				// The hint's dashed path passes a repeated letter once per copy, and a shorter hint
				// after it leaves none of the longer one's lines.
				var lines = (TextureLine[])typeof(WheelControl).GetField("_demoLines", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wheel);
				wheel.SetChoices(new[] { "S", "E", "E", "T" });
				wheel.ShowHelpAnimation("TEES");
				Assert.Equal(3, lines.Count(line => line.Visible));
				wheel.ShowHelpAnimation("SET");
				Assert.Equal(2, lines.Count(line => line.Visible));
			});
		}

		[Fact]
		public void MetersAndASelectedLetterDrawWhereTheirValuesPlaceThem()
		{
			// Five hints of ten fill the lower half of the hint bar (rows 83 to 152), not the upper.
			var hints = new HintMeter { Size = new Size(48, 166), HintCount = 5 };
			var pixels = Render(200, context => hints.Draw(context, new GameTime()));
			Assert.NotEqual(Color.Transparent, pixels[140 * 200 + 20]);
			Assert.Equal(Color.Transparent, pixels[60 * 200 + 20]);

			// The bar starts 25 pixels in: a score rising from 200 to 300 of 500 grows from the old
			// width, and the one-star threshold of 100 centres its star 116 pixels along the bar.
			var stars = new StarMeter { Size = new Size(640, 100), OneStarScore = 100, TwoStarScore = 200, ThreeStarScore = 400 };
			stars.Measure();
			stars.ResetScore(200);
			stars.CurrentScore = 300;
			Tick(stars, 0, 100);
			pixels = Render(640, context => stars.Draw(context, new GameTime()));
			Assert.Equal(pixels[29 * 640 + 60], pixels[29 * 640 + 300]);
			Assert.Equal(pixels[55 * 640 + 120], pixels[55 * 640 + 165]);

			// A selected letter moved by its animation takes its text along with its bubble.
			var letter = new LetterSprite { Font = ThemeManager.Instance.WheelFont, Letter = "W", Origin = Origin.Center, IsSelected = true, Position = new Vector2(60), Translation = new Vector2(180, 0) };
			letter.InternalUpdate(new GameTime());
			pixels = Render(300, context => letter.InternalDraw(context, new GameTime()));
			Assert.True(Enumerable.Range(0, 120 * 300).Where(i => i % 300 < 120).All(i => pixels[i] == Color.Transparent));
		}

		internal static Color[] Render(int size, Action<DrawContext> draw)
		{
			var pixels = new Color[size * size];
			RunningGame.OnGameThread(() =>
			{
				var device = RunningGame.Game.GraphicsDevice;
				using var target = new RenderTarget2D(device, size, size);
				device.SetRenderTarget(target);
				device.Clear(Color.Transparent);
				var context = new DrawContext(device);
				context.BeginDraw(Matrix.Identity, 1);
				draw(context);
				context.EndDraw();
				device.SetRenderTarget(null);
				target.GetData(pixels);
			});
			return pixels;
		}

		private static void Tick(Control control, params int[] milliseconds)
		{
			foreach (var ms in milliseconds)
			{
				control.Update(new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(100)));
			}
		}
	}
}
