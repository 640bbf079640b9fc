/*
 * Plays the menus and services through host commands, checking labels by scene path, game state
 * and captured console output. Each test starts a game in its own folder. Tests that restart call
 * Game.Start with that same folder, so saved options, tutorial progress and the server file kept
 * there are read back. Account state is set through a player pref, and Console.Out is swapped
 * inside try/finally; both are shared by the process, which works because test parallelization is
 * turned off. The helpers at the end wrap screen-changing taps, label lookups and checks that
 * shown or requested text keys have text.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Menus and services: options, cloud save, debug menu, shop, watch-ad offer, help, tutorial, more games, texts.</summary>
public class MenuTests
{
	[Fact]
	public void OptionsSwitchSoundAndLanguageLinkTheAccountAndSaveToTheCloudAndLoadBack()
	{
		string folder = NewGame();
		Go("tap BottomMenu OnBack");
		Game.Do("tap Screen_MainMenu OnOptions");
		Game.Do("tap OptionsMenu OnMusic");
		Game.Do("tap OptionsMenu OnSFX");
		Assert.Equal("Music: Off", Label("OptionsMenu/MusicLabel"));
		Assert.Equal("Sound effects: Off", Label("OptionsMenu/SFXLabel"));
		// Both taps turn their sound off, and the static flags follow.
		Assert.False(GameAudio.m_MusicEnabled || GameAudio.m_SFXEnabled);
		// The language is set back in finally so a failed assertion does not leave later tests in
		// German.
		try
		{
			Game.Do("tap OptionsMenu OnLanguage German");
			Assert.Equal("Musik: Aus", Label("OptionsMenu/MusicLabel"));
			// Switching the language also swaps the main-menu logo texture.
			Assert.Equal("Textures/Logos/Logo_German", Game.Find<MainScreen>("Screen_MainMenu").m_LogoTexture.mainTexture.name);
			Game.Do("tap OptionsMenu OnLanguage English");
			Assert.Equal("Music: Off", Label("OptionsMenu/MusicLabel"));
		}
		finally { Localization.language = "English"; }

		// Three cloud-save outcomes in turn: no link, a link flag without a login, then a
		// connected account.
		Game.Do("tap OptionsMenu OnSaveToCloud");
		Assert.Equal("Cannot save to cloud, because Google Play/GameCenter are not linked.", Label("ConfirmationWindow/TextLabel"));
		Game.Do("tap ConfirmationWindow OnOK");
		PlayerPrefs.SetInt("GAMESERVICES_HasGameServiceLogin", 1);        // linked on this device, not logged in
		Game.Do("tap OptionsMenu OnSaveToCloud");
		Assert.Equal("Cannot save to cloud, because we are not logged in.", Label("ConfirmationWindow/TextLabel"));
		Game.Do("tap ConfirmationWindow OnOK");
		// The flag is cleared before connecting. The connect tap and its OK then show the device
		// name as the account.
		PlayerPrefs.SetInt("GAMESERVICES_HasGameServiceLogin", 0);
		Game.Do("tap OptionsMenu OnConnectAccount");
		Game.Do("tap ConfirmationWindow OnOK");
		Assert.Equal("Connected as " + SystemInfo.deviceName, Label("OptionsMenu/AccountLabel"));
		// Connecting alone makes no cloud save; the save that follows sets the last-save label.
		Assert.Equal("No cloud save", Label("OptionsMenu/CloudSaveLabel"));
		Game.Do("tap OptionsMenu OnSaveToCloud");
		Assert.Equal("Your game has been saved to the cloud.", Label("ConfirmationWindow/TextLabel"));
		Assert.StartsWith("Last cloud save: ", Label("OptionsMenu/CloudSaveLabel"));
		// Every visible label is checked while the save confirmation and the options texts are on
		// screen.
		AssertNoRawKeys();
		Game.Do("tap ConfirmationWindow OnOK");

		// Linked again after unlinking: one sign-in, not one more per earlier link
		Game.Do("tap OptionsMenu OnUnlinkAccount");
		// Only the reconnect's console output is captured, so the sign-in lines can be counted.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { Game.Do("tap OptionsMenu OnConnectAccount"); }
		finally { Console.SetOut(console); }
		Assert.Single(Regex.Matches(log.ToString(), "Server Auth Code from Google received"));
		Game.Do("tap ConfirmationWindow OnOK");
		Game.Do("tap OptionsMenu OnClose");

		// Change the game after saving (the Lumberyard bought), then load the cloud save
		Game.Play();
		Game.Do("tap Lumberyard OnBuyLocation");
		Game.Do("tap BuyLocationWindow OnBuy");
		Assert.True(Gameplay.Instance.OwnsLocation(Database.LocationTypes.Lumberyard));
		Go("tap BottomMenu OnBack");
		Game.Do("tap Screen_MainMenu OnOptions");
		Game.Do("tap OptionsMenu OnLoadFromCloud");
		Assert.Equal("Your game has been loaded from the cloud. Tap Play to continue.", Label("ConfirmationWindow/TextLabel"));
		Game.Do("tap ConfirmationWindow OnOK");
		Game.Play();
		// Loading the cloud save brings back the state from before the Lumberyard was bought, with
		// 1,000 gold.
		Assert.False(Gameplay.Instance.OwnsLocation(Database.LocationTypes.Lumberyard));
		Assert.Equal("1,000", Label("TopMenu/MoneyLabel"));

		// A damaged cloud copy is refused by the checksum
		string server = Path.Combine(folder, "PlayFabServer.json");
		// Changing one character in the server file makes the next load fail.
		File.WriteAllText(server, File.ReadAllText(server).Replace("Tbwf`Uvupsjbm", "Tbwf`Uvupsjbn"));
		Go("tap BottomMenu OnBack");
		Game.Do("tap Screen_MainMenu OnOptions");
		Game.Do("tap OptionsMenu OnLoadFromCloud");
		Assert.Equal("The cloud save could not be read.", Label("ConfirmationWindow/TextLabel"));

		// A restart (statics back to their start values) honours the sound and language options
		Game.Do("tap ConfirmationWindow OnOK");
		Game.Do("tap OptionsMenu OnLanguage German");
		// The statics are set against the saved options, so the Off labels after the restart can
		// only come from the saved settings.
		GameAudio.m_MusicEnabled = GameAudio.m_SFXEnabled = true;
		Game.Start(folder);
		Game.Do("tap Screen_MainMenu OnOptions");
		Assert.Equal("Musik: Aus", Label("OptionsMenu/MusicLabel"));
		Assert.Equal("Soundeffekte: Aus", Label("OptionsMenu/SFXLabel"));
		Assert.Equal("German", Label("OptionsMenu/LanguageLabel"));
	}

	[Fact]
	public void TheDebugMenuChangesMoneyAndPrincessLevelAndWipesTheSave()
	{
		NewGame();
		Go("tap BottomMenu OnBack");
		Game.Do("tap Screen_MainMenu OnDebugMenu");
		Assert.Equal("1,000", Label("DebugWindow/MoneyLabel"));
		Game.Do("tap DebugWindow AddMoney");
		// AddMoney adds 1,000 and RemoveMoney takes 100: 1,000 → 2,000 → 1,900.
		Assert.Equal("2,000", Label("DebugWindow/MoneyLabel"));
		Game.Do("tap DebugWindow RemoveMoney");
		Assert.Equal("1,900", Label("DebugWindow/MoneyLabel"));
		Assert.Equal(1900ul, Gameplay.Instance.GetMoney());

		Game.Do("tap DebugWindow IncreasePunchCardLevel");
		Game.Do("tap DebugWindow IncreasePunchCardLevel");
		Game.Do("tap DebugWindow DecreasePunchCardLevel");
		// Two increases and one decrease leave level 1, with a 1.01 reward modifier compared to 4
		// decimal places.
		Assert.Equal("1", Label("DebugWindow/PunchCardDaysLabel"));
		Assert.Equal(1.01f, Gameplay.Instance.m_DailyPunchCard.GetPunchCardRewardModifier(), 4);

		// After ResetAll, Play starts a new game with the welcome tutorial and the starting 1,000
		// gold.
		Go("tap DebugWindow ResetAll");
		Assert.False(SaveGame.saveGame.HasLocalSaveGame());
		Assert.Null(ScreenSystem.Instance.m_DebugWindow);
		Assert.Equal(0, Gameplay.Instance.m_DailyPunchCard.GetPrincessLevel());
		Game.Play();
		Assert.Equal("1,000", Label("TopMenu/MoneyLabel"));
		Assert.Equal("Welcome to your kingdom!", Label("TutorialWindow/HeadingLabel"));
	}

	[Fact]
	public void TheShopShowsTheCatalogPricesAndAnUnpaidPurchaseGivesNoGems()
	{
		NewGame();
		Go("tap TopMenu OnGemButtonClicked");
		Assert.Equal(ScreenSystem.ScreenId.Shop, ScreenSystem.GetCurrentScreenID());
		Assert.Equal("$0.99", Label("GemPackage_Small/PackagePriceLabel"));
		Assert.Equal("$19.99", Label("GemPackage_XtraLarge/PackagePriceLabel"));
		Assert.Equal("400", Label("GemPackage_XtraLarge/PackageGemAmountLabel"));
		AssertNoRawKeys();

		// Without a paying store the purchase ends in an error and gives no gems.
		Game.Do("tap Screen_Shop OnBuy GemPackage_Small");
		Assert.Equal("Error", Label("ConfirmationWindow/HeadingLabel"));
		Assert.Equal(0, Gameplay.GetPlayerGemCount());
		Game.Do("tap ConfirmationWindow OnOK");
		try
		{
			// The paying store is switched off in finally, so later purchases fail again even if
			// the tap throws.
			StandardPurchasingModule.MakeStorePayForTests(true);
			Game.Do("tap Screen_Shop OnBuy GemPackage_Medium");
		}
		finally { StandardPurchasingModule.MakeStorePayForTests(false); }
		Assert.Equal("60 gems have been added.", Label("ConfirmationWindow/TextLabel"));
		Assert.Equal("60", Label("TopMenu/GemCountLabel"));

		Game.Do("tap ConfirmationWindow OnOK");
		Go("tap BottomMenu OnBack");
		Assert.Equal(ScreenSystem.ScreenId.MapView, ScreenSystem.GetCurrentScreenID());
	}

	[Fact]
	public void TheWatchAdOfferAppearsWithItsTimerAndTheAdGivesAGem()
	{
		NewGame();
		TopMenu top = ScreenSystem.Instance.m_TopMenu;
		Assert.False(top.m_WatchAdButton.activeSelf);
		// There is no offer at the start; after 180 s of frames the button shows and its timer
		// runs.
		SceneBuilder.Run(180f);
		Assert.True(top.m_WatchAdButton.activeSelf);
		float progress = top.m_AdTimerProgress.value;
		SceneBuilder.Run(10f);
		// Ten more seconds lower the progress by at least 0.1 while it stays above 0.01.
		Assert.InRange(top.m_AdTimerProgress.value, 0.01f, progress - 0.1f);

		Game.Do("tap TopMenu OnWatchAdButton");
		Assert.Equal("Watch a video to earn gems: +1", Label("WatchAdWindow/TextLabel"));
		Game.Do("tap WatchAdWindow OnWatch");
		Assert.Equal(1, Gameplay.GetPlayerGemCount());
		Assert.Equal("+1", Label("GemPopUp/GemGainedLabel"));
		Assert.Equal(1, SaveGame.saveGame.playerData_LowFrequency.m_AdOffersTaken);
		Assert.False(top.m_WatchAdButton.activeSelf);
		// Program.Find throws ArgumentException when nothing in the scene matches, so this proves
		// the window closed.
		Assert.Throws<ArgumentException>(() => Program.Find("WatchAdWindow"));
	}

	[Fact]
	public void HelpShowsThePageOfTheCurrentScreenAndBackLeavesEachScreen()
	{
		NewGame();
		Game.Do("tap BottomMenu OnHelp");
		// The help header follows the current screen or window: the map, the buy window, then each
		// location.
		Assert.Equal("World Map", Label("HelpWindow/Header"));
		Game.Do("tap HelpWindow CloseWindow");
		Game.Do("tap Lumberyard OnBuyLocation");
		Game.Do("tap BottomMenu OnHelp");
		Assert.Equal("Buy Locations", Label("HelpWindow/Header"));
		Game.Do("tap HelpWindow CloseWindow");
		Game.Do("tap BuyLocationWindow OnBuy");

		Go("tap Lumberyard OnEnterLocation");
		Game.Do("tap BottomMenu OnHelp");
		Assert.Equal("Lumberyard", Label("HelpWindow/Header"));
		Assert.Equal("The lumberyard makes logs, timber, ladder and fishing rod.", Label("HelpWindow/LocationDescription"));
		AssertNoRawKeys();
		// Escape closes help and leaves a location for the map; pressed on the map, it goes to the
		// main menu.
		Go("key Escape");
		Assert.Equal(ScreenSystem.ScreenId.MapView, ScreenSystem.GetCurrentScreenID());
		Assert.Throws<ArgumentException>(() => Program.Find("HelpWindow"));

		Go("tap City OnEnterLocation");
		Game.Do("tap BottomMenu OnHelp");
		Assert.Equal("City", Label("HelpWindow/Header"));
		Go("tap BottomMenu OnBack");
		Assert.Equal(ScreenSystem.ScreenId.MapView, ScreenSystem.GetCurrentScreenID());

		Go("tap Castle OnEnterLocation");
		Game.Do("tap BottomMenu OnHelp");
		Assert.Equal("Castle", Label("HelpWindow/Header"));
		Go("key Escape");
		Assert.Equal(ScreenSystem.ScreenId.MapView, ScreenSystem.GetCurrentScreenID());
		Go("key Escape");
		Assert.Equal(ScreenSystem.ScreenId.Main, ScreenSystem.GetCurrentScreenID());
	}

	[Fact]
	public void TheTutorialAndItsHelpArrowsFollowTheFirstStepsAndAreSaved()
	{
		string folder = Game.Start();
		Game.Play();
		Assert.Equal("Welcome to your kingdom!", Label("TutorialWindow/HeadingLabel"));
		// ArrowParent names the object the help arrow hangs under, which traces each tutorial
		// step.
		Assert.Equal("MapTexture", ArrowParent());
		Game.Do("tap TutorialWindow OnClose");
		Game.Do("tap Lumberyard OnBuyLocation");
		Assert.Equal("ArrowTarget_BuyButtonGold", ArrowParent());
		Game.Do("tap BuyLocationWindow OnBuy");
		Go("tap Lumberyard OnEnterLocation");
		Assert.Equal("Choose a product", Label("TutorialWindow/HeadingLabel"));
		Assert.Equal("ArrowTarget_EnterBuilding", ArrowParent());
		Game.Do("tap TutorialWindow OnClose");
		Game.Do("tap BuildingButton_0 OnBuildingDetails");
		Assert.Equal("BuildingProductButton_Logs", ArrowParent());
		Game.Do("tap BuildingProductButton_Logs ProductButtonClicked");
		Assert.Equal("ArrowTarget_OKButton", ArrowParent());
		Game.Do("tap BuildingInfoWindow OnOK");
		Assert.Equal("Make something", Label("TutorialWindow/HeadingLabel"));
		Assert.Equal("ArrowTarget_ManualProduction", ArrowParent());

		// Saved: back to the main menu, restart, continue - the arrow is on the manual button again
		Game.Do("tap TutorialWindow OnClose");
		Go("tap BottomMenu OnBack");
		Go("tap BottomMenu OnBack");
		Game.Start(folder);
		Game.Play();
		// After a restart from the same folder, the welcome tutorial does not show again.
		Assert.Throws<ArgumentException>(() => Program.Find("TutorialWindow"));
		Go("tap Lumberyard OnEnterLocation");
		Assert.Equal("ArrowTarget_ManualProduction", ArrowParent());

		// Ten Logs and one more 5 s tip check bring up the sell hint, and the arrow moves to the
		// back button.
		for (int i = 0; i < 10; i++)
		{
			Game.Do("press ActionButton");
			Game.Do("wait 5");
		}
		Game.Do("wait 5");
		Assert.Equal("Go to the city market and sell your products.", Label("ConfirmationWindow/TextLabel"));
		Assert.Equal("BackButtonTransform", ArrowParent());
		Game.Do("tap ConfirmationWindow OnOK");
		Go("tap BottomMenu OnBack");
		Assert.Equal("MapTexture", ArrowParent());
		Go("tap City OnEnterLocation");
		Assert.Equal("Sell your goods", Label("TutorialWindow/HeadingLabel"));
		Assert.Equal("ArrowTargetSlider", ArrowParent());
		Game.Do("tap TutorialWindow OnClose");
		Game.Do("tap MarketProductButton_Logs OnSellAll");
		// Selling removes the arrow, and m_HasSoldSomething is kept in the save data.
		Assert.Null(ArrowParent());
		Go("tap BottomMenu OnBack");
		Go("tap BottomMenu OnBack");
		Assert.True(SaveGame.saveGame.tutorialData.m_HasSoldSomething);
	}

	[Fact]
	public void MoreGamesOpensTheStoreLinkAndReturns()
	{
		Game.Start();
		Go("tap Screen_MainMenu OnMoreGames");
		Assert.Equal(ScreenSystem.ScreenId.MoreGames, ScreenSystem.GetCurrentScreenID());
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			Console.SetOut(log);
			Go("tap Screen_MoreGames GoToAppStore");
		}
		finally { Console.SetOut(console); }
		// The store link is seen only in the console output of the OpenURL call, which this test
		// captures.
		Assert.Contains("OpenURL market://details?id=com.WelvaVo.UnlockIt", log.ToString());
		Assert.Equal(ScreenSystem.ScreenId.Main, ScreenSystem.GetCurrentScreenID());
	}

	[Fact]
	public void EveryKeyTheCodeAsksForHasAnEnglishText()
	{
		Game.Start();
		// Skip(1) leaves out the first value of each enum it is used on. Every other value needs a
		// text under its key pattern.
		Assert.All(Enum.GetValues<Database.Products>().Skip(1), p => AssertText("Product_" + p));
		Assert.All(Enum.GetValues<Database.LocationTypes>(), l => AssertText("FlavorText_" + l));
		Assert.All(Enum.GetValues<Database.LocationTypes>(), l => AssertText(Database.GetLocationNameRaw(l) + "_Info"));
		Assert.All(Enum.GetValues<Database.LocationTypes>().Skip(1), l => AssertText(Database.GetLocationNameRaw(l)));
		Assert.All(Enum.GetValues<BoostBase.RewardType>(), r => AssertText("RewardType_" + r));
		Assert.All(Enum.GetValues<TutorialWindow.ETutorialID>().Skip(1), t => { AssertText(t + "_Heading"); AssertText(t + "_Text"); });
		// Each quick boost's id is itself a text key.
		Assert.All(Database.Instance.GetQuickBoosts(), b => AssertText(b.m_ID));
	}

	[Fact]
	public void TheExportStringLoadsBackAndADamagedOneIsRefused()
	{
		NewGame();
		SaveGame save = SaveGame.saveGame;
		// The export is taken at 1000 gold; loading it after adding 500 brings the money back to
		// 1000.
		string export = save.SaveToExportString();
		Gameplay.Instance.DEBUG_AddMoney(500);
		Assert.True(save.LoadFromImportString(export));
		Assert.Equal(1000ul, save.playerData_HighFrequency.m_Money);

		char[] damaged = export.ToCharArray();
		// Raising the middle character by one, or cutting the string before its last "???", both
		// fail the load. A refused load leaves the money at 1000.
		damaged[export.Length / 2]++;
		Assert.False(save.LoadFromImportString(new string(damaged)));
		Assert.False(save.LoadFromImportString(export.Substring(0, export.LastIndexOf("???"))));
		Assert.Equal(1000ul, save.playerData_HighFrequency.m_Money);

		// An export written by an earlier run (the checksum must not change from run to run): 4242 gold
		Assert.True(save.LoadFromImportString("Tbwf`QmbzfsEbubIG+++|#n`Npofz#;5353~+++???-896700950"));
		Assert.Equal(4242ul, save.playerData_HighFrequency.m_Money);
	}

	[Fact]
	public void GemsAreOnlySpentWhenOwnedAndWhenTheLinkedAccountIsReachable()
	{
		NewGame();
		Gameplay.AddGems(3);
		// Spending more gems than owned fails and keeps the count; spending exactly all of them
		// succeeds.
		Assert.False(Gameplay.SpendGems(4));
		Assert.Equal(3, Gameplay.GetPlayerGemCount());
		Assert.True(Gameplay.SpendGems(3));
		Assert.Equal(0, Gameplay.GetPlayerGemCount());

		Assert.True(Gameplay.PerformGemSpendingCheck());                  // no account linked
		PlayerPrefs.SetInt("GAMESERVICES_HasGameServiceLogin", 1);        // linked on this device, the server not reached
		Assert.False(Gameplay.PerformGemSpendingCheck());
		// With the server not reached, the reset-progress action shows a cloud error.
		Go("tap Castle OnEnterLocation");
		Game.Do("tap Screen_Quests GoToResetProgress");
		Assert.Equal("Cloud error", Label("ConfirmationWindow/HeadingLabel"));
		PlayerOnlineServices.Login();                                    // signed in again
		Assert.True(Gameplay.PerformGemSpendingCheck());
	}

	static string NewGame()
	{
		string folder = Game.Start();
		Game.Play();
		Game.Do("tap TutorialWindow OnClose");
		return folder;
	}

	// A command that changes the screen: its second, then the fade to the next screen
	static void Go(string command)
	{
		Game.Do(command);
		SceneBuilder.Run(1f);
	}

	static string Label(string path)
	{
		// Program.Find takes a scene path and throws when nothing matches it.
		return Program.Find(path).GetComponent<UILabel>().text;
	}

	static string ArrowParent()
	{
		// Null when no help arrow exists, so tests can assert that it is gone.
		HelpArrow arrow = ScreenSystem.Instance.m_HelpArrow;
		return arrow != null ? arrow.transform.parent.name : null;
	}

	static void AssertText(string key)
	{
		// Fails with the key in the message when the key is missing or its text is empty.
		Assert.True(Localization.Exists(key) && Localization.Get(key).Length > 0, "no text for " + key);
	}

	// A label showing a key (Some_Key) instead of a text: the key has no text in Localization.csv
	static void AssertNoRawKeys()
	{
		// Only active labels under the screen system and the game world count. The pattern needs
		// letter-and-digit words joined by at least one underscore: Product_Logs matches, Music:
		// Off does not.
		string[] raw = ScreenSystem.Instance.GetComponentsInChildren<UILabel>().Concat(GameWorld.Instance.GetComponentsInChildren<UILabel>())
			.Where(l => l.gameObject.activeInHierarchy && Regex.IsMatch(l.text ?? "", @"^[A-Za-z0-9]+(_[A-Za-z0-9]+)+$")).Select(l => l.text).ToArray();
		Assert.Empty(raw);
	}
}
