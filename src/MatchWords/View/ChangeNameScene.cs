/*
 * Shows a popover dialog where the player picks or changes a name, and hands the outcome back as a
 * task. ShowAsync fetches the current name to choose the caption, creates a TaskCompletionSource
 * and navigates to the scene; on arrival the scene loads the name into the text box, shows a
 * policy notice on the first edit attempt, and submits through OkButton_Tapped. Close and back
 * navigation complete the task: with the new name only after a successful update, otherwise with
 * null. _caption and _buttonText must be set before Load runs, since Load copies them into the
 * label and button.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using System;
using System.Threading.Tasks;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
	public sealed class ChangeNameScene : Scene
	{
		private Scale9Image _background;
		private Label _playerNameLabel;
		private ScreenTextBox _playerNameTextbox;
		private TextButton _okButton;
		/// <summary>
		/// Set by ShowAsync and read only in Load.
		/// </summary>
		private string _caption;
		private string _buttonText;
		private NotificationPopoverView _popoverView;
		private string _previousPlayerName;
		/// <summary>
		/// Never reset on navigation, so each scene instance shows the notice only once.
		/// </summary>
		private bool _hasShownPolicy;
		private TaskCompletionSource<string> _taskCompletionSource;

		public ChangeNameScene(GameBase game)
			: base(game)
		{
			BackgroundColor = Theme.SceneBackgroundColor;
		}

		private ThemeManager Theme
		{
			get
			{
				return ThemeManager.Instance;
			}
		}

		public override void Load()
		{
			base.Load();

			_background = new Scale9Image()
			{
				Source = Theme.DialogBackgroundTexture,
				Origin = Origin.TopCenter	
			};
			AddChild(_background);

			_playerNameLabel = new Label()
			{
				Font = Theme.ScreenNormalFont,
				Origin = Origin.TopCenter,
				TextOrigin = Origin.Center,
				ForegroundColor = Theme.ScreenTextColor,
				Text = _caption
			};
			AddChild(_playerNameLabel);

			_playerNameTextbox = new ScreenTextBox()
			{
				Origin = Origin.TopCenter,
				TextOrigin = Origin.Center,
				Font = Theme.ScreenNormalFont,
				Text = string.Empty,
				MaxLength = 36,
				ForegroundColor = Theme.ScreenTextColor
			};
			// The handler can cancel an edit, which is how the policy notice comes before the
			// first edit.
			_playerNameTextbox.BeforeBeginEdit += PlayerNameTextbox_BeforeBeginEdit;
			AddChild(_playerNameTextbox);

			_okButton = new TextButton()
			{
				Font = Theme.ScreenNormalFont,
				Text = _buttonText,
				ForegroundColor = Theme.ScreenTextColor,
				BackgroundTexture = Theme.ConsoleTextButtonTexture,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = OkButton_Tapped
			};
			AddChild(_okButton);

			_popoverView = new NotificationPopoverView()
			{
				Font = Theme.NormalFont,
				Origin = Origin.Center,
				BackgroundColor = Microsoft.Xna.Framework.Color.White,
				ForegroundColor = Theme.PopoverTextColor
			};
			AddChild(_popoverView);
		}

		public override void Unload()
		{
			_playerNameTextbox.BeforeBeginEdit -= PlayerNameTextbox_BeforeBeginEdit;

			base.Unload();
		}

		private async void PlayerNameTextbox_BeforeBeginEdit(object sender, BeforeBeginEditEventArgs e)
		{
			if (!_hasShownPolicy)
			{
				// This first edit is cancelled while the notice shows; the flag is set before
				// BeginEdit, so if the event fires again the edit goes through.
				e.CancelEdit = true;

				await _popoverView.ShowAsync(
					LocalizableString.Localize("WORDJAMACALLIT IS A SAFE SPACE FOR ALL\r\n\r\nEmployees who choose offensive or provocative names will be terminated without warning"),
					default(Vector2),
					null,
					LocalizableString.Localize("GOT IT"),
					true);

				_hasShownPolicy = true;

				_playerNameTextbox.BeginEdit();
			}
		}

		public override void Measure()
		{
			base.Measure();

			_background.Size = new Size(Size.Width, 400);
			_playerNameLabel.Size = new Size(540, 50);
			_playerNameTextbox.Size = new Size(540, 80);
			_okButton.Size = new Size(480, 110);
			_popoverView.Size = new Size(700, 0);
		}

		public override void Arrange()
		{
			base.Arrange();

			// With a TopCenter origin and a height of 400, the panel's top sits at a quarter of
			// the scene height: in a 1920-high scene it spans 480 to 880.
			_background.Position = new Vector2(Size.Width * 0.5f, Size.Height * 0.25f);
			Rectangle bounds = _background.Bounds;

			Vector2 center = bounds.Center.ToVector2();

			_playerNameLabel.Position = new Vector2(center.X, bounds.Top + 60);
			// The text box sits 20 below the label's bottom edge, so the label must be placed
			// first.
			_playerNameTextbox.Position = new Vector2(center.X, _playerNameLabel.Bounds.Bottom + 20);
			_okButton.Position = new Vector2(center.X, bounds.Bottom - 80);
			_popoverView.Position = center;
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			context.DrawRectangle(WindowBounds, BackgroundColor);
		}

		public override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			if (e.NavigationMode == NavigationMode.New)
			{
				SoundService.Instance.Play(Theme.MenuPopupSound);
			}

			// The text box stays disabled until UpdateViewAsync has fetched the current name; that
			// call is not awaited, so navigation finishes first.
			_playerNameTextbox.Enabled = false;
			AnalyticsManager.Instance.NavigateTo("ChangeNameScene");

			UpdateViewAsync();
		}

		private async Task UpdateViewAsync()
		{
			string playerName = await PlayFabClient.Instance.GetPlayerNameAsync();

			// A missing name shows as an empty box.
			_previousPlayerName = playerName ?? string.Empty;
			_playerNameTextbox.Text = _previousPlayerName;

			_playerNameTextbox.Enabled = true;
		}

		public override void OnNavigatedFrom(NavigationEventArgs e)
		{
			base.OnNavigatedFrom(e);

			_playerNameTextbox.EndEdit();

			// Back navigation completes any pending task with null; Close clears the field before
			// navigating back, so this never overrides its result.
			if (e.NavigationMode == NavigationMode.Back)
			{
				SoundService.Instance.Play(Theme.MenuCloseSound);

				if (_taskCompletionSource != null)
				{
					_taskCompletionSource.TrySetResult(null);
					_taskCompletionSource = null;
				}
			}
		}

		public async Task<string> ShowAsync()
		{
			string previousPlayerName = await PlayFabClient.Instance.GetPlayerNameAsync();
			// Only the caption depends on whether a name exists; the button text is the same
			// either way.
			if (string.IsNullOrEmpty(previousPlayerName))
			{
				_caption = LocalizableString.Localize("CHOOSE AN EMPLOYEE NAME:");
				_buttonText = LocalizableString.Localize("SUBMIT NAME");
			}
			else
			{
				_caption = LocalizableString.Localize("EMPLOYEE NAME:");
				_buttonText = LocalizableString.Localize("SUBMIT NAME");
			}

			_taskCompletionSource = new TaskCompletionSource<string>();

			Navigation.NavigateTo(this, new PopoverSceneTransition());

			// This waits until Close or back navigation completes the task.
			return await _taskCompletionSource.Task;
		}

		private void Close(string result)
		{
			// Cleared before navigating back, since NavigateBack raises OnNavigatedFrom, which
			// would otherwise resolve it with null first. Once it is cleared the dialog has gone,
			// so a later Close leaves the scene beneath in place.
			TaskCompletionSource<string> taskCompletionSource = _taskCompletionSource;
			if (taskCompletionSource == null)
				return;

			_taskCompletionSource = null;

			Navigation.NavigateBack();

			// The result is set after navigating back, so the caller resumes with the dialog
			// already gone.
			taskCompletionSource.SetResult(result);
		}

		protected override bool PreviewPointerEvent(PointerEventArgs e)
		{
			// The popover sees each pointer event first and can claim it before the scene's
			// children do.
			return _popoverView.PreviewPointerEvent(e);
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			bool handled = base.HandlePointerEvent(e);

			if (!handled)
			{
				// Test if tap outside the dialog window.
				if (e.State == PointerEventState.Began)
				{
					Vector2 p = e.GetPosition(this);

					// A press that starts outside the panel closes the dialog with null, as a
					// cancel.
					if (!_background.Bounds.Contains(p))
					{
						Close(null);
						handled = true;
					}
				}
			}

			return handled;
		}

		private async void OkButton_Tapped()
		{
			string name = _playerNameTextbox.Text;
			string result;

			// An empty name does not close the dialog; editing starts again.
			if (string.IsNullOrEmpty(name))
			{
				_playerNameTextbox.BeginEdit();
				return;
			}

			// An unchanged name closes without a server call, and a failed update also yields
			// null, so the caller gets the same null for a cancel, no change or a failure.
			if (name != _previousPlayerName)
			{
				bool updateNameSuccess = await PlayFabClient.Instance.TryUpdatePlayerNameAsync(name);
				if (updateNameSuccess == true)
				{
					result = name;
				}
				else
				{
					result = null;
				}
			}
			else
			{
				result = null;
			}

			Close(result);
		}
	}
}
