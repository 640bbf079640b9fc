/*
 * Runs one game session on top of the data objects in SaveGame.saveGame, with gems kept apart in
 * PlayerPrefs. Start reads the options and builds a Location object for each owned location.
 * ContinueGame then either resets progress for a new game, or measures the time since the last
 * save and has the CatchUp coroutine replay it in short steps over several frames. Only after that
 * does Update drive the same Simulate step live, together with quests, the ad offer and a full
 * save every ten seconds. Purchases go through Pay or SpendGems, which change nothing when the
 * balance is short.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

// The running game: money, storage, products, locations, quests and the play loop.
// The state itself lives in SaveGame.saveGame's data objects.
public class Gameplay : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the static helpers such as ShowAdOfferButton and OnAdFreeBoostsPurchased check
    /// it for null before use.
    /// </summary>
    public static Gameplay Instance = null;
    public static string m_NextBoostID = string.Empty;
    public static bool m_Debug_CloudSave = false;

    /// <summary>
    /// When left unassigned in the Inspector, this and the next two fields are filled in Awake from
    /// components on the same GameObject.
    /// </summary>
    public BoostManagement m_BoostsAndUpgrades = null;
    public DailyPunchCard m_DailyPunchCard = null;
    public AdMobAds m_AdMobAds = null;
    public Color m_RedColor = Color.red;

    /// <summary>
    /// Seconds of live play between automatic SaveGame_Full calls; catch-up time does not count,
    /// because Update returns early then.
    /// </summary>
    private const float sQuickSaveInterval = 10f;
    /// <summary>
    /// Set by OpenTreasureChest; it only counts down inside Simulate, so it also runs down during
    /// offline catch-up.
    /// </summary>
    private const float sChestInterval = 300f;
    /// <summary>
    /// Base chest payout before the modifier; with a TreasureChestValue modifier of 1.2 a chest
    /// gives 300.
    /// </summary>
    private const uint sChestValue = 250;
    /// <summary>
    /// Seconds between the end of one ad offer and the next attempt to show one.
    /// </summary>
    private const float sAdOfferInterval = 180f;
    private const float sAdOfferDuration = 60f;
    /// <summary>
    /// Storage price is this times the current capacity times the price modifier, so every
    /// extension costs more than the last.
    /// </summary>
    private const int sStoragePricePerUnit = 5;
    public const uint sBagOfGoldValue = 200;
    private const float sCatchUpStep = 0.9973f;    // not a whole second: Building only delivers when its timer goes below 0
    /// <summary>
    /// A four-hour absence (14400 s) takes 14439 steps, so catch-up finishes in 25 frames.
    /// </summary>
    private const int sCatchUpStepsPerFrame = 600;
    /// <summary>
    /// Longer absences are replayed only up to four hours.
    /// </summary>
    private const float sMaxCatchUpSeconds = 4 * 3600f;
    /// <summary>
    /// Gems live in PlayerPrefs under this key rather than in the save objects, so ResetProgress
    /// leaves them alone.
    /// </summary>
    private const string sGemsKey = "Wallet_Gems";
    private const string sPlayTimeKey = "Gameplay_TotalPlayTime";
    /// <summary>
    /// Indexed by the EProducts value; OnIAPResult adds this many gems for every successful
    /// purchase, so a product with a 0 entry grants no gems.
    /// </summary>
    private static readonly int[] sGemPackageSizes = { 0, 25, 60, 150, 400, 50, 0 };   // by EProducts

    /// <summary>
    /// Holds one Location per owned location that passed IsDepartmentSetupValid; LoadFromSaveData
    /// and ResetGame clear and rebuild it.
    /// </summary>
    private List<Location> m_Locations = new List<Location>();
    /// <summary>
    /// Together with m_CatchingUp this gives three states: menu (both false), catching up, and live
    /// play.
    /// </summary>
    private bool m_ActivelyPlaying = false;
    private bool m_CatchingUp = false;
    /// <summary>
    /// Loaded in Start and written in SaveGame_Full; it grows only in Update, so replayed offline
    /// time is not added.
    /// </summary>
    private float m_TotalPlayTime = 0f;
    private float m_QuickSaveTimer = sQuickSaveInterval;
    private float m_AdOfferTimer = sAdOfferInterval;
    private float m_AdOfferRemaining = 0f;

    /// <summary>
    /// Both shorthands read SaveGame.saveGame on every access, so they follow the data objects
    /// after SaveGame.LoadAll in DEBUG_ResetAll.
    /// </summary>
    private SaveGame.PlayerData_HighFrequency HF { get { return SaveGame.saveGame.playerData_HighFrequency; } }
    private SaveGame.PlayerData_LowFrequency LF { get { return SaveGame.saveGame.playerData_LowFrequency; } }

    /// <summary>
    /// Capacity one storage purchase adds before the StorageSize modifier is applied.
    /// </summary>
    public int m_StoragePerExtension { get { return LF.m_StoragePerExtension; } }

    #region Lifecycle

    void Awake()
    {
        Instance = this;
        if (m_BoostsAndUpgrades == null) { m_BoostsAndUpgrades = GetComponent<BoostManagement>(); }
        if (m_DailyPunchCard == null) { m_DailyPunchCard = GetComponent<DailyPunchCard>(); }
        if (m_AdMobAds == null) { m_AdMobAds = GetComponent<AdMobAds>(); }
        // Paired with the RemoveListener in OnDestroy, so a destroyed Gameplay no longer receives
        // purchase results.
        IAPSystem.m_IAPResultListeners.AddListener(OnIAPResult);
    }

    void OnDestroy()
    {
        IAPSystem.m_IAPResultListeners.RemoveListener(OnIAPResult);
    }

    void Start()
    {
        m_TotalPlayTime = LoadAndSave.LoadValue(sPlayTimeKey, 0f);
        GameAudio.EnableMusic(PlayerPrefs.GetInt("Options_Music", 1) == 1);
        GameAudio.EnableSFX(PlayerPrefs.GetInt("Options_SFX", 1) == 1);
        LoadFromSaveData();
        // Runs after LoadFromSaveData, so the unlock applies to the boost slots just loaded.
        if (GetAFB())
        {
            m_BoostsAndUpgrades.UnlockAllBoostSlots();
        }
    }

    void Update()
    {
        // In the menu nothing advances, and during catch-up the coroutine is the only caller of
        // Simulate.
        if (!m_ActivelyPlaying || m_CatchingUp)
        {
            return;
        }

        float deltaTime = Time.deltaTime;
        Simulate(deltaTime);
        m_TotalPlayTime += deltaTime;

        // Progress is updated before FillQuestList refills the list from it.
        Database.Instance.UpdateQuestProgess();
        Database.Instance.FillQuestList();

        UpdateAdOffer(deltaTime);

        m_QuickSaveTimer -= deltaTime;
        if (m_QuickSaveTimer <= 0f)
        {
            m_QuickSaveTimer = sQuickSaveInterval;
            SaveGame_Full();
        }
    }

    /// <summary>
    /// Shared by Update and CatchUp, so anything added here also advances while the player is away.
    /// The chest timer may end slightly below zero, which IsTreasureChestReady accepts.
    /// </summary>
    private void Simulate(float deltaTime)
    {
        foreach (Location location in m_Locations)
        {
            location.UpdateProduction(deltaTime);
        }
        m_BoostsAndUpgrades.UpdateQuickBoosts(deltaTime);
        if (HF.m_ChestTimer > 0f)
        {
            HF.m_ChestTimer -= deltaTime;
        }
    }

    public void ContinueGame()
    {
        // Ignores repeat calls while a session or catch-up is already running.
        if (m_ActivelyPlaying || m_CatchingUp)
        {
            return;
        }

        float secondsAway = 0f;
        // With no game in progress, a fresh game is set up and there is no offline time to replay.
        if (!LF.m_HasActiveGame)
        {
            ResetProgress();
            LoadFromSaveData();
            Database.Instance.FillQuestList();
        }
        else
        {
            LoadFromSaveData();
            DateTime lastSave;
            // Parses the round-trip "o" string written by SaveGame_Full. A failed parse leaves
            // zero seconds; a clock behind the saved time gives zero after the clamp; 10 hours
            // away gives 14400.
            if (DateTime.TryParse(LF.m_TimeOfLastSave, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastSave))
            {
                secondsAway = Mathf.Clamp((float)(UnbiasedTime.Instance.Now() - lastSave).TotalSeconds, 0f, sMaxCatchUpSeconds);
            }
        }

        // Runs even for zero seconds, because the coroutine is also what turns on live play and
        // saves.
        StartCoroutine(CatchUp(secondsAway));
    }

    private IEnumerator CatchUp(float seconds)
    {
        m_CatchingUp = true;
        ScreenSystem.ShowTimeCatchupScreen(true);
        // Lets a frame pass so the catch-up screen can appear before the heavy loop starts.
        yield return null;

        while (seconds > 0f)
        {
            for (int i = 0; i < sCatchUpStepsPerFrame && seconds > 0f; ++i)
            {
                // The last step is shortened to what is left: 2.5 s runs as 0.9973, 0.9973 and
                // 0.5054.
                float step = Mathf.Min(sCatchUpStep, seconds);
                Simulate(step);
                seconds -= step;
            }
            yield return null;
        }

        ScreenSystem.ShowTimeCatchupScreen(false);
        m_CatchingUp = false;
        m_ActivelyPlaying = true;
        // Saving right away stores a new last-save time, so the same offline time is not replayed
        // again on the next ContinueGame.
        SaveGame_Full();
    }

    public bool IsCatchingUp()
    {
        return m_CatchingUp;
    }

    public bool IsActivelyPlaying()
    {
        return m_ActivelyPlaying;
    }

    public void SetNotActivelyPlaying()
    {
        m_ActivelyPlaying = false;
    }

    public bool IsInMainMenu()
    {
        return !m_ActivelyPlaying && !m_CatchingUp;
    }

    #endregion

    #region Save / Load / Reset

    // Builds the game from SaveGame's data objects: locations, quests, boosts, tips
    private void LoadFromSaveData()
    {
        // Existing locations are destroyed first, so a second call does not create duplicate
        // Location objects.
        DestroyLocations();
        for (int i = 0; i < Database.sLocationCount; ++i)
        {
            Database.LocationTypes type = (Database.LocationTypes)i;
            if (OwnsLocation(type))
            {
                CreateLocation(type);
            }
        }

        // Quest data is loaded before CalculateAllModifiers, so the modifiers are calculated from
        // the loaded quest state.
        Database.Instance.LoadQuestData(ref SaveGame.saveGame);
        m_BoostsAndUpgrades.CalculateAllModifiers();
        m_BoostsAndUpgrades.LoadBoostSlots(ref SaveGame.saveGame);
        TipsManagement.Instance.Load(ref SaveGame.saveGame);
    }

    private void DestroyLocations()
    {
        foreach (Location location in m_Locations)
        {
            Destroy(location.gameObject);
        }
        m_Locations.Clear();
    }

    private void CreateLocation(Database.LocationTypes type)
    {
        if (!Database.Instance.IsDepartmentSetupValid(type))
        {
            return; // City and Castle have no buildings
        }

        // Each location gets its own GameObject under this one and is filled from the locationData
        // slot at the type's index.
        GameObject go = new GameObject("Location_" + type);
        go.transform.SetParent(transform);
        Location location = go.AddComponent<Location>();
        location.Load(type, SaveGame.saveGame.locationData[(int)type]);
        m_Locations.Add(location);
    }

    // Money, storage, products, recipes, locations and buildings back to the start of a game
    private void ResetProgress()
    {
        // Fresh objects with the same save IDs supply the start values, but only the fields copied
        // here are reset. Products sold, counters, the reset count and m_AdFree are kept.
        SaveGame.PlayerData_HighFrequency freshHF = new SaveGame.PlayerData_HighFrequency(HF.GetSaveID());
        HF.m_Money = freshHF.m_Money;
        HF.m_ChestTimer = freshHF.m_ChestTimer;
        HF.m_ProductsInStorage = freshHF.m_ProductsInStorage;
        HF.m_RecipeOwned = freshHF.m_RecipeOwned;

        SaveGame.PlayerData_LowFrequency freshLF = new SaveGame.PlayerData_LowFrequency(LF.GetSaveID());
        LF.m_Storage = freshLF.m_Storage;
        LF.m_StoragePerExtension = freshLF.m_StoragePerExtension;
        LF.m_LocationOwned = freshLF.m_LocationOwned;
        // Two locations are owned from the start of every game.
        LF.m_LocationOwned[(int)Database.LocationTypes.City] = true;
        LF.m_LocationOwned[(int)Database.LocationTypes.Castle] = true;
        LF.m_HasActiveGame = true;

        foreach (SaveGame.LocationData locationData in SaveGame.saveGame.locationData)
        {
            // Clearing the building data means the next LoadFromSaveData builds locations without
            // buildings.
            locationData.buildingData.Clear();
        }
    }

    public void SaveGame_Full()
    {
        foreach (Location location in m_Locations)
        {
            // Each Location writes into the locationData slot given by its own type index.
            location.Save(SaveGame.saveGame.locationData[(int)location.GetLocationType()]);
        }
        Database.Instance.SaveQuestData(ref SaveGame.saveGame, true);
        m_BoostsAndUpgrades.Save(ref SaveGame.saveGame);
        TipsManagement.Instance.Save(ref SaveGame.saveGame);
        // Written before SaveAll so that the time is stored with the rest; ContinueGame reads it
        // back to measure offline time.
        LF.m_TimeOfLastSave = UnbiasedTime.Instance.Now().ToString("o", CultureInfo.InvariantCulture);
        LoadAndSave.SaveValue(sPlayTimeKey, m_TotalPlayTime);
        SaveGame.saveGame.SaveAll();
    }

    // Keeps the running quick boosts while the quest modifiers are recalculated
    private void RecalculateModifiers()
    {
        // Running boosts are saved first, then the modifiers are recalculated, then the boosts are
        // loaded back. Calculating without this round trip would lose the running boosts.
        m_BoostsAndUpgrades.Save(ref SaveGame.saveGame);
        m_BoostsAndUpgrades.CalculateAllModifiers();
        m_BoostsAndUpgrades.LoadBoostSlots(ref SaveGame.saveGame);
    }

    public void ClaimQuest(Quest quest)
    {
        // Only quests in the Done state can be claimed; Grandfather moves them to the claimed
        // state that AreRequirementsMet checks.
        if (quest.GetQuestState() != Quest.QuestState.Done)
        {
            return;
        }

        quest.Grandfather();
        RecalculateModifiers();
        Database.Instance.FillQuestList();
        SaveGame_Full();
    }

    // Start over: claimed quests, gems and ad-free stay
    public void ResetGame()
    {
        // Quests are grandfathered before anything else, so claimed rewards survive the reset.
        Database.Instance.GrandfatherQuests();
        LF.m_GameResetCounter++;
        TipsManagement.Instance.OnResetGame();

        ResetProgress();
        DestroyLocations();
        RecalculateModifiers();
        Database.Instance.FillQuestList();
        SaveGame_Full();
    }

    public void DEBUG_ResetAll()
    {
        // Stops a running CatchUp so it cannot set m_ActivelyPlaying again after the wipe.
        StopAllCoroutines();
        m_CatchingUp = false;
        m_ActivelyPlaying = false;
        ScreenSystem.ShowTimeCatchupScreen(false);

        SaveGame.saveGame.RemoveSaveGame();
        PlayerPrefs.DeleteKey(sPlayTimeKey);
        m_TotalPlayTime = 0f;
        // Reloads the default data after removing the save, then rebuilds the locations from it.
        SaveGame.saveGame.LoadAll();
        LoadFromSaveData();

        ScreenSystem.ShowDebugMenu(false);
        ScreenSystem.CloseOpenWindows();
        ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Main);
    }

    public void DEBUG_AddMoney(int amount)
    {
        // A withdrawal larger than the balance leaves 0 instead of wrapping around. With 50 money,
        // -80 gives 0 and +30 gives 80.
        if (amount < 0 && (ulong)(-amount) > HF.m_Money)
        {
            HF.m_Money = 0;
        }
        else
        {
            HF.m_Money = (ulong)((long)HF.m_Money + amount);
        }
        HF.Save();
        PlayerPrefs.Save();
    }

    public string GetMoneyStringFromFile()
    {
        // Reads the copy last written to PlayerPrefs under the HF save ID, so the result can
        // differ from the live balance until the next save.
        SaveGame.PlayerData_HighFrequency saved = new SaveGame.PlayerData_HighFrequency(HF.GetSaveID());
        saved.Load(PlayerPrefs.GetString(HF.GetSaveID(), string.Empty));
        return FormatMoneyString(saved.m_Money, false);
    }

    #endregion

    #region Money and storage

    public ulong GetMoney()
    {
        return HF.m_Money;
    }

    public void ReceiveInvestment(uint amount)
    {
        HF.m_Money += amount;
    }

    /// <summary>
    /// All or nothing: when the price exceeds the balance, money is unchanged and false is
    /// returned.
    /// </summary>
    private bool Pay(ulong price)
    {
        if (price > HF.m_Money)
        {
            return false;
        }
        HF.m_Money -= price;
        return true;
    }

    public int GetStorage()
    {
        return LF.m_Storage;
    }

    public float GetStorageUsage()
    {
        // Sums every product count in storage; products of every kind share one capacity.
        int usage = 0;
        foreach (int count in HF.m_ProductsInStorage)
        {
            usage += count;
        }
        return usage;
    }

    public string GetStorageUsageString()
    {
        return FormatNumberString((int)GetStorageUsage()) + " / " + FormatNumberString(GetStorage());
    }

    public bool IsStorageFull()
    {
        return GetStorageUsage() >= GetStorage();
    }

    public float GetStorageModifier()
    {
        return m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.StorageSize, Database.LocationTypes.None, false);
    }

    public uint GetStoragePrice()
    {
        float modifier = m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.StoragePrices, Database.LocationTypes.None, false);
        // Storage 100 with modifier 1.0 gives 500 before Database.RoundPrice.
        return (uint)Database.RoundPrice(Mathf.FloorToInt(sStoragePricePerUnit * GetStorage() * modifier), true);
    }

    public void BuyStorage()
    {
        if (Pay(GetStoragePrice()))
        {
            // 50 per extension with a modifier of 1.1 adds 55 capacity.
            LF.m_Storage += Mathf.RoundToInt(m_StoragePerExtension * GetStorageModifier());
        }
    }

    #endregion

    #region Products and recipes

    public void AddProduct(Database.Products product, int count)
    {
        // Counts stop at zero (3 plus -5 gives 0); storage capacity is not checked here.
        HF.m_ProductsInStorage[(int)product] = Mathf.Max(0, HF.m_ProductsInStorage[(int)product] + count);
    }

    public float GetProductCountInStorage(Database.Products product)
    {
        return HF.m_ProductsInStorage[(int)product];
    }

    public int GetProductSold(Database.Products product)
    {
        return HF.m_ProductsSold[(int)product];
    }

    public void SellProduct(Database.Products product, int count)
    {
        // Requests above the stock are clamped: with 4 in stock, selling 10 sells 4, and an empty
        // stock sells nothing.
        count = Mathf.Min(count, HF.m_ProductsInStorage[(int)product]);
        if (count <= 0)
        {
            return;
        }

        HF.m_Money += (ulong)Database.Instance.GetProductSalePrice(product) * (ulong)count;
        HF.m_ProductsInStorage[(int)product] -= count;
        HF.m_ProductsSold[(int)product] += count;
        TipsManagement.Instance.SoldProduct(product);
    }

    public bool HasIngredientsForProductInStorage(Database.Products product)
    {
        if (!OwnsRecipe(product))
        {
            return false;
        }

        List<Database.Products> ingredients = Database.Instance.GetIngredientsForProduct(product);
        List<int> counts = Database.Instance.GetIngredientsCountForProduct(product);
        // A product whose ingredient lists are null counts as makeable once its recipe is owned.
        if (ingredients == null || counts == null)
        {
            return true;
        }

        // Entries are paired by index, and only as far as the shorter list goes.
        for (int i = 0; i < ingredients.Count && i < counts.Count; ++i)
        {
            if (HF.m_ProductsInStorage[(int)ingredients[i]] < counts[i])
            {
                return false;
            }
        }
        return true;
    }

    public bool OwnsRecipe(Database.Products product)
    {
        // Products that need no recipe count as owned without an entry in m_RecipeOwned.
        return !Database.Instance.ProductNeedsRecipe(product) || HF.m_RecipeOwned[(int)product];
    }

    public bool BuyRecipe(Database.Products product)
    {
        // Returns true without charging when the recipe is already owned.
        if (OwnsRecipe(product))
        {
            return true;
        }
        if (!Pay(Database.Instance.GetProductRecipePrice(product)))
        {
            return false;
        }
        HF.m_RecipeOwned[(int)product] = true;
        return true;
    }

    #endregion

    #region Locations and buildings

    public bool OwnsLocation(Database.LocationTypes location)
    {
        int index = (int)location;
        // Indices outside the list, including negative ones, count as not owned.
        return index >= 0 && index < LF.m_LocationOwned.Count && LF.m_LocationOwned[index];
    }

    public Location GetLocation(Database.LocationTypes location)
    {
        foreach (Location l in m_Locations)
        {
            if (l.GetLocationType() == location)
            {
                return l;
            }
        }
        return null;
    }

    public bool BuyLocation(Database.LocationTypes location, bool withGold)
    {
        // Rejects locations that are already owned and types beyond the ownership list before any
        // payment.
        if (OwnsLocation(location) || (int)location >= LF.m_LocationOwned.Count)
        {
            return false;
        }

        if (withGold)
        {
            if (!Pay((ulong)Database.Instance.GetLocationPrice(location)))
            {
                return false;
            }
        }
        else if (!SpendGems((int)Database.Instance.GetLocationPrice_Gems(location)))
        {
            return false;
        }

        LF.m_LocationOwned[(int)location] = true;
        // The Location object is created right away, so the purchase takes effect without a
        // reload.
        CreateLocation(location);
        TipsManagement.Instance.OnBuyLocation(location);
        return true;
    }

    public int GetSlotCountForLocation(Database.LocationTypes location)
    {
        Location l = GetLocation(location);
        return l == null ? 0 : l.GetSlotCount();
    }

    public void BuyBuilding(Database.LocationTypes location)
    {
        Location l = GetLocation(location);
        // Does nothing when no Location object exists for the type or the price can't be paid.
        if (l == null || !Pay((ulong)Database.Instance.GetBuildingPrice(location)))
        {
            return;
        }

        l.AddSlot();
        TipsManagement.Instance.OnBuyBuilding(location);
    }

    public int GetAutomationCount(Database.LocationTypes location)
    {
        Location l = GetLocation(location);
        return l == null ? 0 : l.GetAutomationCount();
    }

    public bool AutomateBuilding(Database.LocationTypes location, Building building, bool withGems)
    {
        // Only manual buildings can be automated; a building that is already a machine is refused
        // before any payment.
        if (building == null || !building.IsManual())
        {
            return false;
        }

        if (withGems)
        {
            if (!SpendGems((int)Database.Instance.GetAutomationPrice_Gems(location)))
            {
                return false;
            }
        }
        else if (!Pay(Database.Instance.GetAutomationPrice(location)))
        {
            return false;
        }

        building.MakeMachine();
        LF.m_BuildingsAutomated++;
        TipsManagement.Instance.OnBuildingAutomated();
        return true;
    }

    public int GetBuildingsAutomated()
    {
        return LF.m_BuildingsAutomated;
    }

    public bool HasRefreshAllUnlockedForLocation(Database.LocationTypes location)
    {
        return m_BoostsAndUpgrades.HasRefreshAllUnlocked(location);
    }

    #endregion

    #region Boosts, quests, requirements

    public int GetQuickBoostSlotCount()
    {
        // Ad-free players get all 4 slots. Otherwise it is 1 plus the extra slots, capped at 4: 2
        // extra give 3, and 5 extra give 4.
        if (GetAFB())
        {
            return 4;
        }
        return Mathf.Min(4, 1 + m_BoostsAndUpgrades.GetExtraQuickBoostSlots());
    }

    public uint GetBagOfGoldBoostValue()
    {
        // With an InstantMoney modifier of 1.25 the bag is worth 250.
        return (uint)Mathf.RoundToInt(sBagOfGoldValue * m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.InstantMoney, Database.LocationTypes.None, false));
    }

    public void QuickBoostActivated(QuickBoost boost)
    {
        LF.m_QuickBoostsUsed++;
        TipsManagement.Instance.OnPlayerUsedBoost();
    }

    public void ActivatedBoost()
    {
        SaveGame_Full();
    }

    public void BoostAdFailed(string reason)
    {
        Debug.LogWarning("[Gameplay] Boost failed: " + reason);
    }

    public int GetUsedQuickBoostCount()
    {
        return LF.m_QuickBoostsUsed;
    }

    public int GetTreasureChestFoundCount()
    {
        return LF.m_TreasureChestOpenedCount;
    }

    public int GetTotalPlayTimeInSecs()
    {
        return Mathf.FloorToInt(m_TotalPlayTime);
    }

    public int GetTotalResetCount()
    {
        return LF.m_GameResetCounter;
    }

    public bool AreRequirementsMet(BoostBase.SRequirement requirement)
    {
        // The named quest must be claimed (Grandfathered); a quest that is only Done does not meet
        // it.
        if (!string.IsNullOrEmpty(requirement.m_Quest))
        {
            bool claimed = false;
            foreach (Quest quest in Database.Instance.GetQuests())
            {
                if (quest.m_ID == requirement.m_Quest && quest.GetQuestState() == Quest.QuestState.Grandfathered)
                {
                    claimed = true;
                }
            }
            if (!claimed)
            {
                return false;
            }
        }

        // Negative required values count as 0.
        ulong value = (ulong)Mathf.Max(0, requirement.m_Value);
        switch (requirement.m_Requirement)
        {
            case BoostBase.RequirementType.MinSold:
                return (ulong)GetProductSold(requirement.m_Product) >= value;
            case BoostBase.RequirementType.MinStationCount:
                return (ulong)GetSlotCountForLocation(requirement.m_Department) >= value;
            case BoostBase.RequirementType.MinQuickBoostsUsed:
                return (ulong)GetUsedQuickBoostCount() >= value;
            case BoostBase.RequirementType.MinTreasureChestsFound:
                return (ulong)GetTreasureChestFoundCount() >= value;
            case BoostBase.RequirementType.MinAutomationCount:
                return (ulong)GetBuildingsAutomated() >= value;
            case BoostBase.RequirementType.MinMoneyInBank:
                return GetMoney() >= value;
            case BoostBase.RequirementType.MinStorage:
                return (ulong)GetStorage() >= value;
        }
        // Requirement types not listed above are treated as met.
        return true;
    }

    #endregion

    #region Treasure chest and ad offers

    public bool IsTreasureChestReady()
    {
        return HF.m_ChestTimer <= 0f;
    }

    public uint OpenTreasureChest()
    {
        // A chest opened before its timer runs out pays 0 and leaves the timer as it is.
        if (!IsTreasureChestReady())
        {
            return 0;
        }

        // With a TreasureChestValue modifier of 1.5 the chest pays 375, and the timer restarts at
        // 300 seconds.
        uint value = (uint)Mathf.RoundToInt(sChestValue * m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.TreasureChestValue, Database.LocationTypes.None, false));
        HF.m_Money += value;
        HF.m_ChestTimer = sChestInterval;
        LF.m_TreasureChestOpenedCount++;
        return value;
    }

    private void UpdateAdOffer(float deltaTime)
    {
        // While an offer shows, only its remaining time counts down; when it ends, the 180-second
        // wait starts again.
        if (m_AdOfferRemaining > 0f)
        {
            m_AdOfferRemaining -= deltaTime;
            if (m_AdOfferRemaining <= 0f)
            {
                m_AdOfferTimer = sAdOfferInterval;
            }
            return;
        }

        m_AdOfferTimer -= deltaTime;
        if (m_AdOfferTimer <= 0f)
        {
            // Once the wait is over, a load is requested if no ad is ready. If still none is
            // ready, the timer stays expired and the check repeats every frame.
            if (!AdMobAds.IsAdAvailable())
            {
                m_AdMobAds.LoadVideoAd(false, true);
            }
            if (AdMobAds.IsAdAvailable())
            {
                m_AdOfferRemaining = sAdOfferDuration;
                LF.m_AdOffersShown++;
            }
        }
    }

    public static bool ShowAdOfferButton()
    {
        // The button needs live play, time left on the offer and an ad that is still available.
        return Instance != null && Instance.m_ActivelyPlaying && Instance.m_AdOfferRemaining > 0f && AdMobAds.IsAdAvailable();
    }

    public static float GetAdTimerProgress()
    {
        // Fraction of the offer time left: 45 seconds left gives 0.75.
        return Instance == null ? 0f : Mathf.Clamp(Instance.m_AdOfferRemaining / sAdOfferDuration, 0f, 1f);
    }

    #endregion

    #region Gems, purchases, online

    public static int GetPlayerGemCount()
    {
        return PlayerPrefs.GetInt(sGemsKey, 0);
    }

    public static void AddGems(int count)
    {
        // A negative count subtracts; the value is written to disk at once.
        PlayerPrefs.SetInt(sGemsKey, GetPlayerGemCount() + count);
        PlayerPrefs.Save();
    }

    public static bool SpendGems(int count)
    {
        // Spending exactly the whole balance is allowed and leaves 0.
        if (count > GetPlayerGemCount())
        {
            return false;
        }
        AddGems(-count);
        return true;
    }

    public static int GetGemPackageSize(EProducts product)
    {
        return sGemPackageSizes[(int)product];
    }

    private void OnIAPResult(EProducts product, bool success, string message)
    {
        // Failed or cancelled purchases change nothing.
        if (!success)
        {
            return;
        }

        switch (product)
        {
            case EProducts.GemPackage_Small: LF.m_PacksPurchasedSmall++; break;
            case EProducts.GemPackage_Medium: LF.m_PacksPurchasedMedium++; break;
            case EProducts.GemPackage_Large: LF.m_PacksPurchasedLarge++; break;
            case EProducts.GemPackage_XtraLarge: LF.m_PacksPurchasedXtraLarge++; break;
            case EProducts.AdFreeBoosts: OnAdFreeBoostsPurchased(); break;
        }

        // Gems are added for every successful product by its entry in sGemPackageSizes, including
        // products handled in the switch above.
        AddGems(GetGemPackageSize(product));
        LF.Save();
        PlayerPrefs.Save();
    }

    public static bool GetAFB()
    {
        // Returns false before any save is loaded; any positive m_AdFree counts as ad-free.
        return SaveGame.saveGame != null && SaveGame.saveGame.playerData_LowFrequency.m_AdFree > 0;
    }

    public static void OnAdFreeBoostsPurchased()
    {
        // Static so it works even when no Gameplay instance exists; the slot unlock is skipped in
        // that case.
        SaveGame.saveGame.playerData_LowFrequency.m_AdFree = 1;
        SaveGame.saveGame.playerData_LowFrequency.Save();
        if (Instance != null)
        {
            Instance.m_BoostsAndUpgrades.UnlockAllBoostSlots();
        }
        Database.Instance.DeactivateBoostSlotQuests();
    }

    public bool AreWeOnline()
    {
        return true;
    }

    // Gems are only spent when the cloud account (if one is linked) can be reached
    public static bool PerformGemSpendingCheck()
    {
        // Spending is allowed when no game service is linked, or when the PlayFab connection is
        // up.
        return !PlayerOnlineServices.IsGameServiceLinked() || PlayerOnlineServices.IsConnectedToPlayfab();
    }

    public static void MoreGamesScreenOpened()
    {
        UnityEngine.Analytics.Analytics.CustomEvent("MoreGamesScreenOpened");
    }

    #endregion

    #region Formatting and string helpers

    // shortForm: large values as 12.5K / 3.2M / 1.1B
    public static string FormatMoneyString(ulong value, bool shortForm = false)
    {
        // In short form, values from 10,000 get one decimal place and a suffix: 12,500 gives
        // "12.5K" and 3,240,000 gives "3.2M". Smaller or long-form values are grouped with commas,
        // as in "9,999".
        if (shortForm && value >= 10000)
        {
            if (value >= 1000000000) { return (value / 1000000000.0).ToString("0.#", CultureInfo.InvariantCulture) + "B"; }
            if (value >= 1000000) { return (value / 1000000.0).ToString("0.#", CultureInfo.InvariantCulture) + "M"; }
            return (value / 1000.0).ToString("0.#", CultureInfo.InvariantCulture) + "K";
        }
        return value.ToString("N0", CultureInfo.InvariantCulture);
    }

    public static string FormatNumberString(int value)
    {
        return value.ToString("N0", CultureInfo.InvariantCulture);
    }

    // m:ss, or h:mm:ss when there are hours (or always with showHours)
    public static string FormatTimeString(float seconds, bool showHours)
    {
        // Seconds are rounded up, and negative input becomes 0. So 59.2 gives "1:00", 3725 gives
        // "1:02:05", and -3 gives "0:00".
        int total = Mathf.CeilToInt(Mathf.Max(0f, seconds));
        int hours = total / 3600;
        int minutes = (total / 60) % 60;
        int secs = total % 60;
        if (hours > 0 || showHours)
        {
            return hours + ":" + minutes.ToString("00") + ":" + secs.ToString("00");
        }
        return minutes + ":" + secs.ToString("00");
    }

    // Cuts count characters at start out of text and returns them
    public static string RemoveSubstring(int start, int count, ref string text)
    {
        string removed = text.Substring(start, count);
        text = text.Remove(start, count);
        return removed;
    }

    // Returns the text up to symbol and consumes it (and the symbol) from text
    public static string GetNextStringToSymbol(string symbol, ref string text)
    {
        // With ";" on "12;34" it returns "12" and leaves "34". Without the symbol, the whole text
        // is returned and text becomes empty.
        int index = text.IndexOf(symbol, StringComparison.Ordinal);
        if (index < 0)
        {
            string all = text;
            text = string.Empty;
            return all;
        }

        string result = text.Substring(0, index);
        text = text.Substring(index + symbol.Length);
        return result;
    }

    // Cloud save strings name products by one character: 'A' + product index
    public static Database.Products GetProductFromCloudSaveID(char id)
    {
        // 'C' gives product index 2; characters outside the product range give Products.None.
        int index = id - 'A';
        if (index < 0 || index >= Database.sProductCount)
        {
            return Database.Products.None;
        }
        return (Database.Products)index;
    }

    // Base products don't need a recipe
    public static bool IsBaseProduct(Database.Products product)
    {
        return !Database.Instance.ProductNeedsRecipe(product);
    }

    #endregion
}
