/*
 * Drives the running game from the test thread, posting every step that touches game state through
 * RunningGame.OnGameThread. The first test reaches the play scene, swipes C, A, T across the wheel
 * with synthesized pointer events and waits for a positive score. The second enters a lone minus
 * sign in two number prompts and checks that the private level and the league stay unchanged.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using MatchWords.Controls;
using MatchWords.View;
using MatchWords.ViewModel;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using Xunit;

namespace MatchWords.Tests
{
	[Collection("Game")]
	public class StartTests
	{
		[Fact]
		public void TheTitleScreenAppearsAndAWordSwipedOnTheWheelIsScored()
		{
			var navigation = RunningGame.Game.Navigation;
			var play = SceneManager.PlayScene;
			Until(() => navigation.Scenes.Contains(SceneManager.StartScene));

			RunningGame.OnGameThread(() =>
			{
				// A new player goes from the title straight into the tutorial, whose wheel holds
				// C, T, A in that order and takes CAT; a returning one is taken there as the
				// console takes a player into play.
				if (navigation.CurrentScene != play)
				{
					PlayerStatistics.SetValue(PlayerStatistics.Shared, levelNumber: 1);
					navigation.NavigateTo(play, new QuickSceneTransition());
					play.StartLevel();
				}
			});

			var wheel = (WheelControl)Field(play, "_wheelControl");
			RunningGame.OnGameThread(() =>
			{
				var world = wheel.GetWorldMatrix();
				// Letters lie on a circle at 0.36 of the wheel's smaller side, and with three
				// letters index i sits at -90° + i·120°: 0 at the top, 1 lower right, 2 lower
				// left.
				var radius = Math.Min(wheel.Size.Width, wheel.Size.Height) * 0.36f;
				Vector2 Letter(int i)
				{
					var angle = -MathHelper.PiOver2 + i * MathHelper.TwoPi / 3;
					var center = wheel.RenderBounds.Center.ToVector2();
					return Vector2.Transform(center + radius * new Vector2(MathF.Cos(angle), MathF.Sin(angle)), world);
				}

				void Touch(PointerEventState state, Vector2 at) => play.DispatchPointerEvent(new PointerEventArgs(state, 1, at, 0, state == PointerEventState.Ended ? 0 : 1, false, PointerButtons.None));

				// Touching 0, 2 and then 1 visits C, A, T in the tutorial wheel and spells CAT.
				Touch(PointerEventState.Began, Letter(0));
				Touch(PointerEventState.Moved, Letter(2));
				Touch(PointerEventState.Moved, Letter(1));
				Touch(PointerEventState.Ended, Letter(1));
			});

			Until(() => ((CardGame)Field(play, "_game")).Score > 0);
		}

		[Fact]
		public void AnEntryThatIsNoNumberLeavesThePrivateLevelAndTheLeague()
		{
			var navigation = RunningGame.Game.Navigation;
			var start = SceneManager.StartScene;
			Until(() => navigation.Scenes.Contains(start));
			var privateLevel = SceneManager.PlayScene.IsPrivateLevelNumberEnabled;
			var leagueId = PlayerStatistics.Shared.LeagueId;

			// A long press on the level button, with level changing on, and the league button of
			// the developer menu each ask for a number; a lone sign is entered and accepted.
			void Enter(Action ask)
			{
				InputScene input = null;
				RunningGame.OnGameThread(ask);
				Until(() => (input = navigation.CurrentScene as InputScene) != null);
				RunningGame.OnGameThread(() =>
				{
					((NorreTo.Game.Controls.TextBox)Field(input, "_textBox")).Text = "-";
					((TextButton)Field(input, "_okButton")).TappedAction();
				});
			}

			Settings.Instance.IsChangeLevelEnabled = true;
			try
			{
				// Level changing is on only for this long press and is switched off in finally, so
				// the shared setting is not left on for later tests.
				Enter(() => ((TextButton)Field(start, "_levelButton")).LongPressAction());
			}
			finally
			{
				Settings.Instance.IsChangeLevelEnabled = false;
			}
			var developerMenu = new DeveloperModeScene(RunningGame.Game);
			Enter(() =>
			{
				developerMenu.ShowAsync();
				((TextButton)Field(developerMenu, "leagueButton")).TappedAction();
			});

			// The league prompt returns to the developer menu, which is then left so the test ends
			// on the scene it started from.
			Until(() => navigation.CurrentScene == developerMenu);
			RunningGame.OnGameThread(() => navigation.NavigateBack());
			Assert.Equal(privateLevel, SceneManager.PlayScene.IsPrivateLevelNumberEnabled);
			Assert.Equal(leagueId, PlayerStatistics.Shared.LeagueId);
		}

		internal static object Field(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		internal static void Until(Func<bool> done)
		{
			var ok = false;
			// Sleeps run on the test thread, so the game keeps updating between polls; after 60
			// seconds the assert fails the test.
			for (var end = DateTime.UtcNow.AddSeconds(60); !ok && DateTime.UtcNow < end; Thread.Sleep(100))
				RunningGame.OnGameThread(() => ok = done());
			Assert.True(ok);
		}
	}
}
