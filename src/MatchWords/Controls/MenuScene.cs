/*
 * Shows a modal menu of stacked buttons over a blurred overlay and hands the caller's choice back
 * as a Task. ShowAsync creates a TaskCompletionSource and navigates to the scene with a popover
 * transition. Close, or a press that no button handles, completes that task and navigates back; a
 * back navigation by other means completes it with the default value. Subclasses build the menu
 * with AddButton, which appends to the StackLayout created in Load, so Load must run before
 * AddButton. Arrange centres the layout and derives the background rectangle from it, made wider
 * once any wide button has been added.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchWords.View;

namespace MatchWords.Controls
{
	public class MenuScene<TResult> : Scene
	{
		private StackLayout _layout;
		private Rectangle _backgroundBounds;
		private bool _isWide;
		private TaskCompletionSource<TResult> _taskCompletionSource;
		private bool _isFirstChild = true;

		public MenuScene(GameBase game)
			: base(game)
		{
			BackgroundColor = this.Theme.BlurOverlayColor;
		}

		private ThemeManager Theme => ThemeManager.Instance;

		protected Rectangle BackgroundBounds => _backgroundBounds;

		public override void Load()
		{
			base.Load();
			
			_layout = new StackLayout()
			{
				Origin = Origin.Center,
				HitTestVisible = true,
				AutoSize = true,
			};

			AddChild(_layout);
		}

		public override void Measure()
		{
			base.Measure();
			// The layout is 600 wide, matching the widest button. Because AutoSize is set,
			// StackLayout's Measure replaces the -1 height with the children's total height.
			_layout.Size = new Size(600, -1);
		}

		public override void Arrange()
		{
			base.Arrange();
			
			var center = RenderBounds.Center.ToVector2();
			_layout.Position = center;

			// The background is the layout's rectangle grown by 60 above and below; Inflate grows
			// both sides, so the height grows by 120.
			_backgroundBounds = _layout.Bounds;
			_backgroundBounds.Inflate(0, 60);

			// AddButton sets _isWide once any 600-wide button is added and never clears it, so the
			// background then also gains 60 on the left and on the right.
			if (_isWide)
			{
				_backgroundBounds.Inflate(60, 0);
			}
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			// The overlay covers the whole window, not only the scene bounds, and the menu texture
			// is drawn over it.
			context.DrawRectangle(WindowBounds, BackgroundColor);
			context.DrawTexture(Theme.MenuBackgroundTexture, _backgroundBounds, Color.White);
		}

		public override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);
			if (e.NavigationMode == NavigationMode.New)
			{
				SoundService.Instance.Play(Theme.MenuPopupSound);
			}

			// Buttons are re-enabled on every arrival, whether new or returning.
			foreach (var child in _layout.Children)
			{
				var button = child as TextButton;
				if (button != null)
				{
					button.Enabled = true;
				}
			}
		}

		public override void OnNavigatedFrom(NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);

			// Only a back navigation counts as a dismissal. Here the task completes with
			// default(TResult), unless Close already took it and cleared the field.
			if (e.NavigationMode == NavigationMode.Back)
			{
				SoundService.Instance.Play(Theme.MenuCloseSound);

				if (_taskCompletionSource != null)
				{
					_taskCompletionSource.TrySetResult(default(TResult));
					_taskCompletionSource = null;
				}
			}
		}

		public virtual Task<TResult> ShowAsync()
		{
			_taskCompletionSource = new TaskCompletionSource<TResult>();
			Navigation.NavigateTo(this, new PopoverSceneTransition());

			return _taskCompletionSource.Task;
		}

		protected void Close(TResult result)
		{
			// The field is cleared before navigating back, so OnNavigatedFrom finds null and does
			// not complete the task with the default value. That leaves SetResult to deliver the
			// real result. A second Close does nothing.
			var tcs = _taskCompletionSource;
			if (tcs != null)
			{
				_taskCompletionSource = null;
				Navigation.NavigateBack();
				tcs.SetResult(result);
			}
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			var handled = base.HandlePointerEvent(e);

			// A press that no child handled, such as one outside every button, dismisses the menu
			// with the default result.
			if (!handled && e.State == PointerEventState.Began)
			{
				Close(default(TResult));
				handled = true;
			}
			return handled;
		}

		protected TextButton AddButton(string text, string caption = null, TextureAsset icon = null, Action action = null, bool? isWide = null)
		{
			var button = new TextButton()
			{
				Font = Theme.ScreenNormalFont,
				CaptionFont = Theme.ScreenCaptionFont,
				Origin = Origin.TopCenter,
				TextOrigin = icon == null ? Origin.Center : Origin.MiddleLeft,
				Text = text,
				Caption = caption,
				Icon = icon,
				IconTint = Theme.BlackColor,
				TappedAction = action,
				ForegroundColor = Theme.BlackColor,
			};

			// An explicit isWide decides the width; otherwise a button with an icon is 600 wide
			// and a plain text button is 460. Any 600-wide button marks the whole menu as wide.
			int width;
			if (isWide != null)
			{
				if (isWide.Value)
				{
					width = 600;
					_isWide = true;
				}
				else
				{
					width = 460;
				}
			}
			else if (icon == null)
			{
				width = 460;
			}
			else
			{
				width = 600;
				_isWide = true;
			}

			button.BackgroundTexture = Theme.TextButtonBackgroundTexture;
			// A button with a caption is 10 taller, 120 instead of 110.
			if (caption == null)
			{
				button.Size = new Size(width, 110);
			}
			else
			{
				button.Size = new Size(width, 120);
			}

			Thickness margin;
			// Only the first button gets no top margin; each later button sits 30 below the one
			// before it.
			if (_isFirstChild)
			{
				margin = new Thickness(0.0f);
				_isFirstChild = false;
			}
			else
			{
				margin = new Thickness(0.0f, 30.0f, 0.0f, 0.0f);
			}

			_layout.AddChild(button, margin);

			return button;
		}
	}
}
