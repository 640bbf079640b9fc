/*
 * Drives a fresh game through host commands to check the city market, storage and sale prices.
 * Some tests play through taps and frames; the rules tests call Gameplay and Database directly
 * after a new game. BuyLumberyardForLogs must run before ProduceLogsAndGoToMarket, because
 * producing needs the Lumberyard bought and set to Logs. Each helper leaves the game on a known
 * screen for the next step. Each test starts its own game in a new temporary folder, so it begins
 * from a new save.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MarketTests
{
	// A new game with the Lumberyard bought and its building making Logs; back on the world map.
	private static void BuyLumberyardForLogs()
	{
		Game.Start();
		Game.Play();
		if (!QuestById("Sell_Logs00").IsActiveQuest())   // the opening quests are 5 of 6: swap the sell quest in
		{
			// Rerolling the first active quest swaps Sell_Logs00 in. The selling test reads that
			// quest's progress and its Done state.
			Database.Instance.RerollQuest(Database.Instance.GetQuests().First(q => q.IsActiveQuest()));
		}
		// Order matters: each TutorialWindow OnClose dismisses the tutorial brought up by the step
		// before it. Logs are picked before OK, so the building is set to make Logs.
		foreach (string command in new[] { "tap TutorialWindow OnClose", "tap Lumberyard OnBuyLocation", "tap BuyLocationWindow OnBuy",
			"tap Lumberyard OnEnterLocation", "tap TutorialWindow OnClose", "tap BuildingButton_0 OnBuildingDetails",
			"tap BuildingProductButton_Logs ProductButtonClicked", "tap BuildingInfoWindow OnOK", "tap TutorialWindow OnClose", "tap BottomMenu OnBack" })
		{
			// Game.Do runs the frames the command asks for, so the screen or window it opens is in
			// place before the next tap.
			Game.Do(command);
		}
	}

	// From the world map: taps out that many Logs in the Lumberyard, lingers (tips are checked every 5 s), then walks to the market.
	private static void ProduceLogsAndGoToMarket(int logs)
	{
		Game.Do("tap Lumberyard OnEnterLocation");
		// Each press makes one Log here, so ten presses give the 10 in storage that the market
		// test expects.
		for (int i = 0; i < logs; i++)
		{
			Game.Do("press ActionButton");
			Game.Do("wait 5");
		}
		Game.Do("wait 5");
		Game.Do("tap BottomMenu OnBack");
		Game.Do("tap City OnEnterLocation");
	}

	// A new game on the world map, the tutorial closed (rules tests).
	private static void NewGame()
	{
		Game.Start();
		Game.Play();
		Game.Do("tap TutorialWindow OnClose");
	}

	// A tap whose effect is checked before any frame runs (tweens that finish within the tap's second).
	private static void TapNow(string command)
	{
		// The frame time returned by Program.Execute is dropped, so assertions see the state right
		// after the tap, before any tween finishes. The split keeps empty entries, so the command
		// needs single spaces.
		Program.Execute(command.Split(' '));
	}

	private static string Label(string name) { return Game.Find<UILabel>(name).text; }

	private static MarketProductButton Button(Database.Products product) { return Game.Find<MarketProductButton>("MarketProductButton_" + product); }

	/// <summary>
	/// First throws when no quest has that id.
	/// </summary>
	private static Quest QuestById(string id) { return Database.Instance.GetQuests().First(q => q.m_ID == id); }

	[Fact]
	public void TheMarketListsEachProductInStorageWithCountAndPrice()
	{
		BuyLumberyardForLogs();
		ProduceLogsAndGoToMarket(10);

		Assert.Equal(ScreenSystem.ScreenId.Market, ScreenSystem.GetCurrentScreenID());
		// Only Logs are in storage, so the market builds exactly one button.
		Assert.Equal(1, MarketScreen.Instance.m_AllProductButtons.size);
		MarketProductButton logs = Button(Database.Products.Logs);
		Assert.Equal("10", logs.m_CountLabel.text);
		Assert.Equal(Gameplay.FormatMoneyString(Database.Instance.GetProductSalePrice(Database.Products.Logs), false), logs.m_PriceLabel.text);
		// The price label is the formatted sale price; at 10 per Log it reads plainly "10".
		Assert.Equal("10", logs.m_PriceLabel.text);
		// Ten Logs use 10 of the starting capacity of 100.
		Assert.Equal("10 / 100", Label("StorageUsageLabel"));
		// TipsManagement.OnMarketEntered: the first-sale tutorial, its arrow on the button's slider
		Assert.Equal("Sell your goods", Game.Find<TutorialWindow>("TutorialWindow").m_HeadingLabel.text);
		// The help arrow is reparented under the slider it points at.
		Assert.Equal(logs.m_ArrowTargetSlider, Program.Find("HelpArrow").transform.parent);
	}

	[Fact]
	public void SellingThePickedAmountAllOfAProductAndEverything()
	{
		BuyLumberyardForLogs();
		ProduceLogsAndGoToMarket(10);
		Game.Do("tap TutorialWindow OnClose");
		// Money is read after the tutorial closes, so only the sales below change it.
		ulong money = Gameplay.Instance.GetMoney();

		// A slider at 0.3 of 10 Logs sells 3: storage goes from 10 to 7 and money rises by 3 × 10
		// = 30.
		Button(Database.Products.Logs).m_SaleSlider.value = 0.3f;
		Game.Do("tap MarketProductButton_Logs OnSell");
		Assert.Equal(7f, Gameplay.Instance.GetProductCountInStorage(Database.Products.Logs));
		Assert.Equal(money + 30, Gameplay.Instance.GetMoney());
		Assert.Equal("7", Button(Database.Products.Logs).m_CountLabel.text);
		Assert.Equal(Gameplay.FormatMoneyString(money + 30), Label("MoneyLabel"));
		Assert.Equal("3 / 10", QuestById("Sell_Logs00").GetProgressString());
		Assert.Null(GameObject.Find("HelpArrow"));   // TipsManagement.SoldProduct took the first-sale arrow away

		// Sell all takes the remaining 7 for 70 more, 100 in total. With 10 sold, Sell_Logs00 is
		// done.
		Game.Do("tap MarketProductButton_Logs OnSellAll");
		Assert.Equal(0f, Gameplay.Instance.GetProductCountInStorage(Database.Products.Logs));
		Assert.Equal(money + 100, Gameplay.Instance.GetMoney());
		Assert.Equal(10, Gameplay.Instance.GetProductSold(Database.Products.Logs));
		Assert.Equal(Quest.QuestState.Done, QuestById("Sell_Logs00").GetQuestState());

		Game.Do("tap Screen_Market OnBack");
		// Two new Logs are sold by the screen's SellAllProducts, which empties storage: 20 more
		// for 120 in total, and 12 sold overall.
		ProduceLogsAndGoToMarket(2);
		Game.Do("tap Screen_Market SellAllProducts");
		Assert.Equal(0f, Gameplay.Instance.GetStorageUsage());
		Assert.Equal(money + 120, Gameplay.Instance.GetMoney());
		Assert.Equal(12, Gameplay.Instance.GetProductSold(Database.Products.Logs));
		Assert.Equal("0 / 100", Label("StorageLabel"));
	}

	[Fact]
	public void BuyingStorageAndNotEnoughMoney()
	{
		NewGame();
		Game.Do("tap City OnEnterLocation");
		Game.Do("tap Screen_Market BuyExtraStorage");
		// In a new game the extension window offers +100 capacity for 500.
		Assert.Equal("500", Label("UpdradeCost"));
		Assert.Equal("+100", Label("Extenstion"));

		// Buying with the starting 1000 gold raises capacity from 100 to 200, leaves 500 and
		// prices the next extension at 1,000.
		Game.Do("tap ExtendStorageWindow OnBuy");
		Assert.Equal(200, Gameplay.Instance.GetStorage());
		Assert.Equal(500UL, Gameplay.Instance.GetMoney());
		Assert.Equal("1,000", Label("UpdradeCost"));
		// The wait gives the window frames to refresh CurrentStorage before it is read.
		Game.Do("wait 2");
		Assert.Equal("200", Label("CurrentStorage"));

		// Console output is captured to catch the [Say] line. The old writer is restored in
		// finally so a failing tap leaves nothing captured, which relies on tests not running in
		// parallel.
		TextWriter console = Console.Out;
		StringWriter said = new StringWriter();
		Console.SetOut(said);
		try
		{
			// With 500 gold against a price of 1,000, the buy fails. TapNow runs no frames, so the
			// no-money tween is still enabled when checked.
			TapNow("tap ExtendStorageWindow OnBuy");
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.True(Game.Find<ExtendStorageWindow>("ExtendStorageWindow").m_NoMoneyTween.enabled);
		Assert.Contains("[Say] Not enough gold.", said.ToString());
		Assert.Equal(200, Gameplay.Instance.GetStorage());
		Assert.Equal(500UL, Gameplay.Instance.GetMoney());

		Game.Do("tap ExtendStorageWindow OnCancel");
		// The small storage buy also fails at 500 gold and enables its own no-money tween.
		TapNow("tap Screen_Market BuyStorage_Small");
		Assert.True(MarketScreen.Instance.m_Buy50NoMoneyTween.enabled);
		SceneBuilder.Run(1f);
		Assert.Equal(200, Gameplay.Instance.GetStorage());
		Assert.Equal(500UL, Gameplay.Instance.GetMoney());
		Assert.Equal("0 / 200", Label("StorageUsageLabel"));
	}

	[Fact]
	public void AFullStorageStopsProductionAndWarns()
	{
		BuyLumberyardForLogs();
		Game.Do("tap Lumberyard OnEnterLocation");
		Game.Do("tap BuildingButton_0 OnBuildingDetails");
		// Automating the building makes it produce without presses, so waiting alone fills
		// storage.
		Game.Do("tap BuildingInfoWindow OnAutomate");
		Game.Do("tap BuildingInfoWindow OnOK");
		Game.Do("wait 520");

		Building building = Gameplay.Instance.GetLocation(Database.LocationTypes.Lumberyard).GetBuilding(0);
		Assert.True(Gameplay.Instance.IsStorageFull());
		Assert.Equal(Building.EProductionError.StorageFull, building.GetProductionError());
		Assert.Equal("Storage is full", Label("ProblemLabel"));
		Assert.Equal("100 / 100", Label("StorageLabel"));
		// A full storage turns StorageLabel red.
		Assert.Equal(Gameplay.Instance.m_RedColor, Game.Find<UILabel>("StorageLabel").color);

		// A manual press on a full storage plays the top menu's storage-full tween, checked before
		// any frame runs.
		TapNow("press ActionButton");
		Assert.True(ScreenSystem.Instance.m_TopMenu.m_TweenStorageFull.enabled);
		Game.Do("wait 20");
		// Twenty more seconds add nothing: usage stays at exactly 100.
		Assert.Equal(100f, Gameplay.Instance.GetStorageUsage());
	}

	[Fact]
	public void SalePriceRulesWithBoostsPunchCardAndRounding()
	{
		NewGame();
		Database db = Database.Instance;
		Assert.Equal(10u, db.GetProductSalePrice(Database.Products.Logs));
		Assert.Equal(70u, db.GetProductSalePrice(Database.Products.Ladder));   // already on a step of 5: no step added

		// Punch card level 3: +3 %; 309 rounds up to the next 5, below 50 no rounding step
		Gameplay.Instance.m_DailyPunchCard.Debug_SetStampLevel(3);
		// Metal's 309 is 300 × 1.03.
		Assert.Equal(310u, db.GetProductSalePrice(Database.Products.Metal));
		Assert.Equal(10u, db.GetProductSalePrice(Database.Products.Logs));
		// Level reset to 0 so the reward checks below see no punch-card bonus.
		Gameplay.Instance.m_DailyPunchCard.Debug_SetStampLevel(0);

		// Claimed SalesPrice rewards: +10 % for all, +10 % for the Farm only
		QuestById("Money1").Grandfather(true);
		QuestById("Sell_Grain00").Grandfather(true);
		// The claimed rewards reach prices only after CalculateAllModifiers runs.
		Gameplay.Instance.m_BoostsAndUpgrades.CalculateAllModifiers();
		Assert.Equal(11u, db.GetProductSalePrice(Database.Products.Logs));
		// Grain gets both +10 %: 20 × 1.2 = 24, while Logs get only the shared one: 10 × 1.1 = 11.
		Assert.Equal(24u, db.GetProductSalePrice(Database.Products.Grain));

		// A running SalesPrice quick boost (+50 %) stacks, and the market shows it
		Gameplay.Instance.m_BoostsAndUpgrades.GetBoostSlot(0).ActivateBoost("Boost_SalesPrice");
		// 24 × 1.5 = 36 matches the boost multiplying the price that already includes the rewards.
		Assert.Equal(36u, db.GetProductSalePrice(Database.Products.Grain));
		// Five Grain give the market a Grain button whose label shows the boosted price.
		Gameplay.Instance.AddProduct(Database.Products.Grain, 5);
		Game.Do("tap City OnEnterLocation");
		Assert.Equal("36", Button(Database.Products.Grain).m_PriceLabel.text);
	}

	[Fact]
	public void StorageRulesUsageFullPriceAndStorageSizeReward()
	{
		NewGame();
		Gameplay gameplay = Gameplay.Instance;
		Assert.Equal(500u, gameplay.GetStoragePrice());
		gameplay.AddProduct(Database.Products.Logs, 60);
		gameplay.AddProduct(Database.Products.Grain, 39);
		// Usage sums all products: 60 Logs + 39 Grain = 99, one short of full.
		Assert.Equal(99f, gameplay.GetStorageUsage());
		Assert.False(gameplay.IsStorageFull());
		gameplay.AddProduct(Database.Products.Grain, 1);
		// Reaching exactly 100 of 100 counts as full.
		Assert.True(gameplay.IsStorageFull());
		Assert.Equal("100 / 100", gameplay.GetStorageUsageString());

		// The buy spends 500 of the 1000 gold for 200 capacity, and the next extension costs 1000.
		gameplay.BuyStorage();
		Assert.Equal(200, gameplay.GetStorage());
		Assert.Equal(1000u, gameplay.GetStoragePrice());
		Assert.False(gameplay.IsStorageFull());
		gameplay.BuyStorage();                      // 500 gold left: nothing bought
		Assert.Equal(200, gameplay.GetStorage());
		Assert.Equal(500UL, gameplay.GetMoney());

		// Claimed rewards: StorageSize +50 % per extension, StoragePrices -20 %
		QuestById("Storage0").Grandfather(true);
		QuestById("Storage1").Grandfather(true);
		gameplay.m_BoostsAndUpgrades.CalculateAllModifiers();
		Assert.Equal(1.5f, gameplay.GetStorageModifier());
		Assert.Equal(800u, gameplay.GetStoragePrice());
		// 1000 less 20 % is 800. The 300 invested make 500 + 300 = 800, exactly enough, and the
		// extension adds 100 × 1.5 = 150, for 350.
		gameplay.ReceiveInvestment(300);
		gameplay.BuyStorage();
		Assert.Equal(350, gameplay.GetStorage());
		Assert.Equal(0UL, gameplay.GetMoney());
	}

	[Fact]
	public void SellProductEdgeCases()
	{
		NewGame();
		Gameplay gameplay = Gameplay.Instance;
		gameplay.AddProduct(Database.Products.Logs, 4);

		// Selling zero, or a product with none stored, changes nothing: money stays at the
		// starting 1000.
		gameplay.SellProduct(Database.Products.Logs, 0);
		gameplay.SellProduct(Database.Products.Timber, 3);          // none in storage
		Assert.Equal(1000UL, gameplay.GetMoney());
		Assert.Equal(0, gameplay.GetProductSold(Database.Products.Timber));

		gameplay.SellProduct(Database.Products.Logs, 9);            // more than in storage: sells what is there
		// Only the 4 stored are paid: 4 × 10 = 40.
		Assert.Equal(1040UL, gameplay.GetMoney());
		Assert.Equal(0f, gameplay.GetProductCountInStorage(Database.Products.Logs));
		Assert.Equal(4, gameplay.GetProductSold(Database.Products.Logs));

		// The slider left at 0 still sells one
		gameplay.AddProduct(Database.Products.Logs, 4);
		Game.Do("tap City OnEnterLocation");
		Game.Do("tap MarketProductButton_Logs OnSell");
		Assert.Equal(3f, gameplay.GetProductCountInStorage(Database.Products.Logs));
	}
}
