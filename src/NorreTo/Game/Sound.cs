namespace NorreTo.Game
{
	/// <summary>
	/// The game's sound switch.
	/// </summary>
	public static class Sound
	{
		/// <summary>
		/// Gets or sets a value indicating whether sound effects play; the same flag as <see cref="SoundService.Enabled"/>.
		/// </summary>
		public static bool Enabled
		{
			get => SoundService.Instance.Enabled;
			set => SoundService.Instance.Enabled = value;
		}
	}
}
