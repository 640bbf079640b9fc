/*
 * Holds a boost's identifiers, its reward and the one requirement it needs. AreRequirementsMet
 * packs the m_Required fields into an SRequirement and lets Gameplay judge it.
 * GetRewardDescription picks a localization key from the reward type and fills its placeholders.
 */
using UnityEngine;

// Common data of quests and quick boosts: what they reward and what they require
public class BoostBase : MonoBehaviour
{
    public enum RewardType
    {
        InstantMoney,
        ProductionOutput,
        ProductionInput,
        ProductionSpeed,
        AutomationDuration,
        AutomationCosts,
        SalesPrice,
        BuildingCosts,
        RecipeCost,
        StoragePrices,
        StorageSize,
        QuickBoostDuration,
        QuickBoostSlots,
        RefreshAll,
        TreasureChestValue
    }

    /// <summary>
    /// The number of RewardType values, 15 here, counted once when the class is first used.
    /// </summary>
    public static int sRewardTypeCounts = System.Enum.GetValues(typeof(RewardType)).Length;

    public enum RequirementType
    {
        None,
        MinSold,
        MinStationCount,
        MinQuickBoostsUsed,
        MinTreasureChestsFound,
        MinAutomationCount,
        MinMoneyInBank,
        MinStorage
    }

    /// <summary>
    /// A plain bundle of one requirement's values, passed to Gameplay.AreRequirementsMet, which
    /// decides how each field is used.
    /// </summary>
    public class SRequirement
    {
        public RequirementType m_Requirement;
        public Database.LocationTypes m_Department;
        public Database.Products m_Product;
        public string m_Quest;
        public int m_Value;

        public SRequirement(RequirementType requirement, Database.LocationTypes department, Database.Products product, string quest, int value)
        {
            m_Requirement = requirement;
            m_Department = department;
            m_Product = product;
            m_Quest = quest;
            m_Value = value;
        }
    }

    /// <summary>
    /// m_ID also serves as the localization key for a quick boost's name in QuickBoostButton.
    /// </summary>
    [Header("Boost")]
    public string m_ID = string.Empty;
    public string m_ShortID = string.Empty;
    public string m_GroupID = string.Empty;

    [Header("Reward")]
    public RewardType m_RewardType;
    public Database.LocationTypes m_AffectedDepartment;
    public Database.Products m_AffectedProduct;
    public int m_Value;

    [Header("Requirement")]
    public RequirementType m_Requirement;
    public Database.LocationTypes m_RequiredDepartment;
    public Database.Products m_RequiredProduct;
    public string m_RequiredQuest = string.Empty;
    public int m_RequiredValue;

    /// <summary>
    /// Virtual, so derived boost types can replace the check.
    /// </summary>
    public virtual bool AreRequirementsMet()
    {
        return Gameplay.Instance.AreRequirementsMet(new SRequirement(m_Requirement, m_RequiredDepartment, m_RequiredProduct, m_RequiredQuest, m_RequiredValue));
    }

    public string GetID()
    {
        return m_ID;
    }

    // Localized "RewardType_<type>" text; XX = signed value, PP = product, SS = location
    public string GetRewardDescription(BoostBase boost)
    {
        // the Bag of Gold quick boost pays gold over its time; a quest's InstantMoney value raises that gold
        string text = Localization.Get("RewardType_" + boost.m_RewardType + (boost is QuickBoost && boost.m_RewardType == RewardType.InstantMoney ? "_QuickBoost" : ""));
        // The format "+0;-0;0" signs the value: 25 gives "+25", -10 gives "-10" and 0 gives "0".
        // The text is built from the boost passed in, not from this object.
        text = text.Replace("XX", boost.m_Value.ToString("+0;-0;0"));
        if (text.IndexOf("PP") >= 0)
        {
            // Products.None reads as the "AllProducts" text, and LocationTypes.None below as
            // "AllLocations". Example key: a QuickBoost with InstantMoney uses
            // "RewardType_InstantMoney_QuickBoost", while other boosts use e.g.
            // "RewardType_SalesPrice".
            text = text.Replace("PP", boost.m_AffectedProduct == Database.Products.None ? Localization.Get("AllProducts") : Database.Instance.GetProductName(boost.m_AffectedProduct));
        }
        if (text.IndexOf("SS") >= 0)
        {
            text = text.Replace("SS", boost.m_AffectedDepartment == Database.LocationTypes.None ? Localization.Get("AllLocations") : Database.GetLocationName(boost.m_AffectedDepartment));
        }
        return text;
    }
}
