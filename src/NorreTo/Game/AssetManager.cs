using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Content;
using NorreTo.Game.Effects;
using NorreTo.Game.Graphics;

namespace NorreTo.Game
{
	/// <summary>
	/// Registers and loads the game's assets. The Add methods only register an asset, which loads
	/// with the next <see cref="LoadContent"/>; the Load methods load at once and leave the asset
	/// to the caller, who releases it with Unload.
	/// </summary>
	public sealed class AssetManager
	{
		private readonly Microsoft.Xna.Framework.Game _game;

		/// <summary>
		/// Every registered asset, released by <see cref="UnloadContent"/>.
		/// </summary>
		private readonly List<Asset> _assets = new List<Asset>();

		/// <summary>
		/// The registered assets that <see cref="LoadContent"/> loads; the others load on demand.
		/// </summary>
		private readonly List<Asset> _contentAssets = new List<Asset>();

		/// <summary>
		/// Initializes a new instance of <see cref="AssetManager"/> for the specified game.
		/// </summary>
		/// <param name="game">The game whose content manager and graphics device load the assets.</param>
		public AssetManager(Microsoft.Xna.Framework.Game game)
		{
			if (game == null) throw new ArgumentNullException(nameof(game));
			_game = game;
		}

		/// <summary>
		/// Gets the content manager that loads the compiled (XNB) content.
		/// </summary>
		public ContentManager ContentManager => _game.Content;

		internal GraphicsDevice GraphicsDevice => _game.GraphicsDevice;

		/// <summary>
		/// Registers a texture read from an image file; a name without extension reads a PNG file.
		/// </summary>
		public TextureAsset AddTexture(string name, bool premultiplyAlpha)
		{
			return Add(new TextureAsset(this, name, name, premultiplyAlpha), true);
		}

		/// <summary>
		/// Registers the bitmap font effect.
		/// </summary>
		public BitmapFontEffectAsset AddBitmapFontEffect(string name)
		{
			return Add(new BitmapFontEffectAsset(name), true);
		}

		/// <summary>
		/// Registers a bitmap font, which the content manager reads from the XNB file of that name.
		/// </summary>
		public BitmapFontAsset AddBitmapFont(string name, BitmapFontEffect effect)
		{
			return Add(new BitmapFontAsset(this, name, effect), true);
		}

		/// <summary>
		/// Registers a song read from the OGG file of that name.
		/// </summary>
		public SongAsset AddSong(string name)
		{
			return Add(new SongAsset(this, name), true);
		}

		/// <summary>
		/// Registers a sound effect read from the WAV file of that name.
		/// </summary>
		/// <param name="name">The asset name, without extension.</param>
		/// <param name="isLooped"><c>true</c> if the sound repeats until stopped.</param>
		/// <param name="loadWithContent"><c>true</c> to load it with <see cref="LoadContent"/>; otherwise it loads when its Load is called.</param>
		public SoundEffectAsset AddSoundEffect(string name, bool isLooped, bool loadWithContent)
		{
			return Add(new SoundEffectAsset(this, name, isLooped), loadWithContent);
		}

		/// <summary>
		/// Loads a texture from an image file under the content root at once.
		/// </summary>
		/// <param name="resourcePath">The path of the file, relative to the content root.</param>
		/// <param name="name">The asset name, or <c>null</c> to use the path.</param>
		public TextureAsset LoadTexture(string resourcePath, string name = null)
		{
			var asset = new TextureAsset(this, name ?? resourcePath, resourcePath, false);
			asset.Load();
			return asset;
		}

		/// <summary>
		/// Loads a texture from an image stream at once. The stream is read to its end and left open.
		/// </summary>
		public TextureAsset LoadTexture(Stream stream, string name = null)
		{
			return new TextureAsset(this, name, null, false, Texture2D.FromStream(GraphicsDevice, stream));
		}

		/// <summary>
		/// Opens a file under the content root.
		/// </summary>
		/// <param name="relativePath">The path of the file, relative to the content root.</param>
		public Stream OpenContentStream(string relativePath)
		{
			return TitleContainer.OpenStream(Path.Combine(ContentManager.RootDirectory, relativePath));
		}

		/// <summary>
		/// Loads every registered asset that loads with the content.
		/// </summary>
		public void LoadContent()
		{
			foreach (var asset in _contentAssets)
			{
				asset.Load();
			}
		}

		/// <summary>
		/// Releases every registered asset and the content manager's content. The assets stay
		/// registered and load again with the next <see cref="LoadContent"/>.
		/// </summary>
		public void UnloadContent()
		{
			foreach (var asset in _assets)
			{
				asset.Unload();
			}

			ContentManager.Unload();
		}

		private T Add<T>(T asset, bool loadWithContent) where T : Asset
		{
			_assets.Add(asset);
			if (loadWithContent)
			{
				_contentAssets.Add(asset);
			}

			return asset;
		}
	}
}
