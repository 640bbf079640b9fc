/*
 * Combines time-limited quick boosts, held in child slot objects, with persistent rewards from
 * quests in the Grandfathered state. CalculateAllModifiers clears and refills a per-reward-type
 * table from those quests, then grows or shrinks the slot list to Gameplay's slot count.
 * GetPercentageModifier and GetFlatModifier then merge the live slot boosts with that table.
 * Percentage boosts multiply together, with each value v giving (100 + v) / 100, while flat boosts
 * are summed. The load methods index slots up to Gameplay's count, so enough slots must already
 * exist, through CalculateAllModifiers or UnlockAllBoostSlots, before they run.
 */
using UnityEngine;
using System.Collections.Generic;

//Global singleton for all boosts, like quests with persistent boosts and time limited rewards through QuickBoosts
public class BoostManagement : MonoBehaviour
{
    /// <summary>
    /// Slots are GameObjects parented under this object; their count follows Gameplay's slot count,
    /// or reaches four after UnlockAllBoostSlots.
    /// </summary>
    public List<QuickBoostSlot> m_QuickBoostSlots = new List<QuickBoostSlot>();
    /// <summary>
    /// Reset to zero and re-summed by CalculateAllModifiers; UnlockAllBoostSlots overwrites it with
    /// 3.
    /// </summary>
    private int m_ExtraQuickBoostSlots = 0;

    /// <summary>
    /// Entries are only ever set to true and the dictionary is never cleared here, so a location
    /// stays unlocked across recalculations.
    /// </summary>
    private Dictionary<Database.LocationTypes, bool> m_RefreshAllUnlocked
        = new Dictionary<Database.LocationTypes, bool>();

    private BoostManagement()
    {
    }

    //Class to access the calculated bonus values quickly
    private class SModifier
    {
        /// <summary>
        /// Indexed by product enum value; each entry starts at 0 and quest values are added to it.
        /// </summary>
        public List<int> m_FlatModifier = new List<int>();
        /// <summary>
        /// Indexed by location enum value; each entry starts at 1.0 and is multiplied by each
        /// percentage boost.
        /// </summary>
        public List<float> m_PercentModifier = new List<float>();
        public SModifier()
        {
            m_FlatModifier.Clear();
            for(int i = 0; i < Database.sProductCount; i++)
            {
                m_FlatModifier.Add(0);
            }

            m_PercentModifier.Clear();
            for (int i = 0; i < Database.sLocationCount; i++)
            {
                m_PercentModifier.Add(1.0f);
            }
        }

        public void AddFlatModifier(Database.Products product, int value)
        {
            // Grows the list with zeros when the enum value is past the preset size, so any
            // product index can be written.
            while(m_FlatModifier.Count <= (int)product)
            {
                m_FlatModifier.Add(0);
            }
            m_FlatModifier[(int)product] += value;
        }

        public void AddPercentageModifier(Database.LocationTypes location, int value)
        {
            while (m_PercentModifier.Count <= (int)location)
            {
                m_PercentModifier.Add(1.0f);
            }
            // Boosts compound instead of adding: two +10 boosts give 1.1 * 1.1 = 1.21, and a -20
            // boost gives 0.8.
            m_PercentModifier[(int)location] *= (100 + value) / 100.0f;
        }

        public int GetFlatModifier(Database.Products product)
        {
            // Products that were never written read as no bonus.
            if (m_FlatModifier.Count <= (int)product)
                return 0;
            return m_FlatModifier[(int)product];
        }

        public float GetPercentageModifier(Database.LocationTypes location)
        {
            // Locations past the list read as the neutral multiplier 1.0.
            if (m_PercentModifier.Count <= (int)location)
                return 1.0f;
            return m_PercentModifier[(int)location];
        }

    }

    private class SPreCalculatedModifiers
    {
        /// <summary>
        /// Holds one SModifier per reward type, created lazily; it stays empty until
        /// ClearAllModifiers fills it with nulls, so that call must come before any Add or Get.
        /// </summary>
        private List<SModifier> m_Modifiers = new List<SModifier>();
        public SPreCalculatedModifiers()
        {
        
        }

        private void AddFlatModifier(BoostBase.RewardType rewardType, Database.Products product, int value)
        {
            // All automation-duration bonuses are stored under Products.None, so callers must read
            // them with Products.None as well.
            if (rewardType == BoostBase.RewardType.AutomationDuration)
            {
                product = Database.Products.None;
            }
            if (m_Modifiers[(int)rewardType] == null)
            {
                m_Modifiers[(int)rewardType] = new SModifier();
            }
            m_Modifiers[(int)rewardType].AddFlatModifier(product, value);
        }

        private void AddPercentageModifier(BoostBase.RewardType rewardType, Database.LocationTypes location, int value)
        {
            if(m_Modifiers[(int)rewardType] == null)
            {
                m_Modifiers[(int)rewardType] = new SModifier();
            }
            m_Modifiers[(int)rewardType].AddPercentageModifier(location, value);
        }

        public void AddModifier(BoostBase boost)
        {
            // These reward types are stored per product as flat sums; every other type is stored
            // per department as a multiplier.
            if(boost.m_RewardType == BoostBase.RewardType.QuickBoostSlots ||
                boost.m_RewardType == BoostBase.RewardType.ProductionOutput ||
                boost.m_RewardType == BoostBase.RewardType.ProductionInput ||
                boost.m_RewardType == BoostBase.RewardType.QuickBoostDuration ||
                boost.m_RewardType == BoostBase.RewardType.RecipeCost ||
                boost.m_RewardType == BoostBase.RewardType.AutomationDuration)
            {
                AddFlatModifier(boost.m_RewardType, boost.m_AffectedProduct, boost.m_Value);
            }
            else
            {
                AddPercentageModifier(boost.m_RewardType, boost.m_AffectedDepartment, boost.m_Value);
            }
        }

        public int GetFlatModifier(BoostBase.RewardType rewardType, Database.Products product)
        {
            // A reward type with no quest contributions yields 0.
            if (m_Modifiers[(int)rewardType] == null)
                return 0;

            return m_Modifiers[(int)rewardType].GetFlatModifier(product);
        }

        public float GetPercentageModifier(BoostBase.RewardType rewardType, Database.LocationTypes department)
        {
            // A reward type with no quest contributions yields the neutral multiplier 1.0.
            if (m_Modifiers[(int)rewardType] == null)
                return 1.0f;

            return m_Modifiers[(int)rewardType].GetPercentageModifier(department);
        }

        public void ClearAllModifiers()
        {
            // Rebuilds the list as one null per reward type, so index (int)rewardType is valid for
            // every type in the later lookups.
            m_Modifiers.Clear();
            for (int i = 0; i < BoostBase.sRewardTypeCounts; i++)
            {
                m_Modifiers.Add(null);
            }
        }
    }

    /// <summary>
    /// Quest-derived totals, rebuilt only by CalculateAllModifiers; the Get methods read it on
    /// every call.
    /// </summary>
    SPreCalculatedModifiers m_PrecalculatedRewards = new SPreCalculatedModifiers();
    
    //Check time of all slots, if one expires it will be reset to make room for a new boost that can be activated
    public void UpdateQuickBoosts(float deltaTime)
    {
        for (int i = 0; i < m_QuickBoostSlots.Count; ++i)
        {
            // The slot's index is passed along with the elapsed time.
            m_QuickBoostSlots[i].UpdateQuickBoost(deltaTime,i);
        }
    }

    public QuickBoostSlot GetBoostSlot(int index)
    {
        // Returns null for out-of-range indices instead of throwing.
        if(index < 0 || index >= m_QuickBoostSlots.Count)
        {
            return null;
        }
        return m_QuickBoostSlots[index];
    }

    //Calculate the combined values of all unlocked quests with persistent boosts
    public void CalculateAllModifiers()
    {
       // Quests that are not in the Grandfathered state add nothing.
       var quests = Database.Instance.GetQuests();

        // Clearing first means each call rebuilds the totals from scratch, and it also makes the
        // table indexable.
        m_PrecalculatedRewards.ClearAllModifiers();
        m_ExtraQuickBoostSlots = 0;
        foreach (Quest quest in quests)
        {
            if (quest.GetQuestState() == Quest.QuestState.Grandfathered)
            {
                if(quest.m_RewardType == BoostBase.RewardType.QuickBoostSlots)
                {
                    // Slot rewards only add to the extra-slot count; they never enter the modifier
                    // table.
                    m_ExtraQuickBoostSlots += quest.m_Value;
                }
                else if(quest.m_RewardType == BoostBase.RewardType.RefreshAll)
                {
                    m_RefreshAllUnlocked[quest.m_AffectedDepartment] = true;
                }
                else
                {
                    m_PrecalculatedRewards.AddModifier(quest);
                }
            }
        }

        //Create temporary boost slots for boosts the player is currently using
        //Needs dynamic size in order to not waste performance
        int slots = Gameplay.Instance.GetQuickBoostSlotCount();
        // Removes slots from the end: with 4 slots and a target of 2, indices 2 and 3 are
        // destroyed. The lower slots keep their boosts.
        while (m_QuickBoostSlots.Count > slots)
        {
            Destroy(m_QuickBoostSlots[slots].gameObject);
            m_QuickBoostSlots.RemoveAt(slots);
        }
        // Adds new empty slots up to the target count.
        for (int i = m_QuickBoostSlots.Count; i < slots; ++i)
        {
            CreateQuickBoostSlot(i);
        }
      
    }

    //Load all QuickBoostSlots from a specified savegame
    public void LoadBoostSlots_Legacy()
    {
        // Assumes at least this many slots already exist.
        int slots = Gameplay.Instance.GetQuickBoostSlotCount();
        for (int i = 0; i < slots; ++i)
        {
            m_QuickBoostSlots[i].LoadBoostSlot_Legacy(i);
        }
    }

    public void LoadBoostSlots(ref SaveGame saveGame)
    {
        int slotCount = Gameplay.Instance.GetQuickBoostSlotCount();
        // Pads the save list with empty entries so that every index up to the slot count can be
        // read in the loop below.
        while (saveGame.boostData.m_BoostSlots.Count < slotCount)
        {
            saveGame.boostData.m_BoostSlots.Add(new SaveGame.BoostSlotData(false, "", 0, 0, false, 0));
        }

        for (int i = 0; i < slotCount; ++i)
        {
            m_QuickBoostSlots[i].LoadBoostSlot(saveGame.boostData.m_BoostSlots[i]);
        }
    }

    private void CreateQuickBoostSlot(int c)
    {
        // The index is used only in the GameObject name.
        GameObject go = new GameObject("QuickBoost Slot " + c);
        go.transform.SetParent(transform);
        QuickBoostSlot slot = go.AddComponent<QuickBoostSlot>();
        m_QuickBoostSlots.Add(slot);
    }

    //Makes all QuickBoostSlots available to the player
    public void UnlockAllBoostSlots()
    {
        // Forces the extra count to 3 and makes sure four slots exist. It never removes slots
        // beyond four.
        m_ExtraQuickBoostSlots = 3;
        int slotCount = m_QuickBoostSlots.Count;
        if (slotCount == 4)
            return;
        for (int i = slotCount; i < 4; ++i)
        {
            CreateQuickBoostSlot(i);
        }
    }

    public void Save(ref SaveGame saveGame)
    {
        int count = m_QuickBoostSlots.Count;
        // Clearing first keeps entries from an earlier save out of the list; each slot then writes
        // through SaveBoostSlot in index order.
        saveGame.boostData.m_BoostSlots.Clear();
        for (int i = 0; i < count; ++i)
        {
            m_QuickBoostSlots[i].SaveBoostSlot(ref saveGame);
        }
    }

    //Accumulates all percentage based boosts (like Production speed) of a given type and WorkDepartment 
    public float GetPercentageModifier(BoostBase.RewardType rewardType, Database.LocationTypes department, bool debugOutput = false)
    {
        float multiplier = 1.0f;

        if (debugOutput)
            Debug.Log("[Boosts] Getting a percentage modifier of type " + rewardType + " for location " + department + ". There are " + m_QuickBoostSlots.Count + " active boosts.");

        // Example: a +50 ProductionSpeed slot boost for this department plus a +20 quest bonus
        // give 1.5 * 1.2 = 1.8.
        if (m_QuickBoostSlots != null && m_QuickBoostSlots.Count > 0)
        {
            for (int i = 0; i < m_QuickBoostSlots.Count; ++i)
            {
                QuickBoostSlot slot = m_QuickBoostSlots[i];

                if(slot == null)
                {
                    if(debugOutput)
                        Debug.Log("[Boosts] Found slot that is null. Skipping.");
        
                    continue;
                }

                var quickBoost = slot.GetQuickBoost();
                if (quickBoost == null)
                {
                    if(debugOutput)
                        Debug.Log("[Boosts] Found boost that is null. Skipping.");
                    continue;
                }

                // InstantMoney boosts never affect a multiplier, even when that type is requested.
                if(quickBoost.m_RewardType == BoostBase.RewardType.InstantMoney)
                {
                    if(debugOutput)
                        Debug.Log("[Boosts] Found Bag of Gold boost. Skipping.");
                    continue;
                }

                if (quickBoost.m_RewardType != rewardType)
                {
                    if(debugOutput)
                        Debug.Log("[Boosts] Found boost with mismatching reward type: " + quickBoost.m_RewardType);
                    continue;
                }

                // Only these types are filtered by department; a matching boost of any other type
                // applies whatever department is asked for.
                if (quickBoost.m_RewardType == BoostBase.RewardType.ProductionSpeed ||
                    quickBoost.m_RewardType == BoostBase.RewardType.BuildingCosts ||
                    quickBoost.m_RewardType == BoostBase.RewardType.SalesPrice ||
                    quickBoost.m_RewardType == BoostBase.RewardType.AutomationCosts)
                {
                    if (quickBoost.m_AffectedDepartment != department)
                    {
                        if (debugOutput)
                            Debug.Log("[Boosts] Found a boost with matching reward type, but the building type doesn't match. It's " + quickBoost.m_RewardType + ".");

                        continue;
                    }
                }

                multiplier *= (100 + quickBoost.m_Value) / 100.0f;
            }
        }
        // The quest-derived multiplier is applied last, on top of all matching slot boosts.
        multiplier *= m_PrecalculatedRewards.GetPercentageModifier(rewardType, department);
        return multiplier;
    }

    //Accumulates all flat boosts (like Production Input/Output) of a given type and productType (Luxusgood/Food/Material...)
    public int GetFlatModifier(BoostBase.RewardType rewardType, Database.Products product)
    {
        int modifier = 0;

        foreach (QuickBoostSlot slot in m_QuickBoostSlots)
        {
            var quickBoost = slot.GetQuickBoost();
            if(quickBoost == null)
            {
                continue;
            }

            if (quickBoost.m_RewardType != rewardType)
            {
                continue;
            }

            // Only these types are filtered by product; other matching flat boosts count for every
            // product.
            if (quickBoost.m_RewardType == BoostBase.RewardType.ProductionInput ||
                quickBoost.m_RewardType == BoostBase.RewardType.ProductionOutput ||
                quickBoost.m_RewardType == BoostBase.RewardType.RecipeCost)
            {
                if (quickBoost.m_AffectedProduct != product)
                {
                    continue;
                }
            }

            modifier += quickBoost.m_Value;
        }
        // Slot values and quest values are summed, e.g. a +2 slot boost and a +1 quest bonus give
        // 3.
        modifier += m_PrecalculatedRewards.GetFlatModifier(rewardType, product);

        return modifier;
    }

    public int GetExtraQuickBoostSlots()
    {
        return m_ExtraQuickBoostSlots;
    }

    public bool HasRefreshAllUnlocked(Database.LocationTypes location)
    {
        // Locations never unlocked by a quest report false.
        if (m_RefreshAllUnlocked.ContainsKey(location))
            return m_RefreshAllUnlocked[location];
        else
            return false;
    }

    public void AddDailyReward(int day)
    {
    }

    public bool IsBoostAvailable()
    {
        // True when at least one slot exists and holds no boost, i.e. a new quick boost has
        // somewhere to go.
        foreach (QuickBoostSlot slot in m_QuickBoostSlots)
        {
            if (slot != null && slot.GetQuickBoost() == null)
            {
                return true;
            }
        }
        return false;
    }
}
