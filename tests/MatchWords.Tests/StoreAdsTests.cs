/*
 * Exercises the store, ads, review and analytics layers of the running game and waits for
 * asynchronous outcomes with Until. The tests cover a rewarded ad granting one hint, interstitial
 * pacing and ad removal, and a hint purchase ending canceled. They also check that a planted
 * purchase fails the receipt check, that the review flow appears in trace output and that
 * analytics events carry their parameters. Tests that change shared settings or add listeners undo
 * the change in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.Store;
using MatchWords.View;
using MatchWords.ViewModel;
using NorreTo.Diagnostics;
using Xunit;

namespace MatchWords.Tests
{
	[Collection("Game")]
	public class StoreAdsTests
	{
		/// <summary>
		/// Polls every 10 ms for at most 500 tries, about 5 seconds, then checks once more so that
		/// a timeout fails the test instead of passing silently.
		/// </summary>
		static async Task Until(Func<bool> condition)
		{
			for (int i = 0; i < 500 && !condition(); i++)
				await Task.Delay(10);
			Assert.True(condition());
		}

		[Fact]
		public async Task RewardedAdFromTheGiftButtonGrantsOneHint()
		{
			var scene = SceneManager.PlayScene;
			RunningGame.OnGameThread(() =>
			{
				if (!scene.IsLoaded)
					scene.Load();
				HintFlags.HasExplainedGiftButton.Set();
			});
			AdManager.Instance.LoadRewardedAd();
			await Until(() => AdManager.Instance.CanShowRewardedAd);
			// Captured before the ad, so the hint count can be checked as exactly one higher and
			// the next rewarded-ad level as 1 to 3 above the current level.
			var (hints, level) = (PlayerStatistics.Device.HintCount, PlayerStatistics.Shared.LevelNumber);
			var popover = (NotificationPopoverView)typeof(PlayScene).GetField("_popoverView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene);
			var claim = typeof(NotificationPopoverView).GetField("_tcs", BindingFlags.NonPublic | BindingFlags.Instance);

			RunningGame.OnGameThread(() => typeof(PlayScene).GetMethod("GiftButton_Tapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(scene, null));
			// The popover may already show a tutorial tip; the reward waits on its own pending popover.
			await Until(() => claim.GetValue(popover) != null);
			// Hiding the popover completes its pending claim, after which the hint is expected to
			// be credited.
			RunningGame.OnGameThread(popover.Hide);

			await Until(() => PlayerStatistics.Device.HintCount == hints + 1);
			Assert.InRange(Settings.Instance.NextRewardedAdLevel, level + 1, level + 3);
		}

		[Fact]
		public async Task InterstitialIsRefusedInsideThePacingIntervalAndAfterAdRemoval()
		{
			var ads = AdManager.Instance;
			var shared = PlayerStatistics.Shared;
			// Setting the level to the first ad level makes interstitials allowed for this player.
			PlayerStatistics.SetValue(shared, levelNumber: Settings.Instance.FirstAdLevel, starQuotaDays: 3);
			// Status listeners are told on the game thread.
			var gameThread = 0;
			RunningGame.OnGameThread(() => gameThread = Environment.CurrentManagedThreadId);
			var listenerThreads = new List<int>();
			EventHandler changed = (sender, e) => { lock (listenerThreads) listenerThreads.Add(Environment.CurrentManagedThreadId); };
			ads.StatusChanged += changed;
			try
			{
				ads.ClearInterstitialAdSuppression();
				ads.LoadInterstitialAd();
				await Until(() => ads.CanShowInterstitialAd);
				// A successful show starts the pacing interval, so the next loaded ad is refused
				// until ClearInterstitialAdSuppression is called.
				Assert.True(await ads.ShowInterstitialAdAsync());

				ads.LoadInterstitialAd();
				await Until(() => ads.InterstitialAdStatus == "Loaded");
				Assert.False(await ads.ShowInterstitialAdAsync());
				ads.ClearInterstitialAdSuppression();
				Assert.True(ads.CanShowInterstitialAd);

				// With ads removed, showing is refused even though pacing has just been cleared.
				Settings.Instance.IsRemoveAdsPurchased = true;
				Assert.False(await ads.ShowInterstitialAdAsync());
				await Until(() => listenerThreads.Count > 0);
				lock (listenerThreads)
					Assert.All(listenerThreads, thread => Assert.Equal(gameThread, thread));
			}
			finally
			{
				ads.StatusChanged -= changed;
				Settings.Instance.IsRemoveAdsPurchased = false;
				PlayerStatistics.SetValue(PlayerStatistics.Shared, levelNumber: shared.LevelNumber, starQuotaDays: shared.StarQuotaDays);
			}
		}

		[Fact]
		public async Task BuyingAHintPackEndsUnpaidAndCreditsNothing()
		{
			var hints = PlayerStatistics.Device.HintCount;
			var products = (await InAppPurchaseManager.Instance.GetProductsAsync()).ToList();
			// Products come back with the consumables first and then the durables, each in the
			// order of its id list.
			Assert.Equal(StoreProductInfo.GetConsumableProductIds().Concat(StoreProductInfo.GetDurableProductIds()), products.Select(product => product.ProductId));

			// products[0] is the first consumable; the purchase ends Canceled and credits no
			// hints.
			Assert.Equal(InAppPurchaseResult.Canceled, await InAppPurchaseManager.Instance.PurchaseProductAsync(products[0]));
			Assert.Equal(hints, PlayerStatistics.Device.HintCount);
		}

		[Fact]
		public void PurchasePutIntoTheStoreIsRefusedByTheReceiptCheck()
		{
			var purchase = new Purchase("{\"orderId\":\"GPA.1\",\"productId\":\"matchwords_remove_ads\",\"purchaseState\":0,\"purchaseToken\":\"token\"}", "c2lnbmF0dXJl");
			// Neither an empty purchase nor the made-up signed one passes validation, so restoring
			// the planted purchase must leave ads enabled.
			Assert.False(GoogleReceiptValidator.TryValidateReceipt(new Purchase("{}", "")));
			Assert.False(GoogleReceiptValidator.TryValidateReceipt(purchase));

			BillingClient.PutTestPurchase(purchase);
			InAppPurchaseManager.Instance.RestorePurchases();
			Assert.False(Settings.Instance.IsRemoveAdsPurchased);
		}

		[Fact]
		public async Task ReviewRequestLaunchesGooglePlaysReviewFlow()
		{
			// Trace output is captured until the review sheet marker appears, and the listener is
			// removed in finally so that later tests do not write into it.
			var trace = new System.IO.StringWriter();
			var listener = new System.Diagnostics.TextWriterTraceListener(trace);
			System.Diagnostics.Trace.Listeners.Add(listener);
			try
			{
				FeedbackManager.Instance.RequestReview();
				await Until(() => trace.ToString().Contains("REVIEW SHEET"));
			}
			finally
			{
				System.Diagnostics.Trace.Listeners.Remove(listener);
			}
		}

		[Fact]
		public void AnalyticsEventsReachTheProviderWithTheirParameters()
		{
			var messages = new List<string>();
			Action<string> written = message => { lock (messages) messages.Add(message); };
			// Here Trace is the NorreTo.Diagnostics one; the lock guards the list in case messages
			// arrive on another thread.
			Trace.MessageWritten += written;
			try
			{
				AnalyticsManager.Instance.Initialize(new FirebaseAnalyticsProvider());
				AnalyticsManager.Instance.EarnVirtualCurrency(VirtualCurrencyName.Hints, 3, SourceCategory.RewardedAd, "playscene");
				AnalyticsManager.Instance.EndLevel(new AnalyticsLevel(LevelCategory.Main, 12), true);
			}
			finally
			{
				Trace.MessageWritten -= written;
			}

			// The provider is expected to write RewardedAd as reward_ad, and level 12 of the main
			// category as level12 with success=1.
			Assert.Contains(messages, m => m.Contains("earn_virtual_currency Bundle[{virtual_currency_name=hints, value=3, source_category=reward_ad, source_name=playscene}]"));
			Assert.Contains(messages, m => m.Contains("level_end Bundle[{level_name=level12, success=1}]"));
		}
	}
}
