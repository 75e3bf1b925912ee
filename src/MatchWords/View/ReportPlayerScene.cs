/*
 * Shows a menu for reporting another player, whose result is true once a report was sent and false
 * on cancel. The player's name is shown in large outlined text just above the menu background.
 * Each of the three report buttons passes its moderation issue type to ReportPlayer, which sends
 * the report with the stored id and name and closes the menu only if sending succeeded. Cancel
 * closes immediately with false.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchWords.Model;
using MatchWords.Controls;
using MatchWords.ViewModel;

namespace MatchWords.View
{
	public sealed class ReportPlayerScene : MenuScene<bool>
	{
		public ReportPlayerScene(GameBase game, string playFabId, string playerName)
			: base(game)
		{
			PlayFabId = playFabId;
			PlayerName = playerName;
		}

        private ThemeManager Theme => ThemeManager.Instance;

	    public override void Load()
	    {
	        base.Load();

	        _playerNameLabel = new OutlineLabel
	        {
	            OutlineFont = Theme.TitleXLargeOutlineFont,
	            ForegroundFont = Theme.TitleXLargeFont,
	            Origin = Origin.BottomCenter,
	            ForegroundColor = Theme.YellowColor,
                OutlineColor = Theme.BlackColor,
	            Text = PlayerName
	        };
	        AddChild(_playerNameLabel);

	        AddButton(LocalizableString.Localize("REPORT NAME"),
	                  LocalizableString.Localize("INAPPROPRIATE NAME"),
	                  Theme.ReportIconTexture,
	                  () => ReportPlayer(ModerationIssueType.InappropriateName));
	        AddButton(LocalizableString.Localize("REPORT HIGH-FIVE"),
	                  LocalizableString.Localize("EXCESSIVE HIGH-FIVING"),
	                  Theme.ReportIconTexture,
	                  () => ReportPlayer(ModerationIssueType.ExcessiveHighFiving));
	        AddButton(LocalizableString.Localize("REPORT OTHER"),
	                  LocalizableString.Localize("INAPPROPRIATE BEHAVIOR"),
	                  Theme.ReportIconTexture,
	                  () => ReportPlayer(ModerationIssueType.Other));
	        AddButton(LocalizableString.Localize("CANCEL"),
	                  null,
	                  null,
	                  () => Close(false),
	                  true);
	    }

	    public override void Measure()
	    {
	        base.Measure();

	        // The 640x80 label is set after base.Measure so that the name area keeps a fixed size.
	        _playerNameLabel.Size = new Size(640, 80);
	    }

	    public override void Arrange()
	    {
	        base.Arrange();

	        var center = RenderBounds.Center.ToVector2();
	        // With its bottom-centre origin, the label's bottom edge sits 40 px above the top of
	        // the menu background, horizontally centred in the scene.
	        _playerNameLabel.Position = new Vector2(center.X, BackgroundBounds.Top - 40);
	    }

	    /// <summary>
	    /// async void because it is a button callback; the menu closes only after the report was
	    /// sent, and a report that could not be sent leaves it open.
	    /// </summary>
	    private async void ReportPlayer(ModerationIssueType issueType)
		{
            if (await PlayFabClient.Instance.ReportPlayerAsync(PlayFabId, PlayerName, issueType))
				Close(true);
		}

		/// <summary>
		/// The id identifies the reported player to the service, while the name is both sent with
		/// the report and displayed.
		/// </summary>
		readonly string PlayFabId;
		readonly string PlayerName;

		OutlineLabel _playerNameLabel;
	}
}
