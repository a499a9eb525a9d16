/*
 * Boots the game against a shared test server and checks that account lookup, profile save and
 * load, config texts, store items, gifts, support mail, offline boot and the friend leaderboard
 * work end to end. Each test runs inside GameRun.Fresh and drives the game with text commands
 * through Run. It then reads the screen text with Look, or queries the game's singletons directly.
 * Tests that need a second boot on the same data pass one NewDir path to two GameRun instances in
 * turn and delete it at the end. Tests that change the server's state put it back in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class ServerTests
{
	/// <summary>
	/// Only builds a unique path and does not create the directory, so a test that writes into it
	/// before boot must call Directory.CreateDirectory itself, as the gift test does.
	/// </summary>
	static string NewDir()
	{
		return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	}

	[Fact]
	public void BootFindsTheAccountLoadsTheProfileAndFetchesTheConfig()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				// Three seconds of run time let boot finish the account lookup, profile load and
				// config fetch before anything is checked.
				game.Run("wait 3");
				string id;
				MIGSInterface.Instance.GetCurrentUsersDMOId(out id);
				// The expected id is the one the server derives from this device's id, so a match
				// shows the lookup really went through the server.
				Assert.Equal(GameRun.Server.AccountId(SystemInfo.deviceUniqueIdentifier), id);
				string profile;
				Assert.Equal(MIGSInterface.Result.Success, MIGSInterface.Instance.GetProfile(out profile));
				Assert.Contains("\"currency\":0", profile);
				Assert.False(AppController.IsGCSLoading);
				string version = File.ReadAllText(Path.Combine(game.DataDir, "GCS", "Version.txt"));
				// The cached Version.txt must carry the server's last-modified stamp, which shows
				// the config on disk is the copy just fetched.
				Assert.Contains("Last Modified~" + GameRun.Server.ConfigLastModified.ToString(), version);
				Assert.Equal("2009", GCSManager.Instance.queryValue("GlobalTable", "LastAvailableNode", false, "ge"));
				Assert.Contains("screens: Title", game.Look());
			}
		});
	}

	[Fact]
	public void ProfileIsSavedOnChangeAndPauseAndLoadedBackOnRestart()
	{
		GameRun.Fresh(() =>
		{
			string dir = NewDir();
			string device;
			using (GameRun game = new GameRun(dir, GameRun.Server))
			{
				game.Run("wait 3");
				device = SystemInfo.deviceUniqueIdentifier;
				PlayerProfileData player = GameData.Instance.PlayerInfo;
				player.SetLevelScore(new MapLocation(0, 2), 1234);
				player.SetLevelStars(new MapLocation(0, 2), 2);
				player.Progress = new MapLocation(0, 3);
				player.Coins = 42;
				player.AddPowerupAndSave(ItemType.WildBlock, 3);
			}
			// The server copy is read only after the first run is disposed, so these checks prove
			// the changes reached the server by the time the game shut down.
			string saved = GameRun.Server.GetProfile(device);
			Assert.Contains("\"currency\":42", saved);
			Assert.Contains("\"2_score\":1234", saved);
			// A second run on the same directory and server must load every value set above back
			// into the profile.
			using (GameRun game = new GameRun(dir, GameRun.Server))
			{
				game.Run("wait 3");
				PlayerProfileData player = GameData.Instance.PlayerInfo;
				Assert.Equal(42u, player.Coins);
				Assert.Equal(3, player.Progress.nodeID);
				Assert.Equal(1234u, player.GetLevelScore(new MapLocation(0, 2)));
				Assert.Equal(2u, player.GetLevelStarNumber(new MapLocation(0, 2)));
				Assert.Equal(3u, player.AmountOfPowerUp(ItemType.WildBlock));
			}
			Directory.Delete(dir, true);
		});
	}

	[Fact]
	public void ScreensShowTheConfigTextsInTheChosenLanguage()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click ButtonSettings", "wait 1");
				Assert.Contains("LabelEmailSupport: \"E-mail support\"", game.Look());
				game.Run("click ButtonLanguage", "wait 1");
				((UIElementLanguageSelection)UnityEngine.Object.FindObjectOfType(typeof(UIElementLanguageSelection))).ChangeLanguage(Language.FRENCH_NTSC);
				game.Run("wait 1");
				Assert.Contains("LabelEmailSupport: \"Contacter l'assistance\"", game.Look());
				// An unknown key comes back as the key with "*S*" appended, which the loop below
				// treats as the sign of a missing text.
				Assert.Equal("NO_SUCH_TEXT*S*", TextManager.Instance.getString(string.Empty, "NO_SUCH_TEXT"));
				// Every fixed text key of the shipped views has its text in every offered language.
				string missing = "";
				foreach (Language language in TextManager.Instance.SupportedLanguages)
				{
					TextManager.Instance.CurrentLanguage = language;
					foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "UIScreens"), "*.prefab"))
					{
						string screen = Path.GetFileNameWithoutExtension(file);
						foreach (DMUILocalize text in ((GameObject)Resources.Load("UIScreens/" + screen)).GetComponentsInChildren<DMUILocalize>(true))
						{
							UILabel label = text.GetComponent<UILabel>();
							// When DMUILocalize has no key of its own, the label's text serves as
							// the key; components with neither are skipped.
							string key = !string.IsNullOrEmpty(text.key) ? text.key : label != null ? label.text : null;
							if (!string.IsNullOrEmpty(key) && TextManager.Instance.getString(screen, key).EndsWith("*S*"))
								missing += language + " " + screen + " " + key + "\n";
						}
					}
				}
				// Gaps are collected rather than asserted one by one, so a failure lists every
				// missing language, screen and key at once.
				Assert.True(missing == "", missing);
			}
		});
	}

	[Fact]
	public void StoreItemsComeFromTheServer()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				string[] items;
				Assert.Equal(MIGSInterface.Result.Success, MIGSInterface.Instance.GetStoreItems(out items));
				Assert.Contains(items, i => i.Contains("\"internalId\":\"SeedPacketLarge\""));
				Assert.True(File.Exists(Path.Combine(game.DataDir, "MIGS", "store.json")));
				Assert.All(MIGSEventManager.LoadStoreItemsToStringsByCategory("Grown"), i => Assert.Contains("\"category\":\"Grown\"", i));
			}
		});
	}

	[Fact]
	public void GiftOnTheServerIsOfferedConsumedAndGranted()
	{
		GameRun.Fresh(() =>
		{
			string dir = NewDir();
			Directory.CreateDirectory(dir);
			// The device id is written before the first boot so the gift can be filed on the
			// server under that id in advance.
			File.WriteAllText(Path.Combine(dir, "device-id.txt"), Guid.NewGuid().ToString("N"));
			GameRun.Server.AddGift(File.ReadAllText(Path.Combine(dir, "device-id.txt")), "WildBlock");
			using (GameRun game = new GameRun(dir, GameRun.Server))
			{
				game.Run("wait 3");
				// The first boot must stop at the Title screen alone, with no gift prompt stacked
				// on it.
				Assert.Contains("screens: Title\n", game.Look());
			}
			using (GameRun game = new GameRun(dir, GameRun.Server))
			{
				game.Run("wait 3");
				string shown = game.Look();
				Assert.Contains("PurchaseSucceed", shown);
				Assert.Contains("A gift for you!", shown);
				Assert.Equal(1u, GameData.Instance.PlayerInfo.AmountOfPowerUp(ItemType.WildBlock));
				string[] gifts;
				MIGSInterface.Instance.GetGifts(out gifts);
				// The wait gives the server half a second to process the consumed gift before the
				// list is fetched again and checked empty.
				game.Run("wait 0.5");
				MIGSInterface.Instance.GetGifts(out gifts);
				Assert.Empty(gifts);
			}
			Directory.Delete(dir, true);
		});
	}

	[Fact]
	public void SupportMailGoesOutOnlyWithTheServersAddress()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3", "click ButtonSettings", "wait 1");
				// With no address from the server, the click must not send mail; finally restores
				// the address so later tests see it even if the click throws.
				GameRun.Server.SupportEmail = null;
				try
				{
					game.Run("click ButtonEmailSupport", "wait 1");
				}
				finally
				{
					GameRun.Server.SupportEmail = "support@mobile-games.example";
				}
				Assert.DoesNotContain(AndroidJavaObject.CallLog, c => c.Contains("sendCustomerSupportEmail"));
				game.Run("click ButtonEmailSupport", "wait 1");
				Assert.Contains(AndroidJavaObject.CallLog, c => c.Contains("sendCustomerSupportEmail("));
			}
		});
	}

	[Fact]
	public void WithTheServerStoppedBootReachesTheTitleOnTheCacheAndLocalProfile()
	{
		GameRun.Fresh(() =>
		{
			string dir = NewDir();
			using (GameRun game = new GameRun(dir, GameRun.Server))
			{
				game.Run("wait 3");
				// Coins set while online must survive the offline boot through the locally saved
				// profile.
				GameData.Instance.PlayerInfo.Coins = 7;
			}
			GameRun.Server.Stop();
			try
			{
				using (GameRun game = new GameRun(dir, GameRun.Server))
				{
					game.Run("wait 3");
					Assert.Contains("screens: Title", game.Look());
					Assert.Contains("LabelPlay: \"Play\"", game.Look());
					Assert.Equal(7u, GameData.Instance.PlayerInfo.Coins);
					Assert.False(AppController.IsGCSLoading);
					Assert.Equal("2009", GCSManager.Instance.queryValue("GlobalTable", "LastAvailableNode", false, "ge"));
				}
			}
			finally
			{
				// Restarting in finally keeps the shared server running for the other tests even
				// when an assertion fails.
				GameRun.RestartServer();
				Directory.Delete(dir, true);
			}
		});
	}
	[Fact]
	public void FriendsComeFromTheCacheWhenTheServerSaysNotModified()
	{
		GameRun.Fresh(() =>
		{
			using (GameRun game = new GameRun())
			{
				game.Run("wait 3");
				GameRun.Server.AddFriend(SystemInfo.deviceUniqueIdentifier, new Dictionary<string, object> { { "fbId", "1001" }, { "progress", 5 } });
				List<string> replies = new List<string>();
				MIGSEventManager.Instance.RegisterForMIGSEvent((evn, data) => replies.Add((string)data));
				string[] board;
				// Two identical requests are made; the second is answered not-modified, yet both
				// replies must still carry the friend, read back from the cache.
				for (int i = 0; i < 2; i++)
				{
					MIGSInterface.Instance.GetLeaderboard(new[] { "progress" }, "progress", MIGSInterface.SortOrder.Descending, 10, out board);
					game.Run("wait 0.5");
				}
				Assert.Equal(2, replies.Count);
				Assert.All(replies, r => Assert.Contains("\"fbId\":\"1001\"", r));
				// Ranked fourth of four on a board of two, the player sees the page that holds them.
				GameRun.Server.AddFriend(SystemInfo.deviceUniqueIdentifier, new Dictionary<string, object> { { "fbId", "1002" }, { "progress", 4 } });
				GameRun.Server.AddFriend(SystemInfo.deviceUniqueIdentifier, new Dictionary<string, object> { { "fbId", "1003" }, { "progress", 3 } });
				// Friends have progress 5, 4 and 3, and the player ranks last. Pages of two are
				// therefore ranks 1–2 and 3–4, so the reply holds 1003 and the player, who is
				// flagged with migsLeaderboardIsUser 1, but not 1001.
				MIGSInterface.Instance.GetLeaderboard(new[] { "progress" }, "progress", MIGSInterface.SortOrder.Descending, 2, out board);
				game.Run("wait 0.5");
				Assert.Equal(3, replies.Count);
				Assert.Contains("\"fbId\":\"1003\"", replies[2]);
				Assert.Contains("\"migsLeaderboardIsUser\":1", replies[2]);
				Assert.DoesNotContain("\"fbId\":\"1001\"", replies[2]);
			}
		});
	}
}
