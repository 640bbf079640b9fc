/// <summary>
/// A boost whose requirements count as met once it is unlocked, and which picks an icon name for
/// its reward type. Gameplay checks the requirement only for locked boosts. GetBoostIcon maps each
/// listed reward type to a Database sprite name.
/// </summary>
public class QuickBoost : BoostBase
{
	[UnityEngine.Header("Boost Info")] public bool m_Locked;
	
	public override bool AreRequirementsMet()
	{
		return IsUnlocked();
	}
	
	public bool IsUnlocked()
	{
		// An unlocked boost skips the check. Otherwise the inherited requirement fields are packed
		// into one SRequirement for Gameplay to judge.
		if (!m_Locked) return true;
		else return Gameplay.Instance.AreRequirementsMet(new SRequirement(m_Requirement, m_RequiredDepartment, m_RequiredProduct, m_RequiredQuest, m_RequiredValue));
	}
	
	public string GetBoostIcon()
	{
		if (m_RewardType == RewardType.InstantMoney)
			return Database.Instance.m_PriceIconName;

		if (m_RewardType == RewardType.ProductionOutput)
			return Database.Instance.GetProductSpriteName(m_AffectedProduct);

		if (m_RewardType == RewardType.ProductionSpeed)
			return Database.Instance.m_TimeSpeedIconName;

		if (m_RewardType == RewardType.AutomationDuration)
			return Database.Instance.m_AutomationIconName;

		if (m_RewardType == RewardType.SalesPrice)
			return Database.Instance.m_PriceIconName;

		if (m_RewardType == RewardType.BuildingCosts)
			return Database.Instance.m_BuildingIconName;
		
		if (m_RewardType == RewardType.AutomationCosts)
			return Database.Instance.m_AutomationIconName;
		
		if (m_RewardType == RewardType.QuickBoostDuration)
			return Database.Instance.m_TimeSpeedIconName;
		
		if (m_RewardType == RewardType.RecipeCost)
		{
			// A set product shows its own sprite; Products.None falls back to the price icon.
			if (m_AffectedProduct != Database.Products.None)
				return Database.Instance.GetProductSpriteName(m_AffectedProduct);
			else
				return Database.Instance.m_PriceIconName;
		}
		
		if (m_RewardType == RewardType.StoragePrices)
			return Database.Instance.m_StorageIconName;		
	
		// Reward types not listed above give null, so callers must handle a missing icon name.
		return null;
	}
}
