/*
 * Plays the theme's factory loop sound and, on a random schedule, a factory announcement, through
 * one shared instance. Begin loads and starts the loop at a random offset and schedules
 * announcements on a GameTimer that Update advances; Duck sets both sounds to half or full volume,
 * and End fades both out over 3 seconds and clears pending timers.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchWords.View
{
	internal sealed class BackgroundAmbience
	{
		internal static readonly BackgroundAmbience Instance = new BackgroundAmbience();
		private SoundEffectAsset _soundEffectInstance;
		private GameTimer _gameTimer;
		/// <summary>
		/// Set by End and cleared by Begin; while set, Duck does nothing, so a volume change cannot
		/// override the fade-out.
		/// </summary>
		private bool _isEnding;

		private BackgroundAmbience()
		{
			_gameTimer = new GameTimer();
		}

		private ThemeManager Theme
		{
			get
			{
				return ThemeManager.Instance;
			}
		}

		public void Begin()
		{
			_isEnding = false;

			if (SoundService.Instance.Enabled)
			{
				// Start bgsound
				if (_soundEffectInstance == null)
				{
					if (!Theme.FactoryLoopSound.IsLoaded)
					{
						Theme.FactoryLoopSound.Load();
					}

					_soundEffectInstance = Theme.FactoryLoopSound;
				}

				Duck(false);

				// A loop that is already playing is left alone, so no second announcement chain
				// starts; one still fading from End is stopped at once and restarted.
				if (_soundEffectInstance.IsPlaying)
				{
					if (_soundEffectInstance.IsFading)
					{
						_soundEffectInstance.Stop(TimeSpan.Zero);
					}
					else
					{
						return;
					}
				}

				Random r = new Random();
				double seconds = Theme.FactoryLoopSound.Duration.TotalSeconds;
				// The start point is uniform over the sound's length: for a 40-second sound,
				// anywhere from 0 to 40 seconds in.
				TimeSpan startTime = TimeSpan.FromSeconds(r.NextDouble() * seconds);

				_soundEffectInstance.Play(1.0f, false, startTime);

				// The first announcement comes 10 to 70 seconds after Begin.
				ScheduleAnnouncement(10);
			}
		}

		public void End()
		{
			_isEnding = true;

			if (_soundEffectInstance != null)
			{
				_soundEffectInstance.Stop(TimeSpan.FromSeconds(3.0));
			}

			Theme.FactoryAnnouncementSound.Stop(TimeSpan.FromSeconds(3.0));

			_gameTimer.Clear();
		}

		public void Duck(bool duck)
		{
			if (_isEnding)
			{
				return;
			}

			if (_soundEffectInstance != null)
			{
				if (duck)
				{
					_soundEffectInstance.SetVolume(0.5f);
					Theme.FactoryAnnouncementSound.SetVolume(0.5f);
				}
				else
				{
					_soundEffectInstance.SetVolume(1.0f);
					Theme.FactoryAnnouncementSound.SetVolume(1.0f);
				}
			}
		}

		public void Update(GameTime gameTime)
		{
			_gameTimer.Update(gameTime);
		}

		private void ScheduleAnnouncement(int minDelay)
		{
			Random r = new Random();

			// Each announcement schedules the next one 30 to 90 seconds later, so the chain runs
			// until End clears the timer.
			_gameTimer.DelaySeconds(minDelay + r.NextDouble() * 60.0, () =>
			{
				SoundService.Instance.Play(Theme.FactoryAnnouncementSound, 1.0f);
				ScheduleAnnouncement(30);
			});
		}
	}
}
