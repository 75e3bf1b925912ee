/*
 * Draws one store product as a tappable tile: a background, a title, an optional description and a
 * price. The price comes from a product assigned after prices load. A tap recognizer receives all
 * of the tile's pointer input; it shrinks the tile while pressed, restores it on release, and on a
 * tap disables the tile and calls the owner's action.
 */
using System;
using MatchWords.Controls;
using MatchWords.ViewModel;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchWords.View
{
	public sealed class StoreTileView : Control
	{
		Store.InAppPurchaseProduct _product;

		readonly StoreProductInfo _productInfo;

		Scale9Image _backgroundImage;
		OutlineLabel _titleLabel;
		Label _descriptionLabel;
		Label _priceLabel;
		TapGestureRecognizer _tapRecognizer;

		public StoreTileView(StoreProductInfo productInfo)
		{
			if (productInfo == null)
				throw new ArgumentNullException(nameof(productInfo));

			_productInfo = productInfo;
			// The id is copied in the constructor, so the owning scene can match products to tiles
			// even before Load runs.
			ProductId = productInfo.ProductId;

			ForegroundColor = Theme.BlackColor;
			HitTestVisible = true;

			_tapRecognizer = new TapGestureRecognizer(this)
			{
				BeginGesture = OnBeginGesture,
				EndGesture = OnEndGesture,
				Tapped = OnTapped,
			};
		}

		ThemeManager Theme => ThemeManager.Instance;

		public string ProductId { get; }

		public Store.InAppPurchaseProduct Product
		{
			get
			{
				return _product;
			}
			// Writes to the price label, which is only created in Load, so a product may be
			// assigned only after the tile has loaded. Assigning null clears the price.
			set
			{
				_product = value;

				if (value == null)
				{
					_priceLabel.Text = null;
					return;
				}

				_priceLabel.Text = value.Price;
			}
		}

		public Action TappedAction { get; set; }

		public override void Load()
		{
			base.Load();

			_backgroundImage = new Scale9Image
			{
				Source = Theme.StoreItemTexture,
				Origin = Origin.Center,
			};
			AddChild(_backgroundImage);

			_titleLabel = new OutlineLabel
			{
				Text = _productInfo.ProductName,
				ForegroundFont = Theme.TitleNormalFont,
				OutlineFont = Theme.TitleNormalOutlineFont,
				ForegroundColor = Theme.YellowColor,
				OutlineColor = Theme.BlackColor,
				Origin = Origin.Center,
			};
			AddChild(_titleLabel);

			_descriptionLabel = new Label
			{
				Font = Theme.ScreenSmallFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				ForegroundColor = Theme.BlackColor,
			};
			// The description is added only when it is a non-null string. Otherwise the label is
			// still sized and positioned but is never shown.
			if (_productInfo.ProductDescription is string description)
			{
				_descriptionLabel.Text = description;
				AddChild(_descriptionLabel);
			}

			_priceLabel = new Label
			{
				Font = Theme.ScreenSmallFont,
				ForegroundColor = Theme.BlackColor,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
			};
			AddChild(_priceLabel);
		}

		public override void Measure()
		{
			base.Measure();

			_backgroundImage.Size = Size;
			// On a 520 × 240 tile, the title is 420 wide and the description 380 wide.
			_titleLabel.Size = new Size(Size.Width - 100, 50);
			_descriptionLabel.Size = new Size(Size.Width - 140, 50);
			_priceLabel.Size = new Size(240, 50);
		}

		public override void Arrange()
		{
			base.Arrange();

			var position = RenderBounds.Center.ToVector2();

			_backgroundImage.Position = position;
			// The title sits 46 from the top, the description at the centre, and the price 68
			// above the bottom (at 172 on a 240-high tile).
			_titleLabel.Position = new Vector2(position.X, 46);
			_descriptionLabel.Position = position;
			_priceLabel.Position = new Vector2(position.X, Size.Height - 68);
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			_tapRecognizer.Update(gameTime);
		}

		/// <summary>
		/// Returns the recognizer's result without calling the base handler, so the tile's children
		/// never see pointer events.
		/// </summary>
		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			return _tapRecognizer.HandlePointerEvent(e);
		}

		void OnBeginGesture(PointerEventArgs e)
		{
			// Scales the tile down to 95% over 100 ms while pressed. The end of the gesture scales
			// it back to full size over 50 ms.
			this.ScaleFrom(this.Scale, new Vector2(0.95f), duration: TimeSpan.FromMilliseconds(100));
		}

		void OnEndGesture(PointerEventArgs e)
		{
			this.ScaleFrom(this.Scale, Vector2.One, duration: TimeSpan.FromMilliseconds(50));
		}

		void OnTapped(TappedEventArgs e)
		{
			// Disabling before the action runs blocks repeat taps; the owner re-enables the tile
			// when the purchase does not go ahead.
			Enabled = false;
			TappedAction?.Invoke();
		}
	}
}
