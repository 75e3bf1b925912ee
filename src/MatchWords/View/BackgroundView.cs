/*
 * Loads a background texture and scales it to cover the window around the window's center,
 * recomputing placement whenever the texture or the window bounds change. NeighborhoodTheme pairs
 * a background resource with a thumbnail path derived from it and a localized description. Draw
 * either fills the window with a fixed chroma-key color or draws the placed texture.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;
using System;
using MatchWords.ViewModel;

namespace MatchWords.View;

internal sealed class NeighborhoodTheme
{
	/// <summary>
	/// Shared placeholder theme whose resource ids and description are all null.
	/// </summary>
	public static readonly NeighborhoodTheme None = new NeighborhoodTheme();

	public readonly string? BackgroundResourceId;
	public readonly string? ThumbnailResourceId;

	private string? _description;

	private NeighborhoodTheme()
	{
		BackgroundResourceId = null;
		ThumbnailResourceId = null;
		_description = null;
	}

	public NeighborhoodTheme(string backgroundResourceId, string description)
	{
		BackgroundResourceId = backgroundResourceId;
		// The thumbnail path comes from the background path, e.g. "background_park.jpg" becomes
		// "thumbnail_park.png"; a path without those substrings is kept unchanged.
		ThumbnailResourceId = backgroundResourceId.Replace("background_", "thumbnail_").Replace(".jpg", ".png");
		_description = description;
	}

	public string? Description => _description!.Localize();
}

//
// Displays the background image for a scene.
//
internal sealed class BackgroundView
{
	private TextureSource _backgroundTextureSource;
	private Vector2 _backgroundScale;
	private Vector2 _backgroundPosition;
	private Rectangle _windowBounds;

	public bool IsChromaKeyEnabled;

	public BackgroundView()
	{
		_backgroundTextureSource = new TextureSource(GameMain.Instance.Assets);
		IsChromaKeyEnabled = false;
	}

	public void ChangeBackground(string? resourcePath)
	{
		_backgroundTextureSource.Load(resourcePath);

		Arrange();
	}

	public void Arrange(Rectangle windowBounds)
	{
		_windowBounds = windowBounds;

		Arrange();
	}

	private void Arrange()
	{
		var texture = _backgroundTextureSource.Texture;

		// Placement waits until both a texture and non-empty bounds exist, so ChangeBackground and
		// Arrange(Rectangle) can be called in either order.
		if (texture != null && _windowBounds != Rectangle.Empty)
		{
			_backgroundPosition = _windowBounds.Center.ToVector2();
			// The larger of the two ratios makes the texture cover the whole window, cropping the
			// other axis, and the extra 0.01 adds a little overscan: a 1080x1920 window over a
			// 1000x1000 texture gives max(1.08, 1.92) + 0.01 = 1.93.
			_backgroundScale = new Vector2(MathF.Max(_windowBounds.Width / (float)texture.Width, _windowBounds.Height / (float)texture.Height) + 0.01f);
		}
	}

	public void Draw(DrawContext context, GameTime gameTime)
	{
		// Chroma-key mode draws only a solid rectangle in ChromaKeyColor and skips the texture.
		if (IsChromaKeyEnabled)
		{
			context.DrawRectangle(_windowBounds, ChromaKeyColor);
			return;
		}

		if (_backgroundTextureSource.Texture != null)
			context.DrawTexture(_backgroundTextureSource.Texture!, _backgroundPosition, Color.White, Angle.Zero, Origin.Center, _backgroundScale);
	}

	private static readonly Color ChromaKeyColor = Color.FromNonPremultiplied(0, 177, 64, 255);
}
