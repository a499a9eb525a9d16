using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PowerupTests
{
	// Job 3: the preview shows the offer's price and description; buying meets the unpaid billing stand-in.
	[Fact]
	public void PreviewShowsPriceAndBuyingFailsUnpaid()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				Dictionary<string, string> p = new Dictionary<string, string>();
				p["itemType"] = "CropDuster";
				p["icon"] = "ms_ui_power_cropduster";
				p["startPos"] = "0,0,20";
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_PowerupPreview, true, p);
				game.Run("wait 1");
				string shown = game.Look();
				Assert.Contains("screens: Title > PowerupPreview", shown);
				Assert.Contains("LabelDesc: \"Shuffles the whole field.\"", shown);
				Assert.Contains("LabelPrice: \"Buy now\"", shown);
				Assert.Contains("ms_ui_power_cropduster", shown);
				game.Run("click PanelPUpPreviewBuy", "wait 1");
				shown = game.Look();
				Assert.Contains("PromptMedium", shown);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}
}
