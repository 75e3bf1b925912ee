using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using MatchWords.View;
using Xunit;

namespace MatchWords.Tests
{
	/// <summary>
	/// Tests that return to the game thread, or need the one MonoGame game of the process, run
	/// with the game as the program runs it.
	/// </summary>
	[CollectionDefinition("Game")]
	public sealed class GameCollection : ICollectionFixture<RunningGame>
	{
	}

	/// <summary>
	/// The game, launched as the start program launches it, with its loop running on the main looper's thread.
	/// </summary>
	public sealed class RunningGame
	{
		private static readonly Lazy<GameMain> _game = new Lazy<GameMain>(Launch);

		public RunningGame()
		{
			_ = Game;
		}

		public static GameMain Game => _game.Value;

		/// <summary>
		/// Runs <paramref name="action"/> on the game thread at the game's next update.
		/// </summary>
		public static void OnGameThread(Action action)
		{
			var run = Game.ContinueOnGameThreadAsync().ContinueWith(_ => action(), CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
			Assert.True(run.Wait(TimeSpan.FromSeconds(30)) || run.IsFaulted, "The game loop did not run.");
			run.GetAwaiter().GetResult();
		}

		private static GameMain Launch()
		{
			Exception error = null;
			using (var launched = new ManualResetEventSlim())
			{
				new Thread(() =>
				{
					try
					{
						Looper.PrepareMainLooper();
						new Start.Launcher().Launch(typeof(GameMain).Assembly);
					}
					catch (Exception e)
					{
						error = e;
					}

					launched.Set();
					if (error == null)
						Looper.Loop();
				}) { IsBackground = true, Name = "Main" }.Start();
				launched.Wait();
			}

			if (error != null)
				throw new InvalidOperationException("The game did not start.", error);
			Assert.True(GameMain.Instance.ContinueOnGameThreadAsync().Wait(TimeSpan.FromSeconds(60)), "The game loop did not start.");
			return GameMain.Instance;
		}
	}
}
