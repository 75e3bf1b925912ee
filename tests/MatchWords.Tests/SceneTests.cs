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
			RunningGame.OnGameThread(() =>
			{
				var device = RunningGame.Game.GraphicsDevice;
				var block = new TextBlockDrawInfo(ThemeManager.Instance.SmallFont, "OK");
				block.Measure(200, 1f);
				var pixels = new Color[200 * 60];
				using (var target = new RenderTarget2D(device, 200, 60))
				{
					device.SetRenderTarget(target);
					device.Clear(Color.Transparent);
					var context = new DrawContext(device);
					block.Draw(context, new Rectangle(0, 0, 200, 60), Color.White, Origin.TopRight);
					context.EndDraw();
					device.SetRenderTarget(null);
					target.GetData(pixels);
				}

				// The line ends at the right edge of the bounds, so its ink lies in their right half.
				var columns = Enumerable.Range(0, pixels.Length).Where(i => pixels[i].A != 0).Select(i => i % 200).ToList();
				Assert.NotEmpty(columns);
				Assert.True(columns.Min() >= 100);
			});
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
