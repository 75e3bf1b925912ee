/*
 * Presents the store as a vending machine, with one tile per purchasable product in a scrolling
 * glass panel beside a back button, a controls image and a change image. Load builds the controls,
 * hides the remove-ads tile once it is bought, and starts a price fetch that matches returned
 * products to tiles by product id. Measure and Arrange then stack the visible tiles inside the
 * scroll content. A tapped tile starts a purchase and closes the scene only when the purchase
 * reports it is in progress. Pressing the controls image opens a small menu for restoring
 * purchases.
 */
using System.Threading.Tasks;
using MatchWords.Controls;
using MatchWords.Store;
using MatchWords.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
	public sealed class StoreScene : Scene
	{
		Scale9Image _vendingMachine;
		Image _vendingGlassImage;
		Image _vendingControlsImage;
		Image _vendingChangeImage;
		RoundButton _backButton;
		ScrollView _scrollView;

		/// <summary>
		/// Holds the tiles in the order they were added; this order sets their vertical order, and
		/// the list is searched when prices arrive.
		/// </summary>
		readonly System.Collections.Generic.List<StoreTileView> _tileViews;
		StoreTileView _removeAdsTileView;
		StoreTileView _hintPack1TileView;
		StoreTileView _hintPack2TileView;
		StoreTileView _hintPack3TileView;
		/// <summary>
		/// Together these keep price fetches from overlapping and keep a fetch that succeeded from
		/// being repeated until Unload clears the loaded flag.
		/// </summary>
		bool _pricesLoading;
		bool _pricesLoaded;

		const int TilePadding = 25;

		readonly Size _tileSize = new Size(520, 240);

		public StoreScene(GameBase game) : base(game)
		{
			_tileViews = new System.Collections.Generic.List<StoreTileView>();
			BackgroundColor = Theme.SceneBackgroundColor;
		}

		ThemeManager Theme => ThemeManager.Instance;

		public override void Load()
		{
			base.Load();

			_scrollView = new ScrollView
			{
				ShowTouchScrollbars = false,
				ShowScrollbars = true,
				Clip = true,
				SmallIncrement = new Vector2(0, TilePadding),
				BackgroundColor = Theme.BlackColor,
			};

			AddChild(_scrollView);

			// Tiles are added to the scroll content rather than the scene, so they scroll and are
			// clipped inside the glass area.
			var layout = _scrollView.Content;

			_removeAdsTileView = AddTile(layout, StoreProductInfo.RemoveAds);
			_hintPack1TileView = AddTile(layout, StoreProductInfo.HintPack1);
			_hintPack2TileView = AddTile(layout, StoreProductInfo.HintPack2);
			_hintPack3TileView = AddTile(layout, StoreProductInfo.HintPack3);

			_vendingMachine = new Scale9Image
			{
				Source = Theme.StoreTexture,
			};
			AddChild(_vendingMachine);

			_vendingGlassImage = new Image
			{
				Source = Theme.StoreGlassTexture,
				ImageStretch = ImageStretch.Fill,
			};
			AddChild(_vendingGlassImage);

			_vendingControlsImage = new Image
			{
				Source = Theme.StoreControlsTexture,
				Origin = Origin.Center,
			};
			AddChild(_vendingControlsImage);

			_vendingChangeImage = new Image
			{
				Source = Theme.StoreChangeTexture,
				Origin = Origin.Center,
			};
			AddChild(_vendingChangeImage);

			_backButton = new RoundButton
			{
				Origin = Origin.Center,
				Icon = Theme.BackIconTexture,
				BackgroundTexture = Theme.ConsoleButtonTexture,
				AnimatePressedAction = true,
				ForegroundColor = Theme.BlackColor,
				TappedAction = BackButton_Pressed,
				TappedSound = Theme.VendingButtonSound,
			};
			AddChild(_backButton);

			// Must run after the tiles exist, because it reads the remove-ads tile's visibility.
			UpdateTiles();

			// The returned task is not awaited, so Load finishes while prices are still being
			// fetched; tiles show no price until products arrive.
			TryLoadPricesAsync();
		}

		public override void Unload()
		{
			base.Unload();

			_tileViews.Clear();
			_pricesLoaded = false;
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			context.DrawRectangle(WindowBounds, BackgroundColor);
		}

		StoreTileView AddTile(Control layout, StoreProductInfo productInfo)
		{
			var tileView = new StoreTileView(productInfo)
			{
				Origin = Origin.Center,
			};

			// The lambda captures this tile, so the tap handler knows which product was chosen.
			tileView.TappedAction = () => StoreTile_Tapped(tileView);

			layout.AddChild(tileView);
			_tileViews.Add(tileView);

			return tileView;
		}

		public override void Measure()
		{
			base.Measure();

			_vendingMachine.Size = Size;
			_backButton.Size = new Size(110);

			// Total content height: each visible tile adds 240 plus 25 padding, so four tiles give
			// 5 + 4 × 265 = 1065, and the content gets 1085. Hidden tiles add nothing, which
			// shortens the scroll range.
			var y = 5;
			for (var i = 0; i < _tileViews.Count; i++)
			{
				var tileView = _tileViews[i];
				if (!tileView.Visible)
					continue;

				tileView.Size = _tileSize;

				y += _tileSize.Height + TilePadding;
			}

			// The scroll area is 20 wider than a tile (540) and 200 shorter than the scene.
			var scrollBounds = new Size(_tileSize.Width + 20, Size.Height - 200);
			_vendingGlassImage.Size = scrollBounds;

			_scrollView.Size = scrollBounds;
			_scrollView.Content.Size = new Size(scrollBounds.Width, y + 20);
		}

		public override void Arrange()
		{
			base.Arrange();

			_vendingMachine.Position = Vector2.Zero;
			// Console pieces are placed 70 from the machine's left edge. The controls sit 35% of
			// the way down, for example at 350 on a machine 1000 tall. The change slot and back
			// button are fixed distances above the bottom.
			_vendingControlsImage.Position = new Vector2(
				_vendingMachine.Bounds.Left + 70,
				_vendingMachine.Bounds.Top + (int)(_vendingMachine.Bounds.Height * 0.35f));
			_vendingChangeImage.Position = new Vector2(
				_vendingMachine.Bounds.Left + 70,
				_vendingMachine.Bounds.Bottom - 460);
			_backButton.Position = new Vector2(
				_vendingMachine.Bounds.Left + 70,
				_vendingMachine.Bounds.Bottom - 168);

			// The glass and the scroll view share one offset, so the glass image covers the
			// scrolling area exactly.
			var scrollOffset = new Vector2(149, 34);
			_vendingGlassImage.Position = scrollOffset;
			_scrollView.Position = scrollOffset;

			var itemX = 15;
			// Tiles use a centre origin, so each is placed at half the scroll width (270 for a
			// 540-wide view). Each one's y is the middle of its 265 slot: the first is at 15 + 132
			// = 147, the second at 412.
			var itemHalfX = _scrollView.Size.Width / 2;
			var y = itemX;
			for (var i = 0; i < _tileViews.Count; i++)
			{
				var tileView = _tileViews[i];
				if (!tileView.Visible)
					continue;

				var tileHeight = _tileSize.Height + TilePadding;

				tileView.Position = new Vector2(itemHalfX, y + (tileHeight / 2));

				y += tileHeight;
			}
		}

		public override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			// Only a fresh navigation resets the scroll, refreshes the tiles and retries prices.
			// Returning to the scene by going back leaves its state as it was.
			if (e.NavigationMode == NavigationMode.New)
			{
				_scrollView.Reset();

				UpdateTiles();
				TryLoadPricesAsync();

				SoundService.Instance.Play(Theme.MenuPopupSound);
			}

			Analytics.AnalyticsManager.Instance.NavigateTo("StoreScene");
		}

		public override void OnNavigatedFrom(NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);

			if (e.NavigationMode == NavigationMode.Back)
			{
				SoundService.Instance.Play(Theme.MenuCloseSound);
			}
		}

		async Task TryLoadPricesAsync()
		{
			// When the fetch fails, the exception is swallowed and the loaded flag stays false, so
			// the next fresh navigation tries again.
			if (_pricesLoaded)
				return;

			if (_pricesLoading)
				return;

			_pricesLoading = true;

			try
			{
				var products = await InAppPurchaseManager.Instance.GetProductsAsync();
				foreach (var product in products)
				{
					// Products with no matching tile are ignored; setting Product on a tile also
					// fills in its price label.
					if (TryGetTileView(product.ProductId, out var tileView))
						tileView.Product = product;
				}

				_pricesLoaded = true;
			}
			catch
			{
				// Do nothing
			}

			_pricesLoading = false;
		}

		/// <summary>
		/// A linear search that returns the first tile whose id matches; when none match it gives
		/// false and a null tile.
		/// </summary>
		bool TryGetTileView(string productId, out StoreTileView tileView)
		{
			var result = false;
			tileView = null;

			foreach (var view in _tileViews)
			{
				if (view.ProductId == productId)
				{
					result = true;
					tileView = view;
					break;
				}
			}

			return result;
		}

		void UpdateTiles()
		{
			// Layout is invalidated only when visibility actually changes, because a hidden tile
			// must drop out of Measure's height and Arrange's stacking.
			var visibleRemoveAds = !Settings.Instance.IsRemoveAdsPurchased;
			if (_removeAdsTileView.Visible != visibleRemoveAds)
			{
				_removeAdsTileView.Visible = visibleRemoveAds;
				InvalidateLayout();
			}

			// Tiles disable themselves when tapped, so this re-enables them every time the scene
			// is refreshed.
			foreach (var tileView in _tileViews)
			{
				tileView.Enabled = true;
			}
		}

		/// <summary>
		/// Disabling the whole scene blocks other taps while the purchase is pending. If there is
		/// no product yet (prices not loaded) or the result is anything other than InProgress, both
		/// the scene and the tile are re-enabled.
		/// </summary>
		async void StoreTile_Tapped(StoreTileView tileView)
		{
			Enabled = false;
			tileView.Enabled = false;

			SoundService.Instance.Play(Theme.VendingConfirmSound);

			if (tileView.Product != null)
			{
				var handled = await InAppPurchaseManager.Instance.PurchaseProductAsync(tileView.Product);
				if (handled == InAppPurchaseResult.InProgress)
				{
					SoundService.Instance.Play(Theme.VendingCompleteSound);

					Close();
				}
				else
				{
					Enabled = true;
					tileView.Enabled = true;
				}
			}
			else
			{
				Enabled = true;
				tileView.Enabled = true;
			}
		}

		void BackButton_Pressed()
		{
			Close();
		}

		void Controls_Pressed()
		{
			SoundService.Instance.Play(Theme.VendingButtonSound);

			new PurchasesMenu(Game).ShowAsync();
		}

		void Close()
		{
			if (Navigation.CanNavigateBack)
				Navigation.NavigateBack();
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			// Only the start of a press is hit-tested against the controls image, in scene
			// coordinates. The event is still passed on to the base handler.
			if (e.State == PointerEventState.Began)
			{
				var position = e.GetPosition(this);

				if (_vendingControlsImage.Bounds.Contains(position))
				{
					Controls_Pressed();
				}
			}

			return base.HandlePointerEvent(e);
		}

		/// <summary>
		/// A one-button menu: choosing it asks the purchase manager to restore purchases, then
		/// closes the menu with true.
		/// </summary>
		sealed class PurchasesMenu : MenuScene<bool>
		{
			public PurchasesMenu(GameBase game) : base(game)
			{
			}

			public override void Load()
			{
				base.Load();

				AddButton(
					LocalizableString.Localize("PURCHASES"),
					LocalizableString.Localize("RESTORE PURCHASES"),
					null,
					RestorePurchases);
			}

			void RestorePurchases()
			{
				InAppPurchaseManager.Instance.RestorePurchases();

				Close(true);
			}
		}
	}
}
