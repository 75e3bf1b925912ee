/*
 * A modal popover offering a paid ad-free game or free play with ads, reporting the choice through
 * the task returned by ShowAsync. On arrival the buttons are disabled and a message scrolls up
 * from below the visible area. The buttons are enabled when that scroll finishes or when the
 * player taps the scroll view to stop it. Looking up the store product runs in the background and
 * writes its price into the purchase caption. Either button dismisses the scene and completes the
 * task: true only after a purchase that was neither canceled nor failed.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.Store;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchWords.View;

public sealed class RemoveAdsScene : Scene
{
	private Scale9Image? _screen;
	private StackLayout? _layout;
	private ScrollView? _scrollView;
	private TextButton? _continueButton;
	private TextButton? _purchaseButton;

	/// <summary>
	/// Created by ShowAsync and cleared by Dismiss before the result is set, so each ShowAsync call
	/// completes its task at most once.
	/// </summary>
	private TaskCompletionSource<bool>? _tcs;

	private FloatAnimation _scrollAnimation;
	private GameTimer _gameTimer;
	/// <summary>
	/// Set on navigation and consumed by the next Arrange, so the scroll starts only after the
	/// layout has real sizes to compute the scroll distance from.
	/// </summary>
	private bool _startScrolling;

	public RemoveAdsScene(GameBase game) : base(game)
	{
		BackgroundColor = Theme.BlurOverlayColor;
	}

	private ThemeManager Theme => ThemeManager.Instance;

	public override void Load()
	{
		base.Load();

		_scrollView = new ScrollView
		{
			Origin = Origin.Center,
			SmallIncrement = Theme.SmallScrollIncrement,
			ShowTouchScrollbars = false,
			BackgroundColor = Theme.ScreenColor,
			HitTestVisible = true,
		};
		AddChild(_scrollView);

		_layout = new StackLayout
		{
			Origin = Origin.TopCenter,
			HitTestVisible = false,
			AutoSize = true,
		};
		_scrollView.Content.AddChild(_layout);

		AddParagraph("Hi, I'm Sam!".Localize());
		AddParagraph("And I'm super excited you're playing my game!".Localize());

		AddParagraph("It's important that my games are accessible to everyone, so you have the option to play completely free thanks to my advertising sponsors.".Localize());

		AddParagraph("Or if you prefer, you can purchase the premium game and play without advertising interruptions.".Localize());

		AddParagraph("Either way, thank you for supporting indie developers like me who are passionate about bringing unique and innovative gaming experiences to discerning players like you.".Localize());

		AddParagraph("-Sam Rivera\r\nBright Kettle Games");

		_screen = new Scale9Image
		{
			Source = Theme.DialogScreenTexture,
			Origin = Origin.Center,
		};
		AddChild(_screen);

		_purchaseButton = new TextButton
		{
			Font = Theme.ScreenNormalFont,
			CaptionFont = Theme.ScreenCaptionFont,
			ForegroundColor = Theme.ScreenTextColor,
			BackgroundTexture = Theme.TextButtonBackgroundTexture,
			BackdropTexture = Theme.ButtonMonitorTexture,
			BackdropTexturePadding = new Thickness(70, 20, 70, 148),
			Origin = Origin.TopCenter,
			TextOrigin = Origin.Center,
			Text = "PLAY PREMIUM".Localize(),
			Caption = "WITH PURCHASE",
			TappedAction = SelectPremiumAsync,
		};
		AddChild(_purchaseButton);

		_continueButton = new TextButton
		{
			Font = Theme.ScreenNormalFont,
			CaptionFont = Theme.ScreenCaptionFont,
			ForegroundColor = Theme.ScreenTextColor,
			BackgroundTexture = Theme.TextButtonBackgroundTexture,
			Origin = Origin.TopCenter,
			TextOrigin = Origin.Center,
			Text = "PLAY FREE".Localize(),
			Caption = "WITH ADVERTISiNG".Localize(),
			TappedAction = SelectFree,
		};
		AddChild(_continueButton);

		_gameTimer = new GameTimer();
		_scrollAnimation = new FloatAnimation();
	}

	private void AddParagraph(string heading, int padding = 25)
	{
		_layout!.AddChild(new TextBlock
		{
			Size = new Size(-1, -1),
			Origin = Origin.TopCenter,
			Font = Theme.ScreenNormalFont,
			TextOrigin = Origin.TopLeft,
			Text = heading,
			ForegroundColor = Theme.ScreenTextColor,
		}, new Thickness(0, padding, 0, 0));
	}

	public override void Measure()
	{
		base.Measure();

		_screen!.Size = new Size(720, 960);

		// The scroll view sits inside the 720x960 frame and is 40 narrower and 50 shorter than it,
		// which gives 680x910.
		_scrollView!.Size = new Size(_screen.Size.Width - 40, _screen.Size.Height - 50);

		_layout!.Size = new Size(600, -1);

		_purchaseButton!.Size = new Size(460, 110);

		_continueButton!.Size = new Size(460, 110);
	}

	public override void Arrange()
	{
		base.Arrange();

		Point center = RenderBounds.Center;

		// The content is as tall as the text plus one full viewport, and the text is placed one
		// viewport height down, so the text starts just below the visible area. For example, a 910
		// viewport and 1200 of text give 2110 of content.
		_scrollView!.Content.Size = new Size(_layout!.Size.Width, _layout!.Size.Height + _scrollView!.Size.Height);

		_screen!.Position = new Vector2(center.X, Size.Height * .4f);

		_scrollView!.Position = _screen.Position + new Vector2(0, -5);

		_layout!.Position = new Vector2(center.X - 20, _scrollView!.Size.Height);

		_purchaseButton!.Position = new Vector2(center.X, _screen.Bounds.Bottom + 40);

		_continueButton!.Position = new Vector2(center.X, _purchaseButton.Bounds.Bottom + 10);

		// Scrolling starts here rather than in OnNavigatedTo because the content sizes it depends
		// on are set just above.
		if (_startScrolling)
		{
			_startScrolling = false;
			ScrollToBottom();
		}
	}

	public override void Update(GameTime gameTime)
	{
		base.Update(gameTime);

		_gameTimer!.Update(gameTime);

		if (_scrollAnimation!.IsRunning)
		{
			_scrollAnimation.Update(gameTime);
			// The animation value drives only the content's Y offset, and the X offset is kept
			// unchanged.
			_scrollView!.Content.Position = new Vector2(_scrollView.Content.Position.X, _scrollAnimation.Value);
		}
	}

	public override void Draw(DrawContext context, GameTime gameTime)
	{
		context.DrawRectangle(WindowBounds, BackgroundColor);
	}

	public override void OnNavigatedTo(NavigationEventArgs e)
	{
		base.OnNavigatedTo(e);

		// The buttons stay disabled until the scroll animation finishes or a tap inside the scroll
		// view stops it.
		EnableButtons(false);

		_scrollView!.Reset();
		Visible = true;
		_startScrolling = true;
		InvalidateLayout();
	}

	private void ScrollToBottom()
	{
		// The distance is the viewport height minus the content height, which is minus the text
		// height. With 910 and 2110 it is -1200, leaving the text's bottom at the viewport's
		// bottom.
		var scrollLength = _scrollView!.Size.Height - _scrollView.Content.Size.Height;

		// Two chained stages: a short nudge from 0 to -100, then from -100 to the end offset. Each
		// stage's completion callback runs the next step, and the second one enables the buttons.
		_scrollAnimation!.Start(0, -100, TimeSpan.FromSeconds(0.25), TimeSpan.FromSeconds(0.5), () =>
		{
			_scrollAnimation!.Start(-100, scrollLength, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(20), () =>
			{
				EnableButtons(true);
			});
		});
	}

	public Task<bool> ShowAsync()
	{
		_tcs = new TaskCompletionSource<bool>();

		Navigation.NavigateTo(this, new PopoverSceneTransition());

		// Not awaited: the lookup fills the price caption once the store answers, while the scene
		// is already shown.
		GetRemoveAdsProductAsync();

		return _tcs.Task;
	}

	private void Dismiss(bool result)
	{
		Visible = false;

		// _tcs is cleared before navigating back, so a second Dismiss call (for example, a double
		// tap) does nothing.
		var tcs = _tcs;
		if (tcs != null)
		{
			_tcs = null;

			Navigation.NavigateBack();

			tcs.SetResult(result);
		}
	}

	private void EnableButtons(bool enable)
	{
		_continueButton!.Enabled = enable;
		_purchaseButton!.Enabled = enable;
	}

	private InAppPurchaseProduct? _removeAdsProduct;

	private async Task<InAppPurchaseProduct?> GetRemoveAdsProductAsync()
	{
		// A found product is cached for later calls. If nothing matches or the store call throws,
		// the exception is only traced and null is returned, so the next call queries the store
		// again.
		if (_removeAdsProduct == null)
		{
			try
			{
				var productList = await InAppPurchaseManager.Instance.GetProductsAsync();

				foreach (var product in productList)
				{
					if (product.ProductId == StoreProductInfo.RemoveAds.ProductId)
					{
						_purchaseButton!.Caption = LocalizableString.Formattable($"WITH {product.Price} PURCHASE");
						_removeAdsProduct = product;
						break;
					}
				}
			}
			catch (Exception exc)
			{
				Trace.Write(exc);
			}
		}
		return _removeAdsProduct;
	}

	/// <summary>
	/// async void, so every exception is caught and traced. Dismiss runs on every path, reporting
	/// false when no product was found or the purchase did not go through.
	/// </summary>
	private async void SelectPremiumAsync()
	{
		bool success = false;

		try
		{
			var product = await GetRemoveAdsProductAsync();
			if (product != null)
			{
				var state = await InAppPurchaseManager.Instance.PurchaseProductAsync(product);
				// Any result other than Canceled or Failed counts as success and removes the
				// banner ad.
				if (state != InAppPurchaseResult.Canceled && state != InAppPurchaseResult.Failed)
				{
					success = true;
					AdManager.Instance.UnloadBannerAd();
				}
			}
		}
		catch (Exception exc)
		{
			Trace.Write(exc);
		}

		Dismiss(success);
	}

	private void SelectFree()
	{
		// Free play loads the banner ad and completes the task with false.
		AdManager.Instance.LoadBannerAd();
		Dismiss(false);
	}

	public override bool HandlePointerEvent(PointerEventArgs e)
	{
		bool result = base.HandlePointerEvent(e);

		// Only a press that no child handled can stop the running scroll, and only when it lands
		// inside the scroll view. That press is consumed and enables the buttons early.
		if (result is false)
		{
			switch (e.State)
			{
				case PointerEventState.Began:
					if (_scrollAnimation.IsRunning)
					{
						Vector2 pt = e.GetPosition(this);
						if (_scrollView!.Bounds.Contains(pt))
						{
							_scrollAnimation.Stop();
							EnableButtons(true);
							result = true;
						}
					}
					break;
			}
		}

		return result;
	}
}
