using System;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class StoreTests
{
	static int Count(string text, string part)
	{
		return Regex.Matches(text, Regex.Escape(part)).Count;
	}

	// The coin store (also the energy screen) and the store list names, amounts and prices, each once.
	[Fact]
	public void CoinStoreAndStoreListTheirItemsOnce()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_Energy, true);
				game.Run("wait 1", "click PanelDlgCloseBtn", "wait 1");
				UIControlBase coins = UIManagerMS.Instance.GoToScreen(ScreenType.ST_CoinStore, true);
				game.Run("wait 1");
				coins.EnableUI(null);
				game.Run("wait 1");
				string shown = game.Look();
				Assert.Contains("screens: Title > CoinStore", shown);
				Assert.Equal(1, Count(shown, "\"Chest of Coins\""));
				Assert.Equal(1, Count(shown, "\"1200\""));
				Assert.Equal(1, Count(shown, "\"Carrot Refill\""));
				Assert.Equal(4, Count(shown, "LabelPrice: \"Buy now\""));
				Assert.Empty(EngineLoop.Exceptions);

				game.Run("click PanelDlgCloseBtn", "wait 1");
				UIControlBase store = UIManagerMS.Instance.GoToScreen(ScreenType.ST_Store, true);
				game.Run("wait 1");
				store.EnableUI(null);
				game.Run("wait 1");
				shown = game.Look();
				Assert.Contains("screens: Title > Store", shown);
				Assert.Equal(1, Count(shown, "\"Bigger Stack\""));
				Assert.Equal(1, Count(shown, "\"Powerup Pack\""));
				Assert.Equal(5, Count(shown, "\"Gate Ticket\""));
				Assert.DoesNotContain("ms_ui_store_offer", shown);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Unpaid (billing asked for the store id, also in a first session), the failed prompt shows and nothing changes; paid (test switch), the refill is granted and saved.
	[Fact]
	public void BuyingFailsUnpaidAndGrantsWhenPaid()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				PlayerProfileData player = GameData.Instance.PlayerInfo;
				player.NoLife();
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_OuttaEnergy, true);
				TextWriter log = Console.Error;
				StringWriter billing = new StringWriter();
				Console.SetError(billing);
				GoogleIAB.enableLogging(true);
				game.Run("wait 1", "click ButtonBuy", "wait 1");
				Console.SetError(log);
				Assert.Contains("GoogleIAB purchaseProduct carrot_refill\n", billing.ToString());
				Assert.Contains("screens: Title > OuttaEnergy > PromptMedium", game.Look());
				Assert.Contains("The purchase did not go through.", game.Look());
				Assert.Equal(0, player.Lives);
				Assert.Equal(string.Empty, player.PurchaseData);

				game.Run("click PanelPromptOk", "wait 1");
				GoogleIAB.TestPayAll(true);
				game.Run("click ButtonBuy", "wait 1");
				Assert.Contains("screens: Title > OuttaEnergy\n", game.Look());
				Assert.Equal(player.MaxLives, player.Lives);
				Assert.Equal(player.MaxLives, PlayerPrefs.GetInt("NumLives"));
				string saved;
				MIGSInterface.Instance.GetProfile(new[] { "purchaseData" }, out saved);
				Assert.Contains("CarrotRefill,5", saved);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Restoring with nothing owned restores nothing and leaves restore usable again.
	[Fact]
	public void RestoreWithNothingOwnedRestoresNothing()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click ButtonSettings", "wait 1", "click ButtonRestorePurchase", "wait 1");
				Assert.Contains("screens: Title > Settings", game.Look());
				PlayerProfileData player = GameData.Instance.PlayerInfo;
				Assert.Equal(string.Empty, player.PurchaseData);
				Assert.Equal(0u, player.AmountOfPowerUp(ItemType.ExtraLives));
				Assert.Equal(0u, player.AmountOfPowerUp(ItemType.BiggerStack));
				Assert.Equal(MIGSInterface.Result.Success, MIGSInterface.Instance.RestoreAppStorePurchases(null));
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// An empty count opens the out-of-energy screen with the next-carrot timer; one carrot comes back per
	// timer period, up to the maximum.
	[Fact]
	public void EmptyEnergyShowsTimerAndTimeRefills()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				PlayerProfileData player = GameData.Instance.PlayerInfo;
				int period = PlayerProfileData.lifeTimer;
				player.NoLife();
				Assert.True(GameData.Instance.IsEnergyEmpty());
				player.lastLiveRewardTime = DateTime.Now.AddMinutes(-period * 2 - period / 2);
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_OuttaEnergy, true, null, "MapEnergy");
				game.Run("wait 1");
				string shown = game.Look();
				Assert.Contains("Out of carrots!", shown);
				Assert.Equal(2, player.Lives);
				Assert.Matches("LabelTimer: \"" + (period - period / 2 - 1) + ":5[0-9]\"", shown);
				Assert.DoesNotContain("Full!", shown);
				// Signed out, asking friends for carrots shows the sign-in button.
				game.Run("click ButtonAskFriends", "wait 1");
				Assert.Contains("screens: Title > OuttaEnergy > AskFriends\n", game.Look());
				Assert.Contains("LabelFacebook: \"Connect\"", game.Look());
				game.Run("click PanelDlgCloseBtn", "wait 1");

				game.Run("click PanelDlgCloseBtn", "wait 1");
				player.lastLiveRewardTime = DateTime.Now.AddMinutes(-period * 100);
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_OuttaEnergy, true, null, "MapEnergy");
				game.Run("wait 1");
				Assert.Equal(player.MaxLives, player.Lives);
				Assert.Equal(player.MaxLives, PlayerPrefs.GetInt("NumLives"));
				Assert.Contains("Full!", game.Look());
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// A level's first counted turn spends a life, once, and a loss keeps it spent; a retried level spends
	// again; with none left, retry opens the out-of-energy screen in place of the level.
	[Fact]
	public void LosingSpendsALifeAndAnEmptyCountBlocksPlay()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click ButtonPlay", "wait 3", "click ButtonContinue", "wait 6");
				PlayerProfileData player = GameData.Instance.PlayerInfo;
				player.NoLife();
				player.AddLife(2);
				game.Run("swipe left", "wait 1", "swipe up", "wait 1", "key RightArrow", "wait 3");
				Assert.Equal(1, player.Lives);
				for (int lives = 1; lives >= 0; lives--)
				{
					(UnityEngine.Object.FindObjectOfType(typeof(GameManager)) as GameManager).turnTaken(lives == 1 ? 9 : 10, false);
					game.Run("wait 9", "click ButtonEndGame", "wait 4", "click ButtonReload", "wait 3");
					Assert.Equal(lives, player.Lives);
					if (lives == 1)
						game.Run("click ButtonPlay", "wait 6");
				}
				string shown = game.Look();
				Assert.Contains("> LevelResultsLose > Leaderboard > OuttaEnergy", shown);
				Assert.Contains("Out of carrots!", shown);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Grant path: a package grants its contents, extra carrots raise the maximum and fill it up.
	[Fact]
	public void GrantsPackageContentsAndExtraCarrots()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				PlayerProfileData player = GameData.Instance.PlayerInfo;
				player.FinishBuyItem(StoreItemData.GetItemByID("Package1"), false, true);
				Assert.Equal(5u, player.AmountOfPowerUp(ItemType.SeedPacket));
				Assert.Equal(5u, player.AmountOfPowerUp(ItemType.WildBlock));
				player.UseLife();
				player.FinishBuyItem(StoreItemData.GetItemByID("ExtraLives"), false, true);
				Assert.Equal((int)PlayerProfileData.initMaxLives + 3, player.MaxLives);
				Assert.Equal(player.MaxLives, player.Lives);
				Assert.Equal("Package1,1;ExtraLives,3", player.PurchaseData);
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}

	// Powerup counts go down when used, up when granted, and are kept across a restart; so are tickets, which a
	// ticket gift accepted in the inbox after the restart adds to.
	[Fact]
	public void PowerupCountsAreKeptAcrossRestart()
	{
		AppDomain.CurrentDomain.SetData("store-restart-dir", Path.Combine(Path.GetTempPath(), "store-test-" + Guid.NewGuid().ToString("N")));
		GameRun.Fresh(() =>
		{
			HostPlayer host = new HostPlayer((string)AppDomain.CurrentDomain.GetData("store-restart-dir"), new StringWriter());
			host.Boot(GameRun.Server);
			host.Execute("wait 3");
			PlayerProfileData player = GameData.Instance.PlayerInfo;
			player.AddPowerupAndSave(ItemType.ClearStack, 3);
			Assert.True(player.UsePowerUp(ItemType.ClearStack));
			Assert.Equal(2u, player.AmountOfPowerUp(ItemType.ClearStack));
			player.NumTickets = 3;
			host.Quit();
		});
		GameRun.Fresh(() =>
		{
			string dir = (string)AppDomain.CurrentDomain.GetData("store-restart-dir");
			HostPlayer host = new HostPlayer(dir, new StringWriter());
			host.Boot(GameRun.Server);
			host.Execute("wait 3");
			Assert.Equal(2u, GameData.Instance.PlayerInfo.AmountOfPowerUp(ItemType.ClearStack));
			GameData.Instance.PlayerInfo.FBMessages.Add(new FacebookSELLARIA.Message("", "Ann", "42", "m1", "SEND_TICKET", "2020-01-01"));
			UIManagerMS.Instance.GoToScreen(ScreenType.ST_Messages, true);
			foreach (string line in new[] { "wait 1", "click PanelAskFriendsAll", "click ButtonAccept", "wait 1" })
				host.Execute(line);
			Assert.Empty(GameData.Instance.PlayerInfo.FBMessages);
			Assert.Equal(4, GameData.Instance.PlayerInfo.NumTickets);
			host.Quit();
			Directory.Delete(dir, true);
		});
	}

	// The inbox and ask-friends screens open; signed out, the inbox shows the kept messages once and
	// ask-friends shows the Facebook sign-in in place of the list.
	[Fact]
	public void InboxAndAskFriendsOpenSignedOut()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				GameData.Instance.PlayerInfo.FBMessages.Add(new FacebookSELLARIA.Message("", "Ann", "42", "m1", "SEND_ENERGY", "2020-01-01"));
				UIControlBase inbox = UIManagerMS.Instance.GoToScreen(ScreenType.ST_Messages, true);
				game.Run("wait 1");
				inbox.EnableUI(null);
				game.Run("wait 1");
				string shown = game.Look();
				Assert.Contains("screens: Title > Messages", shown);
				Assert.Equal(1, Count(shown, "LabelName: \"Ann\""));

				game.Run("click PanelDlgCloseBtn", "wait 1");
				UIManagerMS.Instance.GoToScreen(ScreenType.ST_AskFriends, true);
				game.Run("wait 1");
				shown = game.Look();
				Assert.Contains("screens: Title > AskFriends", shown);
				Assert.Contains("LabelFacebook: \"Connect\"", shown);
				Assert.Null(HostPlayer.FindActive("PanelAskFriendDrag"));
				Assert.Empty(EngineLoop.Exceptions);
			}
		});
	}
}
