/*
 * Holds the game's shared look and sound in one static instance: fonts, sprite-sheet textures,
 * fixed colors, songs, sound effects, card and neighborhood themes, and character animations. The
 * colors and the scroll increment are set at construction. Every asset field stays null until
 * Initialize runs. Initialize captures the game's asset manager on its first call. It then builds
 * each font as a scaled variant of one of four MSDF base fonts, cuts textures out of a single
 * sprite sheet, and registers songs, sounds, backgrounds and animations with that manager.
 * LoadContent, UnloadContent and the texture helpers all forward to that same manager, so
 * Initialize must come first.
 */
using System;
using System.IO;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using NorreTo.Game.Graphics;
using System.Collections.Generic;

namespace MatchWords.View
{
	/// <summary>
	/// Sealed, with a private constructor, so the static Instance is the only object; every screen
	/// reads the same fields through it.
	/// </summary>
	public sealed class ThemeManager
	{
		/// <summary>
		/// Created when the type is first used; only the colors, the scroll increment and the
		/// preallocated arrays and list hold values before Initialize is called on it.
		/// </summary>
		public static readonly ThemeManager Instance = new ThemeManager();

		/// <summary>
		/// Assigned first in Initialize because every font, plain or outline, is given an effect
		/// instance created from it.
		/// </summary>
		public BitmapFontEffectAsset MsdfEffect;
		/// <summary>
		/// Kept private because callers use only its scaled variants; it exists here as the source
		/// that CreateScale is called on.
		/// </summary>
		private BitmapFontAsset BaseFont;
		/// <summary>
		/// Scaled from BaseFont in Initialize, with factors rising in steps of 0.25 from 1 for
		/// XXXSmallFont to 2.75 for XXLargeFont; XSmallFont is 1.5.
		/// </summary>
		public BitmapFontAsset XSmallFont;
		public BitmapFontAsset XXSmallFont;
		public BitmapFontAsset XXXSmallFont;
		public BitmapFontAsset SmallFont;
		public BitmapFontAsset NormalFont;
		public BitmapFontAsset LargeFont;
		public BitmapFontAsset XLargeFont;
		public BitmapFontAsset XXLargeFont;
		/// <summary>
		/// Also scaled from BaseFont, at 1.25, the same factor as XXSmallFont but registered under
		/// its own name.
		/// </summary>
		public BitmapFontAsset CaptionFont;
		/// <summary>
		/// Comes from CardFont rather than BaseFont, at 2.5, the same factor as CardNormalFont.
		/// </summary>
		public BitmapFontAsset WheelFont;
		/// <summary>
		/// Scaled from TitleFont at 8, the largest factor of any font here.
		/// </summary>
		public BitmapFontAsset CountdownFont;
		/// <summary>
		/// Same 8 scale as CountdownFont, but it gets its own effect instance whose third argument
		/// is 0.2 instead of the base font's 0.
		/// </summary>
		public BitmapFontAsset CountdownOutlineFont;

		/// <summary>
		/// Private source font for the Screen variants below, loaded with the same effect arguments
		/// as BaseFont.
		/// </summary>
		private BitmapFontAsset ScreenFont;
		public BitmapFontAsset ScreenCaptionFont;
		public BitmapFontAsset ScreenSmallFont;
		public BitmapFontAsset ScreenNormalFont;
		public BitmapFontAsset ScreenLargeFont;
		public BitmapFontAsset ScreenTitleFont;
		
		/// <summary>
		/// Private source for CardNormalFont and WheelFont; its effect instance differs from
		/// BaseFont's only in the size, 256 by 128 instead of 256.
		/// </summary>
		private BitmapFontAsset CardFont;
		public BitmapFontAsset CardNormalFont;
		
		/// <summary>
		/// Private source for the title and countdown fonts; its effect instance uses 36 and a 741
		/// size, unlike the other base fonts.
		/// </summary>
		private BitmapFontAsset TitleFont;
		public BitmapFontAsset TitleNormalFont;
		/// <summary>
		/// Each outline variant has the same scale as its plain partner but is created with a
		/// separate effect instance; the plain partners pass no effect to CreateScale.
		/// </summary>
		public BitmapFontAsset TitleNormalOutlineFont;
		public BitmapFontAsset TitleLargeFont;
		public BitmapFontAsset TitleLargeOutlineFont;
		public BitmapFontAsset TitleXLargeFont;
		public BitmapFontAsset TitleXLargeOutlineFont;
		
		/// <summary>
		/// Every sprite and nine-slice texture below, and the card textures, are cut from this one
		/// sheet, so it must be created before any of them.
		/// </summary>
		public SpriteSheet SpriteSheet;
		public TextureAsset WheelBackgroundTexture;
		public TextureAsset ShuffleIconTexture;
		/// <summary>
		/// The Scale9 textures are created with a Thickness of border insets for nine-slice
		/// stretching; plain TextureAsset fields come from CreateSprite.
		/// </summary>
		public Scale9TextureAsset RoundedLabelBackgroundTexture;
		public Scale9TextureAsset PopoverBackgroundTexture;
		public TextureAsset SelectedLetterBackgroundTexture;
		public TextureAsset HelpIconTexture;
		public TextureAsset BadgeBackgroundTexture;
		public TextureAsset HintIconTexture;
		public TextureAsset ProgressButtonBackgroundTexture;
		public TextureAsset ProgressArcTexture;
		public TextureAsset RoundButtonBackgroundTexture;
		public TextureAsset RoundButtonOffTexture;
		public Scale9TextureAsset TextButtonBackgroundTexture;
		public TextureAsset[] TrophyTextures = new TextureAsset[5];
		public TextureAsset MenuIconTexture;
		public TextureAsset GameOverStarTexture;
		public TextureAsset CheckmarkIconTexture;
		public TextureAsset PlusIconTexture;
		public TextureAsset RatingBarTexture;
		public TextureAsset RatingStarEmptyTexture;
		public TextureAsset RatingStarFilledTexture;
		public TextureAsset TitleLogoTexture;
		public TextureAsset ArrowIconTexture;
		public TextureAsset HandIconTexture;
		public TextureAsset DashedLineTexture;
		public TextureAsset HintBackgroundTexture;
		public TextureAsset TouchPointTexture;
		public TextureAsset GiftIconTexture;
		public TextureAsset StoreIconTexture;
		public TextureAsset SettingsIconTexture;
		public TextureAsset BackIconTexture;
		public TextureAsset LeaderboardIconTexture;
		public TextureAsset FlipViewSelectedTexture;
		public TextureAsset FlipViewUnselectedTexture;
		public TextureAsset AddIconTexture;
		public TextureAsset RemoveIconTexture;
		public TextureAsset SocialIconTexture;
		public TextureAsset ProfileIconTexture;
		public TextureAsset ReportIconTexture;
		public TextureAsset NewsIconTexture;
		public TextureAsset HighFiveIconTexture;
		public TextureAsset HistoryIconTexture;
		public TextureAsset HistoryOffIconTexture;
		public TextureAsset ConsoleTexture;
		public TextureAsset ConsoleBaseTexture;
		public TextureAsset ConsoleStillTexture;
		public TextureAsset FuelPipeTexture;
		public TextureAsset MonitorTexture;
		public TextureAsset MonitorPipeTexture;
		public TextureAsset DailyIconTexture;
		public TextureAsset DailyIconTexture2;
		public TextureAsset RatingBackgroundTexture;
		public TextureAsset SelectionBackgroundTexture;
		public TextureAsset HintMeterBackgroundTexture;
		public TextureAsset HintMeterBarTexture;
		public TextureAsset ButtonConnectorTexture;
		/// <summary>
		/// Fields are assigned from sprite names that do not always match the field name, such as
		/// NeighborhoodMeterBackgroundTexture from "nextmeter_background", so search by sprite name
		/// when changing art.
		/// </summary>
		public TextureAsset CardBackgroundTexture;
		public TextureAsset NeighborhoodMeterBackgroundTexture;
		public TextureAsset NeighborhoodMeterProgressTexture;
		public TextureAsset StarHolderTexture;
		public Scale9TextureAsset ButtonMonitorTexture;
		public TextureAsset CollectedGrapeTexture;
		public Scale9TextureAsset LeaderboardTexture;
		public TextureAsset ConsoleButtonTexture;
		public TextureAsset ConsoleButtonOffTexture;
		public Scale9TextureAsset ConsoleTextButtonTexture;
		public Scale9TextureAsset StoreTexture;
		public TextureAsset StoreGlassTexture;
		public TextureAsset StoreControlsTexture;
		public TextureAsset StoreChangeTexture;
		public Scale9TextureAsset StoreItemTexture;
		public Scale9TextureAsset ActivityTexture;
		public Scale9TextureAsset DialogScreenTexture;
		public Scale9TextureAsset DialogBackgroundTexture;
		public Scale9TextureAsset MenuBackgroundTexture;
		public TextureAsset NeighborhoodMonitorTexture;
		public TextureAsset PromoZoneIconTexture;
		public TextureAsset DemoZoneIconTexture;
		public TextureAsset AwardIconTexture;
		public TextureAsset ProgressScreenTexture;

		/// <summary>
		/// Moves only along Y, by 25, with no X component.
		/// </summary>
		internal readonly Vector2 SmallScrollIncrement = new Vector2(0.0f, 25f);

		/// <summary>
		/// The colors are built once at construction. Several share a value but are separate
		/// fields, so changing one does not change the others.
		/// </summary>
		public readonly Color LetterboxColor = ColorFromRgb(0xfff7d1);
		/// <summary>
		/// Same base color as SceneBackgroundColor, then multiplied by 0.9; XNA's Color times float
		/// scales all four channels, alpha included, so this is a darker, partly transparent
		/// premultiplied version.
		/// </summary>
		public readonly Color BlurOverlayColor = ColorFromRgb(0x381d49) * 0.9f;
		public readonly Color SceneBackgroundColor = ColorFromRgb(0x381d49);
		/// <summary>
		/// 0x673686 is red 103, green 54, blue 134, the same value ScreenTextColor spells out with
		/// FromNonPremultiplied and PopoverTextColor repeats.
		/// </summary>
		public readonly Color BlackColor = ColorFromRgb(0x673686);
		/// <summary>
		/// FromNonPremultiplied with alpha 255 gives the same result as ColorFromRgb with the same
		/// three bytes, so the two styles here are interchangeable.
		/// </summary>
		public readonly Color ScreenTextColor = Color.FromNonPremultiplied(103, 54, 134, 255);
		/// <summary>
		/// Red 255, green 236, blue 139 equals 0xffec8b, the value shared by YellowColor and the
		/// last card theme color.
		/// </summary>
		public readonly Color ScreenColor = Color.FromNonPremultiplied(255, 236, 139, 255);
		/// <summary>
		/// Same 0xff7970 as RedColor; BadgeBackgroundColor writes it out as 255, 121, 112.
		/// </summary>
		public readonly Color ScreenHighlightColor = ColorFromRgb(0xff7970);
		/// <summary>
		/// Uses the library's WhiteSmoke, not pure white; BadgeForegroundColor is the only one set
		/// to Color.White.
		/// </summary>
		public readonly Color WhiteColor = Color.WhiteSmoke;
		public readonly Color RedColor = ColorFromRgb(0xff7970);
		public readonly Color GreenColor = ColorFromRgb(0x44c644);
		public readonly Color YellowColor = Color.FromNonPremultiplied(255, 236, 139, 255);
		public readonly Color BackgroundColor = Color.FromNonPremultiplied(167, 209, 234, 255);
		public readonly Color BadgeBackgroundColor = Color.FromNonPremultiplied(255, 121, 112, 255);
		public readonly Color BadgeForegroundColor = Color.White;
		public readonly Color LightBlueColor = ColorFromRgb(0xd8f9ff);
		public readonly Color LightRedColor = ColorFromRgb(0xffc6a8);
		public readonly Color PopoverTextColor = ColorFromRgb(0x673686);

		/// <summary>
		/// Pairs a tint color with a card texture and an optional icon; instances are made only in
		/// Initialize and stored in CardThemes.
		/// </summary>
		internal sealed class CardTheme
		{
			public Color Color;
			public TextureAsset Texture;
			public TextureAsset Icon;

			/// <summary>
			/// The icon parameter defaults to null; in Initialize only the "card_exact" theme
			/// passes an icon, so readers of Icon must handle null.
			/// </summary>
			public CardTheme(Color color, TextureAsset texture, TextureAsset icon = null)
			{
				Color = color;
				Texture = texture;
				Icon = icon;
			}
		}

		/// <summary>
		/// Null until Initialize fills it with six themes. Their order in that array is each
		/// theme's index, so inserting or reordering entries shifts the index of every theme after
		/// it.
		/// </summary>
		internal CardTheme[] CardThemes;
			
		/// <summary>
		/// Music
		/// </summary>
		public SongAsset IntroSong;
		/// <summary>
		/// The three level-complete songs are loaded as separate fields with numbered suffixes;
		/// there is no array to choose among them.
		/// </summary>
		public SongAsset LevelCompleteSong_1;
		public SongAsset LevelCompleteSong_2;
		public SongAsset LevelCompleteSong_3;

		/// <summary>
		/// Sound effects
		/// </summary>
		public SoundEffectAsset MenuPopupSound;
		public SoundEffectAsset MenuSelectSound;
		/// <summary>
		/// Initialize sets this to null rather than registering a sound, so code that plays it must
		/// handle a null value.
		/// </summary>
		public SoundEffectAsset MenuCloseSound;
		public SoundEffectAsset ShuffleSound;
		public SoundEffectAsset DeselectWordSound;
		public SoundEffectAsset IncorrectWordSound;
		public SoundEffectAsset PageTurnSound;
		public SoundEffectAsset PageFlipSound;
		public SoundEffectAsset LevelStartSound;
		public SoundEffectAsset DailyCountdownSound;
		public SoundEffectAsset ScoreSound;
		public SoundEffectAsset HighFiveSound;
		public SoundEffectAsset VendingButtonSound;
		public SoundEffectAsset VendingCompleteSound;
		public SoundEffectAsset VendingConfirmSound;
		public SoundEffectAsset VictoryGrape1Sound;
		public SoundEffectAsset VictoryGrape2Sound;
		public SoundEffectAsset QuotaMetSound;
		
		/// <summary>
		/// The only sound registered with the flag pair true, false; every other sound effect in
		/// Initialize passes false, true.
		/// </summary>
		public SoundEffectAsset FactoryLoopSound;
		public SoundEffectAsset FactoryAnnouncementSound;
		/// <summary>
		/// Array lengths are fixed here and must match the indices Initialize fills. Both wheel
		/// arrays use 0 to 7, Combo and Bingo use 0 to 3, and each three-slot array uses 0 to 2; a
		/// longer loop would throw IndexOutOfRangeException.
		/// </summary>
		public SoundEffectAsset[] WheelSelectSound = new SoundEffectAsset[8];
		public SoundEffectAsset[] WheelUnselectSound = new SoundEffectAsset[8];
		public SoundEffectAsset[] ComboSound = new SoundEffectAsset[4];
		public SoundEffectAsset[] BingoSound = new SoundEffectAsset[4];
		public SoundEffectAsset[] BingoTickleSound = new SoundEffectAsset[3];
		public SoundEffectAsset[] BingoStartSound = new SoundEffectAsset[3];
		public SoundEffectAsset[] BingoBingoSound = new SoundEffectAsset[3];
		public SoundEffectAsset[] BingoGrapesSound = new SoundEffectAsset[3];
		public SoundEffectAsset[] GrapeChimesSound = new SoundEffectAsset[3];

		/// <summary>
		/// Bingo animations
		/// </summary>
		public AnimatedSpritesheet[] BingoIdleAnimatedSpritesheets;
		/// <summary>
		/// These four single animations, like the two idle variants, are built in Initialize with a
		/// 240 by 270 size and 30 as the last argument.
		/// </summary>
		public AnimatedSpritesheet BingoTouchAnimatedSpritesheet;
		public AnimatedSpritesheet BingoPushAnimatedSpritesheet;
		public AnimatedSpritesheet BingoLookAnimatedSpritesheet;
		public AnimatedSpritesheet BingoCelebrationAnimatedSpritesheet;

		/// <summary>
		/// Created empty here and filled by Initialize, which appends NeighborhoodTheme.None first.
		/// Index 0 is therefore that entry, and the named backgrounds start at index 1.
		/// </summary>
		internal List<NeighborhoodTheme> NeighborhoodThemes = new List<NeighborhoodTheme>();

		/// <summary>
		/// Taken from the game on the first Initialize call. Every method other than Initialize
		/// dereferences it directly, so calling them before Initialize throws a
		/// NullReferenceException.
		/// </summary>
		AssetManager _assetManager;
		/// <summary>
		/// Read-only alias used throughout Initialize; it returns the same field the other methods
		/// read.
		/// </summary>
		AssetManager Assets => _assetManager;

		/// <summary>
		/// Private, so nothing outside the class can create a second theme.
		/// </summary>
		ThemeManager()
		{
		}

		/// <summary>
		/// Splits a 24-bit 0xRRGGBB value into bytes; the byte casts keep only the low eight bits
		/// of each shift. For 0x381d49, rgb &gt;&gt; 16 gives 0x38 (56), rgb &gt;&gt; 8 gives
		/// 0x381d and its low byte is 0x1d (29), and the last byte is 0x49 (73), with alpha always
		/// 255. Bits above the lowest 24 are dropped.
		/// </summary>
		static Color ColorFromRgb(uint rgb)
		{
			return Color.FromNonPremultiplied((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
		}
		
		/// <summary>
		/// Builds everything in a fixed order: effect, fonts, sprite sheet, textures, card themes,
		/// sounds, neighborhoods, animations. Each font needs the effect, and each texture needs
		/// the sprite sheet, so the effect and the sprite sheet must stay ahead of their users.
		/// </summary>
		public void Initialize(GameBase game)
		{
			// Only the first call stores the manager; a later call keeps the first one even if a
			// different game is passed.
			if (_assetManager == null) _assetManager = game.Assets; // reuse

			MsdfEffect = Assets.AddBitmapFontEffect("Effects/msdf");

			// BaseFont and ScreenFont are created with identical effect arguments; the third
			// argument is 0 for every base font.
			BaseFont = Assets.AddBitmapFont("Fonts/basefont", MsdfEffect.CreateInstance(5, new Size(256), 0f));
			// Each CreateScale call passes a name and a factor: XXX-small 1, XX-small 1.25,
			// X-small 1.5, small 1.75, normal 2, large 2.25, x-large 2.5, then 2.75.
			XXXSmallFont = BaseFont.CreateScale("xxx-small", 1f);
			XXSmallFont = BaseFont.CreateScale("xx-small", 1.25f);
			XSmallFont = BaseFont.CreateScale("x-small", 1.5f);
			SmallFont = BaseFont.CreateScale("small", 1.75f);
			NormalFont = BaseFont.CreateScale("normal", 2f);
			LargeFont = BaseFont.CreateScale("large", 2.25f);
			XLargeFont = BaseFont.CreateScale("x-large", 2.5f);
			XXLargeFont = BaseFont.CreateScale("x-large", 2.75f);
			CaptionFont = BaseFont.CreateScale("caption", 1.25f);
			
			ScreenFont = Assets.AddBitmapFont("Fonts/screenfont", MsdfEffect.CreateInstance(5, new Size(256), 0f));
			// The Screen scales run from 1.3 for the caption to 2.5 for the title; they are
			// created in a different order from their declarations.
			ScreenSmallFont = ScreenFont.CreateScale("screen-small", 1.6f);
			ScreenNormalFont = ScreenFont.CreateScale("screen-normal", 2.0f);
			ScreenLargeFont = ScreenFont.CreateScale("screen-large", 2.25f);
			ScreenTitleFont = ScreenFont.CreateScale("screen-title", 2.5f);
			ScreenCaptionFont = ScreenFont.CreateScale("screen-caption", 1.3f);
			
			CardFont = Assets.AddBitmapFont("Fonts/cardfont", MsdfEffect.CreateInstance(5, new Size(256, 128), 0f));
			// Both card-derived fonts use 2.5; they are created separately under different names,
			// so either can be changed alone.
			CardNormalFont = CardFont.CreateScale("card-normal", 2.5f);
			WheelFont = CardFont.CreateScale("wheel", 2.5f);

			// One size value shared by the title base font and every outline instance, so changing
			// it here keeps all title effect instances consistent.
			var titleMsdfResolution = new NorreTo.Game.Size(741);
			TitleFont = Assets.AddBitmapFont("Fonts/titlefont", MsdfEffect.CreateInstance(36, titleMsdfResolution, 0f));
			TitleNormalFont = TitleFont.CreateScale("title-normal", 1f);
			// The outline instance's third argument is 0.25 here, 0.4 for the large variant, 0.3
			// for x-large and 0.2 for countdown; every other argument matches the base title
			// effect.
			TitleNormalOutlineFont = TitleFont.CreateScale("title-normal-outline", 1f, MsdfEffect.CreateInstance(36, titleMsdfResolution, 0.25f));
			TitleLargeFont = TitleFont.CreateScale("title-large", 1.25f);
			TitleLargeOutlineFont = TitleFont.CreateScale("title-large-outline", 1.25f, MsdfEffect.CreateInstance(36, titleMsdfResolution, 0.4f));
			TitleXLargeFont = TitleFont.CreateScale("title-xlarge", 2f);
			TitleXLargeOutlineFont = TitleFont.CreateScale("title-xlarge-outline", 2f, MsdfEffect.CreateInstance(36, titleMsdfResolution, 0.3f));

			// Uses TitleFont's own effect, since no effect instance is passed.
			CountdownFont = TitleFont.CreateScale("countdown", 8f);
			CountdownOutlineFont = TitleFont.CreateScale("countdown-outline", 8f, MsdfEffect.CreateInstance(36, titleMsdfResolution, 0.2f));

			// Created from the "Textures/spritesheet" path; every CreateSprite and
			// CreateScale9Texture call after this depends on it.
			SpriteSheet = SpriteSheet.Create(Assets, "Textures/spritesheet");
			WheelBackgroundTexture = SpriteSheet.CreateSprite("wheel_background");
			ShuffleIconTexture = SpriteSheet.CreateSprite("icon_shuffle");
			// One-value, two-value and four-value Thickness forms are all used for the nine-slice
			// textures in this block.
			RoundedLabelBackgroundTexture = SpriteSheet.CreateScale9Texture("roundedlabel_background", new Thickness(40));
			PopoverBackgroundTexture = SpriteSheet.CreateScale9Texture("popover_background", new Thickness(82, 280, 326, 80));
			SelectedLetterBackgroundTexture = SpriteSheet.CreateSprite("selectedletter_background");
			HelpIconTexture = SpriteSheet.CreateSprite("icon_help");
			BadgeBackgroundTexture = SpriteSheet.CreateSprite("badge_background");
			HintIconTexture = SpriteSheet.CreateSprite("icon_hint");
			ProgressButtonBackgroundTexture = SpriteSheet.CreateSprite("progressbutton_background");
			ProgressArcTexture = SpriteSheet.CreateSprite("progress_arc");
			RoundButtonBackgroundTexture = SpriteSheet.CreateSprite("roundbutton_background");
			RoundButtonOffTexture = SpriteSheet.CreateSprite("roundbutton_off");
			TextButtonBackgroundTexture = SpriteSheet.CreateScale9Texture("textbutton_background", new Thickness(88, 48));
			MenuIconTexture = SpriteSheet.CreateSprite("icon_menu");
			GameOverStarTexture = SpriteSheet.CreateSprite("gameover_star");
			CheckmarkIconTexture = SpriteSheet.CreateSprite("icon_checkmark");
			PlusIconTexture = SpriteSheet.CreateSprite("icon_plus");
			RatingBarTexture = SpriteSheet.CreateSprite("rating_bar");
			RatingStarEmptyTexture = SpriteSheet.CreateSprite("rating_star_empty");
			RatingStarFilledTexture = SpriteSheet.CreateSprite("rating_star_filled");
			TitleLogoTexture = SpriteSheet.CreateSprite("title_logo");
			ArrowIconTexture = SpriteSheet.CreateSprite("icon_arrow");
			HandIconTexture = SpriteSheet.CreateSprite("icon_hand");
			DashedLineTexture = SpriteSheet.CreateSprite("line_dashed");
			HintBackgroundTexture = SpriteSheet.CreateSprite("hint_background");
			TouchPointTexture = SpriteSheet.CreateSprite("touchpoint");
			GiftIconTexture = SpriteSheet.CreateSprite("icon_gift");
			StoreIconTexture = SpriteSheet.CreateSprite("icon_store");
			SettingsIconTexture = SpriteSheet.CreateSprite("icon_settings");
			BackIconTexture = SpriteSheet.CreateSprite("icon_back");
			LeaderboardIconTexture = SpriteSheet.CreateSprite("icon_leaderboard");
			FlipViewSelectedTexture = SpriteSheet.CreateSprite("flipview_selected");
			FlipViewUnselectedTexture = SpriteSheet.CreateSprite("flipview_unselected");
			AddIconTexture = SpriteSheet.CreateSprite("icon_add");
			RemoveIconTexture = SpriteSheet.CreateSprite("icon_remove");
			SocialIconTexture = SpriteSheet.CreateSprite("icon_social");
			ProfileIconTexture = SpriteSheet.CreateSprite("icon_profile");
			ReportIconTexture = SpriteSheet.CreateSprite("icon_report");
			NewsIconTexture = SpriteSheet.CreateSprite("icon_news");
			HighFiveIconTexture = SpriteSheet.CreateSprite("icon_highfive");
			HistoryIconTexture = SpriteSheet.CreateSprite("icon_history");
			HistoryOffIconTexture = SpriteSheet.CreateSprite("icon_history_off");
			// The console, monitor and pipe sprites are separate pieces with names matching their
			// fields.
			ConsoleTexture = SpriteSheet.CreateSprite("console");
			ConsoleBaseTexture = SpriteSheet.CreateSprite("console_base");
			ConsoleStillTexture = SpriteSheet.CreateSprite("console_still");
			FuelPipeTexture = SpriteSheet.CreateSprite("fuelpipe");
			MonitorTexture = SpriteSheet.CreateSprite("monitor");
			MonitorPipeTexture = SpriteSheet.CreateSprite("monitor_pipe");
			DailyIconTexture = SpriteSheet.CreateSprite("icon_daily");
			DailyIconTexture2 = SpriteSheet.CreateSprite("icon_daily_2");
			RatingBackgroundTexture = SpriteSheet.CreateSprite("rating_background");
			SelectionBackgroundTexture = SpriteSheet.CreateSprite("selection_background");
			HintMeterBackgroundTexture = SpriteSheet.CreateSprite("hintmeter_background");
			HintMeterBarTexture = SpriteSheet.CreateSprite("hintmeter_bar");
			ButtonConnectorTexture = SpriteSheet.CreateSprite("button_connector");
			CardBackgroundTexture = SpriteSheet.CreateSprite("card_background");
			// Loaded from sprites named "nextmeter", not "neighborhoodmeter".
			NeighborhoodMeterBackgroundTexture = SpriteSheet.CreateSprite("nextmeter_background");
			NeighborhoodMeterProgressTexture = SpriteSheet.CreateSprite("nextmeter_progress");
			StarHolderTexture = SpriteSheet.CreateSprite("star_holder");
			// Nine-slice with four different inset values; the other four-value textures below
			// follow the same pattern.
			ButtonMonitorTexture = SpriteSheet.CreateScale9Texture("button_monitor", new Thickness(245, 93, 244, 47));
			CollectedGrapeTexture = SpriteSheet.CreateSprite("grape_collected");
			LeaderboardTexture = SpriteSheet.CreateScale9Texture("leaderboard", new Thickness(212, 90, 212, 450));
			ConsoleButtonTexture = SpriteSheet.CreateSprite("console_button");
			ConsoleButtonOffTexture = SpriteSheet.CreateSprite("console_button_off");
			ConsoleTextButtonTexture = SpriteSheet.CreateScale9Texture("console_textbutton", new Thickness(88, 55));
			StoreTexture = SpriteSheet.CreateScale9Texture("store", new Thickness(220, 150, 212, 303));
			StoreGlassTexture = SpriteSheet.CreateSprite("store_glass");
			StoreControlsTexture = SpriteSheet.CreateSprite("store_controls");
			StoreChangeTexture = SpriteSheet.CreateSprite("store_change");
			StoreItemTexture = SpriteSheet.CreateScale9Texture("store_item", new Thickness(168, 120, 168, 114));
			ActivityTexture = SpriteSheet.CreateScale9Texture("activity", new Thickness(186, 80, 186, 186));
			DialogScreenTexture = SpriteSheet.CreateScale9Texture("dialog_screen", new Thickness(185, 80));
			DialogBackgroundTexture = SpriteSheet.CreateScale9Texture("dialog_background", new Thickness(182, 100, 182, 200));
			MenuBackgroundTexture = SpriteSheet.CreateScale9Texture("menu_background", new Thickness(78, 148, 278, 202));
			// Read from the "monitor_location" sprite, another field whose name differs from its
			// sprite.
			NeighborhoodMonitorTexture = SpriteSheet.CreateSprite("monitor_location");
			PromoZoneIconTexture = SpriteSheet.CreateSprite("icon_promozone");
			DemoZoneIconTexture = SpriteSheet.CreateSprite("icon_demozone");
			AwardIconTexture = SpriteSheet.CreateSprite("icon_award");
			// Last plain texture; the card themes built next also take their textures and one icon
			// from the same sprite sheet.
			ProgressScreenTexture = SpriteSheet.CreateSprite("progress_screen");

		// Set up Card themes.
			CardThemes = new CardTheme[]
			{
			new CardTheme(ColorFromRgb(0x00d5ff), SpriteSheet.CreateSprite("card_length"), null),
			new CardTheme(ColorFromRgb(0xff9b94), SpriteSheet.CreateSprite("card_exact"), SpriteSheet.CreateSprite("icon_exact")),
			new CardTheme(ColorFromRgb(0xff9dfd), SpriteSheet.CreateSprite("card_plus"), null),
			new CardTheme(ColorFromRgb(0xcaa3ff), SpriteSheet.CreateSprite("card_corner"), null),
			new CardTheme(ColorFromRgb(0xaaffab), SpriteSheet.CreateSprite("card_pair"), null),
			new CardTheme(ColorFromRgb(0xffec8b), SpriteSheet.CreateSprite("card_firstlast"), null),
			};

		// Add Sound/Music assets
			IntroSong = Assets.AddSong("Music/opening");
			// Songs go through AddSong, while the sound effects below go through AddSoundEffect.
			LevelCompleteSong_1 = Assets.AddSong("Music/level_complete_1");
			LevelCompleteSong_2 = Assets.AddSong("Music/level_complete_2");
			LevelCompleteSong_3 = Assets.AddSong("Music/level_complete_3");
			// Array index is one less than the file number: slot 0 loads "select_1" and slot 7
			// loads "select_8"; the unselect array follows the same rule.
			WheelSelectSound[0] = Assets.AddSoundEffect("Sound/select_1", false, true);
			WheelSelectSound[1] = Assets.AddSoundEffect("Sound/select_2", false, true);
			WheelSelectSound[2] = Assets.AddSoundEffect("Sound/select_3", false, true);
			WheelSelectSound[3] = Assets.AddSoundEffect("Sound/select_4", false, true);
			WheelSelectSound[4] = Assets.AddSoundEffect("Sound/select_5", false, true);
			WheelSelectSound[5] = Assets.AddSoundEffect("Sound/select_6", false, true);
			WheelSelectSound[6] = Assets.AddSoundEffect("Sound/select_7", false, true);
			WheelSelectSound[7] = Assets.AddSoundEffect("Sound/select_8", false, true);
			WheelUnselectSound[0] = Assets.AddSoundEffect("Sound/unselect_1", false, true);
			WheelUnselectSound[1] = Assets.AddSoundEffect("Sound/unselect_2", false, true);
			WheelUnselectSound[2] = Assets.AddSoundEffect("Sound/unselect_3", false, true);
			WheelUnselectSound[3] = Assets.AddSoundEffect("Sound/unselect_4", false, true);
			WheelUnselectSound[4] = Assets.AddSoundEffect("Sound/unselect_5", false, true);
			WheelUnselectSound[5] = Assets.AddSoundEffect("Sound/unselect_6", false, true);
			WheelUnselectSound[6] = Assets.AddSoundEffect("Sound/unselect_7", false, true);
			WheelUnselectSound[7] = Assets.AddSoundEffect("Sound/unselect_8", false, true);
			// Four combo sounds and four bingo sounds fill their four-slot arrays completely.
			ComboSound[0] = Assets.AddSoundEffect("Sound/combo_1", false, true);
			ComboSound[1] = Assets.AddSoundEffect("Sound/combo_2", false, true);
			ComboSound[2] = Assets.AddSoundEffect("Sound/combo_3", false, true);
			ComboSound[3] = Assets.AddSoundEffect("Sound/combo_4", false, true);
			BingoSound[0] = Assets.AddSoundEffect("Sound/bingo_1", false, true);
			BingoSound[1] = Assets.AddSoundEffect("Sound/bingo_2", false, true);
			BingoSound[2] = Assets.AddSoundEffect("Sound/bingo_3", false, true);
			BingoSound[3] = Assets.AddSoundEffect("Sound/bingo_4", false, true);
			// Menu sounds are loaded as single fields; MenuCloseSound is the exception and gets no
			// asset.
			MenuPopupSound = Assets.AddSoundEffect("Sound/menu_popup", false, true);
			MenuSelectSound = Assets.AddSoundEffect("Sound/menu_select", false, true);
			// Assigned null rather than left untouched, so a repeated Initialize also leaves it
			// null.
			MenuCloseSound = null;
			ShuffleSound = Assets.AddSoundEffect("Sound/shuffle", false, true);
			DeselectWordSound = Assets.AddSoundEffect("Sound/deselect_word", false, true);
			IncorrectWordSound = Assets.AddSoundEffect("Sound/incorrect_word", false, true);
			PageTurnSound = Assets.AddSoundEffect("Sound/page_turn", false, true);
			PageFlipSound = Assets.AddSoundEffect("Sound/page_flip", false, true);
			LevelStartSound = Assets.AddSoundEffect("Sound/level_start", false, true);
			DailyCountdownSound = Assets.AddSoundEffect("Sound/daily_countdown", false, true);
			ScoreSound = Assets.AddSoundEffect("Sound/score", false, true);
			// The tickle, start, bingo and grapes sets each fill a three-slot array at indices 0
			// to 2.
			BingoTickleSound[0] = Assets.AddSoundEffect("Sound/bingo_tickle_1", false, true);
			BingoTickleSound[1] = Assets.AddSoundEffect("Sound/bingo_tickle_2", false, true);
			BingoTickleSound[2] = Assets.AddSoundEffect("Sound/bingo_tickle_3", false, true);
			BingoStartSound[0] = Assets.AddSoundEffect("Sound/bingo_start_1", false, true);
			BingoStartSound[1] = Assets.AddSoundEffect("Sound/bingo_start_2", false, true);
			BingoStartSound[2] = Assets.AddSoundEffect("Sound/bingo_start_3", false, true);
			BingoBingoSound[0] = Assets.AddSoundEffect("Sound/bingo_bingo_1", false, true);
			BingoBingoSound[1] = Assets.AddSoundEffect("Sound/bingo_bingo_2", false, true);
			BingoBingoSound[2] = Assets.AddSoundEffect("Sound/bingo_bingo_3", false, true);
			BingoGrapesSound[0] = Assets.AddSoundEffect("Sound/bingo_grapes_1", false, true);
			BingoGrapesSound[1] = Assets.AddSoundEffect("Sound/bingo_grapes_2", false, true);
			BingoGrapesSound[2] = Assets.AddSoundEffect("Sound/bingo_grapes_3", false, true);
			// Vending, victory and quota sounds are single effects with the same false, true flags
			// as the rest.
			HighFiveSound = Assets.AddSoundEffect("Sound/high_five", false, true);
			VendingButtonSound = Assets.AddSoundEffect("Sound/vending_button", false, true);
			VendingCompleteSound = Assets.AddSoundEffect("Sound/vending_complete", false, true);
			VendingConfirmSound = Assets.AddSoundEffect("Sound/vending_confirm", false, true);
			VictoryGrape1Sound = Assets.AddSoundEffect("Sound/victory_grape_1", false, true);
			VictoryGrape2Sound = Assets.AddSoundEffect("Sound/victory_grape_2", false, true);
			QuotaMetSound = Assets.AddSoundEffect("Sound/quota_met", false, true);
			// The chimes fill the last three-slot array; any new variant needs a larger array
			// declared above.
			GrapeChimesSound[0] = Assets.AddSoundEffect("Sound/grape_chimes_1", false, true);
			GrapeChimesSound[1] = Assets.AddSoundEffect("Sound/grape_chimes_2", false, true);
			GrapeChimesSound[2] = Assets.AddSoundEffect("Sound/grape_chimes_3", false, true);
			// Differs from every other sound effect by passing true, false.
			FactoryLoopSound = Assets.AddSoundEffect("Sound/factory_loop", true, false);
			FactoryAnnouncementSound = Assets.AddSoundEffect("Sound/factory_announcement", false, true);

		// Neighborhoods.
			NeighborhoodThemes.Add(NeighborhoodTheme.None);
			// Each entry pairs a background image path with an uppercase display name. The file
			// numbers are not in list order, so index 1 is background_041 and index 2 is
			// background_027; a list position cannot be worked out from a file number.
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_041.jpg", "TROPICAL BEACH"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_027.jpg", "VENICE CANAL"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_023.jpg", "GODAFOSS FALLS"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_001.jpg", "MONTMARTRE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_004.jpg", "MOUNTAIN PATH"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_011.jpg", "COZY CAFE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_005.jpg", "LONG ROAD"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_003.jpg", "SHINSEKAI"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_010.jpg", "POLYNESIAN BEACH"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_002.jpg", "MONTPELIER"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_006.jpg", "FALL FOREST"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_007.jpg", "SNOWY TREE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_008.jpg", "ANTELOPE CANYON"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_009.jpg", "NORTHERN LIGHTS"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_012.jpg", "BRIDGE PARK"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_013.jpg", "TOWER BRIDGE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_014.jpg", "PYRAMIDS"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_015.jpg", "WINDMILL"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_016.jpg", "SUNSET LAKE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_017.jpg", "LIGHTHOUSE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_018.jpg", "POPPIES"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_019.jpg", "GIRAFFES"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_020.jpg", "MOSSY WATERFALL"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_021.jpg", "FALL BENCH"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_022.jpg", "WATERING HOLE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_024.jpg", "FOREST RIVER"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_025.jpg", "SUNSET RIVER"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_026.jpg", "HORSESHOE BEND"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_028.jpg", "SELJALANDSFOSS FALLS"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_029.jpg", "VIETNAM FIELDS"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_030.jpg", "DINANT HOUSES"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_031.jpg", "RAILROAD LINE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_032.jpg", "CASTELMEZZANO"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_033.jpg", "ISLE OF SKYE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_034.jpg", "AURORA BOREALIS"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_035.jpg", "MONTANA SUNSET"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_036.jpg", "OCEAN COASTLINE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_037.jpg", "HOLLYWOOD SIGN"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_038.jpg", "LAKE MORAINE"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_039.jpg", "COLORADO MOUNTAINS"));
			NeighborhoodThemes.Add(new NeighborhoodTheme("Backgrounds/background_040.jpg", "PEBBLE BEACH"));

		// Bingo animations.
			var bingoSpriteSize = new NorreTo.Game.Size(240, 270);
			// Two idle variants share one array, so callers pick an idle animation by index 0 or
			// 1.
			BingoIdleAnimatedSpritesheets = new AnimatedSpritesheet[]{
			new AnimatedSpritesheet(Assets, "Animations/bingo_idle0", bingoSpriteSize, 30),
			new AnimatedSpritesheet(Assets, "Animations/bingo_idle1", bingoSpriteSize, 30)
			};
			// Touch, push, look and celebration animations reuse the shared 240 by 270 size and
			// the value 30.
			BingoTouchAnimatedSpritesheet = new AnimatedSpritesheet(Assets, "Animations/bingo_touch", bingoSpriteSize, 30);
			BingoPushAnimatedSpritesheet = new AnimatedSpritesheet(Assets, "Animations/bingo_push", bingoSpriteSize, 30);
			BingoLookAnimatedSpritesheet = new AnimatedSpritesheet(Assets, "Animations/bingo_look", bingoSpriteSize, 30);
			BingoCelebrationAnimatedSpritesheet = new AnimatedSpritesheet(Assets, "Animations/bingo_celebration", bingoSpriteSize, 30);
		}

		/// <summary>
		/// Adds the texture to the manager with false as its second argument but does not call
		/// Load, unlike LoadTextureAsset.
		/// </summary>
		public TextureAsset CreateTextureAsset(string name)
		{
			return _assetManager.AddTexture(name, false);
		}

		/// <summary>
		/// Same registration as CreateTextureAsset, followed by an immediate Load, so the texture
		/// is ready when returned.
		/// </summary>
		public TextureAsset LoadTextureAsset(string name)
		{
			var asset = _assetManager.AddTexture(name, false);
			asset.Load();
			return asset;
		}

		/// <summary>
		/// Joins the content root with the given path, for example "Content" and
		/// "Backgrounds/a.jpg" become "Content/Backgrounds/a.jpg" with the platform separator.
		/// Path.Combine returns the path alone if it is rooted. The stream is disposed when
		/// LoadTexture returns, so it must finish reading before then; the path is also passed as
		/// the texture's name.
		/// </summary>
		public TextureAsset LoadExternalTextureAsset(string path)
		{
			using (Stream stream = TitleContainer.OpenStream(Path.Combine(_assetManager.ContentManager.RootDirectory, path)))
				return _assetManager.LoadTexture(stream, path);
		}

		/// <summary>
		/// Does not dispose the stream, so the caller keeps ownership of it; no name is passed to
		/// LoadTexture.
		/// </summary>
		public TextureAsset LoadExternalTextureAsset(Stream stream)
		{
			return _assetManager.LoadTexture(stream);
		}

		/// <summary>
		/// Forwards to the shared manager; it throws if Initialize has not set that manager yet.
		/// </summary>
		public void LoadContent()
		{
			_assetManager.LoadContent();
		}

		/// <summary>
		/// Forwards to the same manager as LoadContent.
		/// </summary>
		public void UnloadContent()
		{
			_assetManager.UnloadContent();
		}

		public void OnLocaleChanged()
		{
			// Returns at once when Initialize has not run.
			if (_assetManager == null)
				return;
		}

		/// <summary>
		/// Derives from InvalidOperationException, so handlers for that type also catch it; its
		/// message is always "Theme content not loaded."
		/// </summary>
		public sealed class ThemeContentNotLoadedException : InvalidOperationException
		{
			public ThemeContentNotLoadedException() : base("Theme content not loaded.")
			{
			}
		}
	}
}
