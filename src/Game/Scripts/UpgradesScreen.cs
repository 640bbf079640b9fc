/*
 * Builds the upgrades screen: one UpgradeButton per qualifying location, each listing rows of
 * current values, with improved values highlighted. Start and OnEnable only flag a rebuild. Update
 * performs it through UpdateUpgrades once a UI root exists. UpdateUpgrades clears the table and
 * gathers each location's rows into SUpgrade records. It then creates a button from a prefab for
 * each location that qualifies and repositions the table, then repositions again and resets the
 * scroll view after a fixed-update wait. OnBack sets Quests as the next screen and starts the
 * fade-out, and GoToNextScreen performs the switch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UpgradesScreen : GameScreen
{
	public TweenAlpha m_FadeInTween;
	public TweenAlpha m_FadeOutTween;
	/// <summary>
	/// Target for GoToNextScreen; it stays None until OnBack sets Quests.
	/// </summary>
	ScreenSystem.ScreenId m_NextScreen = ScreenSystem.ScreenId.None;
	public UITable m_UpgradeTable;
	public UIScrollView m_UpgradesScrollView;
	/// <summary>
	/// Set by Start and OnEnable, so the list is rebuilt on the next Update that finds a UI root,
	/// each time the screen is shown again.
	/// </summary>
	bool m_NeedsUpdate = false;

	/// <summary>
	/// Buttons made by the last UpdateUpgrades; this list is cleared together with the table's
	/// children at the start of each rebuild.
	/// </summary>
	public BetterList<UpgradeButton> m_AllUpgrades = new BetterList<UpgradeButton>();

	public override void Start ()
	{
		base.Start();
		m_NeedsUpdate = true;
		TipsManagement.Instance.UpgradesScreenEntered();
        ScreenSystem.ShowBackground(true);
	}

	void OnEnable ()
	{
		m_NeedsUpdate = true;
		ScreenSystem.ShowBackground(true);
	}
	
	public void Update()
	{
		if (m_NeedsUpdate)
		{
			// The flag stays set while no UI root exists, so the rebuild is retried on later
			// frames.
			if (ScreenSystem.GetUIRoot() == null)
			{ return; }

			ScreenSystem.ShowTopAndBottomMenu(true);

			UpdateUpgrades();
			m_NeedsUpdate = false;
			BottomMenu.SetScreenName(Localization.Get("Your_Upgrades"));
		}
	}

	/// <summary>
	/// One row of a location's button: icon sprite, label and value text. Name and text start empty
	/// because the rows build them by appending.
	/// </summary>
	class SUpgrade
	{
		public string m_SpriteName;
		public string m_Name = string.Empty;
		public string m_Text = string.Empty;
	}

	/// <summary>
	/// Switches to m_NextScreen, which is Quests after OnBack and None otherwise.
	/// </summary>
	public void GoToNextScreen()
	{
		ScreenSystem.SwitchToScreen(m_NextScreen);
	}

	public override void OnBack ()
	{
		// Windows close first, then the fade-out plays from its beginning. The screen switch
		// itself happens in GoToNextScreen.
		ScreenSystem.CloseOpenWindows();
		m_NextScreen = ScreenSystem.ScreenId.Quests;
		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

	public void UpdateUpgrades()
	{
		// Starts from an empty table and list, so repeated rebuilds don't stack up buttons.
		NGUITools.DestroyChildren(m_UpgradeTable.transform);
		m_AllUpgrades.Clear();

		// Locations are walked by casting the indices 0 to count minus 1 to the enum. This relies
		// on LocationTypes values being contiguous from zero.
		int iCountOfDevelopments = System.Enum.GetValues(typeof(Database.LocationTypes)).Length;

		for (int i = 0; i < iCountOfDevelopments; ++i)
		{
			Database.LocationTypes eLoc = (Database.LocationTypes)i;
			// These four locations get no upgrade button.
			if (eLoc == Database.LocationTypes.Castle
			|| eLoc == Database.LocationTypes.City
			|| eLoc == Database.LocationTypes.Princess
			|| eLoc == Database.LocationTypes.Homestead)
			{ continue; }

			// A button is shown if the location is owned or if any row below marks an improvement.
			// General (None) modifiers folded into a location's displayed values don't set this
			// flag by themselves.
			bool bHasUpgrade = Gameplay.Instance.OwnsLocation(eLoc);
			// None stands for the general section, which is titled with the General_Upgrades text.
			string theName = eLoc != Database.LocationTypes.None ? Database.GetLocationName(eLoc) : Localization.Get("General_Upgrades");
			// NGUI colour markup that highlights improved values. It is left out when UAP
			// accessibility is enabled, so the entry text carries no tags.
			string markupStart = "[00FF00]";
			string markupEnd = "[-]";
			if (UAP_AccessibilityManager.IsEnabled())
			{
				markupStart = string.Empty;
				markupEnd = string.Empty;
			}

			// The list of upgrade infos to put into the element.
			List<SUpgrade> listUpgrades = new List<SUpgrade>();

			// The None pass lists ten game-wide rows. Every other location lists speed, sale and
			// building rows, an automation row if it is localized, then rows for each of its
			// products.
			if (eLoc == Database.LocationTypes.None)
			{
				// Storage Spaces
				{
					SUpgrade upgrWarehouse = new SUpgrade();
					listUpgrades.Add(upgrWarehouse);

					upgrWarehouse.m_Name = Localization.Get("StorageSpace") + ": ";
					upgrWarehouse.m_SpriteName = Database.Instance.m_StorageIconName;
					// For example, a storage modifier of 1.25 shows the storage amount followed by
					// (+25%).
					float storageMod = Gameplay.Instance.GetStorageModifier();
					if (storageMod > 1.0f)
					{
						bHasUpgrade = true;
						upgrWarehouse.m_Text += markupStart;
						upgrWarehouse.m_Text += Gameplay.Instance.GetStorage().ToString("0") + " ("
							+ "+" + Mathf.RoundToInt((storageMod - 1.0f) * 100.0f).ToString("0")
							+ "%)";
						upgrWarehouse.m_Text += markupEnd;
					}
					else
					{
						upgrWarehouse.m_Text += Gameplay.Instance.GetStorage().ToString("0");
					}
				}

				// Treasure Chest Values
				{
					SUpgrade upgrChest = new SUpgrade();
					listUpgrades.Add(upgrChest);

					upgrChest.m_Name = Localization.Get("TreasureChests") + ": ";
					upgrChest.m_SpriteName = Database.Instance.m_PriceIconName;
					// For example, a chest modifier of 1.125 shows +12.5%.
					float chestMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.TreasureChestValue, Database.LocationTypes.None, false);
					if (chestMod > 1.0f)
					{
						bHasUpgrade = true;
						upgrChest.m_Text += markupStart;
						upgrChest.m_Text += "+" + ((chestMod - 1.0f) * 100.0f).ToString("0.0") + "%";
						upgrChest.m_Text += markupEnd;
					}
					else
					{
						upgrChest.m_Text += "+0.00%";
					}
				}

				// Automation Duration
				{
					SUpgrade upgrAuto = new SUpgrade();
					listUpgrades.Add(upgrAuto);

					upgrAuto.m_Name = Localization.Get("AutomationDuration") + ": ";
					upgrAuto.m_SpriteName = Database.Instance.m_AutomationIconName;
					int autoMod = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(
						BoostBase.RewardType.AutomationDuration, Database.Products.None);
					if (autoMod > 0)
					{
						// Minutes are derived from seconds. For example, 900 seconds gives 15 min,
						// and against the 10-minute base (15 / 10 - 1) * 100 shows (+50%).
						float autoTime = Database.Instance.GetAutomationDurationInSecs() / 60.0f;
						bHasUpgrade = true;
						upgrAuto.m_Text += markupStart;
						upgrAuto.m_Text += autoTime.ToString("0") + " min" + " (+" + Mathf.RoundToInt((autoTime / 10.0f - 1.0f) * 100.0f).ToString("0") + "%)";
						upgrAuto.m_Text += markupEnd;
					}
					else
					{
						upgrAuto.m_Text += "10 min";
					}
				}

				// Boost Slots Count
				{
					SUpgrade upgrSlots = new SUpgrade();
					listUpgrades.Add(upgrSlots);

					upgrSlots.m_Name = Localization.Get("Boost_Slots_Count") + ": ";
					upgrSlots.m_SpriteName = Database.Instance.m_QuickBoostIconName;
					// Only more than one slot counts as an improvement.
					int slotCount = Gameplay.Instance.GetQuickBoostSlotCount();
					if (slotCount > 1)
					{
						bHasUpgrade = true;
						upgrSlots.m_Text += markupStart;
						upgrSlots.m_Text += slotCount.ToString("0");
						upgrSlots.m_Text += markupEnd;
					}
					else
					{
						upgrSlots.m_Text += "1";
					}
				}

				// QuickBoost Duration
				{
					SUpgrade upgrQb = new SUpgrade();
					listUpgrades.Add(upgrQb);

					upgrQb.m_Name = Localization.Get("QuickBoostDuration") + ": ";
					upgrQb.m_SpriteName = Database.Instance.m_TimeSpeedIconName;
					// Boost duration is measured against a 10-minute base. For example, 12 minutes
					// gives a modifier of 2 and shows 12 min (+20%).
					int baseBoostTime = 10;
					int totalBoostTime = Database.Instance.GetBoostDurationInMin();
					int modifier = totalBoostTime - baseBoostTime;
					if (modifier > 0)
					{
						bHasUpgrade = true;
						upgrQb.m_Text += markupStart;
						upgrQb.m_Text += (modifier + baseBoostTime).ToString("0") + " min"
							+ " (+" + Mathf.RoundToInt((float) modifier / (float) baseBoostTime * 100.0f).ToString("0") + "%)";
						upgrQb.m_Text += markupEnd;
					}
					else
					{
						upgrQb.m_Text += baseBoostTime.ToString("0") + " min";
					}
				}

				// Bag of Gold Value
				{
					SUpgrade upgrGold = new SUpgrade();
					listUpgrades.Add(upgrGold);

					upgrGold.m_Name = Localization.Get("BagOfGold_Value") + ": ";
					upgrGold.m_SpriteName = Database.Instance.m_PriceIconName;
					uint bagOfGoldValue = Gameplay.Instance.GetBagOfGoldBoostValue();
					// The value is compared with Gameplay.sBagOfGoldValue. For example, with a
					// base of 1000, a value of 1500 shows 1500 formatted plus (+50%).
					if (bagOfGoldValue > Gameplay.sBagOfGoldValue)
					{
						bHasUpgrade = true;
						upgrGold.m_Text += markupStart;
						float percentage = 100.0f * (((float) bagOfGoldValue) - Gameplay.sBagOfGoldValue) / Gameplay.sBagOfGoldValue;
						int percentageRounded = Mathf.RoundToInt(percentage);
						upgrGold.m_Text += Gameplay.FormatMoneyString(bagOfGoldValue, false)
							+ " (+" + percentageRounded.ToString("0") + "%)";
						upgrGold.m_Text += markupEnd;
					}
					else
					{
						upgrGold.m_Text += Gameplay.FormatMoneyString(bagOfGoldValue, false);
					}
				}

				// Sale Prices
				{
					SUpgrade upgrStoreProducts = new SUpgrade();
					listUpgrades.Add(upgrStoreProducts);

					upgrStoreProducts.m_Name = Localization.Get("Sale_Prices") + ": ";
					upgrStoreProducts.m_SpriteName = Database.Instance.m_PriceIconName;
					float storeMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.SalesPrice, Database.LocationTypes.None, false);
					// The general sale modifier is multiplied by the daily punch card modifier.
					// For example, 1.2 times 1.05 shows 126%.
					storeMod *= Gameplay.Instance.m_DailyPunchCard.GetPunchCardRewardModifier();
					if (storeMod > 1.0f)
					{
						bHasUpgrade = true;
						upgrStoreProducts.m_Text += markupStart;
						upgrStoreProducts.m_Text += (storeMod * 100.0f).ToString("0") + "%";
						upgrStoreProducts.m_Text += markupEnd;
					}
					else
					{
						upgrStoreProducts.m_Text += "100%";
					}
				}

				// Storage Prices
				{
					SUpgrade upgrStorageProducts = new SUpgrade();
					listUpgrades.Add(upgrStorageProducts);

					upgrStorageProducts.m_Name = Localization.Get("Storage_Prices") + ": ";
					upgrStorageProducts.m_SpriteName = Database.Instance.m_StorageIconName;
					float storeMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.StoragePrices, Database.LocationTypes.None, false);
					// For cost rows, a modifier below 1 is the improvement and is shown directly,
					// so 0.85 shows 85%.
					if (storeMod < 1.0f)
					{
						bHasUpgrade = true;
						upgrStorageProducts.m_Text += markupStart;
						upgrStorageProducts.m_Text += (storeMod * 100.0f).ToString("0") + "%";
						upgrStorageProducts.m_Text += markupEnd;
					}
					else
					{
						upgrStorageProducts.m_Text += "100%";
					}
				}

				// Build Prices
				{
					SUpgrade upgrConstProducts = new SUpgrade();
					listUpgrades.Add(upgrConstProducts);

					upgrConstProducts.m_Name = Localization.Get("Building_Price") + ": ";
					upgrConstProducts.m_SpriteName = Database.Instance.m_BuildingIconName;
					float constMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.BuildingCosts, Database.LocationTypes.None, false);
					if (constMod < 1.0f)
					{
						bHasUpgrade = true;
						upgrConstProducts.m_Text += markupStart;
						upgrConstProducts.m_Text += (constMod * 100.0f).ToString("0") + "%";
						upgrConstProducts.m_Text += markupEnd;
					}
					else
					{
						upgrConstProducts.m_Text += "100%";
					}
				}

				// UnLock Prices
				{
					SUpgrade unlockConstProducts = new SUpgrade();
					listUpgrades.Add(unlockConstProducts);

					unlockConstProducts.m_Name = Localization.Get("UnlockPrices") + ": ";
					unlockConstProducts.m_SpriteName = Database.Instance.m_PriceIconName;
					int unlockProdMod = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(
						BoostBase.RewardType.RecipeCost, Database.Products.None);
					// The flat RecipeCost modifier for Products.None is shown as a reduction, so
					// 10 shows -10%.
					if (unlockProdMod > 0)
					{
						bHasUpgrade = true;
						unlockConstProducts.m_Text += markupStart;
						unlockConstProducts.m_Text += "-" + unlockProdMod.ToString("0") + "%";
						unlockConstProducts.m_Text += markupEnd;
					}
					else
					{
						unlockConstProducts.m_Text += "100%";
					}
				}
			}
			else
			{
				// Station Speed
				{
					SUpgrade upgrSpeed = new SUpgrade();
					listUpgrades.Add(upgrSpeed);

					upgrSpeed.m_Name = Localization.Get("ProductionSpeed") + ": ";
					upgrSpeed.m_SpriteName = Database.Instance.m_TimeSpeedIconName;
					// Speed modifiers below 1 are improvements, and the row shows the inverse, so
					// 0.8 shows 125%.
					float speedMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.ProductionSpeed, eLoc, false);
					if (speedMod < 1.0f)
					{
						bHasUpgrade = true;
						upgrSpeed.m_Text += markupStart;
						upgrSpeed.m_Text += Mathf.RoundToInt((1.0f / speedMod) * 100.0f).ToString("0") + "%";
						upgrSpeed.m_Text += markupEnd;
					}
					else
					{
						upgrSpeed.m_Text += "100%";
					}
				}

				// Store Products
				{
					SUpgrade upgrStoreProducts = new SUpgrade();
					listUpgrades.Add(upgrStoreProducts);

					upgrStoreProducts.m_Name = Localization.Get("Sale_Prices") + ": ";
					upgrStoreProducts.m_SpriteName = Database.Instance.m_PriceIconName;
					float storeMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.SalesPrice, eLoc, false);
					float departmentMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.SalesPrice, Database.LocationTypes.None, false);
					float dailyPunchCardMod = Gameplay.Instance.m_DailyPunchCard.GetPunchCardRewardModifier();
					// Only the location's own modifier marks an improvement. The value shown
					// combines it with the general sale and punch card modifiers, so 1.1 * 1.2 *
					// 1.0 = 1.32 shows 132%.
					if  (storeMod > 1.0f)
					{
						bHasUpgrade = true;
					}
					
					storeMod *= departmentMod * dailyPunchCardMod;
					if (storeMod > 1.0f)
					{
						upgrStoreProducts.m_Text += markupStart;
						upgrStoreProducts.m_Text += (storeMod * 100.0f).ToString("0") + "%";
						upgrStoreProducts.m_Text += markupEnd;
					}
					else
					{
						upgrStoreProducts.m_Text += "100%";
					}
				}

				// Buildings
				{
					SUpgrade upgrConstProducts = new SUpgrade();
					listUpgrades.Add(upgrConstProducts);

					upgrConstProducts.m_Name = Localization.Get("Building_Price") + ": ";
					upgrConstProducts.m_SpriteName = Database.Instance.m_BuildingIconName;
					float constMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.BuildingCosts, eLoc, false);
					float departmentMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.BuildingCosts, Database.LocationTypes.None, false);
					// The location modifier times the general one is shown, so 0.9 * 0.8 = 0.72
					// shows 72%. Only the location's own value below 1 marks an improvement.
					if  (constMod < 1.0f)
					{
						bHasUpgrade = true;
					}
					
					constMod *= departmentMod;
					if (constMod < 1.0f)
					{
						upgrConstProducts.m_Text += markupStart;
						upgrConstProducts.m_Text += (constMod * 100.0f).ToString("0") + "%";
						upgrConstProducts.m_Text += markupEnd;
					}
					else
					{
						upgrConstProducts.m_Text += "100%";
					}
				}

				// Automations
				if (Localization.Exists("Automations_Name"))
				{
					// The automation row is only added when the Automations_Name key exists in the
					// localization.
					SUpgrade upgrAutoProducts = new SUpgrade();
					listUpgrades.Add(upgrAutoProducts);

					upgrAutoProducts.m_Name = Localization.Get("Automations_Name") + ": ";
					upgrAutoProducts.m_SpriteName = Database.Instance.m_AutomationIconName;
					float automMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.AutomationCosts, eLoc, false);
					float departmentMod = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(
						BoostBase.RewardType.AutomationCosts, Database.LocationTypes.None, false);
					if  (automMod < 1.0f)
					{
						bHasUpgrade = true;
					}
					
					automMod *= departmentMod;
					if (automMod < 1.0f)
					{
						upgrAutoProducts.m_Text += markupStart;
						upgrAutoProducts.m_Text += (automMod * 100.0f).ToString("0") + "%";
						upgrAutoProducts.m_Text += markupEnd;
					}
					else
					{
						upgrAutoProducts.m_Text += "100%";
					}
				}

				// Each of the location's products adds a creator-count row and, unless it is a
				// base product, an unlock-price row.
				List<Database.Products> listDepartmentProducts = Database.Instance.GetProductListForDepartment(eLoc);
				foreach (Database.Products eProduct in listDepartmentProducts)
				{
					// Creator Count
					{
						SUpgrade upgrCount = new SUpgrade();
						listUpgrades.Add(upgrCount);

						upgrCount.m_Name = Database.Instance.GetProductName(eProduct) + ": ";
						upgrCount.m_SpriteName = Database.Instance.GetProductSpriteName(eProduct);
						int countMod = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(BoostBase.RewardType.ProductionOutput, eProduct);
						// The flat ProductionOutput modifier is added to a base of 1, so 2 shows
						// 3.
						if (countMod > 0)
						{
							bHasUpgrade = true;
							upgrCount.m_Text += markupStart;
						upgrCount.m_Text += (1 + countMod).ToString("0");
							upgrCount.m_Text += markupEnd;
						}
						else
						{
							upgrCount.m_Text += "1";
						}
					}

					// Base products don't need a recipe.
					uint unlockPrice = Database.Instance.GetProductRecipePrice(eProduct);
					if (!Gameplay.IsBaseProduct(eProduct))
					{
						SUpgrade upgrUnlock = new SUpgrade();
						listUpgrades.Add(upgrUnlock);

						upgrUnlock.m_Name = Localization.Get("UnlockPrice") + ": ";
						upgrUnlock.m_SpriteName = Database.Instance.GetProductSpriteName(eProduct);
						int unlockProdMod = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(
							BoostBase.RewardType.RecipeCost, eProduct);
						int unlockGeneralMod = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(
							BoostBase.RewardType.RecipeCost, Database.Products.None);
						// Only the product's own RecipeCost modifier marks an improvement. The
						// shown reduction adds the general one, so 5 + 10 shows (-15%) after the
						// price.
						if (unlockProdMod > 0)
						{
							bHasUpgrade = true;
						}
						
						unlockProdMod += unlockGeneralMod;
						if (unlockProdMod > 0)
						{
							upgrUnlock.m_Text += markupStart;
							upgrUnlock.m_Text += Gameplay.FormatMoneyString(unlockPrice, false) + " (-" + unlockProdMod.ToString("0") + "%)";
							upgrUnlock.m_Text += markupEnd;
						}
						else
						{
							upgrUnlock.m_Text += Gameplay.FormatMoneyString(unlockPrice, false);
						}
					}
				}
			}

			// Only add this upgrade if it has an upgrade.
			if (bHasUpgrade)
			{
				// Each button is a new instance of the UIElements/UpgradeButton prefab from
				// Resources. It is sized to the scroll view panel's width and anchored left and
				// right to that panel. All rows are added before Init sets the title.
				UpgradeButton upgradeButton = NGUITools.AddChild(m_UpgradeTable.gameObject,
					Resources.Load("UIElements/UpgradeButton") as GameObject).GetComponent<UpgradeButton>();
				upgradeButton.m_Container.width = (int) m_UpgradesScrollView.panel.width;
				upgradeButton.m_Container.leftAnchor.target = m_UpgradesScrollView.panel.transform;
				upgradeButton.m_Container.rightAnchor.target = m_UpgradesScrollView.panel.transform;
				m_AllUpgrades.Add(upgradeButton);
				foreach (SUpgrade upgrInfo in listUpgrades)
				{
					upgradeButton.AddEntry(upgrInfo.m_SpriteName, upgrInfo.m_Name, upgrInfo.m_Text);
				}
				upgradeButton.Init(theName);
			}
		}

		// The table is repositioned now, and again after a fixed-update wait in ResetScrollView.
		m_UpgradeTable.Reposition();
		
		StartCoroutine(ResetScrollView());
	}

	private IEnumerator ResetScrollView()
	{
		// A fixed update after the rebuild, the table is repositioned again, the view is kept
		// within its bounds, and its position is reset.
		yield return new WaitForFixedUpdate();

		m_UpgradeTable.Reposition();

        // Needed for strange top positioning glitch.
        m_UpgradesScrollView.RestrictWithinBounds(true);

		m_UpgradesScrollView.ResetPosition();
	}

	public void ResetGameButtonClicked()
	{
		// Opens the reset-game window.
		ScreenSystem.ShowResetGameWindow(true);
	}
	
}
