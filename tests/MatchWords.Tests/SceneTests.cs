using System;
using Microsoft.Xna.Framework;
using MatchWords.Controls;
using NorreTo.Game;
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

		private static void Tick(Control control, params int[] milliseconds)
		{
			foreach (var ms in milliseconds)
			{
				control.Update(new GameTime(TimeSpan.FromMilliseconds(ms), TimeSpan.FromMilliseconds(100)));
			}
		}
	}
}
