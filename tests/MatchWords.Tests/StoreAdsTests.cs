using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.BillingClient.Api;
using MatchWords.Analytics;
using MatchWords.Android;
using MatchWords.Store;
using MatchWords.ViewModel;
using NorreTo.Diagnostics;
using Xunit;

namespace MatchWords.Tests
{
	[Collection("Game")]
	public class StoreAdsTests
	{
		static async Task Until(Func<bool> condition)
		{
			for (int i = 0; i < 500 && !condition(); i++)
				await Task.Delay(10);
			Assert.True(condition());
		}

		[Fact]
		public async Task RewardedAdGrantsItsRewardBeforeItCloses()
		{
			var provider = new AdMobAdProvider();
			Assert.True(await provider.InitializeAsync());
			provider.LoadRewardedAd();
			await Until(() => provider.CanShowRewardedAd);

			Assert.True(await provider.ShowRewardedAdAsync());
			Assert.False(provider.CanShowRewardedAd);
		}

		[Fact]
		public async Task BuyingAHintPackEndsUnpaidAndCreditsNothing()
		{
			var hints = PlayerStatistics.Device.HintCount;
			var products = (await InAppPurchaseManager.Instance.GetProductsAsync()).ToList();
			Assert.Equal(StoreProductInfo.GetConsumableProductIds().Concat(StoreProductInfo.GetDurableProductIds()), products.Select(product => product.ProductId));

			Assert.Equal(InAppPurchaseResult.Canceled, await InAppPurchaseManager.Instance.PurchaseProductAsync(products[0]));
			Assert.Equal(hints, PlayerStatistics.Device.HintCount);
		}

		[Fact]
		public void PurchasePutIntoTheStoreIsRefusedByTheReceiptCheck()
		{
			var purchase = new Purchase("{\"orderId\":\"GPA.1\",\"productId\":\"matchwords_remove_ads\",\"purchaseState\":0,\"purchaseToken\":\"token\"}", "c2lnbmF0dXJl");
			Assert.False(GoogleReceiptValidator.TryValidateReceipt(new Purchase("{}", "")));
			Assert.False(GoogleReceiptValidator.TryValidateReceipt(purchase));

			BillingClient.PutTestPurchase(purchase);
			InAppPurchaseManager.Instance.RestorePurchases();
			Assert.False(Settings.Instance.IsRemoveAdsPurchased);
		}

		[Fact]
		public void AnalyticsEventsReachTheProviderWithTheirParameters()
		{
			var messages = new List<string>();
			Action<string> written = message => { lock (messages) messages.Add(message); };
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

			Assert.Contains(messages, m => m.Contains("earn_virtual_currency Bundle[{virtual_currency_name=hints, value=3, source_category=reward_ad, source_name=playscene}]"));
			Assert.Contains(messages, m => m.Contains("level_end Bundle[{level_name=level12, success=1}]"));
		}
	}
}
