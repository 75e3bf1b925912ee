/*
 * Two menu scenes built on MenuScene<bool>, each filling its list in Load by calling AddButton
 * with a localized title, a localized caption and an action. The About menu opens the help and
 * credits scenes, external web pages, email feedback and the store rating prompt. The Social menu
 * only opens external pages on social sites.
 */
using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchWords.Analytics;
using MatchWords.Controls;
using MatchWords.Localization;
using MatchWords.ViewModel;

namespace MatchWords.View;

//
// Representats the app's "About This Game" menu.
//
public sealed class AboutScene : MenuScene<bool>
{
	public AboutScene(GameBase game) : base(game)
	{
	}

	public override void Load()
	{
		base.Load();

		AddButton("HANDBOOK".Localize(), "EMPLOYEE HANDBOOK".Localize(), null, () => ShowHelp());

		AddButton("QUESTIONS".Localize(), "FREQUENTLY ASKED".Localize(), null, () => UriNavigator.NavigateToUrl("https://wordgame.example/help/".Localize()));

		// A normal tap sends plain feedback email, while a long press sends a different email with
		// the trace log from Trace.GetTraceLog attached, so the same button also carries
		// diagnostic reports.
		AddButton("SUPPORT".Localize(), "EMAIL SUPPORT".Localize(), null, () => FeedbackManager.Instance.SendEmail("Feedback")).LongPressAction = () => FeedbackManager.Instance.SendEmail("Developer Logs", Trace.GetTraceLog());
		AddButton("RATE".Localize(), "SHARE THE LOVE".Localize(), null, FeedbackManager.Instance.LaunchAppStoreRating);

		AddButton("CREDITS".Localize(), "MEET THE TEAM".Localize(), null, () => ShowCredits());

		AddButton("MORE GAMES".Localize(), "GAMES BY SAM RIVERA".Localize(), null, () => UriNavigator.NavigateToUrl("https://brightkettlegames.example/".Localize()));
	}

	private void ShowCredits()
	{
		// Credits are pushed onto navigation with a popover transition, so going back returns to
		// this menu.
		Navigation.NavigateTo(new CreditsScene(Game), new PopoverSceneTransition());
	}

	private void ShowHelp()
	{
		HelpScene scene = new(Game);
		// The task from ShowAsync is not awaited, so ShowHelp returns at once and ignores the help
		// scene's result.
		scene.ShowAsync();
	}
}

//
// Representats the app's "Social" menu.
//
public sealed class SocialScene : MenuScene<bool>
{
	public SocialScene(GameBase game) : base(game)
	{
	}

	public override void Load()
	{
		base.Load();

		AddButton("DISCORD".Localize(), "CHAT ON DISCORD".Localize(), null, () => UriNavigator.NavigateToUrl("https://discord.gg/INVITE_CODE"));
		AddButton("TWITCH".Localize(), "WATCH US ON TWITCH".Localize(), null, () => UriNavigator.NavigateToUrl("https://twitch.tv/BrightKettleGames"));
		AddButton("FACEBOOK".Localize(), "FIND US ON FACEBOOK".Localize(), null, () => UriNavigator.NavigateToUrl("https://facebook.com/BrightKettleGames"));
		AddButton("INSTAGRAM".Localize(), "FOLLOW US ON INSTAGRAM".Localize(), null, () => UriNavigator.NavigateToUrl("https://instagram.com/BrightKettleGames"));
	}
}
