using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Plays the game's sound effects while sound is enabled, and moves their fade-outs on.
	/// </summary>
	public sealed class SoundService
	{
		/// <summary>
		/// The one sound service.
		/// </summary>
		public static readonly SoundService Instance = new SoundService();

		private readonly List<SoundEffectAsset> _fadingSounds = new List<SoundEffectAsset>();

		private SoundService()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether sound effects play; the same flag as <see cref="Sound.Enabled"/>.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Plays a sound at full volume. Does nothing for <c>null</c> or while sound is off.
		/// </summary>
		public void Play(SoundEffectAsset sound)
		{
			Play(sound, 1f, false);
		}

		/// <summary>
		/// Plays a sound at <paramref name="volume"/>. Does nothing for <c>null</c> or while sound is off.
		/// </summary>
		public void Play(SoundEffectAsset sound, float volume)
		{
			Play(sound, volume, false);
		}

		/// <summary>
		/// Plays a sound at <paramref name="volume"/>, repeating it if <paramref name="loop"/> is
		/// <c>true</c>. Does nothing for <c>null</c> or while sound is off.
		/// </summary>
		public void Play(SoundEffectAsset sound, float volume, bool loop)
		{
			if (sound != null && Enabled)
			{
				sound.Play(volume, loop, TimeSpan.Zero);
			}
		}

		/// <summary>
		/// Moves the fade-outs in progress on; called once a frame by the game.
		/// </summary>
		internal void Update(GameTime gameTime)
		{
			for (var i = _fadingSounds.Count - 1; i >= 0; --i)
			{
				if (!_fadingSounds[i].UpdateFade(gameTime.ElapsedGameTime))
				{
					_fadingSounds.RemoveAt(i);
				}
			}
		}

		internal void AddFade(SoundEffectAsset sound)
		{
			if (!_fadingSounds.Contains(sound))
			{
				_fadingSounds.Add(sound);
			}
		}
	}
}
