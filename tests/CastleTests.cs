using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>The castle: quests, quick boosts, ad-free boosts, upgrades and the reset, and the rules under them.</summary>
public class CastleTests
{
	// The quests a new game may pick from: five of them are active, one waits.
	static readonly string[] s_StartQuests = { "Sell_Logs00", "Slots_Lumberyard0", "Automate0", "Boosts0", "Money0", "Storage0" };

	static Gameplay Play => Gameplay.Instance;
	static BoostManagement Boosts => Gameplay.Instance.m_BoostsAndUpgrades;

	static Quest Q(string id) { return Database.Instance.GetQuests().Single(q => q.m_ID == id); }

	static List<Quest> Active() { return Database.Instance.GetQuests().Where(q => q.IsActiveQuest()).ToList(); }

	static bool Shows(string text)
	{
		return ScreenSystem.Instance.GetComponentsInChildren<UILabel>().Any(l => l.gameObject.activeInHierarchy && l.text == text);
	}

	/// <summary>The host's name of the n-th active object of that name whose component passes the test.</summary>
	static string Nth<T>(string name, System.Func<T, bool> test) where T : Component
	{
		// Counts from 1 with no upper bound, so the loop ends only when an object with a matching
		// component is found.
		for (int i = 1; ; i++)
		{
			if (test(Program.Find(name + "#" + i).GetComponent<T>())) return name + "#" + i;
		}
	}

	static string ButtonOf(Quest quest) { return Nth<QuestButton>("QuestButton", b => b.m_DescriptionLabel.text == quest.GetQuestDescription()); }

	/// <summary>A new game on the world map; the quests named are made active by rerolling another one (the player's way).</summary>
	static void NewGame(params string[] wanted)
	{
		Game.Start();
		Game.Play();
		Game.Do("tap TutorialWindow OnClose");
		Game.Do("tap Castle OnEnterLocation");
		// Single throws unless exactly one quest is both inactive and has its requirements met.
		// That quest is the one a reroll brings in.
		Quest waiting = Database.Instance.GetQuests().Single(q => q.GetQuestState() == Quest.QuestState.Inactive && q.AreRequirementsMet());
		// If the waiting quest is one of those wanted, rerolling an active quest that isn't wanted
		// swaps it in. Otherwise every wanted quest is assumed to be active already.
		if (wanted.Contains(waiting.m_ID))
		{
			Game.Do("tap " + ButtonOf(Active().First(q => !wanted.Contains(q.m_ID))) + " OnClick");
			Game.Do("tap QuestWindow OnReroll");
		}
		Game.Do("tap BottomMenu OnBack");
		Game.Do("wait 1");
	}

	/// <summary>Castle: an empty boost slot -> the Boosts screen -> the boost -> its confirmation window.</summary>
	static void ChooseBoost(int slot, string name)
	{
		Game.Do("tap BoostButtons" + slot + " OnClick");
		Game.Do("wait 1");
		Game.Do("tap " + Nth<QuickBoostButton>("QuickBoostButton", b => b.m_NameLabel.text == name) + " OnClick");
	}

	static void WatchBoost(int slot, string name)
	{
		ChooseBoost(slot, name);
		Game.Do("tap BoostConfirmationWindow OnWatchVideo");
		Game.Do("wait 5");   // the ad loads first (4 s), is watched, then the boost starts
	}

	static void Claim(Quest quest)
	{
		Game.Do("tap " + ButtonOf(quest) + " OnClick");
		Game.Do("tap QuestWindow OnClaim");
	}

	static void BuyLumberyardAndBuilding()
	{
		Game.Do("tap Lumberyard OnBuyLocation");
		Game.Do("tap BuyLocationWindow OnBuy");
		Game.Do("tap Lumberyard OnEnterLocation");
		Game.Do("tap AddBuildingButton OnClick");
		Game.Do("tap BottomMenu OnBack");
		Game.Do("wait 2");
	}

	// the quest list, Done, claim with its reward, the refill, reroll
	[Fact]
	public void TheQuestListShowsProgressAndAClaimedRewardAppliesAtOnce()
	{
		Game.Start();
		Game.Play();
		Game.Do("tap TutorialWindow OnClose");
		Game.Do("tap Castle OnEnterLocation");

		List<Quest> active = Active();
		Assert.Equal(5, active.Count);
		QuestButton[] buttons = Game.Find<QuestsScreen>("Screen_Quests").m_AllQuests.ToArray();
		Assert.Equal(active.Select(q => q.GetQuestDescription()), buttons.Select(b => b.m_DescriptionLabel.text));
		Assert.Equal(active.Select(q => q.GetProgressString()), buttons.Select(b => b.m_ProgressLabel.text));

		// reroll: the waiting quest takes the rerolled one's place
		Quest waiting = Database.Instance.GetQuests().Single(q => q.GetQuestState() == Quest.QuestState.Inactive && q.AreRequirementsMet());
		// Boosts0 must stay active, because later in this test it is completed and claimed.
		Quest rerolled = active.First(q => q.m_ID != "Boosts0");
		Game.Do("tap " + ButtonOf(rerolled) + " OnClick");
		Assert.Equal(rerolled.GetRewardDescription(rerolled), Game.Find<QuestInfoWindow>("QuestWindow").m_RewardLabel.text);
		Game.Do("tap QuestWindow OnReroll");
		Assert.Equal(Quest.QuestState.Inactive, rerolled.GetQuestState());
		Assert.Equal(Quest.QuestState.Default, waiting.GetQuestState());
		Assert.True(Shows(waiting.GetQuestDescription()));
		Assert.False(Shows(rerolled.GetQuestDescription()));

		// "Use 1 quick boosts" turns Done; claiming it adds a boost slot at once and a new quest fills the list
		Quest boosts0 = Q("Boosts0");
		// With one boost slot, the second button shows Locked until the slot quest's reward is
		// claimed.
		Assert.Equal("Locked", Game.Find<BoostButton>("BoostButtons1").m_TimeLabel.text);
		WatchBoost(0, "Bag of Gold");
		Assert.Equal(Quest.QuestState.Done, boosts0.GetQuestState());
		Assert.Equal("Completed", Program.Find(ButtonOf(boosts0)).GetComponent<QuestButton>().m_ProgressLabel.text);
		Claim(boosts0);
		Assert.Equal(Quest.QuestState.Grandfathered, boosts0.GetQuestState());
		Assert.Equal(2, Play.GetQuickBoostSlotCount());
		Assert.Equal(2, Boosts.GetComponentsInChildren<QuickBoostSlot>().Length);   // the running slot kept, one added
		Assert.Equal("Empty", Game.Find<BoostButton>("BoostButtons1").m_TimeLabel.text);
		Assert.Equal(5, Active().Count);
		Assert.Equal(5, Game.Find<QuestsScreen>("Screen_Quests").m_AllQuests.size);
		Assert.False(Shows(boosts0.GetQuestDescription()));
	}

	// a boost runs in its slot, shows, boosts, pays, ends, and can be cancelled
	[Fact]
	public void ABoostRunsInItsSlotForItsDurationAndCanBeCancelled()
	{
		Game.Start();
		Game.Play();
		Game.Do("tap Castle OnEnterLocation");
		Game.Do("tap BoostButtons0 OnClick");
		Game.Do("wait 1");
		Assert.Equal(ScreenSystem.ScreenId.Boosts, ScreenSystem.GetCurrentScreenID());
		Assert.Equal(Database.Instance.GetQuickBoosts().Where(b => b.IsUnlocked()).Select(b => Localization.Get(b.m_ID)),
			Game.Find<BoostsScreen>("Screen_Boosts").m_AllBoosts.ToArray().Select(b => b.m_NameLabel.text));
		Assert.True(Shows("Gold paid out over the boost's time"));
		Game.Do("tap Screen_Boosts OnBack");
		Game.Do("wait 1");

		uint price = Database.Instance.GetProductSalePrice(Database.Products.Logs);
		WatchBoost(0, "Good Prices");
		Assert.Equal(ScreenSystem.ScreenId.Quests, ScreenSystem.GetCurrentScreenID());
		Assert.Equal("boost_potion", Game.Find<TopMenu>("TopMenu").m_BoostIndicators[0].spriteName);
		// Only a few seconds of the boost have run, so the countdown still begins with 9:5.
		Assert.StartsWith("9:5", Game.Find<BoostButton>("BoostButtons0").m_TimeLabel.text);
		Assert.True(Database.Instance.GetProductSalePrice(Database.Products.Logs) > price);

		Game.Do("tap BoostButtons0 OnClick");
		Assert.Equal("Good Prices", Game.Find<BoostInfoWindow>("BoostInfoWindow").m_BoostName.text);
		Game.Do("tap BoostInfoWindow OnCancelBoostConfirmed");
		Assert.Null(Boosts.GetBoostSlot(0).GetQuickBoost());
		Assert.Equal("Empty", Game.Find<BoostButton>("BoostButtons0").m_TimeLabel.text);
		Assert.Equal(price, Database.Instance.GetProductSalePrice(Database.Products.Logs));

		// the Bag of Gold pays its gold over the boost's time, then the slot is free again
		ulong money = Play.GetMoney();
		// The payout is the per-minute value times the duration in minutes. For example, 200 over
		// 10 minutes gives 2,000.
		ulong bag = Play.GetBagOfGoldBoostValue() * (ulong)Database.Instance.GetBoostDurationInMin();
		WatchBoost(0, "Bag of Gold");
		Game.Do("wait 300");
		// Halfway through, the payout must lie between a third and two thirds. The range allows
		// for payment in steps rather than exactly half.
		Assert.InRange(Play.GetMoney() - money, bag / 3, bag * 2 / 3);
		Game.Do("wait 300");
		// After the full time the whole sum has arrived, with nothing lost to rounding.
		Assert.Equal(money + bag, Play.GetMoney());
		Assert.Null(Boosts.GetBoostSlot(0).GetQuickBoost());
		Assert.Equal("boost_potion_empty", Game.Find<TopMenu>("TopMenu").m_BoostIndicators[0].spriteName);
	}

	// buying ad-free boosts: declined, restore, then a paying store
	[Fact]
	public void AdFreeBoostsAreDeclinedUnlessTheStorePays()
	{
		Game.Start();
		Game.Play();
		Game.Do("tap Castle OnEnterLocation");
		ChooseBoost(0, "Good Prices");
		Game.Do("tap BoostConfirmationWindow OnPurchaseAdFree");
		Assert.True(Shows("Error"));
		Assert.True(Shows("PaymentDeclined"));
		Assert.False(Gameplay.GetAFB());
		Game.Do("tap BoostConfirmationWindow OnRestorePurchases");
		Assert.True(Shows("Manual restoring of purchases only needed on iOS."));

		// The paying store is switched on inside try/finally, so a failed assert cannot leave it
		// on for later tests.
		StandardPurchasingModule.MakeStorePayForTests(true);
		try
		{
			Game.Do("tap BoostConfirmationWindow OnPurchaseAdFree");
			Game.Do("wait 1");
			Assert.True(Gameplay.GetAFB());
			// Ad-free boosts raise the slot count to four.
			Assert.Equal(4, Play.GetQuickBoostSlotCount());
			// The boost chosen before the purchase starts at once in slot 0.
			Assert.Equal("Boost_SalesPrice", Boosts.GetBoostSlot(0).GetQuickBoost().m_ID);
			Assert.Equal("Empty", Game.Find<BoostButton>("BoostButtons3").m_TimeLabel.text);

			ChooseBoost(3, "Bag of Gold");   // no video now
			Game.Do("wait 1");
			Assert.Equal("Boost_BagOfGold", Boosts.GetBoostSlot(3).GetQuickBoost().m_ID);
		}
		finally
		{
			StandardPurchasingModule.MakeStorePayForTests(false);
			IAPSystem.Temp_Adfree_Helper_JalnenixDontUse = false;   // the next game starts without the purchase
		}
	}

	// the upgrades of the claimed quests, per owned location and in general
	[Fact]
	public void UpgradesListTheClaimedRewardsPerOwnedLocationAndInGeneral()
	{
		// Both quests must be active, since both are claimed below.
		NewGame("Slots_Lumberyard0", "Boosts0");
		BuyLumberyardAndBuilding();
		Game.Do("tap Castle OnEnterLocation");
		Claim(Q("Slots_Lumberyard0"));
		// Boosts0 needs one quick boost used before it can be claimed.
		WatchBoost(0, "Bag of Gold");
		Claim(Q("Boosts0"));
		Game.Do("tap Screen_Quests GoToViewUpgrades");
		Game.Do("wait 1");

		UpgradeButton[] upgrades = Game.Find<UpgradesScreen>("Screen_Upgrades").m_AllUpgrades.ToArray();
		Assert.Equal(new[] { "General Upgrades", "Lumberyard" }, upgrades.Select(u => u.m_TitleLabel.text));
		// The colour markup is part of the label text, so the expected strings include it.
		Assert.Contains("Boost slots: [00FF00]2[-]", Entries(upgrades[0]));
		Assert.Contains("Sale prices: 100%", Entries(upgrades[0]));
		Assert.Contains("Building price: [00FF00]90%[-]", Entries(upgrades[1]));
		Assert.Contains("Logs: 1", Entries(upgrades[1]));
	}

	static List<string> Entries(UpgradeButton button)
	{
		// Name and values are joined with no separator, which gives entries like "Logs: 1".
		return button.m_EntryTable.GetComponentsInChildren<UpgradeEntry>().Select(e => e.m_EntryName.text + e.m_EntryValues.text).ToList();
	}

	// reset progress from the castle
	[Fact]
	public void ResetStartsOverAndKeepsClaimedQuestsGemsAndAdFree()
	{
		NewGame("Slots_Lumberyard0");
		// Gems and ad-free are set before the reset so that the test can check they survive it.
		Gameplay.AddGems(7);
		Gameplay.OnAdFreeBoostsPurchased();
		BuyLumberyardAndBuilding();
		Game.Do("tap Castle OnEnterLocation");
		Claim(Q("Slots_Lumberyard0"));
		// Logs in storage give the reset something to clear.
		Play.AddProduct(Database.Products.Logs, 5);

		Game.Do("tap Screen_Quests GoToResetProgress");
		Game.Do("tap ResetGameWindow OnReset");
		Game.Do("wait 1");

		Assert.Equal(ScreenSystem.ScreenId.MapView, ScreenSystem.GetCurrentScreenID());
		Assert.Equal(1000UL, Play.GetMoney());
		Assert.Equal(100, Play.GetStorage());
		Assert.Equal(0f, Play.GetProductCountInStorage(Database.Products.Logs));
		Assert.False(Play.OwnsLocation(Database.LocationTypes.Lumberyard));
		Assert.Null(Play.GetLocation(Database.LocationTypes.Lumberyard));
		Assert.False(Game.Find<LocationButton>("Lumberyard").m_LocationName.gameObject.activeSelf);
		Assert.True(Shows("1,000"));
		Assert.Equal(Quest.QuestState.Grandfathered, Q("Slots_Lumberyard0").GetQuestState());
		// The building discount from the claimed quest outlives the reset, matching the 90% shown
		// in the upgrades.
		Assert.Equal(0.9f, Boosts.GetPercentageModifier(BoostBase.RewardType.BuildingCosts, Database.LocationTypes.Lumberyard), 3);
		Assert.Equal(7, Gameplay.GetPlayerGemCount());
		Assert.True(Gameplay.GetAFB());
		// Four slots, because ad-free survives the reset.
		Assert.Equal(4, Play.GetQuickBoostSlotCount());
		Assert.Equal(1, Play.GetTotalResetCount());
	}

	// Rules: modifiers of claimed quests and running boosts, per location and product
	[Fact]
	public void ClaimedQuestsAndRunningBoostsModifyPerLocationAndProduct()
	{
		Game.Start();
		Game.Play();
		uint logsPrice = Database.Instance.GetProductSalePrice(Database.Products.Logs);
		foreach (string id in new[] { "Sell_Logs00", "Sell_Logs01", "Automate0", "Money1", "Sell_Grain00", "Boosts0", "Boosts2", "RefreshAll_Lumberyard" })
		{
			// Passing true grandfathers a quest even when it isn't Done.
			Q(id).Grandfather(true);
		}
		// The modifiers below are read after this recalculation, so it must come after the
		// grandfathering.
		Boosts.CalculateAllModifiers();

		Assert.Equal(0.8f, Boosts.GetPercentageModifier(BoostBase.RewardType.ProductionSpeed, Database.LocationTypes.Lumberyard), 3);
		Assert.Equal(1f, Boosts.GetPercentageModifier(BoostBase.RewardType.ProductionSpeed, Database.LocationTypes.Farm));
		Assert.Equal(1.1f, Boosts.GetPercentageModifier(BoostBase.RewardType.SalesPrice, Database.LocationTypes.Farm), 3);
		Assert.Equal(1.1f, Boosts.GetPercentageModifier(BoostBase.RewardType.SalesPrice, Database.LocationTypes.None), 3);
		Assert.True(Database.Instance.GetProductSalePrice(Database.Products.Logs) > logsPrice);
		Assert.Equal(2, Database.Instance.GetProductionCount(Database.Products.Logs));
		Assert.Equal(900.5f, Database.Instance.GetAutomationDurationInSecs());
		Assert.Equal(3, Play.GetQuickBoostSlotCount());
		Assert.True(Play.HasRefreshAllUnlockedForLocation(Database.LocationTypes.Lumberyard));
		Assert.False(Play.HasRefreshAllUnlockedForLocation(Database.LocationTypes.Farm));

		// running boosts multiply/add on top, only for their location or product; the Bag of Gold changes no value
		float logsTime = Database.Instance.GetProductionTime(Database.Products.Logs);
		Boosts.GetBoostSlot(0).ActivateBoost("Boost_LumberyardSpeed");
		Boosts.GetBoostSlot(1).ActivateBoost("Boost_LogsOutput");
		Boosts.GetBoostSlot(2).ActivateBoost("Boost_BagOfGold");
		// Boosts multiply on top of quest modifiers: 0.8 × 0.5 = 0.4.
		Assert.Equal(0.4f, Boosts.GetPercentageModifier(BoostBase.RewardType.ProductionSpeed, Database.LocationTypes.Lumberyard), 3);
		Assert.Equal(1f, Boosts.GetPercentageModifier(BoostBase.RewardType.ProductionSpeed, Database.LocationTypes.Farm));
		// The reference time already includes the quest modifier, so the boost alone halves it.
		Assert.Equal(logsTime / 2f, Database.Instance.GetProductionTime(Database.Products.Logs), 3);
		// Output adds: 2 from the quests plus 1 from the boost makes 3.
		Assert.Equal(3, Database.Instance.GetProductionCount(Database.Products.Logs));
		Assert.Equal(1, Database.Instance.GetProductionCount(Database.Products.Timber));
		Assert.Equal(200u, Play.GetBagOfGoldBoostValue());

		// claiming a quest recalculates the quest modifiers and keeps the running boosts
		Quest money0 = Q("Money0");
		money0.ActivateQuest();
		// This is well over Money0's target of 2,000, so the quest turns Done.
		Play.DEBUG_AddMoney(5000);
		Database.Instance.UpdateQuestProgess();
		Play.ClaimQuest(money0);
		// Claiming Money0 raises the Bag of Gold value from 200 to 300.
		Assert.Equal(300u, Play.GetBagOfGoldBoostValue());
		Assert.Equal("Boost_LumberyardSpeed", Boosts.GetBoostSlot(0).GetQuickBoost().m_ID);
		Assert.Equal(3, Database.Instance.GetProductionCount(Database.Products.Logs));
	}

	// Rules: quest progress per task type, Done, Grandfathered, Inactive
	[Fact]
	public void QuestProgressCountsPerTaskTypeAndStaysDone()
	{
		Game.Start();
		Game.Play();
		// Clearing the list means only the quests activated below count.
		foreach (Quest q in Active()) q.DeactivateQuest();

		// MinSold counts only what is sold after the quest came
		Quest sell = Q("Sell_Logs00");
		Play.AddProduct(Database.Products.Logs, 30);
		// These 5 are sold before the quest is active, so they must not count.
		Play.SellProduct(Database.Products.Logs, 5);
		sell.ActivateQuest();
		Database.Instance.UpdateQuestProgess();
		Assert.Equal("0 / 10", sell.GetProgressString());
		Play.SellProduct(Database.Products.Logs, 4);
		Database.Instance.UpdateQuestProgess();
		Assert.Equal("4 / 10", sell.GetProgressString());
		// Adding 6 to the 4 already counted reaches the target of 10.
		Play.SellProduct(Database.Products.Logs, 6);
		Database.Instance.UpdateQuestProgess();
		Assert.Equal(Quest.QuestState.Done, sell.GetQuestState());
		Assert.Equal("Completed", sell.GetProgressString());
		Assert.Contains("Sell_Logs00", SaveGame.saveGame.questData.finishedQuests);

		// MinStationCount and MinMoneyInBank take the current value; Done stays Done when it drops
		Quest slots = Q("Slots_Lumberyard0");
		Quest money = Q("Money0");
		slots.ActivateQuest();
		money.ActivateQuest();
		Play.BuyLocation(Database.LocationTypes.Lumberyard, true);
		Database.Instance.UpdateQuestProgess();
		Assert.Equal("1 / 2", slots.GetProgressString());
		// Money is cast to int for the formatter, so this check assumes the value fits in an int.
		Assert.Equal(Gameplay.FormatNumberString((int)Play.GetMoney()) + " / 2,000", money.GetProgressString());
		Play.BuyBuilding(Database.LocationTypes.Lumberyard);
		Play.DEBUG_AddMoney(2000);
		Database.Instance.UpdateQuestProgess();
		Assert.Equal(Quest.QuestState.Done, slots.GetQuestState());
		Assert.Equal(Quest.QuestState.Done, money.GetQuestState());
		// This takes the money back below 2,000.
		Play.DEBUG_AddMoney(-3000);
		Database.Instance.UpdateQuestProgess();
		Assert.Equal(Quest.QuestState.Done, money.GetQuestState());

		// MinStorage: buying storage completes it
		Quest storage = Q("Storage0");
		storage.ActivateQuest();
		Play.DEBUG_AddMoney(5000);
		Play.BuyStorage();
		Database.Instance.UpdateQuestProgess();
		Assert.Equal(Quest.QuestState.Done, storage.GetQuestState());

		// Grandfather only takes a Done quest (or a forced one); a grandfathered or inactive one no longer counts
		Quest automate = Q("Automate0");
		automate.ActivateQuest();
		// Automate0 isn't Done and isn't forced, so it stays Default.
		automate.Grandfather();
		Assert.Equal(Quest.QuestState.Default, automate.GetQuestState());
		sell.Grandfather();
		Assert.Equal(Quest.QuestState.Grandfathered, sell.GetQuestState());
		Assert.Equal("Active", sell.GetProgressString());
		Play.SellProduct(Database.Products.Logs, 5);
		Database.Instance.UpdateQuestProgess();
		Assert.Equal(Quest.QuestState.Grandfathered, sell.GetQuestState());
		Quest chests = Q("Chests0");
		Assert.Equal("0%", chests.GetProgressString());
		Assert.Equal(0f, chests.GetProgressValue());
		Assert.False(chests.IsActiveQuest());
	}

	// Rules: which quests FillQuestList and RerollQuest pick
	[Fact]
	public void TheQuestListIsFilledAndRerolledFromQuestsWhoseRequirementsAreMet()
	{
		Game.Start();
		Game.Play();
		List<Quest> active = Active();
		Assert.Equal(5, active.Count);
		Assert.Empty(active.Select(q => q.m_ID).Except(s_StartQuests));


		// Of the six start quests, exactly one is left inactive.
		Quest waiting = Database.Instance.GetQuests().Single(q => q.GetQuestState() == Quest.QuestState.Inactive && s_StartQuests.Contains(q.m_ID));
		// With only one candidate, the reroll must return that quest.
		Assert.Same(waiting, Database.Instance.RerollQuest(active[0]));
		Assert.Equal(Quest.QuestState.Inactive, active[0].GetQuestState());

		// ad-free boosts take the boost slot quests out and the list refills without them
		Gameplay.OnAdFreeBoostsPurchased();
		Database.Instance.FillQuestList();
		Assert.Equal(Quest.QuestState.Grandfathered, Q("Boosts0").GetQuestState());
		Assert.Equal(Quest.QuestState.Grandfathered, Q("Boosts2").GetQuestState());
		Assert.Equal(5, Active().Count);
		Assert.DoesNotContain(Active(), q => q.m_RewardType == BoostBase.RewardType.QuickBoostSlots);

		// with every quest whose requirements are met active, reroll finds nothing and the quest stays
		foreach (Quest q in Database.Instance.GetQuests().Where(q => q.GetQuestState() == Quest.QuestState.Inactive && q.AreRequirementsMet()).ToList())
		{
			q.ActivateQuest();
		}
		// Sell_Logs00 is left out because it is grandfathered next, and the quest being rerolled
		// must differ from it.
		Quest kept = Active().First(q => q.m_ID != "Sell_Logs00");
		Assert.Null(Database.Instance.RerollQuest(kept));
		Assert.Equal(Quest.QuestState.Default, kept.GetQuestState());

		// a claimed quest unlocks the quests that require it; others stay out until their requirement is met
		Q("Sell_Logs00").Grandfather(true);
		// Once Sell_Logs00 is claimed, Sell_Logs01 is the only new candidate.
		Assert.Same(Q("Sell_Logs01"), Database.Instance.RerollQuest(kept));
		Assert.False(Q("Chests0").IsActiveQuest());
		Assert.False(Q("Storage1").IsActiveQuest());
	}

	// Rules: what ResetGame keeps and clears
	[Fact]
	public void ResetGrandfathersDoneQuestsAndKeepsRunningBoosts()
	{
		Game.Start();
		Game.Play();
		Play.BuyLocation(Database.LocationTypes.Lumberyard, true);
		Quest money = Q("Money0");
		Quest slots = Q("Slots_Lumberyard0");
		money.ActivateQuest();
		slots.ActivateQuest();
		Play.DEBUG_AddMoney(5000);
		// The recipe is bought with the added money. A failed purchase would make the later
		// OwnsRecipe check meaningless.
		Assert.True(Play.BuyRecipe(Database.Products.Metal));
		Database.Instance.UpdateQuestProgess();
		Boosts.GetBoostSlot(0).ActivateBoost("Boost_BagOfGold");

		Play.ResetGame();

		Assert.Equal(Quest.QuestState.Grandfathered, money.GetQuestState());
		Assert.Equal(300u, Play.GetBagOfGoldBoostValue());
		// Without a building this quest never turned Done, so the reset leaves it Default rather
		// than grandfathered.
		Assert.Equal(Quest.QuestState.Default, slots.GetQuestState());
		Assert.Equal("Boost_BagOfGold", Boosts.GetBoostSlot(0).GetQuickBoost().m_ID);
		Assert.False(Play.OwnsRecipe(Database.Products.Metal));
		Assert.Equal(1000UL, Play.GetMoney());
		// One reset has happened, so the saved counter reads 1.
		Assert.Equal(1, SaveGame.saveGame.playerData_LowFrequency.m_GameResetCounter);
	}
}
