/*
 * Tests drive the game as a player would. Game.Do runs command strings such as "tap Object
 * Method", "press Path" and "wait N", and SceneBuilder.Run advances game time by the given
 * seconds. After each step the tests read UI labels and Gameplay or Database state. Helpers build
 * common starting states: NewGame closes the first tutorial, InLumberyard also buys and enters the
 * Lumberyard, and Choose picks a product in a building's info window. Every test begins with
 * Game.Start, directly or through a helper, before reading the G and Db singletons.
 */
using System;
using System.Globalization;
using UnityEngine;
using Xunit;
using L = Database.LocationTypes;
using P = Database.Products;
using R = BoostBase.RequirementType;

/// <summary>Play: new game, world map, locations, buildings and production, save and continue.</summary>
public class PlayTests
{
	/// <summary>
	/// A property rather than a cached field, so each access reads the current Gameplay.Instance.
	/// </summary>
	static Gameplay G { get { return Gameplay.Instance; } }
	static Database Db { get { return Database.Instance; } }
	/// <summary>
	/// Finds the UILabel at a "Parent/Child" path through Game.Find and returns its current text.
	/// </summary>
	static string Label(string path) { return Game.Find<UILabel>(path).text; }
	/// <summary>
	/// Throws ArgumentException when no object of that name is active, as the treasure chest test
	/// checks at its end.
	/// </summary>
	static GameObject Active(string name) { return Program.Find(name); }

	// A tap without the second of game time that Game.Do lets pass (to see a feedback tween while it plays).
	static void TapNow(string target, string method) { Program.Tap(Program.Find(target), method, null); }

	static void NewGame()
	{
		Game.Start();
		Game.Play();
		Game.Do("tap TutorialWindow OnClose");
	}

	// A new game with the Lumberyard bought and entered (its first tutorial closed).
	static void InLumberyard()
	{
		NewGame();
		Game.Do("tap Lumberyard OnBuyLocation");
		Game.Do("tap BuyLocationWindow OnBuy");
		Game.Do("tap Lumberyard OnEnterLocation");
		Game.Do("tap TutorialWindow OnClose");
	}

	/// <summary>
	/// Opens the details of the building at that index, then taps the product button whose name
	/// ends in the product string. windowTap, such as OnAutomate or OnAutomateForGems, is tapped on
	/// the info window before OK closes it.
	/// </summary>
	static void Choose(int building, string product, string windowTap = null)
	{
		Game.Do("tap BuildingButton_" + building + " OnBuildingDetails");
		Game.Do("tap BuildingProductButton_" + product + " ProductButtonClicked");
		if (windowTap != null) Game.Do("tap BuildingInfoWindow " + windowTap);
		Game.Do("tap BuildingInfoWindow OnOK");
	}

	static Building Lumberyard(int index) { return G.GetLocation(L.Lumberyard).GetBuilding(index); }
	/// <summary>
	/// Cast to int so assertions can compare against plain int literals.
	/// </summary>
	static int Count(Database.Products product) { return (int)G.GetProductCountInStorage(product); }

	/// <summary>
	/// Marks the quest with this m_ID as done and then recalculates all modifiers, so its price or
	/// production boost shows in the next assertion.
	/// </summary>
	static void Unlock(string questId)
	{
		Db.GetQuests().Find(q => q.m_ID == questId).Grandfather(true);
		G.m_BoostsAndUpgrades.CalculateAllModifiers();
	}

	[Fact]
	public void PlayStartsANewGameOnTheWorldMap()
	{
		Game.Start();
		Game.Play();
		Assert.Equal(ScreenSystem.ScreenId.MapView, ScreenSystem.GetCurrentScreenID());
		// Money labels group thousands with a comma, so 1000 reads "1,000".
		Assert.Equal("1,000", Label("TopMenu/MoneyLabel"));
		Assert.Equal("0 / 100", Label("TopMenu/StorageLabel"));
		Assert.Equal(1000ul, G.GetMoney());
		Assert.Equal(100, G.GetStorage());
		Assert.True(G.OwnsLocation(L.City) && G.OwnsLocation(L.Castle));
		Assert.False(G.OwnsLocation(L.Lumberyard));
		Assert.Equal("City", Label("City/LocationName"));
		Assert.Equal(5, Db.GetActiveQuestCount());
		Assert.Equal("Welcome to your kingdom!", Label("TutorialWindow/HeadingLabel"));
	}

	[Fact]
	public void BuyLocationsForGoldAndGems_NotAffordableBuysNothing()
	{
		NewGame();
		Game.Do("tap Lumberyard OnBuyLocation");
		Assert.Equal("250", Label("BuyLocationWindow/LocationGoldCost"));
		Game.Do("tap BuyLocationWindow OnBuy");
		// One second lets the purchase finish; afterwards the buy window is gone and its field is
		// null.
		SceneBuilder.Run(1f);
		Assert.True(G.OwnsLocation(L.Lumberyard));
		Assert.Equal("750", Label("TopMenu/MoneyLabel"));
		Assert.Equal("Lumberyard", Label("Lumberyard/LocationName"));
		Assert.True(ScreenSystem.Instance.m_BuyLocationWindow == null);

		// Five gems buy the Farm exactly: afterwards the gem count is 0 and the 750 gold is
		// untouched.
		Gameplay.AddGems(5);
		Game.Do("tap Farm OnBuyLocation");
		Game.Do("tap BuyLocationWindow OnBuyForGems");
		SceneBuilder.Run(1f);
		Assert.True(G.OwnsLocation(L.Farm));
		Assert.Equal(0, Gameplay.GetPlayerGemCount());
		Assert.Equal("0", Label("TopMenu/GemCountLabel"));
		Assert.Equal(750ul, G.GetMoney());

		// With 750 gold and 0 gems the Quarry is affordable neither way. TapNow checks each
		// feedback tween before any game time passes.
		Game.Do("tap Quarry OnBuyLocation");
		BuyLocationWindow window = ScreenSystem.Instance.m_BuyLocationWindow;
		TapNow("BuyLocationWindow", "OnBuy");
		Assert.True(window.m_NotEnoughMoneyTween.enabled);
		TapNow("BuyLocationWindow", "OnBuyForGems");
		Assert.True(window.m_NotEnoughGemsTween.enabled);
		SceneBuilder.Run(2f);
		Assert.False(G.OwnsLocation(L.Quarry));
		Assert.Equal(750ul, G.GetMoney());
		// After 2 s the same window is still open, and nothing was bought.
		Assert.True(ScreenSystem.Instance.m_BuyLocationWindow == window);
	}

	[Fact]
	public void TheLumberyardProducesLogsIntoStorage()
	{
		InLumberyard();
		Assert.Equal(ScreenSystem.ScreenId.Location, ScreenSystem.GetCurrentScreenID());
		Assert.Equal("1", Label("Screen_Location/BuildingCountLabel"));
		Assert.Equal("No product selected", Label("BuildingButton_0/ProblemLabel"));

		Choose(0, "Logs");
		Assert.Equal(P.Logs, Lumberyard(0).GetProduct());
		// Pressing starts a manual production; storage stays "0 / 100" until the product's
		// production time has passed.
		Game.Do("press BuildingButton_0/ActionButton");
		Assert.Equal("0 / 100", Label("TopMenu/StorageLabel"));
		SceneBuilder.Run(Db.GetProductionTime(P.Logs));
		Assert.Equal("1 / 100", Label("TopMenu/StorageLabel"));
		Assert.Equal(1, Count(P.Logs));
		// A ProductPopup appears under the overlay camera when the product arrives and is gone 2 s
		// later.
		Assert.NotEmpty(ScreenSystem.Instance.m_OverlayCamera.GetComponentsInChildren<ProductPopup>());
		SceneBuilder.Run(2f);
		Assert.Empty(ScreenSystem.Instance.m_OverlayCamera.GetComponentsInChildren<ProductPopup>());

		// A tap while it produces speeds it up with a softer sound; the next production's tap is at full volume again
		UIPlaySound tap = Game.Find<BuildingButton>("BuildingButton_0").m_TapSound;
		Game.Do("press BuildingButton_0/ActionButton");
		Game.Do("press BuildingButton_0/ActionButton");
		Assert.Equal(0.5f, tap.volume);
		Game.Do("wait 5");
		Game.Do("press BuildingButton_0/ActionButton");
		Assert.Equal(1f, tap.volume);
	}

	[Fact]
	public void ACraftedProductNeedsItsRecipeAndConsumesItsIngredients()
	{
		NewGame();
		// 25 gems pay for both the Quarry and the Furnace, leaving the 1000 gold for recipes.
		Gameplay.AddGems(25);
		foreach (string location in new[] { "Quarry", "Furnace" })
		{
			Game.Do("tap " + location + " OnBuyLocation");
			Game.Do("tap BuyLocationWindow OnBuyForGems");
			SceneBuilder.Run(1f);
		}
		Game.Do("tap Furnace OnEnterLocation");
		Game.Do("tap BuildingButton_0 OnBuildingDetails");
		Game.Do("tap BuildingProductButton_Pot ProductButtonClicked");
		// The Pot recipe costs 2,000, more than the 1000 gold, so buying it only plays the
		// no-money tween.
		Assert.Equal("2,000", Label("BuildingInfoWindow/RecipePriceLabel"));
		TapNow("BuildingInfoWindow", "OnBuyRecipe");
		Assert.True(Game.Find<BuildingInfoWindow>("BuildingInfoWindow").m_NoMoneyTween.enabled);
		Assert.False(G.OwnsRecipe(P.Pot));

		Game.Do("tap BuildingProductButton_Metal ProductButtonClicked");
		uint price = Db.GetProductRecipePrice(P.Metal);
		Game.Do("tap BuildingInfoWindow OnBuyRecipe");
		Assert.Equal(1000ul - price, G.GetMoney());
		Assert.True(G.OwnsRecipe(P.Metal));
		Game.Do("tap BuildingInfoWindow OnOK");
		Game.Do("press BuildingButton_0/ActionButton");
		// The Metal recipe is owned, but storage is empty, so the press shows a problem and even
		// 40 s produce nothing.
		Assert.Equal("Not enough ingredients", Label("BuildingButton_0/ProblemLabel"));
		SceneBuilder.Run(40f);
		Assert.Equal(0, Count(P.Metal));

		G.AddProduct(P.IronOre, 3);   // what the Quarry made
		G.AddProduct(P.Coal, 1);
		// Starting Metal takes 2 IronOre and 1 Coal: 3 IronOre leave 1, and 1 Coal leaves 0.
		Game.Do("press BuildingButton_0/ActionButton");
		Assert.Equal(1, Count(P.IronOre));
		Assert.Equal(0, Count(P.Coal));
		SceneBuilder.Run(30f);
		Assert.Equal(1, Count(P.Metal));
	}

	[Fact]
	public void AutomatedBuildingsProduceUntilTheirTimeRunsOut_RefreshAll()
	{
		InLumberyard();
		uint price = Db.GetAutomationPrice(L.Lumberyard);
		Choose(0, "Timber", "OnAutomate");
		// 750 is what remains after the 250-gold Lumberyard; automating takes its price from that.
		Assert.Equal(750ul - price, G.GetMoney());
		Assert.Equal("1", Label("Screen_Location/AutomationCountLabel"));
		SceneBuilder.Run(100f);
		// 9 or 10 Timber in 100 s, about one every 10 s while automated.
		Assert.InRange(Count(P.Timber), 9, 10);
		SceneBuilder.Run(600f);
		Assert.Equal(61, Count(P.Timber));   // the last one started before the time ran out
		Assert.Equal(Building.EProductionError.AutomationTimedOut, Lumberyard(0).GetProductionError());
		// Once automation has timed out, 30 more seconds add nothing and the timer label reads
		// "0:00".
		SceneBuilder.Run(30f);
		Assert.Equal(61, Count(P.Timber));
		Assert.Equal("0:00", Label("BuildingButton_0/AutomationTimerLabel"));

		// Refresh All is locked, so the tap opens an info window naming the quest that unlocks it.
		Game.Do("tap Screen_Location RefreshAllButton");
		Assert.Equal("Unlock Refresh All for this location with the quest: Have 3 buildings in the Lumberyard", Label("RefreshAllInfoWindow/TextLabel"));
		Game.Do("tap RefreshAllInfoWindow OnClose");
		Assert.True(ScreenSystem.Instance.m_RefreshAllInfoWindow == null);
		Unlock("RefreshAll_Lumberyard");
		// Once the quest is done, the same tap refreshes directly without a window and the wake
		// time is back above 590 s.
		Game.Do("tap Screen_Location RefreshAllButton");
		Assert.True(ScreenSystem.Instance.m_RefreshAllInfoWindow == null);
		Assert.True(Lumberyard(0).GetRemainingWakeTime() > 590f);
		SceneBuilder.Run(20f);
		Assert.InRange(Count(P.Timber), 62, 63);

		Game.Do("tap AddBuildingButton OnClick");
		Gameplay.AddGems(1);
		// One gem automates the new building, leaving 0 gems.
		Choose(1, "Logs", "OnAutomateForGems");
		Assert.Equal(0, Gameplay.GetPlayerGemCount());
		Assert.False(Lumberyard(1).IsManual());
		Assert.Equal("2", Label("Screen_Location/AutomationCountLabel"));
	}

	[Fact]
	public void AddBuildingButtonBuysABuilding_NotEnoughMoneyFeedback()
	{
		InLumberyard();
		int price = Db.GetBuildingPrice(L.Lumberyard);
		// The first extra building costs 100 and the next 250, so two purchases leave 750 - 100 -
		// 250 = 400.
		Assert.Equal("100", Label("AddBuildingButton/PriceLabel"));
		Game.Do("tap AddBuildingButton OnClick");
		Assert.Equal(750ul - (ulong)price, G.GetMoney());
		Assert.Equal("2", Label("Screen_Location/BuildingCountLabel"));
		Assert.Equal("No product selected", Label("BuildingButton_1/ProblemLabel"));
		Assert.Equal("250", Label("AddBuildingButton/PriceLabel"));
		Game.Do("tap AddBuildingButton OnClick");

		Assert.Equal(400ul, G.GetMoney());
		// The third purchase cannot be paid from 400; the no-money tween plays and the slot count
		// stays at 3.
		TapNow("AddBuildingButton", "OnClick");
		Assert.True(Game.Find<AddBuildingButton>("AddBuildingButton").m_NoMoneyTween.enabled);
		SceneBuilder.Run(1f);
		Assert.Equal(3, G.GetSlotCountForLocation(L.Lumberyard));
		Assert.Equal(400ul, G.GetMoney());
	}

	[Fact]
	public void TheGameIsSavedAndContinuesAfterARestart_TimeAwayCaughtUp()
	{
		InLumberyard();
		Choose(0, "Timber", "OnAutomate");
		Game.Do("tap AddBuildingButton OnClick");
		Choose(1, "Logs");
		Game.Do("press BuildingButton_1/ActionButton");
		SceneBuilder.Run(5f);
		// Two OnBack taps, each followed by a second of game time, go from the location to the map
		// and then to the main menu.
		Game.Do("tap BottomMenu OnBack");
		SceneBuilder.Run(1f);
		Game.Do("tap BottomMenu OnBack");
		SceneBuilder.Run(1f);
		Assert.Equal(ScreenSystem.ScreenId.Main, ScreenSystem.GetCurrentScreenID());
		int timber = Count(P.Timber);
		ulong money = G.GetMoney();

		// 95 seconds away from the game
		SaveGame.PlayerData_LowFrequency saved = SaveGame.saveGame.playerData_LowFrequency;
		// Moves the last save 95 s into the past in round-trip "o" format with the invariant
		// culture, then writes it back, to simulate time away.
		saved.m_TimeOfLastSave = DateTime.Now.AddSeconds(-95).ToString("o", CultureInfo.InvariantCulture);
		saved.Save();
		string folder = Application.persistentDataPath;

		// Restarts the game from the saved data in the persistent data folder.
		Game.Start(folder);
		Assert.Equal(ScreenSystem.ScreenId.Main, ScreenSystem.GetCurrentScreenID());
		TapNow("Screen_MainMenu", "OnPlay");
		// On Play, the 95 s away are caught up behind a catch-up screen that closes within 3 s and
		// leaves the map open.
		Assert.True(G.IsCatchingUp());
		Assert.True(ScreenSystem.Instance.m_TimeCatchupScreen.activeSelf);
		SceneBuilder.Run(3f);
		Assert.False(ScreenSystem.Instance.m_TimeCatchupScreen.activeSelf);
		Assert.Equal(ScreenSystem.ScreenId.MapView, ScreenSystem.GetCurrentScreenID());
		Assert.Equal(money, G.GetMoney());
		// The manual Logs production started before the restart has finished, and money is
		// unchanged.
		Assert.Equal(1, Count(P.Logs));
		// 9 or 10 more Timber, matching about one per 10 s over the 95 s.
		Assert.InRange(Count(P.Timber), timber + 9, timber + 10);
		Assert.True(G.OwnsLocation(L.Lumberyard));
		Assert.Equal(P.Timber, Lumberyard(0).GetProduct());
		Assert.False(Lumberyard(0).IsManual());
		Assert.Equal(P.Logs, Lumberyard(1).GetProduct());
		Assert.True(Lumberyard(1).IsManual());
		Assert.Equal("Lumberyard", Label("Lumberyard/LocationName"));
	}

	[Fact]
	public void TheTreasureChestAppearsAndPaysGold()
	{
		NewGame();
		GameObject chest = GameWorld.Instance.m_TreasureChestButton;
		Assert.False(chest.activeSelf);
		// The chest button stays hidden at first and is shown after 300 s of play.
		SceneBuilder.Run(300f);
		Assert.True(chest.activeSelf);
		ulong money = G.GetMoney();
		Game.Do("tap GameWorld OnTreasureChestClicked");
		// Opening the chest pays 250 gold; a second tap while it is hidden pays nothing.
		Assert.Equal(money + 250, G.GetMoney());
		Assert.Equal(1, G.GetTreasureChestFoundCount());
		Assert.False(chest.activeSelf);
		Assert.NotNull(Active("GameWorld/TreasureChestFX"));
		Game.Do("tap GameWorld OnTreasureChestClicked");
		Assert.Equal(money + 250, G.GetMoney());
		// The chest effect object exists until a location is entered; after that, Active throws.
		Game.Do("tap City OnEnterLocation");
		Assert.Throws<ArgumentException>(() => Active("GameWorld/TreasureChestFX"));
	}

	[Fact]
	public void Rules_PricesRoundAndFollowThePriceTablesAndModifiers()
	{
		NewGame();
		// Worked examples: 49 stays 49, 523 becomes 500, 7777 becomes 7500, 12345 becomes 12000
		// and 123456 becomes 120000. Passing false turns 523 into 550 instead.
		Assert.Equal(49, Database.RoundPrice(49));
		Assert.Equal(500, Database.RoundPrice(523));
		Assert.Equal(550, Database.RoundPrice(523, false));
		Assert.Equal(7500, Database.RoundPrice(7777));
		Assert.Equal(12000, Database.RoundPrice(12345));
		Assert.Equal(120000, Database.RoundPrice(123456));
		Assert.Equal(250, Db.GetLocationPrice(L.Lumberyard));
		Assert.Equal(1000000, Db.GetLocationPrice(L.Jeweler));
		Assert.Equal(0, Db.GetBuildingPrice(L.Farm));     // not owned: the default building is free

		G.BuyLocation(L.Lumberyard, true);
		Location lumberyard = G.GetLocation(L.Lumberyard);
		Assert.Equal(100, Db.GetBuildingPrice(L.Lumberyard));
		// Five more slots raise the next building to 3000, and a sixth raises it to 4000; the
		// quest's -10 % then gives 3600.
		for (int i = 0; i < 5; i++) lumberyard.AddSlot();
		Assert.Equal(3000, Db.GetBuildingPrice(L.Lumberyard));   // past the table (.., 100, 200) by its last step
		lumberyard.AddSlot();
		Assert.Equal(4000, Db.GetBuildingPrice(L.Lumberyard));
		Unlock("Slots_Lumberyard0");                            // building costs -10 %
		Assert.Equal(3600, Db.GetBuildingPrice(L.Lumberyard));

		// 200 with no machines; after five MakeMachine calls it is 6000, and -20 % gives 4800.
		Assert.Equal(200u, Db.GetAutomationPrice(L.Lumberyard));
		for (int i = 0; i < 5; i++) lumberyard.GetBuilding(i).MakeMachine();
		Assert.Equal(6000u, Db.GetAutomationPrice(L.Lumberyard));
		Unlock("Automate1");                                    // automation costs -20 %
		Assert.Equal(4800u, Db.GetAutomationPrice(L.Lumberyard));

		// 500, less 10 after the quest, gives 450.
		Assert.Equal(500u, Db.GetProductRecipePrice(P.Metal));
		Unlock("Sell_Metal00");                                 // recipes -10
		Assert.Equal(450u, Db.GetProductRecipePrice(P.Metal));
	}

	[Fact]
	public void Rules_BuildingProductionTimerOutputAndFullStorage()
	{
		NewGame();
		G.BuyLocation(L.Lumberyard, true);
		Building building = Lumberyard(0);
		// Without a selected product the manual press is refused and returns false.
		Assert.False(building.OnManual_ButtonPressed());       // no product
		building.SelectProduct(P.Logs);
		Assert.True(building.OnManual_ButtonPressed());
		// One Logs production finishes between 4.5 s and 5.5 s after the press.
		SceneBuilder.Run(4.5f);
		Assert.Equal(0, Count(P.Logs));
		SceneBuilder.Run(1f);
		Assert.Equal(1, Count(P.Logs));
		SceneBuilder.Run(10f);
		Assert.Equal(1, Count(P.Logs));                         // by hand: one tap, one production

		Unlock("Sell_Logs01");                                  // +1 Logs a production
		// With the +1 boost one press yields 2 Logs, so 1 becomes 3.
		building.OnManual_ButtonPressed();
		SceneBuilder.Run(6f);
		Assert.Equal(3, Count(P.Logs));

		// 3 Logs plus 97 Timber fill the 100-slot storage.
		G.AddProduct(P.Timber, 97);
		Assert.True(G.IsStorageFull());
		// Automated for gold; it makes nothing while storage is full and reports StorageFull.
		Assert.True(G.AutomateBuilding(L.Lumberyard, building, false));
		SceneBuilder.Run(20f);
		Assert.Equal(3, Count(P.Logs));
		Assert.Equal(Building.EProductionError.StorageFull, building.GetProductionError());
		// Selling 10 Timber frees space, and within 3 s one boosted production adds 2 Logs, so 3
		// becomes 5.
		G.SellProduct(P.Timber, 10);
		SceneBuilder.Run(3f);
		Assert.Equal(5, Count(P.Logs));
	}

	[Fact]
	public void Rules_RequirementChecks()
	{
		NewGame();
		// Builds one requirement from the given type, location, product, quest and value, then
		// asks Gameplay whether it is met.
		bool Met(R type, int value, L location = L.None, P product = P.None, string quest = "")
		{
			return G.AreRequirementsMet(new BoostBase.SRequirement(type, location, product, quest, value));
		}

		Assert.True(Met(R.None, 5));
		// A new game has exactly 1000 gold and 100 storage, so each is met at that value but not
		// one above.
		Assert.True(Met(R.MinMoneyInBank, 1000));
		Assert.False(Met(R.MinMoneyInBank, 1001));
		Assert.True(Met(R.MinStorage, 100));
		Assert.False(Met(R.MinStorage, 101));
		Assert.False(Met(R.MinStationCount, 1, L.Lumberyard));
		Assert.False(Met(R.MinSold, 1, product: P.Logs));
		Assert.False(Met(R.MinQuickBoostsUsed, 1));
		Assert.False(Met(R.MinTreasureChestsFound, 1));
		Assert.False(Met(R.MinAutomationCount, 1));

		// One action of each kind: owning a location, selling, a quick boost, opening a chest and
		// automating.
		G.BuyLocation(L.Lumberyard, true);
		G.AddProduct(P.Logs, 1);
		G.SellProduct(P.Logs, 1);
		G.QuickBoostActivated(null);
		// With the chest timer at 0 the chest opens at once, as the MinTreasureChestsFound check
		// below shows.
		SaveGame.saveGame.playerData_HighFrequency.m_ChestTimer = 0f;
		G.OpenTreasureChest();
		G.AutomateBuilding(L.Lumberyard, Lumberyard(0), false);
		Assert.True(Met(R.MinStationCount, 1, L.Lumberyard));
		Assert.False(Met(R.MinStationCount, 2, L.Lumberyard));
		Assert.True(Met(R.MinSold, 1, product: P.Logs));
		Assert.False(Met(R.MinSold, 1, product: P.Timber));
		Assert.True(Met(R.MinQuickBoostsUsed, 1));
		Assert.True(Met(R.MinTreasureChestsFound, 1));
		Assert.True(Met(R.MinAutomationCount, 1));

		// A named quest must be completed; after that the type check still applies, so MinSold 2
		// fails with only one Log sold.
		Assert.False(Met(R.None, 0, quest: "Sell_Logs00"));
		Unlock("Sell_Logs00");
		Assert.True(Met(R.None, 0, quest: "Sell_Logs00"));
		Assert.False(Met(R.MinSold, 2, product: P.Logs, quest: "Sell_Logs00"));
	}
}
