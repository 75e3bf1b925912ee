/*
 * A modal panel where the player types a numeric code. The code is checked with a Verhoeff check
 * digit and, when valid, links the local player to that remote account. ShowAsync pushes the scene
 * as a popover and returns a task that Close completes. Close runs after a successful link or
 * after a press outside the panel. While the player types, a TextChanging handler reformats the
 * input into dash-separated groups. It also makes a backspace over an automatic dash remove the
 * digit before that dash.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchWords.View;

//
// Represents the scene that allows linking local user with another remote account.
//
public sealed class SwitchAccountScene : Scene
{
	private Scale9Image? _background;
	private Label? _codeLabel;
	private ScreenTextBox? _codeTextbox;
	private TextButton? _restoreButton;

	/// <summary>
	/// Set by ShowAsync and cleared by Close, so Close completes the task and navigates back at
	/// most once per ShowAsync call.
	/// </summary>
	private TaskCompletionSource<bool>? _taskCompletionSource;

	public SwitchAccountScene(GameBase game) : base(game)
	{
		BackgroundColor = Theme.SceneBackgroundColor;
	}

	private ThemeManager Theme => ThemeManager.Instance;

	public override void Load()
	{
		base.Load();

		_background = new Scale9Image
		{
			Source = Theme.DialogBackgroundTexture,
			Origin = Origin.TopCenter,
		};
		AddChild(_background);

		_codeLabel = new Label
		{
			Font = Theme.ScreenNormalFont,
			Origin = Origin.TopCenter,
			TextOrigin = Origin.Center,
			ForegroundColor = Theme.ScreenTextColor,
			Text = "ENTER EMPLOYEE ID:".Localize()
		};
		AddChild(_codeLabel);

		_codeTextbox = new ScreenTextBox
		{
			Origin = Origin.TopCenter,
			TextOrigin = Origin.Center,
			Font = Theme.ScreenNormalFont,
			InputType = TextInputType.Number,
			MaxLength = 21,
			BackgroundTexture = Theme.ConsoleTextButtonTexture,
			ForegroundColor = Theme.ScreenTextColor,
		};
		AddChild(_codeTextbox);

		_restoreButton = new TextButton
		{
			Font = Theme.ScreenNormalFont,
			CaptionFont = Theme.CaptionFont,
			Origin = Origin.Center,
			TextOrigin = Origin.Center,
			Text = "SWITCH ACCOUNT".Localize(),
			BackgroundTexture = Theme.ConsoleTextButtonTexture,
			ForegroundColor = Theme.BlackColor,
			TappedAction = SwitchAccount,
		};
		AddChild(_restoreButton);

		// Subscribed here and unsubscribed in Unload, so each Load/Unload pair leaves no handler
		// behind.
		_codeTextbox.TextChanging += CodeTextbox_TextChanging;
	}

	public override void Unload()
	{
		base.Unload();

		_codeTextbox!.TextChanging -= CodeTextbox_TextChanging;
	}

	public override void Measure()
	{
		base.Measure();

		_background!.Size = new Size(Size.Width, 400);
		_codeLabel!.Size = new Size(540, 50);
		_codeTextbox!.Size = new Size(540, 90);
		_restoreButton!.Size = new Size(480, 110);
	}

	public override void Arrange()
	{
		base.Arrange();

		// With a TopCenter origin, the panel spans the full width and its top edge sits at a
		// quarter of the scene height.
		_background!.Position = new Vector2(Size.Width * .5f, Size.Height * .25f);
		Rectangle bounds = _background!.Bounds;
		Vector2 pt = bounds.Center.ToVector2();

		_codeLabel!.Position = new Vector2(pt.X, bounds.Top + 60);
		_codeTextbox!.Position = new Vector2(pt.X, _codeLabel.Bounds.Bottom + 20);

		_restoreButton!.Position = new Vector2(pt.X, _background!.Bounds.Bottom - 80);
	}

	public override void Draw(DrawContext context, GameTime gameTime)
	{
		context.DrawRectangle(WindowBounds, BackgroundColor);
	}

	public override void OnNavigatedTo(NavigationEventArgs e)
	{
		base.OnNavigatedTo(e);

		if (e.NavigationMode == NavigationMode.New)
			SoundService.Instance.Play(Theme.MenuPopupSound);

		// The text box starts editing on arrival and stops in OnNavigatedFrom, so the input stays
		// active only while this scene is shown.
		_codeTextbox!.BeginEdit();

		AnalyticsManager.Instance.NavigateTo("SwitchAccountScene");
	}

	public override void OnNavigatedFrom(NavigationEventArgs e)
	{
		base.OnNavigatedFrom(e);

		_codeTextbox!.EndEdit();

		if (e.NavigationMode == NavigationMode.Back)
			SoundService.Instance.Play(Theme.MenuCloseSound);
	}

	private void BackButton_Pressed()
	{
		Close();
	}

	public Task ShowAsync()
	{
		_taskCompletionSource = new TaskCompletionSource<bool>();
		Navigation.NavigateTo(this, new PopoverSceneTransition());

		return _taskCompletionSource.Task;
	}

	public void Close()
	{
		if (_taskCompletionSource != null)
		{
			_taskCompletionSource.TrySetResult(true);
			_taskCompletionSource = null;

			Navigation.NavigateBack();
		}
	}

	private async void SwitchAccount()
	{
		// When decoding fails nothing happens and the scene stays open for another try. When it
		// succeeds, the link is awaited before the scene closes.
		if (VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(_codeTextbox!.Text, out ulong value))
		{
			await PlayerCredentials.LinkAsync(value);

			Close();
		}
	}

	private void CodeTextbox_TextChanging(object? sender, TextChangingEventArgs e)
	{
		// A single-character deletion from text that ended in an automatic dash also drops the
		// digit before the dash. For example, "1-2345-" becomes "1-2345", then "1-234", instead of
		// getting the dash back from AddDashes.
		if (e.AfterText.Length == e.BeforeText.Length - 1 && e.BeforeText.EndsWith('-'))
		{
			e.AfterText = e.AfterText[..^1];
		}
		else
		{
			e.AfterText = AddDashes(e.AfterText, _codeTextbox!.MaxLength);
		}
	}

	/// <summary>
	/// Strips existing dashes, then inserts one at positions 1, 6, 11 and 16 while each position is
	/// within the text and below maxLength. For example, "12345678" becomes "1-234-5678", and
	/// "12345" becomes "1-2345-" with a trailing dash.
	/// </summary>
	private string AddDashes(string text, int maxLength)
	{
		if (string.IsNullOrEmpty(text))
			return text;

		StringBuilder sb = new(text);

		sb.Replace("-", string.Empty);

		for (int i = 1; i <= sb.Length && i < maxLength; i += 5)
		{
			sb.Insert(i, '-');
		}

		return sb.ToString();
	}

	public override bool HandlePointerEvent(PointerEventArgs e)
	{
		bool result = base.HandlePointerEvent(e);

		if (result is false)
		{
			switch (e.State)
			{
				case PointerEventState.Began:
					Vector2 pt = e.GetPosition(this);
					// A press outside the panel that no child handled closes the scene and counts
					// as handled.
					if (!_background!.Bounds.Contains(pt))
					{
						Close();
						result = true;
					}
					break;
			}
		}

		return result;
	}
}
