using Microsoft.Xna.Framework.Media;

namespace NorreTo.Game
{
	/// <summary>
	/// Plays the game's songs while music is enabled.
	/// </summary>
	public sealed class MusicService
	{
		/// <summary>
		/// The one music service.
		/// </summary>
		public static readonly MusicService Instance = new MusicService();

		private MusicService()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether songs start. Turning it off leaves a song that
		/// is playing alone.
		/// </summary>
		public bool Enabled { get; set; } = true;

		/// <summary>
		/// Plays a loaded song in place of the one playing, while music is enabled.
		/// </summary>
		public void Play(SongAsset song)
		{
			if (Enabled)
			{
				MediaPlayer.Play(song.Song);
			}
		}

		/// <summary>
		/// Stops the song that is playing.
		/// </summary>
		public void Stop()
		{
			MediaPlayer.Stop();
		}
	}
}
