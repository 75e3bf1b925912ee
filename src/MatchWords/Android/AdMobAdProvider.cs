using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Android.Gms.Ads.Rewarded;
using Android.Gms.Ads.Initialization;
using MatchWords.ViewModel;
using NorreTo.Diagnostics;

namespace MatchWords.Android;

/// <summary>
/// AdMob ad provider for Android.
/// </summary>
internal sealed class AdMobAdProvider : IAdProvider
{
	// Mute state
	private bool _isMuted;

	// Initialize events
	private TaskCompletionSource<bool>? _initializationTaskCompletionSource;
	private bool _isInitialized;

	// Interstitial events
	private InterstitialAd? _interstitialAd;
	private string? _interstitialAdUnitId;
	private TaskCompletionSource<bool>? _interstitialAdTaskCompletionSource;
	private TimeSpan _interstitialLoadRetryWaitTime;
	private static readonly TimeSpan MinimumLoadRetryWaitTime = TimeSpan.FromSeconds(30f);
	private static readonly TimeSpan MaximumLoadRetryWaitTime = TimeSpan.FromMinutes(5f);

	// Rewarded events
	private RewardedAd? _rewardedAd;
	private string? _rewardedAdUnitId;
	private TaskCompletionSource<bool>? _rewardedAdTaskCompletionSource;
	private bool _rewardedAdEarned;
	private TimeSpan _rewardedLoadRetryWaitTime;

	// Banner events
	private AdView? _bannerView;
	private string? _bannerAdUnitId;

	// Main thread handler
	private Handler? _handler;

	/// <summary>
	/// Event raised before a banner ad will be presented.
	/// </summary>
	public event EventHandler<AdView>? BannerAdWillAppear;

	/// <summary>
	/// Event raised before a banner ad will be dismissed.
	/// </summary>
	public event EventHandler<AdView>? BannerAdWillDisappear;

	/// <inheritdoc/>
	public event EventHandler<AdEventArgs>? InterstitialAdStatusChanged;

	/// <inheritdoc/>
	public event EventHandler<AdEventArgs>? RewardedAdStatusChanged;

	/// <inheritdoc/>
	public event EventHandler<AdEventArgs>? BannerAdStatusChanged;

	/// <summary>
	/// Initializes a new instance of the <see cref="AdMobAdProvider"/> class.
	/// </summary>
	/// <param name="interstitialAdUnitId">AdMob interstitial ad unit ID.</param>
	/// <param name="rewardedAdUnitId">AdMob rewarded ad unit ID.</param>
	/// <param name="bannerAdUnitId">AdMob banner ad unit ID.</param>
	public AdMobAdProvider(
		string? interstitialAdUnitId = "ca-app-pub-3940256099942544/1033173712",
		string? rewardedAdUnitId = "ca-app-pub-3940256099942544/5224354917",
		string? bannerAdUnitId = "ca-app-pub-3940256099942544/6300978111"
	)
	{
		_interstitialAdUnitId = interstitialAdUnitId;
		_rewardedAdUnitId = rewardedAdUnitId;
		_bannerAdUnitId = bannerAdUnitId;
	}

	/// <summary>
	/// Gets the currently active activity context.
	/// </summary>
	private Activity Context => Game.Activity;

	/// <inheritdoc/>
	public bool IsMuted
	{
		get => _isMuted;
		set
		{
			MobileAds.SetAppMuted(value);
			_isMuted = value;
		}
	}

	/// <inheritdoc/>
	public Task<bool> InitializeAsync()
	{
		// Repeat calls after success return a completed true task without touching the SDK again.
		if (_isInitialized)
		{
			return Task.FromResult(true);
		}
		else if (_initializationTaskCompletionSource is not null)
		{
			return _initializationTaskCompletionSource.Task;
		}
		_initializationTaskCompletionSource = new TaskCompletionSource<bool>();
		// Retry waits start at the minimum on every fresh initialization.
		_interstitialLoadRetryWaitTime = MinimumLoadRetryWaitTime;
		_rewardedLoadRetryWaitTime = MinimumLoadRetryWaitTime;
		// Taken before posting because the UI-thread code may complete and null the source before
		// this method returns.
		Task<bool> task = _initializationTaskCompletionSource.Task;
		Context.RunOnUiThread(() =>
		{
			// Create a new handler for the main thread
			_handler = new Handler(Looper.MainLooper!);

			// Initialize the Google Mobile Ads SDK
			try
			{
				MobileAds.Initialize(Context, new InternalOnInitializationCompleteListener(this));
			}
			catch (Exception e)
			{
				Trace.Write(e);
				// On failure the source is left set, so later calls get this same false task and
				// initialization is not retried.
				_initializationTaskCompletionSource?.TrySetResult(false);
			}
		});
		return task;
	}

	/// <summary>
	/// Called when the SDK initialization is complete.
	/// </summary>
	private void OnInitializationComplete()
	{
		_isInitialized = true;
		_initializationTaskCompletionSource?.TrySetResult(true);
		// Cleared after success; from then on _isInitialized answers every call.
		_initializationTaskCompletionSource = null;
	}

	/// <summary>
	/// Creates a new ad request.
	/// </summary>
	private AdRequest CreateAdRequest() => new AdRequest.Builder().Build();

	/// <inheritdoc/>
	public bool CanShowInterstitialAd
	{
		get
		{
			bool canShowInterstitialAd = false;
			// A non-null completion source means an ad is on screen, so showing another is refused
			// until it is dismissed or fails.
			if ((_interstitialAdUnitId is not null) && (_interstitialAdTaskCompletionSource is null))
			{
				if (_interstitialAd is not null)
				{
					canShowInterstitialAd = true;
				}
			}
			return canShowInterstitialAd;
		}
	}

	/// <inheritdoc/>
	public void LoadInterstitialAd()
	{
		Context.RunOnUiThread(LoadNextInterstitialAd);
	}

	/// <summary>
	/// Loads the next available interstitial ad.
	/// </summary>
	private void LoadNextInterstitialAd()
	{
		// Do not initiate a new interstitial load if the next interstitial is already available
		if (CanShowInterstitialAd)
		{
			return;
		}

		// Notify the interstitial ad is being loaded
		InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loading));

		// Start a new interstitial ad load
		try
		{
			AdRequest adRequest = CreateAdRequest();
			InterstitialAd.Load(Context, _interstitialAdUnitId, adRequest, new InternalInterstitialAdLoadCallback(this));
		}
		catch (Exception e)
		{
			Trace.Write(e);
			// A synchronous exception is treated like an SDK load failure, so it is also reported
			// and retried with backoff.
			OnInterstitialAdFailedToLoad(e);
		}
	}

	/// <summary>
	/// Retries the load of the next available interstitial ad after a delay.
	/// </summary>
	private void RetryLoadInterstitialAd()
	{
		// Wait a short period before attempting to load again
		_handler?.PostDelayed(LoadNextInterstitialAd, (long)_interstitialLoadRetryWaitTime.TotalMilliseconds);

		// Calculate the next retry wait time using exponential backoff
		_interstitialLoadRetryWaitTime *= 2;
		// Caps the wait at five minutes so failures never push retries further apart than that.
		if (_interstitialLoadRetryWaitTime > MaximumLoadRetryWaitTime)
		{
			_interstitialLoadRetryWaitTime = MaximumLoadRetryWaitTime;
		}
	}

	/// <summary>
	/// Called when an interstitial ad loads successfully.
	/// </summary>
	/// <param name="interstitialAd">Interstitial ad.</param>
	private void OnInterstitialAdLoaded(InterstitialAd interstitialAd)
	{
		_interstitialAd = interstitialAd;
		// A success resets the backoff so the next failure waits 30 s again rather than continuing
		// from the cap.
		_interstitialLoadRetryWaitTime = MinimumLoadRetryWaitTime;
		InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loaded));
	}

	/// <summary>
	/// Called when an interstitial ad fails to load.
	/// </summary>
	/// <param name="e">The exception thrown by the load attempt.</param>
	private void OnInterstitialAdFailedToLoad(Exception e)
	{
		InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.LoadError, e.ToString()));
		RetryLoadInterstitialAd();
	}

	/// <inheritdoc/>
	public Task<bool> ShowInterstitialAdAsync()
	{
		Task<bool> task = Task.FromResult(false);
		if (CanShowInterstitialAd)
		{
			// Captured locally so the posted lambda shows this ad even if the field is cleared
			// before the UI thread runs it.
			InterstitialAd? interstitialAd = _interstitialAd;
			if (interstitialAd is not null)
			{
				// Setting the completion source here, before the UI-thread post, makes
				// CanShowInterstitialAd false at once, so a second call in the meantime returns
				// false instead of showing the same ad twice.
				_interstitialAdTaskCompletionSource = new TaskCompletionSource<bool>();
				task = _interstitialAdTaskCompletionSource.Task;
				Context.RunOnUiThread(() =>
				{
					try
					{
						interstitialAd.SetImmersiveMode(true);
						interstitialAd.FullScreenContentCallback = new InternalInterstitialFullScreenContentCallback(this);
						interstitialAd.Show(Context);
						// Reported after Show returns; dismissal and show failure arrive later
						// through the full-screen callback.
						InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Presenting));
					}
					catch (Exception e)
					{
						Trace.Write(e);
						OnInterstitialAdFailedToShow(e);
					}
				});
			}
		}
		return task;
	}
	
	/// <summary>
	/// Called by the ad content when it has been dismissed.
	/// </summary>
	private void OnInterstitialAdDismissed()
	{
		// Clearing the ad and the completion source makes CanShowInterstitialAd false until a new
		// load succeeds, so the caller must call LoadInterstitialAd again.
		_interstitialAd = null;
		// Completes with true whenever the ad was shown and closed; the interstitial result
		// carries no reward meaning.
		_interstitialAdTaskCompletionSource?.TrySetResult(true);
		_interstitialAdTaskCompletionSource = null;
		InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Dismissed));
	}

	/// <summary>
	/// Called by the ad content when it fails to show.
	/// </summary>
	/// <param name="e">The exception thrown in the show attempt.</param>
	private void OnInterstitialAdFailedToShow(Exception e)
	{
		_interstitialAd = null;
		_interstitialAdTaskCompletionSource?.TrySetResult(false);
		_interstitialAdTaskCompletionSource = null;
		InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.PresentError, e.ToString()));
	}

	/// <inheritdoc/>
	public bool CanShowRewardedAd
	{
		get
		{
			bool canShowRewardedAd = false;
			if ((_rewardedAdUnitId is not null) && (_rewardedAdTaskCompletionSource is null))
			{
				if (_rewardedAd is not null)
				{
					canShowRewardedAd = true;
				}
			}
			return canShowRewardedAd;
		}
	}

	/// <inheritdoc/>
	public void LoadRewardedAd()
	{
		Context.RunOnUiThread(LoadNextRewardedAd);
	}

	/// <summary>
	/// Loads the next available rewarded ad.
	/// </summary>
	private void LoadNextRewardedAd()
	{
		// Do not initiate a new rewarded load if the next rewarded is already available
		if (CanShowRewardedAd)
		{
			return;
		}

		// Notify the rewarded ad is being loaded
		RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loading));

		// Start a new rewarded ad load
		try
		{
			AdRequest adRequest = CreateAdRequest();
			RewardedAd.Load(Context, _rewardedAdUnitId, adRequest, new InternalRewardedAdLoadCallback(this));
		}
		catch (Exception e)
		{
			Trace.Write(e);
			OnRewardedAdFailedToLoad(e);
		}
	}

	/// <summary>
	/// Retries the load of the next available rewarded ad after a delay.
	/// </summary>
	private void RetryLoadRewardedAd()
	{
		// Wait a short period before attempting to load again
		_handler?.PostDelayed(LoadNextRewardedAd, (long)_rewardedLoadRetryWaitTime.TotalMilliseconds);

		// Calculate the next retry wait time using exponential backoff
		_rewardedLoadRetryWaitTime *= 2;
		if (_rewardedLoadRetryWaitTime > MaximumLoadRetryWaitTime)
		{
			_rewardedLoadRetryWaitTime = MaximumLoadRetryWaitTime;
		}
	}

	/// <summary>
	/// Called when a rewarded ad loads successfully.
	/// </summary>
	/// <param name="rewardedAd">Rewarded ad.</param>
	private void OnRewardedAdLoaded(RewardedAd rewardedAd)
	{
		_rewardedAd = rewardedAd;
		// Resets only the rewarded backoff; the interstitial wait time is untouched.
		_rewardedLoadRetryWaitTime = MinimumLoadRetryWaitTime;
		RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loaded));
	}

	/// <summary>
	/// Called when a rewarded ad fails to load.
	/// </summary>
	/// <param name="e">The exception thrown by the load attempt.</param>
	private void OnRewardedAdFailedToLoad(Exception e)
	{
		RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.LoadError, e.ToString()));
		RetryLoadRewardedAd();
	}

	/// <inheritdoc/>
	public Task<bool> ShowRewardedAdAsync()
	{
		Task<bool> task = Task.FromResult(false);
		if (CanShowRewardedAd)
		{
			RewardedAd? rewardedAd = _rewardedAd;
			if (rewardedAd is not null)
			{
				// Reset before each show so a reward from an earlier ad cannot leak into this
				// result.
				_rewardedAdEarned = false;
				_rewardedAdTaskCompletionSource = new TaskCompletionSource<bool>();
				task = _rewardedAdTaskCompletionSource.Task;
				Context.RunOnUiThread(() =>
				{
					try
					{
						rewardedAd.SetImmersiveMode(true);
						rewardedAd.FullScreenContentCallback = new InternalRewardedFullScreenContentCallback(this);
						rewardedAd.Show(Context, new InternalOnUserEarnedRewardListener(this));
						RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Presenting));
					}
					catch (Exception e)
					{
						Trace.Write(e);
						OnRewardedAdFailedToShow(e);
					}
				});
			}
		}
		return task;
	}
	
	/// <summary>
	/// Called when the ad has provided amount to the user as a reward.
	/// </summary>
	private void OnRewardedAdEarned()
	{
		_rewardedAdEarned = true;
	}

	/// <summary>
	/// Called by the ad content when it has been dismissed.
	/// </summary>
	private void OnRewardedAdDismissed()
	{
		_rewardedAd = null;
		// The task result is true only if OnUserEarnedReward ran between show and dismiss; closing
		// early yields false.
		_rewardedAdTaskCompletionSource?.TrySetResult(_rewardedAdEarned);
		// Cleared after completing the task so the next show starts from false.
		_rewardedAdEarned = false;
		_rewardedAdTaskCompletionSource = null;
		RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Dismissed));
	}

	/// <summary>
	/// Called by the ad content when it fails to show.
	/// </summary>
	/// <param name="e">The exception thrown in the show attempt.</param>
	private void OnRewardedAdFailedToShow(Exception e)
	{
		// A failed show never grants a reward, even if the earned flag was set.
		_rewardedAdEarned = false;
		_rewardedAd = null;
		_rewardedAdTaskCompletionSource?.TrySetResult(false);
		_rewardedAdTaskCompletionSource = null;
		RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.PresentError, e.ToString()));
	}

	/// <inheritdoc/>
	public bool IsOfferwallSupported => false;

	/// <inheritdoc/>
	public Task<bool> ShowOfferwallAsync() => Task.FromResult(false);

	/// <inheritdoc/>
	public void ProcessOfferwallRewards()
	{
	}

	/// <summary>
	/// Creates a new banner ad size relative to the current display.
	/// </summary>
	/// <returns>Banner ad size.</returns>
	public AdSize GetBannerAdSize()
	{
		Display? display = Context.WindowManager!.DefaultDisplay;
		DisplayMetrics displayMetrics = new DisplayMetrics();
		display!.GetRealMetrics(displayMetrics);

		// Uses the shorter screen side so the banner width fits portrait even if the device is
		// currently landscape.
		float availableWidthPixels = Math.Min(displayMetrics.WidthPixels, displayMetrics.HeightPixels);
		float screenDensity = displayMetrics.Density;
		// Converts pixels to density-independent units; for example 1080 px at density 2.75 gives
		// 392.
		int adaptiveWidthDensityPixels = (int)(availableWidthPixels / screenDensity);
		return AdSize.GetPortraitAnchoredAdaptiveBannerAdSize(Context!, adaptiveWidthDensityPixels);
	}

	/// <summary>
	/// Initiates the loading of a new banner ad.
	/// </summary>
	public void LoadBannerAd()
	{
		// Only one banner exists at a time; a load while one exists is ignored, even if that
		// banner failed to load.
		if (_bannerView is not null)
		{
			return;
		}
		Context.RunOnUiThread(() =>
		{
			// Get the ad size
			AdSize adSize = GetBannerAdSize();

			// Create and load the banner ad
			_bannerView = new AdView(Context);
			_bannerView.AdListener = new InternalBannerAdListener(this);
			_bannerView.AdUnitId = _bannerAdUnitId;
			_bannerView.AdSize = adSize;
			// Raised before LoadAd so the host can place the view in its layout before content
			// arrives.
			BannerAdWillAppear?.Invoke(this, _bannerView);
			AdRequest adRequest = new AdRequest.Builder().Build();
			_bannerView.LoadAd(adRequest);

			// Raise the banner ad status changed event
			BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loading));
		});
	}

	/// <summary>
	/// Called when a banner ad loads successfully.
	/// </summary>
	private void OnBannerAdLoaded()
	{
		BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loaded));
	}

	/// <summary>
	/// Called when a banner ad fails to load.
	/// </summary>
	/// <param name="e">The exception thrown by the load attempt.</param>
	private void OnBannerAdFailedToLoad(Exception e)
	{
		// Failed banner loads are only reported; unlike full-screen ads, no retry is scheduled.
		BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.LoadError, e.ToString()));
	}

	/// <inheritdoc/>
	public void UnloadBannerAd()
	{
		Context?.RunOnUiThread(() =>
		{
			// Disable the current banner view
			if (_bannerView is not null)
			{
				_bannerView.Pause();
				_bannerView.Visibility = global::Android.Views.ViewStates.Gone;
			}
			// Raised even when no banner exists, in which case the argument is null.
			BannerAdWillDisappear?.Invoke(this, _bannerView);

			// Dispose the current banner view
			if (_bannerView is not null)
			{
				// Destroy releases the SDK's resources before the managed wrapper is disposed; the
				// field is then cleared so LoadBannerAd can create a new banner.
				_bannerView.Destroy();
				_bannerView.Dispose();
				_bannerView = null;

				// Raise the banner ad status changed event
				BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Unloaded));
			}
		});
	}

	/// <summary>
	/// Exception thrown when an ad fails to load or present.
	/// </summary>
	public sealed class AdErrorException : Exception
	{
		/// <summary>
		/// The ad error.
		/// </summary>
		public readonly AdError Error;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdErrorException"/> class.
		/// </summary>
		/// <param name="error">AdError instance.</param>
		public AdErrorException(AdError error)
		{
			Error = error;
		}

		/// <inheritdoc/>
		public override string ToString() => $"{Error}";
	}

	/// <summary>
	/// Internal class used to implement <see cref="AdMobAdProvider"/> interfaces.
	/// </summary>
	private sealed class InternalOnInitializationCompleteListener : Java.Lang.Object, IOnInitializationCompleteListener
	{
		private AdMobAdProvider _provider;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalOnInitializationCompleteListener"/> class.
		/// </summary>
		/// <param name="provider">Ad provider that owns this instance.</param>
		public InternalOnInitializationCompleteListener(AdMobAdProvider provider)
		{
			_provider = provider ?? throw new ArgumentNullException(nameof(provider));
		}

		/// <inheritdoc/>
		public void OnInitializationComplete(IInitializationStatus initializationStatus)
		{
			Trace.Write("InitializationComplete");
			foreach (KeyValuePair<string, IAdapterStatus> adapterStatusEntry in initializationStatus.AdapterStatusMap)
			{
				IAdapterStatus adapterStatus = adapterStatusEntry.Value;
				Trace.Write($"{adapterStatusEntry.Key}: {adapterStatus.Description} Latency: {adapterStatus.Latency} State: {adapterStatus.InitializationState}");
			}
			_provider.OnInitializationComplete();
		}
	}

	/// <summary>
	/// Internal class used to implement <see cref="AdMobAdProvider"/> interfaces.
	/// </summary>
	private sealed class InternalInterstitialAdLoadCallback : global::Android.Gms.Ads.Hack.InterstitialAdLoadCallback
	{
		private AdMobAdProvider _provider;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalInterstitialAdLoadCallback"/> class.
		/// </summary>
		/// <param name="provider">Ad provider that owns this instance.</param>
		public InternalInterstitialAdLoadCallback(AdMobAdProvider provider)
		{
			_provider = provider ?? throw new ArgumentNullException(nameof(provider));
		}

		/// <inheritdoc/>
		public override void OnAdLoaded(InterstitialAd interstitialAd)
		{
			_provider.OnInterstitialAdLoaded(interstitialAd);
		}

		/// <inheritdoc/>
		public override void OnAdFailedToLoad(LoadAdError loadAdError)
		{
			Trace.Write($"{loadAdError}");
			_provider.OnInterstitialAdFailedToLoad(new AdErrorException(loadAdError));
		}
	}

	/// <summary>
	/// Internal class used to implement <see cref="AdMobAdProvider"/> interfaces.
	/// </summary>
	private sealed class InternalInterstitialFullScreenContentCallback : FullScreenContentCallback
	{
		private AdMobAdProvider _provider;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalInterstitialFullScreenContentCallback"/> class.
		/// </summary>
		/// <param name="provider">Ad provider that owns this instance.</param>
		public InternalInterstitialFullScreenContentCallback(AdMobAdProvider provider)
		{
			_provider = provider ?? throw new ArgumentNullException(nameof(provider));
		}

		/// <inheritdoc/>
		public override void OnAdDismissedFullScreenContent()
		{
			_provider.OnInterstitialAdDismissed();
		}

		/// <inheritdoc/>
		public override void OnAdFailedToShowFullScreenContent(AdError adError)
		{
			Trace.Write($"{adError}");
			_provider.OnInterstitialAdFailedToShow(new AdErrorException(adError));
		}

		/// <inheritdoc/>
		public override void OnAdShowedFullScreenContent()
		{
		}

		/// <inheritdoc/>
		public override void OnAdImpression()
		{
		}
	}

	/// <summary>
	/// Internal class used to implement <see cref="AdMobAdProvider"/> interfaces.
	/// </summary>
	public class InternalRewardedAdLoadCallback : global::Android.Gms.Ads.Hack.RewardedAdLoadCallback
	{
		private AdMobAdProvider _adProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalRewardedAdLoadCallback"/> class.
		/// </summary>
		/// <param name="adProvider">The advertising provider that created this InternalRewardedAdLoadCallback.</param>
		internal InternalRewardedAdLoadCallback(AdMobAdProvider adProvider)
		{
			if (adProvider is null)
			{
				throw new ArgumentNullException(nameof(adProvider));
			}
			_adProvider = adProvider;
		}

		/// <inheritdoc/>
		public override void OnAdLoaded(RewardedAd rewardedAd)
		{
			_adProvider.OnRewardedAdLoaded(rewardedAd);
		}

		/// <inheritdoc/>
		public override void OnAdFailedToLoad(LoadAdError loadAdError)
		{
			Trace.Write($"{loadAdError}");
			_adProvider.OnRewardedAdFailedToLoad(new AdErrorException(loadAdError));
		}
	}

	/// <summary>
	/// Internal class used to implement <see cref="AdMobAdProvider"/> interfaces.
	/// </summary>
	private sealed class InternalRewardedFullScreenContentCallback : FullScreenContentCallback
	{
		private AdMobAdProvider _provider;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalRewardedFullScreenContentCallback"/> class.
		/// </summary>
		/// <param name="provider">Ad provider that owns this instance.</param>
		public InternalRewardedFullScreenContentCallback(AdMobAdProvider provider)
		{
			_provider = provider ?? throw new ArgumentNullException(nameof(provider));
		}

		/// <inheritdoc/>
		public override void OnAdDismissedFullScreenContent()
		{
			_provider.OnRewardedAdDismissed();
		}

		/// <inheritdoc/>
		public override void OnAdFailedToShowFullScreenContent(AdError adError)
		{
			Trace.Write($"{adError}");
			_provider.OnRewardedAdFailedToShow(new AdErrorException(adError));
		}
	}

	/// <summary>
	/// Internal class used to implement <see cref="AdMobAdProvider"/> interfaces.
	/// </summary>
	private sealed class InternalOnUserEarnedRewardListener : Java.Lang.Object, IOnUserEarnedRewardListener
	{
		private AdMobAdProvider _adProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalOnUserEarnedRewardListener"/> class.
		/// </summary>
		/// <param name="adProvider">The advertising provider that created this InternalOnUserEarnedRewardListener.</param>
		internal InternalOnUserEarnedRewardListener(AdMobAdProvider adProvider)
		{
			if (adProvider is null)
			{
				throw new ArgumentNullException(nameof(adProvider));
			}
			_adProvider = adProvider;
		}

		/// <inheritdoc/>
		public void OnUserEarnedReward(global::Android.Gms.Ads.Rewarded.IRewardItem rewardItem)
		{
			// The earned flag is set only when the SDK supplies a reward item.
			if (rewardItem is not null)
			{
				_adProvider.OnRewardedAdEarned();
			}
		}
	}

	/// <summary>
	/// Internal class used to implement <see cref="AdMobAdProvider"/> interfaces.
	/// </summary>
	private sealed class InternalBannerAdListener : AdListener
	{
		private AdMobAdProvider _adProvider;

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalBannerAdListener"/> class.
		/// </summary>
		/// <param name="adProvider">The advertising provider that created this InternalBannerAdListener.</param>
		internal InternalBannerAdListener(AdMobAdProvider adProvider)
		{
			if (adProvider is null)
			{
				throw new ArgumentNullException(nameof(adProvider));
			}
			_adProvider = adProvider;
		}

		/// <inheritdoc/>
		public override void OnAdLoaded()
		{
			Trace.Write();
			_adProvider.OnBannerAdLoaded();
		}

		/// <inheritdoc/>
		public override void OnAdFailedToLoad(LoadAdError loadAdError)
		{
			Trace.Write($"{loadAdError}");
			_adProvider.OnBannerAdFailedToLoad(new AdErrorException(loadAdError));
		}
	}
}
