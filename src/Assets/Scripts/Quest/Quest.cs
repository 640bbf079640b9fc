/// <summary>
/// Quest states: Inactive before acceptance, Default while in progress, then Done or Grandfathered.
/// </summary>
public class Quest : BoostBase
{
	[UnityEngine.Header("Quest Task")] public BoostBase.RequirementType m_TaskType;	
	public Database.Products m_TaskProduct;
	
	public int m_TaskValue;
	
	//--
	public enum QuestState
	{
		Default,
		Done,
		Grandfathered,
		Inactive
	}

	private QuestState m_QuestState = QuestState.Inactive;
	
	private int m_InitialGlobalTaskValue;
	private System.UInt64 m_CurrentTaskValue;
	
	public void ActivateQuest()
	{
		m_QuestState = QuestState.Default;
		
		GetInitialTaskValue();
	}
	
	public void DeactivateDefaultQuest()
	{
		if (m_QuestState == QuestState.Default)
			m_QuestState = QuestState.Inactive;
	}
	
	public void DeactivateQuest()
	{
		m_QuestState = QuestState.Inactive;
	}
	
	/// <summary>
	/// Sets the baseline for counters tracked by difference (MinSold, MinAutomationCount) to the
	/// current global total. Types read as absolute values keep a baseline of 0.
	/// </summary>
	void GetInitialTaskValue()
	{
		m_InitialGlobalTaskValue = 0;
		
		if (m_TaskType == RequirementType.MinSold)
		{
			m_InitialGlobalTaskValue = Gameplay.Instance.GetProductSold(m_TaskProduct);
		}
		if (m_TaskType == RequirementType.MinStationCount)
		{
			m_InitialGlobalTaskValue = 0;
		}
		if (m_TaskType == RequirementType.MinQuickBoostsUsed)
		{
			m_InitialGlobalTaskValue = 0;
		}
		if (m_TaskType == RequirementType.MinTreasureChestsFound)
		{
			m_InitialGlobalTaskValue = 0;
		}
		if (m_TaskType == RequirementType.MinAutomationCount)
		{
			m_InitialGlobalTaskValue = Gameplay.Instance.GetBuildingsAutomated();
		}
		if (m_TaskType == RequirementType.MinMoneyInBank)
		{
			m_InitialGlobalTaskValue = 0;
		}
		if (m_TaskType == RequirementType.MinStorage)
		{
			m_InitialGlobalTaskValue = 0;
		}
	}
	
	public QuestState GetQuestState()
	{
		return m_QuestState;
	}

	/// <summary>
	/// A Default or Inactive quest is left unchanged unless force is set.
	/// </summary>
	public void Grandfather(bool force = false)
	{
		// + only grandfather if not done yet
		// + if done, we keep it done because whatever player achieved belongs to him 
		if (m_QuestState == QuestState.Done || force)
		{
			m_QuestState = QuestState.Grandfathered;
		}
	}
	
	public string GetQuestDescription()
	{
		string resultString = string.Empty;
		
		if (m_TaskType == RequirementType.MinSold)
		{
			resultString = Localization.Get("Sell_XX_PP");
		}
		
		if (m_TaskType == RequirementType.MinStationCount)
		{
			resultString = Localization.Get("Quest_HaveProductionSlots_XX_SS");
		}
		
		if (m_TaskType == RequirementType.MinQuickBoostsUsed)
		{
			resultString = Localization.Get("Use_XX_QuickBoosts");
		}
		
		if (m_TaskType == RequirementType.MinTreasureChestsFound)
		{
			resultString = Localization.Get("Quest_FindTreasureChests_XX");
		}
		
		if (m_TaskType == RequirementType.MinMoneyInBank)
		{
			resultString = Localization.Get("Have_XX_InTheBank");
			// Money replaces XX first with its own format, so the generic number replacement below
			// finds no XX left.
			if (resultString.IndexOf("XX") >= 0)
			{
				resultString = resultString.Replace("XX", Gameplay.FormatMoneyString((ulong)m_TaskValue, false));
			}
		}
		
		if (m_TaskType == RequirementType.MinAutomationCount)
		{
			resultString = Localization.Get("Automate_XX_Buildings");		
		}
		
		if (m_TaskType == RequirementType.MinStorage)
		{
			resultString = Localization.Get("Have_XX_Storage");
		}
		
		//--
		if (resultString.IndexOf("XX") >= 0)
		{
			resultString = resultString.Replace("XX", Gameplay.FormatNumberString(m_TaskValue));
		}
		if (resultString.IndexOf("PP") >= 0)
		{
			resultString = resultString.Replace("PP", Database.Instance.GetProductName(m_TaskProduct));
		}
		if (resultString.IndexOf("SS") >= 0)
		{
			resultString = resultString.Replace("SS", Database.GetLocationName(m_AffectedDepartment));
		}
		
		//--
		if (resultString.Length > 0)
			return resultString;
		
		//--
		return m_TaskType.ToString();
	}
	
	//--
	public float GetProgressValue()
	{
		// The ratio is not clamped: a Done quest with progress past m_TaskValue gives more than 1.
		// A zero m_TaskValue yields infinity or NaN, since float division does not throw.
		if (m_QuestState == QuestState.Inactive)
			return 0.0f;
		else
			return (float)m_CurrentTaskValue / (float)m_TaskValue;
	}
	
	public string GetProgressString()
	{
		string resultString = string.Empty;
		
		// + return 0% if the quest is inactive
		// + return completed if quest state is done (can happen after the task value from database changed!)
		// + return Active if the quest is grandfathered
		// + else convert m_CurrentTaskValue and m_TaskValue into a printable string
		if (m_QuestState == QuestState.Inactive)
		{
			return "0%";
		}
		else
		if (m_QuestState == QuestState.Done)
		{
			return Localization.Get("Quest_Status_Completed");
		}
		else
		if (m_QuestState == QuestState.Grandfathered)
		{
			return "Active";
		}
		else
		{
			resultString = Gameplay.FormatNumberString((int)m_CurrentTaskValue) + " / " + Gameplay.FormatNumberString(m_TaskValue);
		}
		
		return resultString;
	}
	
	/// <summary>
	/// Same state handling as GetProgressString; only the separator text differs.
	/// </summary>
	public string GetProgressString_Access()
	{
		string resultString = string.Empty;
		
		// + return 0% if the quest is inactive
		// + return completed if quest state is done (can happen after the task value from database changed!)
		// + return Active if the quest is grandfathered
		// + else convert m_CurrentTaskValue and m_TaskValue into a printable string
		if (m_QuestState == QuestState.Inactive)
		{
			return "0%";
		}
		else
		if (m_QuestState == QuestState.Done)
		{
			return Localization.Get("Quest_Status_Completed");
		}
		else
		if (m_QuestState == QuestState.Grandfathered)
		{
			return "Active";
		}
		else
		{
			resultString = Gameplay.FormatNumberString((int)m_CurrentTaskValue) + ", of " + Gameplay.FormatNumberString(m_TaskValue);
		}
		
		return resultString;
	}
	
	/// <summary>
	/// MinSold and MinAutomationCount add the change since the last call. For example, baseline 40
	/// sold and now 55 adds 15, and 55 becomes the new baseline. The other types assign an absolute
	/// total and zero both values, so the shared addition adds nothing.
	/// </summary>
	public void UpdateProgress()
	{
		// only update for active quest, state != Inactive
		if (m_QuestState == QuestState.Inactive || m_QuestState == QuestState.Done || m_QuestState == QuestState.Grandfathered)
			return;
		
		//--
		int newGlobalTaskValue = 0;
		
		// + values that do not need to be 0'ed
		if (m_TaskType == RequirementType.MinSold)
		{
			newGlobalTaskValue = Gameplay.Instance.GetProductSold(m_TaskProduct);
		}
		
		
		// + values that need to be 0'ed
		if (m_TaskType == RequirementType.MinStationCount)
		{
			m_CurrentTaskValue = (System.UInt64)Gameplay.Instance.GetSlotCountForLocation(m_AffectedDepartment);
			m_InitialGlobalTaskValue = 0;
			newGlobalTaskValue = 0;
		}
		
		if (m_TaskType == RequirementType.MinQuickBoostsUsed)
		{
			m_CurrentTaskValue = (System.UInt64)Gameplay.Instance.GetUsedQuickBoostCount();
			m_InitialGlobalTaskValue = 0;
			newGlobalTaskValue = 0;
		}
		
		if (m_TaskType == RequirementType.MinTreasureChestsFound)
		{
			m_CurrentTaskValue = (System.UInt64)Gameplay.Instance.GetTreasureChestFoundCount();
			m_InitialGlobalTaskValue = 0;
			newGlobalTaskValue = 0;
		}
		
		if (m_TaskType == RequirementType.MinAutomationCount)
		{
			newGlobalTaskValue = Gameplay.Instance.GetBuildingsAutomated();
		}
		
		if (m_TaskType == RequirementType.MinMoneyInBank)
		{
			m_CurrentTaskValue = Gameplay.Instance.GetMoney();
			m_InitialGlobalTaskValue = 0;
			newGlobalTaskValue = 0;
		}
		
		if (m_TaskType == RequirementType.MinStorage)
		{
			m_CurrentTaskValue = (System.UInt64)Gameplay.Instance.GetStorage();
			m_InitialGlobalTaskValue = 0;
			newGlobalTaskValue = 0;
		}
		
		
		//--
		m_CurrentTaskValue += (System.UInt64)(newGlobalTaskValue - m_InitialGlobalTaskValue);
		// Keeping the new baseline means the next call counts only further changes.
		m_InitialGlobalTaskValue = newGlobalTaskValue;
		
		//--
		if (m_CurrentTaskValue >= (System.UInt64)m_TaskValue)
		{
			CompleteQuest();
		}
	}
	
	/// <summary>
	/// Done quests still count here. Only MinQuickBoostsUsed is treated as boost related.
	/// </summary>
	public bool IsActiveBoostQuest()
	{
		// Quest is ActiveQuest if it is active or done, if it is inactive or grandfathered it is not an active quest
		if (m_QuestState == QuestState.Inactive || m_QuestState == QuestState.Grandfathered)
			return false;
		
		// define all quests that relate to boosts, this data is not stored elsewhere and we need some form of data
		// to filter active non boost quests for quest boost updates (we do not want to update all quests because that is
		// just useless)
		if (m_TaskType == RequirementType.MinQuickBoostsUsed)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// The early return stops repeat calls from adding the ID again or sending the analytics events
	/// twice.
	/// </summary>
	void CompleteQuest()
	{
		if (m_QuestState == QuestState.Done) return;
		
		m_QuestState = Quest.QuestState.Done;
		
		// added, because quest save file need completed quests in a list
		SaveGame.saveGame.questData.finishedQuests.Add(m_ID);
		SaveGame.saveGame.questData.activeQuests.Remove(m_ID);

#region Analytics         
        string questID = m_ID;

        int playTime = Gameplay.Instance.GetTotalPlayTimeInSecs();     // total play time
        int resetCount = Gameplay.Instance.GetTotalResetCount();
        
        UnityEngine.Analytics.Analytics.CustomEvent("Quest_Completed", new System.Collections.Generic.Dictionary<string, object>		
		{
            { "questID", questID },
		    { "totalPlayTime", playTime },
		    { "totalResetCount", resetCount }
        });
        
        UniversalAnalytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Event);
        UniversalAnalytics.gua.addScreenName("Castle");
        UniversalAnalytics.gua.addEventCategory("Quests");
        UniversalAnalytics.gua.addEventAction("Quest_Completed");
        UniversalAnalytics.gua.addEventLabel(questID);
        UniversalAnalytics.gua.sendHit();
#endregion
	}
	
	//--
	public void LoadState_Legacy()
	{
		// Progress is stored as int under "Quest_<id>_Progress". Re-baselining afterwards means
		// totals reached before loading are not counted again.
		m_QuestState = (QuestState)LoadAndSave.LoadValue<int>("Quest_" + m_ID, (int)QuestState.Inactive);
		
		m_CurrentTaskValue = (System.UInt64)LoadAndSave.LoadValue<int>("Quest_" + m_ID + "_Progress", 0);
		
		GetInitialTaskValue();
	}
	
	public void LoadData(ref SaveGame saveGame)
	{
		m_QuestState = saveGame.questData.GetQuestState(m_ID);
		
		// Progress is read only for Default and Done quests, matching what SaveQuest writes.
		if (IsActiveQuest())
		{
			m_CurrentTaskValue = saveGame.activeQuestData.GetQuestProgressData(ref m_ID).p;
		}

		GetInitialTaskValue();
	}
	
	/// <summary>
	/// Each saved state goes into exactly one list. Progress is stored for Default and Done.
	/// </summary>
	public void SaveQuest(ref SaveGame saveGame)
	{
		// only save if quest was accepted previously
		if (m_QuestState == QuestState.Inactive)
			return;
		
		// + if grandfathered we store that -> other than old saving system we can store grandfathered quest for ever
		// (we can just take away the quests that should not be active anymore
		if (m_QuestState == QuestState.Grandfathered)
		{
			saveGame.questData.grandFatheredQuests.Add(m_ID);
		}
			
		// + if done we store that as well, no need to store progress on quests but we store if it was done before, we need it to read out quest done
		// (this was previously stored, note that this all within the same quest id space so that can apparently never intersect)
		// + either we read out completed quests and do some extra stuff or we read out active quests / progress and update completed quest from it, so basically
		// both things read from the same value, so that excludes each other, even if both the same
		if (m_QuestState == QuestState.Done)
		{
			saveGame.questData.finishedQuests.Add(m_ID);
		}
		
		if (m_QuestState == QuestState.Default)
		{
			saveGame.questData.activeQuests.Add(m_ID);
		}
		
		//--
		if (IsActiveQuest())
		{
			saveGame.activeQuestData.SetQuestProgress(ref m_ID, m_CurrentTaskValue);
		}
	}

	/// <summary>
	/// Builds the same key format as the per-quest save. Sell_ groups get a two digit index, for
	/// example index 3 gives Quest_Sell_03. RefreshAll_ groups get none, and others get the plain
	/// number.
	/// </summary>
	public static void SaveActiveQuestFromCloudString(string groupID, int index, string progressData)
	{
		string questIDWithIndex = "Quest_" + groupID;
		if (groupID.IndexOf("Sell_") == 0)		// sell quest has always 2 integers
		{
			questIDWithIndex += index.ToString("00");
		}
		else
		if (groupID.IndexOf("RefreshAll_") == 0)          // refreshAll_x has no index
		{
			// no extra info
		}
		else
		{
			questIDWithIndex += index.ToString("0");
		}

		// The state is always written as Default, whatever the cloud data held.
		LoadAndSave.SaveValue<int>(questIDWithIndex, (int)QuestState.Default);
		long progressValue = 0;
		// The progress is hex, for example "1F" becomes 31. On a parse failure TryParse leaves 0,
		// and the value is truncated to int when saved.
		long.TryParse(progressData, System.Globalization.NumberStyles.HexNumber, null, out progressValue);
		LoadAndSave.SaveValue<int>(questIDWithIndex + "_Progress", (int)progressValue);

		if (Gameplay.m_Debug_CloudSave)
		{
			UnityEngine.Debug.Log("[Cloud Save] Active quest: " + questIDWithIndex + " with progress: " + progressValue);
		}
	}
	
	public void QuickSave(ref SaveGame saveGame)
	{
		// only save if state is Default == active quest
		if (!IsActiveQuest()) return;
		
		saveGame.activeQuestData.SetQuestProgress(ref m_ID, m_CurrentTaskValue);
	}

	public bool IsActiveQuest()
	{
		return m_QuestState == QuestState.Default || m_QuestState == QuestState.Done;
	}
	
	public void Load(ref SaveGame saveGame)
	{
	}

	/// <summary>
	/// Uses the same key scheme as SaveActiveQuestFromCloudString, so both must change together.
	/// </summary>
	public static void SaveGrandfathered(string groupID, int index)
	{
		string questIDWithIndex = "Quest_" + groupID;
		if (groupID.IndexOf("Sell_") == 0)		// sell quest has always 2 integers
		{
			questIDWithIndex += index.ToString("00");
		}
		else
		if (groupID.IndexOf("RefreshAll_") == 0)          // refreshAll_x has no index
		{
			// no extra info
		}
		else
		{
			questIDWithIndex += index.ToString("0");
		}

		LoadAndSave.SaveValue<int>(questIDWithIndex, (int)QuestState.Grandfathered);
	}
}
