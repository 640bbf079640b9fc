using UnityEngine;

// The princess' daily stamp card: every stamp level raises sale prices by one percent
public class DailyPunchCard : MonoBehaviour
{
    public int GetPrincessLevel()
    {
        return SaveGame.saveGame.princessData.m_StampLevel;
    }

    public void Debug_SetStampLevel(int level)
    {
        SaveGame.saveGame.princessData.m_StampLevel = level;
        SaveGame.saveGame.princessData.Save();
        PlayerPrefs.Save();
    }

    public float GetPunchCardRewardModifier()
    {
        return 1.0f + 0.01f * GetPrincessLevel();
    }

    public bool CanBePunched()
    {
        string today = UnbiasedTime.Instance.Now().ToString("yyyy-MM-dd");
        return SaveGame.saveGame.princessData.m_LastSavedTimeStamp != today;
    }
}
