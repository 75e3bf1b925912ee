using System;
using System.IO;
using Microsoft.Xna.Framework.Media;
using NorreTo.Content;

namespace NorreTo.Game
{
	/// <summary>
	/// A song read from an OGG file, played by <see cref="MusicService"/>.
	/// </summary>
	public sealed class SongAsset : Asset
	{
		private readonly AssetManager _assetManager;

		internal SongAsset(AssetManager assetManager, string name)
			: base(name)
		{
			_assetManager = assetManager;
		}

		internal Song Song { get; private set; }

		/// <inheritdoc/>
		public override bool IsLoaded => Song != null;

		/// <summary>
		/// Opens the OGG file of the asset's name.
		/// </summary>
		public override void Load()
		{
			if (Song == null)
			{
				var path = Path.Combine(AppContext.BaseDirectory, _assetManager.ContentManager.RootDirectory, Name + ".ogg");
				Song = Song.FromUri(Name, new Uri(path, UriKind.Relative));
			}
		}

		/// <inheritdoc/>
		public override void Unload()
		{
			Song?.Dispose();
			Song = null;
		}
	}
}
