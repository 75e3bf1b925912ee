using System;
using Microsoft.Xna.Framework.Audio;
using NorreTo.Content;
using NorreTo.Game.Audio;

namespace NorreTo.Game
{
	/// <summary>
	/// A sound read from a WAV file. The asset owns the instance it plays, so it can change its
	/// volume, fade it out or stop it.
	/// </summary>
	public sealed class SoundEffectAsset : Asset
	{
		private readonly AssetManager _assetManager;
		private readonly bool _isLooped;
		private WaveData _wave;
		private SoundEffect _soundEffect;

		/// <summary>
		/// The cut copy of the sound played from an offset, released with its instance.
		/// </summary>
		private SoundEffect _offsetSoundEffect;
		private SoundEffectInstance _instance;
		private float _volume = 1f;
		private TimeSpan _fadeDuration;
		private TimeSpan _fadeRemaining;

		internal SoundEffectAsset(AssetManager assetManager, string name, bool isLooped)
			: base(name)
		{
			_assetManager = assetManager;
			_isLooped = isLooped;
		}

		/// <inheritdoc/>
		public override bool IsLoaded => _soundEffect != null;

		/// <summary>
		/// Gets the length of the sound; zero while it is not loaded.
		/// </summary>
		public TimeSpan Duration => _soundEffect?.Duration ?? TimeSpan.Zero;

		/// <summary>
		/// Gets a value indicating whether the sound is playing, fading out included.
		/// </summary>
		public bool IsPlaying => _instance != null && _instance.State == SoundState.Playing;

		/// <summary>
		/// Gets a value indicating whether the sound is fading out.
		/// </summary>
		public bool IsFading => IsPlaying && _fadeRemaining > TimeSpan.Zero;

		/// <summary>
		/// Reads the WAV file of the asset's name.
		/// </summary>
		public override void Load()
		{
			if (_soundEffect == null)
			{
				using (var stream = _assetManager.OpenContentStream(Name + ".wav"))
				{
					_wave = WaveData.Read(stream);
				}

				_soundEffect = new SoundEffect(_wave.Samples, _wave.SampleRate, _wave.Channels);
			}
		}

		/// <inheritdoc/>
		public override void Unload()
		{
			ReleaseInstance();
			_soundEffect?.Dispose();
			_soundEffect = null;
			_wave = null;
		}

		/// <summary>
		/// Plays the loaded sound from <paramref name="startOffset"/>, stopping the asset's earlier
		/// play. A looped sound goes on from its start after its end.
		/// </summary>
		/// <param name="volume">The volume, from 0 to 1.</param>
		/// <param name="loop"><c>true</c> to repeat the sound until it is stopped, even if the asset is not looped.</param>
		/// <param name="startOffset">The time into the sound to start at.</param>
		public void Play(float volume, bool loop, TimeSpan startOffset)
		{
			ReleaseInstance();
			var isLooped = _isLooped || loop;
			var soundEffect = _soundEffect;
			if (startOffset > TimeSpan.Zero)
			{
				soundEffect = _offsetSoundEffect = new SoundEffect(_wave.GetSamplesFrom(startOffset, isLooped), _wave.SampleRate, _wave.Channels);
			}

			_volume = volume;
			_instance = soundEffect.CreateInstance();
			_instance.IsLooped = isLooped;
			_instance.Volume = volume;
			_instance.Play();
		}

		/// <summary>
		/// Sets the volume of the sound, now and for its next play. A fade-out in progress goes down from it.
		/// </summary>
		public void SetVolume(float volume)
		{
			_volume = volume;
			if (_instance != null && !IsFading)
			{
				_instance.Volume = volume;
			}
		}

		/// <summary>
		/// Stops the sound, at once for <see cref="TimeSpan.Zero"/>, otherwise by fading it out over
		/// <paramref name="fadeOut"/>. Does nothing when the sound is not playing.
		/// </summary>
		public void Stop(TimeSpan fadeOut)
		{
			if (fadeOut > TimeSpan.Zero && IsPlaying)
			{
				_fadeDuration = _fadeRemaining = fadeOut;
				SoundService.Instance.AddFade(this);
			}
			else
			{
				_fadeRemaining = TimeSpan.Zero;
				_instance?.Stop();
			}
		}

		/// <summary>
		/// Moves a fade-out on by <paramref name="elapsed"/>.
		/// </summary>
		/// <returns><c>true</c> while the fade goes on.</returns>
		internal bool UpdateFade(TimeSpan elapsed)
		{
			_fadeRemaining -= elapsed;
			if (_fadeRemaining <= TimeSpan.Zero || !IsPlaying)
			{
				Stop(TimeSpan.Zero);
				return false;
			}

			_instance.Volume = _volume * (float)(_fadeRemaining.Ticks / (double)_fadeDuration.Ticks);
			return true;
		}

		private void ReleaseInstance()
		{
			_fadeRemaining = TimeSpan.Zero;
			_instance?.Dispose();
			_instance = null;
			_offsetSoundEffect?.Dispose();
			_offsetSoundEffect = null;
		}
	}
}
