/*
 * Tests the asset layer inside the running game: sprite sheets, bitmap fonts and text layout,
 * textures, sounds and music, and frame animations. Most tests build a fresh AssetManager on the
 * game thread through OnGameThread. They register assets, call LoadContent, check what became
 * available, and end with UnloadContent so no content outlives the test. Rendering checks draw
 * into a 64x64 target and read single pixels at index y * 64 + x. The shared "Game" collection
 * makes xUnit run these tests one at a time with the other tests in that collection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Game.Graphics;
using Xunit;

namespace MatchWords.Tests
{
	[Collection("Game")]
	public class AssetTests
	{
		[Fact]
		public void SpriteSheetIsRegisteredThenYieldsNamedFramesAndInsets()
		{
			OnGameThread(assets =>
			{
				var sheet = SpriteSheet.Create(assets, "Textures/spritesheet");
				var icon = sheet.CreateSprite("icon_shuffle");
				var popover = sheet.CreateScale9Texture("popover_background", new Thickness(82, 280, 326, 80));
				Assert.Equal((64, 64), (icon.Width, icon.Height));
				// Sprites know their frame size as soon as they are created from the sheet, but
				// they have no texture until LoadContent runs.
				Assert.Null(icon.Texture2D);
				// Assert.Throws needs the exact type, so an unknown frame name is expected to
				// throw a plain Exception at once, not a subclass.
				Assert.Throws<Exception>(() => sheet.CreateSprite("no_such_frame"));

				assets.LoadContent();

				Assert.NotNull(icon.Texture2D);
				// Both frames come from one sheet, so they share a single texture.
				Assert.Same(icon.Texture2D, popover.Texture2D);
				Assert.Equal(new Rectangle(0, 0, 64, 64), icon.SourceRectangle);
				Assert.Equal(new Rectangle(0, 0, 410, 362), popover.SourceRectangle);
				Assert.Equal(new Thickness(82, 280, 326, 80), popover.CapInsets);
				assets.UnloadContent();
				// UnloadContent drops the texture again, so sprites made earlier have nothing to
				// draw until the next LoadContent.
				Assert.Null(icon.Texture2D);
			});
		}

		[Fact]
		public void FontMeasuresAndDrawsFromItsGlyphs()
		{
			OnGameThread(assets =>
			{
				var effect = assets.AddBitmapFontEffect("Effects/msdf");
				var font = assets.AddBitmapFont("Fonts/basefont", effect.CreateInstance(5, new Size(256), 0f));
				// A scale of the same font measures and draws at twice the size, so every
				// measurement below doubles.
				var normal = font.CreateScale("normal", 2f);
				assets.LoadContent();

				// basefont: 16 px lines; X advances 11 with an 11x10 glyph 3 down, a space 5, y and a 9, b 10, c 8.
				Assert.Equal(new Vector2(25, 16), font.MeasureString("X y"));
				// "X y" traced: X 11 + space 5 + y 9 = 25 wide on one 16 px line, which gives 50
				// by 32 at scale 2.
				Assert.Equal(new Vector2(50, 32), normal.MeasureString("X y"));
				// A character missing from the font measures as '?'. An emoji, though it is two
				// UTF-16 chars, counts as one such character.
				Assert.Equal(font.MeasureString("a?b"), font.MeasureString("a\u4E00b"));
				Assert.Equal(font.MeasureString("a?b"), font.MeasureString("a\U0001F600b"));
				// "ab" is 9 + 10 = 19 wide and "c" is 8, so the width is the longest line and the
				// height is two 16 px lines. Null measures as zero.
				Assert.Equal(new Vector2(19, 32), font.MeasureString("ab\nc"));
				Assert.Equal(Vector2.Zero, font.MeasureString((string)null));

				var device = assets.GraphicsDevice;
				using (var target = new RenderTarget2D(device, 64, 64))
				using (var batch = new SpriteBatch(device))
				{
					device.SetRenderTarget(target);
					device.Clear(Color.Transparent);
					batch.Begin();
					normal.DrawString(batch, "X", new Vector2(10, 10), Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
					batch.End();
					device.SetRenderTarget(null);
					var pixels = new Color[64 * 64];
					target.GetData(pixels);
					// At scale 2 the glyph covers (10, 16) to (31, 35), with ink in both corners.
					Assert.NotEqual(Color.Transparent, pixels[16 * 64 + 10]);
					Assert.NotEqual(Color.Transparent, pixels[35 * 64 + 31]);
					// One pixel outside each inked corner stays clear, so the glyph is neither
					// shifted nor larger than expected.
					Assert.Equal(Color.Transparent, pixels[15 * 64 + 9]);
					Assert.Equal(Color.Transparent, pixels[36 * 64 + 32]);
				}

				assets.UnloadContent();
			});
		}

		[Fact]
		public void TextInBoundsShrinksToTheirWidthAtAnyScale()
		{
			// The manager is created outside the game-thread lambda so that the same one can
			// unload the font at the end.
			var assets = new AssetManager(RunningGame.Game);
			FontAsset font = null;
			RunningGame.OnGameThread(() =>
			{
				var effect = assets.AddBitmapFontEffect("Effects/msdf");
				font = assets.AddBitmapFont("Fonts/basefont", effect.CreateInstance(5, new Size(256), 0f));
				assets.LoadContent();
			});

			// "X" measures 11x16 with its ink 3 down; at scale 2 it is 22 wide, so 11 px of bounds bring it back to scale 1.
			var info = new TextDrawInfo(font) { Text = "X" };
			Assert.Equal(new Rectangle(0, 0, 11, 16), info.GetTextBounds(new Rectangle(0, 0, 11, 40), Origin.TopLeft, new Vector2(2)));
			var pixels = SceneTests.Render(64, context =>
			{
				context.DrawText(info, new Rectangle(0, 0, 11, 16), Color.White, Origin.TopLeft, new Vector2(2));
				info.Draw(context.SpriteBatch, new Rectangle(20, 0, 11, 16), new TextDrawAttributes { Color = Color.White }, 1f, Origin.TopLeft, new Vector2(2));
				// The text box keeps 10 px of padding on each side, leaving 11 px for the text.
				context.BeginDraw(Matrix.CreateTranslation(0, 20, 0), 1f);
				new TextBox { Font = font, Text = "X", Size = new Size(31, 16), Scale = new Vector2(2) }.Draw(context, new GameTime());
			});
			// Each glyph's bottom right corner is inked at the right edge of its bounds.
			Assert.NotEqual(Color.Transparent, pixels[12 * 64 + 10]);
			Assert.NotEqual(Color.Transparent, pixels[12 * 64 + 30]);
			Assert.NotEqual(Color.Transparent, pixels[32 * 64 + 20]);
			Assert.Equal(Color.Transparent, pixels[12 * 64 + 11]);
			RunningGame.OnGameThread(assets.UnloadContent);
		}

		[Fact]
		public void TextureSpriteFillsItsSize()
		{
			TextureAsset texture = null;
			RunningGame.OnGameThread(() => texture = new AssetManager(RunningGame.Game).LoadTexture("Backgrounds/background_041.jpg"));
			var sprite = new TextureSprite(texture) { Size = new Size(64, 64) };
			var pixels = SceneTests.Render(64, context => sprite.InternalDraw(context, new GameTime()));
			// The 36x64 background is stretched across the whole 64x64 size.
			Assert.Equal(255, pixels[63 * 64 + 63].A);
			// The texture is unloaded on the game thread, like all content here, through its own
			// Unload because its manager was not kept.
			RunningGame.OnGameThread(texture.Unload);
		}

		[Fact]
		public void SoundsLoadOnDemandPlayFromAnOffsetAndFadeOut()
		{
			OnGameThread(assets =>
			{
				var loop = assets.AddSoundEffect("Sound/factory_loop", true, false);
				var song = assets.AddSong("Music/opening");
				assets.LoadContent();
				// LoadContent leaves this sound effect unloaded and loads the song, so the effect
				// needs the explicit Load below.
				Assert.False(loop.IsLoaded);
				Assert.True(song.IsLoaded);

				loop.Load();
				Assert.Equal(TimeSpan.FromSeconds(1), loop.Duration);
				loop.Play(1f, false, TimeSpan.FromSeconds(0.5));
				Assert.True(loop.IsPlaying);
				loop.Stop(TimeSpan.FromSeconds(1));
				Assert.True(loop.IsFading);
				// The service's Update drives the fade: after 0.5 s of the 1 s fade it is still
				// fading, and after the second 0.5 s the sound has stopped.
				SoundService.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
				Assert.True(loop.IsFading);
				SoundService.Instance.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5)));
				Assert.False(loop.IsPlaying);

				Sound.Enabled = false;
				SoundService.Instance.Play(loop);
				// While sound is disabled, Play starts nothing and accepts null.
				SoundService.Instance.Play(null);
				Assert.False(loop.IsPlaying);
				// Sound.Enabled is static, so it is restored before any other test can see the
				// change.
				Sound.Enabled = true;

				MusicService.Instance.Play(song);
				Assert.Equal(MediaState.Playing, MediaPlayer.State);
				MusicService.Instance.Stop();
				assets.UnloadContent();
				// UnloadContent also releases the sound that was loaded by hand.
				Assert.False(loop.IsLoaded);
			});
		}

		[Fact]
		public void BackgroundsAndAnimationsLoadAtOnceAndAreReleased()
		{
			OnGameThread(assets =>
			{
				var source = new TextureSource(assets);
				source.Load("Backgrounds/background_041.jpg");
				var background = source.Texture;
				Assert.Equal((36, 64), (background.Width, background.Height));
				source.Load("Backgrounds/thumbnail_041.png");
				// Loading a second path into the same source releases the texture it held before.
				Assert.False(background.IsLoaded);
				Assert.True(source.Texture.IsLoaded);

				var bingo = new AnimatedSpritesheet(assets, "Animations/bingo_look", new Size(240, 270), 30);
				bingo.Load();
				var played = bingo.PlayAnimationAsync();
				for (var i = 0; i < 30; ++i)
				{
					bingo.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 30.0)));
				}

				// Thirty updates of 1/30 s each are enough for the task from PlayAnimationAsync to
				// complete.
				Assert.True(played.IsCompleted);
				bingo.Unload();
				source.Unload();
				Assert.False(bingo.IsLoaded);
			});
		}

		[Fact]
		public void FrameAnimationLoopsFromItsRepeatFrameOrCompletes()
		{
			var animation = new FrameAnimation(3, 10, repeatStartFrame: 1);
			var step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.1));
			animation.StartAnimation(repeat: true);
			animation.Update(step);
			animation.Update(step);
			animation.Update(step);
			// Each 0.1 s step advances one frame here: 0 to 1, 1 to 2, then past the third frame
			// back to the repeat frame 1.
			Assert.Equal(1, animation.FrameIndex);

			var completed = 0;
			animation.StartAnimation(completionAction: () => completed++);
			animation.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.25)));
			// Restarted without repeat from frame 0, 0.25 s lands on frame 2 and completion has
			// not fired yet.
			Assert.Equal((2, 0), (animation.FrameIndex, completed));
			animation.Update(step);
			// Another 0.1 s runs past the last frame, so the animation stops on frame 2 and calls
			// the completion exactly once.
			Assert.Equal((2, 1, false), (animation.FrameIndex, completed, animation.IsAnimating));
		}

		/// <summary>
		/// Runs <paramref name="test"/> on the thread that owns the game and its graphics device.
		/// </summary>
		private static void OnGameThread(Action<AssetManager> test)
		{
			RunningGame.OnGameThread(() => test(new AssetManager(RunningGame.Game)));
		}
	}
}
