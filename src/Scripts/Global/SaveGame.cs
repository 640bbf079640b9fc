/*
 * Keeps game state in Unity PlayerPrefs as JSON strings, one key per data block, and can pack all
 * blocks into one portable text string and restore them from it. Reset builds fresh blocks with
 * their defaults and registers them in m_AllData, which SaveAll and LoadAll walk; Awake publishes
 * the static instance and then loads once. Stored blocks are read only while the integer under
 * Save_HasSaveGame equals saveGameVersion; otherwise the defaults stay. The export string
 * interleaves key lines and JSON lines, swaps line breaks for marker text, shifts every character
 * by one and appends a checksum, which import checks before writing the keys back and reloading.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;

public class SaveGame : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the nested Load and SaveAll read m_DebugOutput through this field, so it must
	/// be assigned before any load runs.
	/// </summary>
	public static SaveGame saveGame;

    public bool m_DebugOutput;

    /// <summary>
    /// The public block fields are replaced by new objects on every Reset, and LoadAll always calls
    /// Reset, so references cached elsewhere go stale after a load or import.
    /// </summary>
    public TutorialData tutorialData;
    public PrincessData princessData;
    public PlayerData_HighFrequency playerData_HighFrequency;
    public PlayerData_LowFrequency playerData_LowFrequency;
    public QuestData questData;
    public ActiveQuestData activeQuestData;
    public BoostData boostData;
    public List<LocationData> locationData = new List<LocationData>();

    /// <summary>
    /// Filled only by Reset; SaveAll and LoadAll iterate it, so before the first Reset SaveAll
    /// writes only the version flag.
    /// </summary>
    private List<SaveGameData> m_AllData = new List<SaveGameData>();

    // This value needs to be increased to force a full reset of all saved data on game startup
    private static int saveGameVersion = 2;
    
    /// <summary>
    /// JsonUtility serializes the public fields of each derived block, plus private ones marked
    /// SerializeField; m_SaveID is private without that attribute, so it never appears in the JSON
    /// and survives FromJsonOverwrite.
    /// </summary>
    public class SaveGameData
	{
        public SaveGameData(string saveID)
		{
            m_SaveID = saveID;
        }

        public string Save()
        {
            // The false argument keeps the JSON compact on a single line, which the export format
            // relies on, since it pairs one key line with one data line.
            string data = JsonUtility.ToJson(this, false);
            // This writes the key but does not flush to disk; SaveAll calls PlayerPrefs.Save
            // afterwards.
            PlayerPrefs.SetString(m_SaveID, data);
            return data;
        }

        public string GetSaveID()
		{
            return m_SaveID;
        }

        public void Load(string loadString )
        {
            if (saveGame.m_DebugOutput)
            {
                Debug.LogFormat("Loading {0} as {1}", GetSaveID(), loadString);
            }
            // PlayerPrefs.GetString returns an empty string for a missing key, so such a block
            // keeps the defaults set by its constructor.
            if (loadString.Length > 0)
            {
                // Only the fields present in the JSON are overwritten, so a field added after a
                // save was made keeps its default value.
                JsonUtility.FromJsonOverwrite(loadString, this);
            }
        }

        private string m_SaveID = string.Empty;
    }

    public class TutorialData : SaveGameData
    {
        public bool m_FirstGameEver_Shown = false;
        public bool m_HasTriedBoosts = false;
        public bool m_HasAutomatedBuildings = false;
        public bool m_MarketHallTip_Shown = false;
        public bool m_HasSoldSomething = false;
        public bool m_TimeToClaimQuests_Shown = false;
        public bool m_HowToHarvest_Shown = false;
        public bool m_CastleScreen_Shown = false;
        public bool m_UpgradesScreen_Shown = false;
        public bool m_Princess_Shown = false;
        public bool m_Homestead_Shown = false;

        public int m_CurrentHelpArrowTutorialId = 0;
        public int m_CurrentHelpArrowScreen = 0;
        public int m_CurrentHelpArrowTarget = 0;

        public List<TipsManagement.SQueuedTip> m_QueuedTips = new List<TipsManagement.SQueuedTip>();

        public TutorialData(string saveID) : base(saveID)
        {
        }
    }

    public class PrincessData : SaveGameData
    {
        public int m_StampLevel = 0;
        public string m_LastSavedTimeStamp = string.Empty;
        public string m_LastDeductionTimestamp = string.Empty;

        public PrincessData(string saveID) : base(saveID)
        {
        }
    }

    public class PlayerData_HighFrequency : SaveGameData
    {
        public ulong m_Money = 1000;
        public float m_ChestTimer = 300.0f;
        public List<int> m_ProductsInStorage = new List<int>();
        public List<int> m_ProductsSold = new List<int>();
        public List<bool> m_RecipeOwned = new List<bool>();

        public PlayerData_HighFrequency(string saveID) : base(saveID)
        {
            // Fills one entry per product index, giving a new game a zero count and no recipe for
            // every product.
            for( int i=0; i<Database.sProductCount; ++i )
            {
                m_ProductsInStorage.Add(0);
                m_ProductsSold.Add(0);
                m_RecipeOwned.Add( false );
            }
        }
    }

    public class PlayerData_LowFrequency : SaveGameData
    {
        public int m_AdFree = 0;
        public int m_SuppressRateAppScreen = 0;
        public int m_UsedWelcomeOffer = 0;
        public string m_TimeOfLastSave = string.Empty;
        public int m_PacksPurchasedSmall = 0;
        public int m_PacksPurchasedMedium = 0;
        public int m_PacksPurchasedLarge = 0;
        public int m_PacksPurchasedXtraLarge = 0;
        public int m_AdOffersShown = 0;
        public int m_AdOffersTaken = 0;
        public int m_QuickBoostsUsed = 0;
        public int m_TreasureChestOpenedCount = 0;
        public int m_BuildingsAutomated = 0;
        public bool m_HasActiveGame = false;
        public int m_GameResetCounter = 0;
        public int m_CurrentEstateLevel = -1;
        public int m_Storage = 100;
        public int m_StoragePerExtension = 100;
        public List<bool> m_LocationOwned = new List<bool>();

        public PlayerData_LowFrequency(string saveID) : base(saveID)
        {
            // Fills one flag per location index, so a new game starts owning none.
            for (int i = 0; i < Database.sLocationCount; ++i)
            {
                m_LocationOwned.Add(false);
            }
        }
    }

    // Converting floats to ints, as int values are not converted due to culture specific issues.
    public static int ConvertFloatSave(float val)
    {
        // Keeps two decimals by flooring: 1.234 becomes 123 and loads back as 1.23, while -1.234
        // becomes -124 and loads back as -1.24.
        return Mathf.FloorToInt(val*100.0f);
    }

    public static float ConvertFloatLoad(int val)
    {
        return val / 100.0f;
    }

    public static int ConvertBoolSave(bool val)
    {
        return val ? 1 : 0;
    }

    public static bool ConvertBoolLoad(int val)
    {
        // Any positive value reads as true; zero and negative values read as false.
        return val > 0? true : false;
    }

    public void Reset()
    {
        // These strings are the PlayerPrefs keys, so renaming one leaves the existing saved data
        // under the old key unread.
        tutorialData = new TutorialData("Save_TutorialData");
        princessData = new PrincessData("Save_PrincessData");
        playerData_HighFrequency = new PlayerData_HighFrequency("Save_PlayerDataHF");
        playerData_LowFrequency = new PlayerData_LowFrequency("Save_PlayerDataLF");
        questData = new QuestData("Save_QuestData");
        activeQuestData = new ActiveQuestData("Save_ActiveQuestData");
        boostData = new BoostData("Save_BoostData");
        
        locationData.Clear();
        for( int i=0; i<Database.sLocationCount; ++i )
        {
            // Each location's key is the name of the enum member with index i, so renaming or
            // reordering Database.LocationTypes changes which stored data a location loads.
            locationData.Add( new LocationData(((Database.LocationTypes)i).ToString()) );
        }

        // Cleared first so that repeated calls, one per LoadAll, do not register blocks twice.
        m_AllData.Clear();
        m_AllData.Add(tutorialData);
        m_AllData.Add(princessData);
        m_AllData.Add(playerData_HighFrequency);
        m_AllData.Add(playerData_LowFrequency);
        m_AllData.Add(questData);
        m_AllData.Add(activeQuestData);
        m_AllData.Add(boostData);
        for( int i=0; i<Database.sLocationCount; ++i )
        {
            m_AllData.Add(locationData[i]);
        }
    }

    public void RemoveSaveGame()
    {
        // Only the flag is removed; the block keys remain, but HasLocalSaveGame then returns
        // false, so LoadAll ignores them until SaveAll overwrites them.
        PlayerPrefs.DeleteKey("Save_HasSaveGame");
        PlayerPrefs.Save();
    }

    public bool HasLocalSaveGame()
    {
        // A flag of 1 written under an older saveGameVersion compares unequal to 2, so LoadAll
        // keeps the defaults.
        return PlayerPrefs.GetInt("Save_HasSaveGame", 0) == saveGameVersion;
    }

    public void SaveAll()
    {
        PlayerPrefs.SetInt("Save_HasSaveGame", saveGameVersion);

        for(int i=0; i<m_AllData.Count; ++i)
        {
            m_AllData[i].Save();
        }

        PlayerPrefs.Save();

        if (saveGame.m_DebugOutput)
        {
            Debug.Log("Saved.");
        }
    }

    public string SaveToExportString()
    {
        StringBuilder builder = new StringBuilder();

        // Each block adds two lines, key then JSON; this order differs from m_AllData, but import
        // stores each block by its key, so only the pairing matters.
        builder.AppendLine(tutorialData.GetSaveID());
        // Save also writes the block to PlayerPrefs as a side effect of exporting.
        builder.AppendLine(tutorialData.Save());
        builder.AppendLine(princessData.GetSaveID());
        builder.AppendLine(princessData.Save());
        builder.AppendLine(playerData_HighFrequency.GetSaveID());
        builder.AppendLine(playerData_HighFrequency.Save());
        builder.AppendLine(playerData_LowFrequency.GetSaveID());
        builder.AppendLine(playerData_LowFrequency.Save());

        for (int i = 0; i < Database.sLocationCount; ++i)
        {
            builder.AppendLine( locationData[i].GetSaveID());
            builder.AppendLine( locationData[i].Save());
        }

        builder.AppendLine(questData.GetSaveID());
        builder.AppendLine(questData.Save());
        builder.AppendLine(activeQuestData.GetSaveID());
        builder.AppendLine(activeQuestData.Save());
        builder.AppendLine(boostData.GetSaveID());
        builder.AppendLine(boostData.Save());

        // First encrypt all line breaks and stuff
        builder.Replace("\n", "***");
        // AppendLine may end lines with a carriage return before the newline, so that character
        // gets a marker as well.
        builder.Replace("\r", "|||");
        builder.Replace("\t", "@@@");

        // Then run the encryption across all characters.
        for (int i = 0; i < builder.Length; ++i)
        {
            if (builder[i] == '\n' || builder[i] == '\t' || builder[i] == '\r' )
            {
                continue;
            }

            // Shifts each character up by one, e.g. '{' becomes '|' and the "***" markers become
            // "+++".
            builder[i] = (char) (builder[i] + 1);
        }

        // The checksum covers the shifted text, the same text that import hashes before shifting
        // back.
        string hashComputed = GetChecksum(builder.ToString()).ToString();
        builder.AppendFormat("???{0}", hashComputed);

        return builder.ToString();
    }

    // Same on every run (string.GetHashCode is not on .NET), so a cloud save still loads after a restart
    static int GetChecksum(string text)
    {
        // Example: for "ab" the hash goes 0*31+97 = 97, then 97*31+98 = 3105; longer strings wrap
        // around under the default unchecked integer overflow, so the result can be negative.
        int hash = 0;
        foreach (char c in text)
        {
            hash = hash * 31 + c;
        }
        return hash;
    }

    public bool LoadFromImportString(string saveDataAsString)
    {
        // Removes whitespace around a pasted string so the checksum is the last thing in it.
        saveDataAsString = saveDataAsString.Trim();

        // Find the part of the string containing the checksum.
        int checkSumBegins = saveDataAsString.LastIndexOf("???");

        // If we could not find the checksum then abort.
        if(checkSumBegins < 0 || checkSumBegins >= saveDataAsString.Length)
        {
            return false;
        }

        // Chop off the checksum from the save data, and reassemble it into checkSum again.
        StringBuilder dataString = new StringBuilder(saveDataAsString, 0, checkSumBegins, checkSumBegins);
        // Adding 3 skips the marker. The last occurrence is used because the shifted data can
        // contain '?', a shifted '>', while the checksum's digits and minus sign cannot.
        checkSumBegins += 3;
        string checkSum = saveDataAsString.Substring(checkSumBegins, saveDataAsString.Length - checkSumBegins);

        // Compute a hash code to check against.
        string hashComputed = GetChecksum(dataString.ToString()).ToString();

        // If the checksums do not match then abort.
        if ( checkSum.CompareTo( hashComputed ) != 0 )
        {
            // This is logged even without debug output; returning false leaves PlayerPrefs and the
            // loaded blocks unchanged.
            Debug.LogFormat("Checksum invalid. Calculated {0} but it should be {1}", hashComputed, checkSum);
            return false;
        }

        if( saveGame.m_DebugOutput )
        {
            Debug.Log("Valid Checksum");
        }

        // Now we undo the easy encryption that makes it harder to modify the save file on the user side.
        for( int i=0; i < dataString.Length; ++i )
        {
            if (dataString[i] == '\n' || dataString[i] == '\t' || dataString[i] == '\r')
            {
                continue;
            }

            // Undoes the one-character shift before the markers are turned back into line breaks.
            dataString[i] = (char)(dataString[i] - 1);
        }

        dataString.Replace("***", "\n");
        dataString.Replace("|||", "\r");
        dataString.Replace("@@@", "\t");

        // Writing the current version flag makes the LoadAll below accept the keys imported next.
        PlayerPrefs.SetInt("Save_HasSaveGame", saveGameVersion);

        // With N blocks the text splits into 2N lines plus one trailing empty entry after the
        // final newline; the Length-1 bound stops the pair loop before that entry.
        string[] saveGameEntries = dataString.ToString().Split('\n');
        for (int i = 0; i < (saveGameEntries.Length-1); i+=2)
        {
            if (saveGame.m_DebugOutput)
            {
                Debug.LogFormat("Saving {0} key as {1}", saveGameEntries[i].Trim(), saveGameEntries[i + 1].Trim());
            }

            // Trim removes a carriage return left over from a two-character line ending, so keys
            // match the names in Reset.
            PlayerPrefs.SetString(saveGameEntries[i].Trim(), saveGameEntries[i + 1].Trim());
        }

        // Rebuilds every block and reads the keys just written; they are not flushed to disk here.
        LoadAll();

        if (saveGame.m_DebugOutput)
        {
            Debug.Log("Farm Building Count: " + locationData[(int)Database.LocationTypes.Farm].buildingData.Count.ToString("0"));
        }

        return true;
    }

    public void LoadAll()
    {
        int adFree = 0;
        int usedWelcomeOffer = 0;

        // Don't overwrite the adFree and welcome-offer flags when loading save game data.
        if( playerData_LowFrequency != null )
        {
            // Captured before Reset replaces the block, so the current purchase flags carry over.
            adFree = playerData_LowFrequency.m_AdFree;
            usedWelcomeOffer = playerData_LowFrequency.m_UsedWelcomeOffer;
        }

        // In very particular cases, the playerData_LowFrequency might not contain the correct flags, so let's query them directly from IAPSystem in that case.
        if (IAPSystem.Temp_Adfree_Helper_JalnenixDontUse)
            adFree = 1;

        if (IAPSystem.Temp_HasWelcomeOffer_Helper_JalnenixDontUse)
            usedWelcomeOffer = 1;

        // Reset discards the current blocks, which is why the flags were read beforehand.
        Reset();

        // Applied before the version check so they also hold when there is no save to load.
        playerData_LowFrequency.m_AdFree = adFree;
        playerData_LowFrequency.m_UsedWelcomeOffer = usedWelcomeOffer;

        if ( !HasLocalSaveGame() ) { return; }

        for ( int i = 0; i<m_AllData.Count; ++i )
        {
            // When a save exists, the loaded m_UsedWelcomeOffer replaces the value set above; only
            // m_AdFree is put back afterwards when it loads as 0.
            m_AllData[i].Load(PlayerPrefs.GetString(m_AllData[i].GetSaveID()));
        }

        // Keep the ad-free flag if the loaded data does not contain it.
        if (playerData_LowFrequency.m_AdFree == 0)
            playerData_LowFrequency.m_AdFree = adFree;
        
    }

    void Awake()
    {
        // Assigned before LoadAll because SaveGameData.Load reads m_DebugOutput through this
        // static field.
        saveGame = this;
        LoadAll();
    }

    //--
    // Farm data related stuff.
    //--
    [System.Serializable]
    public class BuildingData
    {
        public BuildingData()
        {
        }

        public int ad;

        public int pc;

        public int co;

        public int p;

        public int m = 1;

        public int at = -1;

        public int rwt = -1;
    }

    public class LocationData : SaveGameData
    {
        /// <summary>
        /// Elements are BuildingData, which carries the Serializable attribute, so JsonUtility
        /// writes them inside this block; the list is empty by default.
        /// </summary>
        public List<BuildingData> buildingData = new List<BuildingData>();

        public LocationData(string saveID) : base( saveID )
        {
        }
    }

    public class QuestData : SaveGameData
    {
        public List<string> grandFatheredQuests = new List<string>();
        public List<string> activeQuests = new List<string>();
        public List<string> finishedQuests = new List<string>();

        public QuestData( string saveID ) : base( saveID )
        {
        }

        /// <summary>
        /// Only empties the lists in memory; nothing reaches PlayerPrefs until Save runs.
        /// </summary>
        public void Reset()
        {
            grandFatheredQuests.Clear();
            activeQuests.Clear();
            finishedQuests.Clear();
        }

        /// <summary>
        /// Checks run in a fixed precedence: an id in both finishedQuests and activeQuests reports
        /// Done, and one in grandFatheredQuests reports Grandfathered whatever else holds it.
        /// </summary>
        public Quest.QuestState GetQuestState( string id )
        {
            if (grandFatheredQuests.Contains(id))
            {
                return Quest.QuestState.Grandfathered;
            }

            if( finishedQuests.Contains(id) )
            {
                return Quest.QuestState.Done;
            }

            if (activeQuests.Contains(id))
            {
                return Quest.QuestState.Default;
            }

            return Quest.QuestState.Inactive;
        }

    }

    /// <summary>
    /// The Serializable attribute lets JsonUtility write these entries inside ActiveQuestData's
    /// questProgress list.
    /// </summary>
    [System.Serializable]
    public class QuestProgressData
    {
        public QuestProgressData( string qid, ulong progress )
        {
            id = qid;
            p = progress;
        }

        public ulong p;
        public string id = string.Empty;
    }

    public class ActiveQuestData : SaveGameData
    {
        public ActiveQuestData( string saveID ) : base( saveID )
        {
        }

        /// <summary>
        /// Private, but SerializeField makes JsonUtility save and load it with the block.
        /// </summary>
        [SerializeField]
        private List<QuestProgressData> questProgress = new List<QuestProgressData>();

        public QuestProgressData GetQuestProgressData(ref string id)
        {
            foreach (QuestProgressData data in questProgress)
            {
                // Returns the first entry with a matching id, or null when there is none, so
                // callers must check the result.
                if (data.id.CompareTo(id) == 0)
                {
                    return data;
                }
            }

            return null;
        }

        public void SetQuestProgress( ref string id, ulong progress )
        {
            // Updates the entry in place or appends a new one, so entries added through this
            // method stay one per id.
            QuestProgressData data = GetQuestProgressData(ref id);
            if ( data != null )
            {
                data.p = progress;
                return;
            }

            // Otherwise, add a new data entry
            questProgress.Add(new QuestProgressData(id, progress));
        }

        /// <summary>
        /// Clears progress in memory only; the stored key keeps its old JSON until the block is
        /// saved.
        /// </summary>
        public void Reset()
        {
            questProgress.Clear();
        }
    }

    /// <summary>
    /// Serializable so that entries in BoostData.m_BoostSlots are written by JsonUtility.
    /// </summary>
    [System.Serializable]
    public class BoostSlotData
    {
        public BoostSlotData( bool hasBoost, string bid, float duration, float remaining, bool money, uint moneyLeft )
        {
            // Each field takes the constructor argument in the same position.
            b = hasBoost;
            id = bid;
            d = duration;
            rd = remaining;
            m = money;
            rm = moneyLeft;
        }

        public bool b;
        public string id = string.Empty;
        public float d;
        public float rd;
        public bool m;
        public uint rm;
    }

    public class BoostData : SaveGameData
    {
        public BoostData( string saveID ) : base( saveID )
        {
        }

        /// <summary>
        /// Empty by default; slots appear only after they are added or loaded.
        /// </summary>
        public List<BoostSlotData> m_BoostSlots = new List<BoostSlotData>();
    }
}
