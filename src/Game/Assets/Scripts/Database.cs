/*
 * Holds the game's catalogue of locations, products, price tables, quick boosts and quests, and
 * answers lookups and price calculations over it. Awake registers the component as the shared
 * Instance, and OnEnable copies the data components from the configured root objects into private
 * lists. Most lookups after that are linear searches for the first entry matching an enum value or
 * ID. Prices take a base value from the data, apply modifiers from Gameplay.Instance's boost
 * manager, scale by ten and pass through RoundPrice. The quest part selects, activates, counts,
 * grandfathers and saves the loaded Quest components, and FillQuestList tops the active set up to
 * five.
 */
using UnityEngine;
using System.Collections.Generic;

public class Database : MonoBehaviour {

    /// <summary>
    /// Values become strings by their member names for localization keys (GetLocationNameRaw,
    /// GetLocationDescription), so renaming a member changes which text is looked up.
    /// </summary>
    public enum LocationTypes
    {
        None,
        City,
        Castle,
        Farm,
        Lumberyard,
        Blacksmith,
        Furnace,
        Jeweler,
        Workshop,
        Quarry,
        Mine,
        Princess,
        Homestead,
        Merchant
    }

    public static int sLocationCount = 13;

    /// <summary>
    /// Members are numbered implicitly from 0 with no gaps. GetProductListForDepartment relies on
    /// this when it casts each index below sProductCount back to a Products value. The names also
    /// form the Product_ localization keys.
    /// </summary>
    public enum Products
    {
        None,
        Logs,
        Timber,
        Ladder,
        FishingRod,
        Grain,
        Meat,
        Leather,
        Wool,
        Salt,
        SilverOre,
        GoldOre,
        RawDiamonds,
        Coal,
        Stone,
        IronOre,
        CopperOre,
        MetalParts,
        Tools,
        Armor,
        Weapon,
        Pot,
        SilverNecklace,
        Diamonds,
        DiamondRing,
        Metal,
        Copper,
        Silver,
        Gold,
        Fabric,
        Clothes,
        Food,
        Belt
    }

    /// <summary>
    /// Awake overwrites this with the real number of Products values, None included, so code that
    /// reads it before Awake sees the initial value.
    /// </summary>
    public static int sProductCount = 33;

    /// <summary>
    /// OnEnable copies components from these roots into the lists below; the quest roots are
    /// searched together with their children, the others only on the object itself.
    /// </summary>
    public GameObject m_DepartmentsRoot;
    public GameObject m_ProductsRoot;
    public GameObject m_QuickBoostsRoot;

    public GameObject m_QuestsRoot;     
    public GameObject m_GeneratedQuestsRoot;    

    public GameObject m_PriceTableRoot;
    /// <summary>
    /// GetHomesteadLevelPrice reads this again on every call; nothing is cached from it.
    /// </summary>
    public GameObject m_HomesteadLevelsRoot;


    /// <summary>
    /// Filled in OnEnable; department and price-table lookups return the first entry whose type
    /// matches, so a later duplicate is never reached.
    /// </summary>
    List<DepartmentData> m_Departments = new List<DepartmentData>();
    List<DepartmentPriceTable> m_DepartmentPriceTables = new List<DepartmentPriceTable>();
    List<ProductData> m_Products = new List<ProductData>();

    List<QuickBoost> m_QuickBoosts = new List<QuickBoost>();
    /// <summary>
    /// Generated quests come before imported ones, and every quest loop, short-ID lookup and save
    /// pass follows that order.
    /// </summary>
    List<Quest> m_Quests = new List<Quest>();

    /// <summary>
    /// Set in Awake; static members such as SaveQuestStatesFromCloudSaveString reach the loaded
    /// data through it.
    /// </summary>
    public static Database Instance;

    // Automation
    public string m_AutomationIconName = "icon_options";

    // Storage
    public string m_StorageIconName = "storage";

    // Price
    public string m_PriceIconName = "gold";

    // Time Speed
    public string m_TimeSpeedIconName = "icon_time";

    // QuickBoost
    public string m_QuickBoostIconName = "rewards";

    // Building
    public string m_BuildingIconName = "icon_home";

    // All sound clips
    public List<AudioClip> m_ProductionSounds = new List<AudioClip>();
    /// <summary>
    /// Returned for every location except Lumberyard, Farm and Quarry.
    /// </summary>
    public AudioClip m_ProductionSoundDefault;

    /// <summary>
    /// Runs before this object's OnEnable, so Instance and sProductCount are in place before the
    /// lists are filled.
    /// </summary>
    void Awake()
    {
        Instance = this;

        sProductCount = System.Enum.GetValues(typeof(Products)).Length;
    }

    /// <summary>
    /// A missing root only logs a warning and leaves its list empty, so later lookups fall back to
    /// their not-found results (null, 0 or a default) instead of failing.
    /// </summary>
    void OnEnable()
    {
        // Departments
        if (m_DepartmentsRoot == null)
        {
            Debug.LogWarning("Found no departments in the database");
        }
        else
        {
            m_Departments.AddRange(m_DepartmentsRoot.GetComponents<DepartmentData>());
        }

        // Department price tables
        if (m_PriceTableRoot == null)
        {
            Debug.LogWarning("Found no department price tables in the database");
        }
        else
        {
            m_DepartmentPriceTables.AddRange(m_PriceTableRoot.GetComponents<DepartmentPriceTable>());
        }

        // Products
        if (m_ProductsRoot == null)
        {
            Debug.LogWarning("Found no products in the database");
        }
        else
        {
            m_Products.AddRange(m_ProductsRoot.GetComponents<ProductData>());
        }

        // QuickBoosts
        if (m_QuickBoostsRoot == null)
        {
            Debug.LogWarning("Found no boosts in the database");
        }
        else
        {
            m_QuickBoosts.AddRange(m_QuickBoostsRoot.GetComponents<QuickBoost>());
        }

        // Generated Quests (These are specified in the main database object)
        if (m_GeneratedQuestsRoot == null)
        {
            Debug.LogWarning("Found no generated quests in the database");
        }
        else
        {
            // GetComponentsInChildren also returns Quest components on the root object itself and,
            // with no argument, skips inactive children.
            m_Quests.AddRange(m_GeneratedQuestsRoot.GetComponentsInChildren<Quest>());
        }

        // Imported Quests (These are specified in an external object)
        if (m_QuestsRoot == null)
        {
            Debug.LogWarning("Found no imported quests in the database");
        }
        else
        {
            m_Quests.AddRange(m_QuestsRoot.GetComponentsInChildren<Quest>());
        }
    }

    // Department
    DepartmentData GetDepartmentData(Database.LocationTypes department)
    {
        // Returns the first DepartmentData with a matching type, or null; each department accessor
        // below turns that null into its own fallback value.
        foreach (DepartmentData data in m_Departments)
        {
            if (data.m_DepartmentType == department)
            {
                return data;
            }
        }

        return null;
    }

    //GetLocationPrice
    public int GetLocationPrice(Database.LocationTypes department)
    {
        // Unknown departments cost 0. Otherwise the base is scaled by ten and rounded down: a base
        // of 73 gives 730, which falls in the 500 to 4999 band and becomes 700.
        DepartmentData data = GetDepartmentData(department);
        if (data == null) { return 0; }

        //2015-04-09: Price increase by factor 10
        return Database.RoundPrice(10 * data.m_DepartmentPrice);
    }

    public uint GetLocationPrice_Gems(Database.LocationTypes department)
    {
        // Fixed gem costs per location that do not depend on any data; any location not listed,
        // including City, Castle and None, logs an error and costs 5.
        switch (department)
        {
            case Database.LocationTypes.Lumberyard:
                return 1;
            case Database.LocationTypes.Farm:
                return 5;
            case Database.LocationTypes.Quarry:
                return 10;
            case Database.LocationTypes.Furnace:
                return 15;
            case Database.LocationTypes.Blacksmith:
                return 20;
            case Database.LocationTypes.Mine:
                return 25;
            case Database.LocationTypes.Workshop:
                return 30;
            case Database.LocationTypes.Jeweler:
                return 35;
            default:
                Debug.LogError("No gem price set up for this location " + department);
                return 5;
        }
    }
    

    public static string GetLocationName(Database.LocationTypes location)
    {
      // The raw name doubles as the localization key.
      return Localization.Get(GetLocationNameRaw(location));
    }

    public static string GetLocationNameRaw(Database.LocationTypes department)
    {
        // City and Castle return the same text ToString would give, so every value maps to its
        // member name.
        switch(department)
        {
        case LocationTypes.City:
            return "City";
            case LocationTypes.Castle:
            return "Castle";
            default: return department.ToString();
        }
    }

    public string GetDepartmentTexture(Database.LocationTypes department)
    {
        DepartmentData data = GetDepartmentData(department);
        // Returns the stored icon name string, or null for an unknown department.
        if (data == null) { return null; }

        return data.m_DepartmentIcon;
    }

    // Products
    ProductData GetProductData(Database.Products product)
    {
        // Returns the first ProductData for the product, or null; every product accessor below has
        // its own fallback for null.
        foreach (ProductData data in m_Products)
        {
            if (data.m_Product == product)
            {
                return data;
            }
        }

        return null;
    }

    public Texture GetProductTexture(Database.Products product)
    {
        Texture texture = null;

        ProductData data = GetProductData(product);
        // A missing ProductData and a missing asset under Textures/Products both fall back to the
        // Textures/Misc/ReplaceMe resource, so null comes back only if that fallback also fails to
        // load.
        if (data == null)
        {
            // return default "ReplaceMe" texture
            texture = Resources.Load("Textures/Misc/ReplaceMe") as Texture;
        }
        else
        {
            // texture
            texture = Resources.Load("Textures/Products/" + data.m_IconName) as Texture;
            if (texture == null)
            {
                // return default "ReplaceMe" texture
                texture = Resources.Load("Textures/Misc/ReplaceMe") as Texture;
            }
        }

        return texture;
    }

    public string GetProductSpriteName(Database.Products product)
    {
        ProductData data = GetProductData(product);
        if (data == null)
        {
            // Unlike GetProductTexture, an existing entry with an empty icon name is returned as
            // it is.
            return "ReplaceMe";
        }

        return data.m_IconName;
    }

    public string GetProductName(Database.Products product)
    {
        ProductData data = GetProductData(product);
        if (data == null)
        {
            return "<Product Not Found>";
        }

        // The key is Product_ plus the member name, e.g. Product_Timber; an unknown product gets a
        // fixed placeholder that is not localized.
        return Localization.Get("Product_" + data.m_Product);
    }
    
    public uint GetProductSalePrice(Database.Products product)
    {
        ProductData data = GetProductData(product);
        if (data == null)
        {
            return 0;
        }

        // Get all valid percentage boosts
        BoostManagement boostManager = Gameplay.Instance.m_BoostsAndUpgrades;
        // Sales-price modifiers for the product's own department and for all departments (None)
        // are used as factors, together with the daily punch card factor.
        float priceBoostPerc1 = boostManager.GetPercentageModifier(BoostBase.RewardType.SalesPrice, data.m_Department, false);
        float priceBoostPerc2 = boostManager.GetPercentageModifier(BoostBase.RewardType.SalesPrice, Database.LocationTypes.None, false);

        float punchCardBoost = Gameplay.Instance.m_DailyPunchCard.GetPunchCardRewardModifier();

        // Apply boosts and round price
        return (uint)RoundPrice(Mathf.RoundToInt(10* data.m_ProductSalePrice * priceBoostPerc1 * priceBoostPerc2 * punchCardBoost), false);
    }

    public uint GetProductRecipePrice(Database.Products product)
    {
        ProductData data = GetProductData(product);

        if (data == null)
        {
            return 0;
        }

        BoostManagement boostManager = Gameplay.Instance.m_BoostsAndUpgrades;
        // Flat recipe-cost modifiers for this product and for all products (None) are added
        // together and used as a percentage discount.
        int priceBoost1 = boostManager.GetFlatModifier(BoostBase.RewardType.RecipeCost, product);
        priceBoost1 += boostManager.GetFlatModifier(BoostBase.RewardType.RecipeCost, Database.Products.None);

        // A discount of 100 or more makes the recipe cost the minimum of 1 rather than zero or a
        // negative amount.
        if (priceBoost1>=100)
        {
            return 1;
        }

        // A discount of 25 gives a factor of 0.75, so a base of 40 becomes floor(40·10·0.75) =
        // 300, already a multiple of 5. A negative sum gives a factor above 1 and raises the
        // price.
        float priceBoostPerc = (100f - priceBoost1) / 100f;

        //2015-04-09: Price increase by factor 10
        uint price = (uint)RoundPrice(Mathf.FloorToInt(data.m_RecipePrice * 10 * priceBoostPerc),true);

        // Small prices can round to 0, which is raised to the minimum of 1.
        if(price<=0)
        {
            return 1;
        }

        return price;
    }

    // Buildings
    public int GetDefaultBuildingCount(Database.LocationTypes department)
    {
        DepartmentData data = GetDepartmentData(department);
        if (data == null)
        {
            // Unknown departments assume one default building, the same value as the
            // DepartmentData field default.
            return 1;
        }

        return data.m_DefaultBuildingCount;
    }

    public uint GetAutomationPrice(Database.LocationTypes location)
    {
        // Get price table
        DepartmentPriceTable priceTable = GetPriceTableForLocation(location);
        if (priceTable == null)
        {
            Debug.LogError("[Database] Could not find price table for department '" + location +"'");

            return 0;
        }

        // Calculate price
        int automationTier = Gameplay.Instance.GetAutomationCount(location);
        float automationPrice = priceTable.GetAutomationPrice(automationTier);

        // Boosts
        float priceBoostPerc = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.AutomationCosts, location, false);

        // 2015-04-09: Price increase by factor 10
        return (uint) RoundPrice(Mathf.FloorToInt(10 * automationPrice * priceBoostPerc), true );
    }

    public uint GetAutomationPrice_Gems(Database.LocationTypes location)
    {
        int automationTier = Gameplay.Instance.GetAutomationCount(location);
        // One gem plus a tenth of the tier, rounded to an integer: tier 0 costs 1, tier 14 costs 2
        // (1.4 to 1), and tier 27 costs 4 (2.7 to 3).
        uint automationPrice = (uint)(1 + Mathf.RoundToInt((float)automationTier / 10));
        return automationPrice;
    }

    /// <summary>
    /// The localization key is the raw location name plus _Info, e.g. Farm_Info.
    /// </summary>
    public string GetDepartmentInfo(Database.LocationTypes department)
    {
        // info
      return Localization.Get(GetLocationNameRaw(department) + "_Info");
    }

    /// <summary>
    /// This is the inverse of DepartmentRequiresRecipes only for known departments; both return
    /// false when the department has no data.
    /// </summary>
    public bool DoesDepartmentProduceDirect(Database.LocationTypes department)
    {
        DepartmentData data = GetDepartmentData(department);
        if (data == null)
        {
            return false;
        }

        // return information
        return (!data.m_RequiresRecipes);
    }

    public int GetProductionCount(Database.Products product)
    {
        int flatBoost = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(BoostBase.RewardType.ProductionOutput, product);

        // One item per production run plus any flat output bonus for this product. There is no
        // data lookup here, so unknown products also yield 1 plus the bonus.
        return 1 + flatBoost;
    }

    public float GetProductionTime(Database.Products product)
    {
        // The department decides which speed modifier applies. An unknown product returns 1 second
        // before the modifier is used.
        Database.LocationTypes location = GetProductLocation(product);
        ProductData data = GetProductData(product);
        
        if (data == null)
        {
            return 1;
        }

        float percBoost = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.ProductionSpeed, location, false);
        // A 10 s product with a factor of 0.5 takes 5 s; a factor of 0.05 would give 0.5 s, which
        // the floor below raises to 1 s.
        float time = data.m_ProductionTime * percBoost;

        // Make sure we always produce at least 1 sec
        if (time < 1.0f) { time = 1.0f; }

        return time;
    }

    public bool DepartmentRequiresRecipes(Database.LocationTypes department)
    {
        DepartmentData data = GetDepartmentData(department);
        if (data == null)
        {
            return false;
        }

        // return information
        return data.m_RequiresRecipes;
    }

    public bool ProductNeedsRecipe(Database.Products product)
    {
        // A per-product flag, separate from the department-wide m_RequiresRecipes; unknown
        // products need no recipe.
        ProductData data = GetProductData(product);
        if (data == null)
        {
            return false;
        }

        // return information
        return (data.m_NeedsRecipe);
    }

    /// <summary>
    /// Returns the data's own list, not a copy, so changes made by the caller alter the stored
    /// product definition; unknown products give null.
    /// </summary>
    public List<Database.Products> GetIngredientsForProduct(Database.Products product)
    {
        // get data
        ProductData data = GetProductData(product);
        if (data == null)
        {
            return null;
        }

        // return ingredients
        return data.m_Ingredients;
    }

    /// <summary>
    /// Shares the stored list and returns null for unknown products, the same as
    /// GetIngredientsForProduct.
    /// </summary>
    public List<int> GetIngredientsCountForProduct(Database.Products product)
    {
        // get data
        ProductData data = GetProductData(product);
        if (data == null)
        {
            return null;
        }

        // return ingredients
        return data.m_IngredientCount;
    }

    /// <summary>
    /// Unknown products map to LocationTypes.None.
    /// </summary>
    public Database.LocationTypes GetProductLocation(Database.Products product)
    {
        // get data
        ProductData data = GetProductData(product);
        if (data == null)
        {
            return LocationTypes.None;
        }

        // return location
        return data.m_Department;
    }

    public List<Database.Products> GetProductListForDepartment(Database.LocationTypes department)
    {
        // go through all products
        List < Database.Products> products = new List<Database.Products>();
        // Walks every Products value from 0, None included. Because unknown products report None,
        // asking for LocationTypes.None returns every product without data as well as any product
        // defined under None.
        for (int i = 0; i < Database.sProductCount; ++i)
        {
            Database.Products product = (Database.Products)i;
            if (GetProductLocation(product) == department) { products.Add(product); }
        }

        // return product list
        return products;
    }

    /// <summary>
    /// Returns the internal list itself, so callers see and can change the loaded boosts.
    /// </summary>
    public List<QuickBoost> GetQuickBoosts()
    {
        return m_QuickBoosts;
    }

    /// <summary>
    /// Exact string match on m_ID; returns the first match or null.
    /// </summary>
    public QuickBoost GetQuickBoostByID(string id)
    {
        foreach (QuickBoost qb in m_QuickBoosts)
        {
            if (qb.m_ID == id)
            {
                return qb;
            }
        }

        return null;
    }

    public List<Quest> GetQuests()
    {
        return m_Quests;
    }

    /// <summary>
    /// Asks every loaded quest to recompute its progress, generated quests first.
    /// </summary>
    public void UpdateQuestProgess()
    {
        foreach (Quest q in m_Quests)
        {
            q.UpdateProgress();
        }
    }

    public void LoadQuestStates_Legacy()
    {
        foreach (Quest q in m_Quests)
        {
            q.LoadState_Legacy();
        }
    }

    /// <summary>
    /// Each quest reads its own part of the save game; this method only iterates the quests.
    /// </summary>
    public void LoadQuestData(ref SaveGame saveGame)
    {
        foreach (Quest q in m_Quests)
        {
            q.LoadData(ref saveGame);
        }
    }

    /// <summary>
    /// Reads a cloud-save quest string in two sections. The text read up to '|' is a run of
    /// two-character groups: a one-character short ID, then one hex digit giving the highest index
    /// to grandfather. The remaining text is a comma-separated list of active quests, each made of
    /// a short-ID character, a hex quest-index character and a payload. Instance must have its
    /// quests loaded to map short IDs to group IDs.
    /// </summary>
    public static void SaveQuestStatesFromCloudSaveString(string questData)
    {
        // Grandfathered
        string completedQuests = Gameplay.GetNextStringToSymbol("|", ref questData);
        int resultSize = completedQuests.Length;

        if (Gameplay.m_Debug_CloudSave)
        {
            Debug.Log("[Cloud Save] Loading " + (resultSize/2) + " grandfathered quest groups from string " + completedQuests);
        }

        for (int i = 0; i < resultSize; i += 2)
        {
            // ID
            string shortID = "" + completedQuests[i];

            // Completion Count
            string completedHigh = "" + completedQuests[i + 1];
            int completedCount = 0;
            // TryParse leaves 0 when it fails, so an unreadable digit grandfathers index 0 only.
            int.TryParse(completedHigh,
                System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite,
                null,
                out completedCount);

            // Find quest that relates to this short ID by finding
            string groupID = Database.Instance.GetQuestGroupIDFromShortID(shortID);

            if (Gameplay.m_Debug_CloudSave)
            {
                Debug.Log("[Cloud Save] " + (i/2).ToString("0") + ": " + shortID + " - "+ groupID);
            }

            // Set the grandfathered completed counts
            if (groupID.Length > 0)
            {
                if (Gameplay.m_Debug_CloudSave)
                {
                    Debug.Log("[Cloud Save] Grandfathered quest group " + groupID + " up to index " + completedCount);
                }

                // The bound is inclusive: a digit A (10) saves indices 0 through 10, eleven calls
                // for that group.
                for (int a = 0; a <= completedCount; ++a)
                {
                    Quest.SaveGrandfathered(groupID, a);
                }                
            }
            else
            {
                // Unknown short IDs are logged and skipped, and the rest of the string is still
                // processed.
                Debug.LogError("Could not find a group ID for quest with short ID " + shortID);
            }
        }        

        // Active
        if (Gameplay.m_Debug_CloudSave)
        {
            Debug.Log("[Cloud Save] Loading active quests from string: " + questData);
        }

        // Each pass takes one comma-separated entry off questData through the ref parameter, and
        // the loop ends when no text is left.
        while(questData.Length > 0)
        {
            string loadString = Gameplay.GetNextStringToSymbol(",", ref questData);

            string shortID = "" + loadString[0];

            string questIndexHex = "" + loadString[1];
            int questIndex = 0;
            int.TryParse(questIndexHex,
                System.Globalization.NumberStyles.AllowHexSpecifier | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite,
                null,
                out questIndex);

            string groupID = Instance.GetQuestGroupIDFromShortID(shortID);

            // Drops the ID and index characters that were already read, so only the payload
            // reaches SaveActiveQuestFromCloudString.
            Gameplay.RemoveSubstring(0,2, ref loadString);

            // Entries with unknown short IDs are dropped here without a log, unlike the
            // grandfathered section.
            if (groupID.Length > 0)
            {
                // Find any uncompleted quests that are active at the moment and set them to active
                Quest.SaveActiveQuestFromCloudString(groupID,questIndex, loadString);
            }                
        }        
    }

    /// <summary>
    /// A full save clears both quest sections of the save game and has each quest write itself
    /// completely. Otherwise each quest does a QuickSave into the existing data with no reset.
    /// </summary>
    public void SaveQuestData(ref SaveGame saveGame, bool fullSave)
    {
        if(fullSave)
        {
            saveGame.questData.Reset();
            saveGame.activeQuestData.Reset();
        }

        foreach (Quest q in m_Quests)
        {
            if (fullSave)
            {
                q.SaveQuest(ref saveGame);
            }
            else
            {
                q.QuickSave(ref saveGame);
            }
        }
    }

    /// <summary>
    /// The first quest whose short ID compares equal wins. An empty string means no match, which
    /// callers check with Length &gt; 0.
    /// </summary>
    private string GetQuestGroupIDFromShortID(string shortID)
    {
        // Go through quests and find matching short id
        foreach (Quest q in m_Quests)
        {
            // Compare short ids
            if (q.m_ShortID.CompareTo(shortID) == 0)
            {
                return q.m_GroupID;
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Turns every finished but unclaimed (Done) quest into a grandfathered one, passing false to
    /// Grandfather.
    /// </summary>
    public void GrandfatherQuests()
    {
        foreach (Quest q in m_Quests)
        {
            if (q.GetQuestState() == Quest.QuestState.Done)
            {
                q.Grandfather(false);
            }
        }
    }

    /// <summary>
    /// Candidates are gathered before the current quest is deactivated, and only Inactive quests
    /// qualify, so an active quest being replaced is not picked again in this call. With no
    /// candidates it returns null and leaves the quest active. A successful reroll triggers a full
    /// quest save.
    /// </summary>
    public Quest RerollQuest(Quest quest)
    {
        List<Quest> potentialQuests = CreateListOfPotentialQuests();

        if (potentialQuests.Count == 0)
        {
            return null;
        }

        // Pick a random quest
        int rand = UnityEngine.Random.Range(0, potentialQuests.Count);

        quest.DeactivateQuest();

        potentialQuests[rand].ActivateQuest();

        SaveQuestData(ref SaveGame.saveGame, true);

        return potentialQuests[rand];
    }

    /// <summary>
    /// Collects Inactive quests whose requirements are met. When Gameplay.GetAFB() is true it also
    /// grandfathers every QuickBoostSlots quest, so calling it changes quest state. At most one
    /// MinQuickBoostsUsed quest is added, and none if HasActiveBoostQuest already reports one.
    /// </summary>
    private List<Quest> CreateListOfPotentialQuests()
    {
        List<Quest> potentialQuests = new List<Quest>();
        bool foundActiveBoostQuest = HasActiveBoostQuest();

        // Check quests that were not getting filled
        foreach (Quest q in m_Quests)
        {
            // Grandfather quests that should not appear (need to check AFB for this)
            if (Gameplay.GetAFB() && q.m_RewardType == BoostBase.RewardType.QuickBoostSlots)
            {
                q.Grandfather(true);
                continue;
            }

            if (q.GetQuestState() == Quest.QuestState.Inactive)
            {
                if (q.AreRequirementsMet())
                {
                    if (q.m_TaskType == BoostBase.RequirementType.MinQuickBoostsUsed)
                    {
                        if (foundActiveBoostQuest)
                        {
                            continue;
                        }

                        foundActiveBoostQuest = true;
                    }

                    potentialQuests.Add(q);
                }
            }
        }     

        return potentialQuests;
    }

    public void FillQuestList()
    {
        // Active means Default or Done here (see GetActiveQuestCount), so finished but unclaimed
        // quests still take up one of the five slots.
        int maxActiveQuests = 5;
        // Find out how many quests are currently done
        int currentActiveQuests = GetActiveQuestCount();

        // There are enough quests already, dont fill up any more
        if (currentActiveQuests >= maxActiveQuests)
        {
            return;
        }

        List<Quest> potentialQuests = CreateListOfPotentialQuests();

        // Calculate how many quests to active
        int questsToActivate = maxActiveQuests - currentActiveQuests;

        int potentialCount = potentialQuests.Count;

        // Too few quests to actually worry about randomness - just put them all in
        if (potentialCount <= questsToActivate)
        {
            foreach (Quest q in potentialQuests)
            {
                q.ActivateQuest();
            }

            // Finish
            return;
        }

        // Check to add a refresh quest
        if (UnityEngine.Random.Range(0, 100) < 30)
        {
            for (int a = 0; a < potentialCount; ++a)
            {
                if (potentialQuests[a].m_RewardType == BoostBase.RewardType.RefreshAll)
                {
                    // Activate quest and remove it from the list
                    potentialQuests[a].ActivateQuest();
                    // Removing it keeps the draw below from landing on it, and both counters drop
                    // together so candidates still outnumber open slots.
                    potentialQuests.RemoveAt(a);
                    questsToActivate--;
                    potentialCount--;
                    break;
                }
            }
        }

        // Fill quest list
        while (questsToActivate > 0)
        {
            // Draws can repeat; a pick counts only while the quest is still Inactive, so a quest
            // already chosen is simply drawn again.
            int rand = UnityEngine.Random.Range(0, potentialCount);

            if (potentialQuests[rand].GetQuestState() == Quest.QuestState.Inactive)
            {
                potentialQuests[rand].ActivateQuest();
                questsToActivate--;
            }
        }
    }

    public int GetUnclaimedQuestCount()
    {
        int count = 0;

        foreach (Quest q in m_Quests)
        {
            if (q.GetQuestState() == Quest.QuestState.Done)
            {
                count++;
            }
        }

        return count;
    }

    public int GetGrandfatheredQuestCount()
    {
        int count = 0;

        foreach (Quest q in m_Quests)
        {
            if (q.GetQuestState() == Quest.QuestState.Grandfathered)
            {
                count++;
            }
        }

        return count;
    }

    public int GetActiveQuestCount()
    {
        int count = 0;

        foreach (Quest q in m_Quests)
        {
            // Done quests count as active as well as Default ones.
            if (q.GetQuestState() == Quest.QuestState.Default || q.GetQuestState() == Quest.QuestState.Done)
            {                
                  count++;
            }
        }

        return count;
    }

    public bool HasActiveBoostQuest()
    {
        foreach (Quest q in m_Quests)
        {
            if (q.IsActiveBoostQuest())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only checks that DepartmentData exists; None is valid only if some DepartmentData declares
    /// it.
    /// </summary>
    public bool IsDepartmentSetupValid(Database.LocationTypes department)
    {
        // Department may not exist at all, or might be "None"
        if (GetDepartmentData(department) == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Flat boost points count as minutes on a 600 s base, plus half a second: a boost of 2 gives
    /// 600 + 120 + 0.5 = 720.5 s.
    /// </summary>
    public float GetAutomationDurationInSecs()
    {
        // Get quick boost data
        int flatBoost = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(BoostBase.RewardType.AutomationDuration, Products.None);

        // Base duration is 600s (10min) + boost
        return 600.0f + (flatBoost * 60.0f) + 0.5f;
    }

    /// <summary>
    /// None uses the plain None key; other locations use FlavorText_ plus the member name, e.g.
    /// FlavorText_Mine.
    /// </summary>
    public static string GetLocationDescription(LocationTypes location)
    {
        if (location == LocationTypes.None)
        {
            return Localization.Get("None");
        }

        return Localization.Get("FlavorText_" + location);
    }

    /// <summary>
    /// Minutes are 10 plus the flat boost, plus 5 more when Gameplay.GetAFB() is true; a boost of 3
    /// with AFB gives 18.
    /// </summary>
    public int GetBoostDurationInMin()
    {
        // Get quick boost data
        int flatBoost = Gameplay.Instance.m_BoostsAndUpgrades.GetFlatModifier(BoostBase.RewardType.QuickBoostDuration, Products.None);

        if (Gameplay.GetAFB())
        {
            flatBoost += 5;
        }

        return Mathf.CeilToInt(10f + flatBoost);
    }

    public int GetBuildingPrice(Database.LocationTypes location)
    {
        // Get price table
        DepartmentPriceTable priceTable = GetPriceTableForLocation(location);
        if (priceTable == null)
        {
            Debug.LogError("[Database] Could not find price table for department '" + location + "'");

            return 0;
        }

        // Calculate price
        int slotCount = Gameplay.Instance.GetSlotCountForLocation(location) - GetDefaultBuildingCount(location);
       
        float slotPrice = priceTable.GetBuildingPrice(slotCount);

        // Boosts
        float priceBoostPerc1 = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.BuildingCosts, location, false);
        float priceBoostPerc2 = Gameplay.Instance.m_BoostsAndUpgrades.GetPercentageModifier(BoostBase.RewardType.BuildingCosts, Database.LocationTypes.None, false);

        // 2015-04-09: Price increase by factor 10
        return 10*RoundPrice(Mathf.FloorToInt(slotPrice * priceBoostPerc1 * priceBoostPerc2), true);
    }

    /// <summary>
    /// Returns the first price table for the location, or null, which both price methods log as an
    /// error and treat as a cost of 0.
    /// </summary>
    private DepartmentPriceTable GetPriceTableForLocation(Database.LocationTypes location)
    {
        // find
        foreach (DepartmentPriceTable priceTable in m_DepartmentPriceTables)
        {
            if (priceTable.m_Location == location)
            {
                return priceTable;
            }
        }

        // couldnt find one
        return null;
    }

    /// <summary>
    /// Rounds to a step that grows with the price. Prices under 50 (negative ones included) are
    /// unchanged; above that the steps are 5, 50, 500, 1000 and 10000, starting at 50, 500, 5000,
    /// 10000 and 100000. Rounds down by default and up when roundDown is false.
    /// </summary>
    public static int RoundPrice(int price, bool roundDown = true)
    {
        // If its not far from the price, just do nothing
        if (price < 50)
        {
            return price;
        }
        else if (price < 500)
        {
            return RoundToNearest(price, 5, roundDown);
        }
        else if (price < 5000)
        {
            return RoundToNearest(price, 50, roundDown);
        }
        else if (price < 10000)
        {
            return RoundToNearest(price, 500, roundDown);
        }
        else if (price < 100000)
        {
            return RoundToNearest(price, 1000, roundDown);
        }
        else
        {
            return RoundToNearest(price, 10000, roundDown);
        }
    }

    /// <summary>
    /// Moves price to a multiple of nearest. For 1234 with a step of 50 the remainder is 34, so
    /// rounding down gives 1200 and rounding up adds (50 − 34) % 50 = 16 for 1250. The final modulo
    /// keeps an exact multiple unchanged instead of adding a full step.
    /// </summary>
    private static int RoundToNearest(int price, int nearest, bool roundDown)
    {
        // How far are we from the recommended price?
        int delta = price % nearest;
        if (roundDown)
        {
            delta = -delta;
        }
        else
        {
            delta = (nearest - delta) % nearest;
        }
        

        return price + delta;
    }

    /// <summary>
    /// Levels are the HomesteadLevels components on the root, indexed in the order GetComponents
    /// returns them, so newLevel picks by position, not by m_Level. Returns null for a missing
    /// root, a negative level or an index past the end.
    /// </summary>
    public HomesteadLevels GetHomesteadLevelPrice(int newLevel)
    {
        if (m_HomesteadLevelsRoot == null || newLevel <0)
            return null;

        var levels = m_HomesteadLevelsRoot.GetComponents<HomesteadLevels>();

        if (levels.Length <= newLevel)
            return null;

        return levels[newLevel];
    }


    /// <summary>
    /// Clips are chosen by list position: 0 for Lumberyard, 1 for Farm and 2 for Quarry, so the
    /// list needs at least three clips when those locations ask. Every other location gets the
    /// default clip.
    /// </summary>
    public AudioClip GetProductionSFXForLocation(Database.LocationTypes location)
    {
        if (location == Database.LocationTypes.Lumberyard)
        {
            return m_ProductionSounds[0];
        }
        else if (location == Database.LocationTypes.Farm)
        {
            return m_ProductionSounds[1];
        }
        else if (location == Database.LocationTypes.Quarry)
        {
            return m_ProductionSounds[2];
        }
        else
        {
            return m_ProductionSoundDefault;
        }
    }

    /// <summary>
    /// Grandfathers, with true, every QuickBoostSlots quest not already grandfathered; other quests
    /// are left alone. This is the same effect CreateListOfPotentialQuests applies when GetAFB() is
    /// true.
    /// </summary>
    public void DeactivateBoostSlotQuests()
    {
        foreach (Quest q in m_Quests)
        {
            if (q.GetQuestState() == Quest.QuestState.Grandfathered)
            {
                continue;
            }

            // Grandfather quests that should not appear
            if (q.m_RewardType == BoostBase.RewardType.QuickBoostSlots)
            {
                q.Grandfather(true);
                continue;
            }
        }
    }
}
