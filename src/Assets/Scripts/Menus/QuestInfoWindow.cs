/*
 * Shows a quest's details. Init shows the claim button only for a Done quest and the reroll button
 * only for a Default one. A claim or reroll re-checks the state, acts, closes the window and, if
 * the Quests screen is current, rebuilds its quest list and slot buttons.
 */
using UnityEngine;

public class QuestInfoWindow : MonoBehaviour
{
    public UILabel m_DescriptionLabel;
    public UILabel m_ProgressLabel;
    public UIProgressBar m_ProgressBar;
    public UILabel m_RewardLabel;
    public GameObject m_ClaimButton;
    public GameObject m_RerollButton;

    private Quest m_Quest;

    public void Init(Quest quest)
    {
        m_Quest = quest;
        m_DescriptionLabel.text = quest.GetQuestDescription();
        m_ProgressLabel.text = quest.GetProgressString();
        m_ProgressBar.value = Mathf.Clamp(quest.GetProgressValue(), 0f, 1f);
        m_RewardLabel.text = quest.GetRewardDescription(quest);

        bool done = quest.GetQuestState() == Quest.QuestState.Done;
        NGUITools.SetActive(m_ClaimButton, done);
        NGUITools.SetActive(m_RerollButton, quest.GetQuestState() == Quest.QuestState.Default);
    }

    public void OnClaim()
    {
        // The state is checked again, because it can change after Init filled the window.
        if (m_Quest == null || m_Quest.GetQuestState() != Quest.QuestState.Done)
        {
            return;
        }

        Gameplay.Instance.ClaimQuest(m_Quest);
        CloseAndRefresh();
    }

    public void OnReroll()
    {
        if (m_Quest == null || m_Quest.GetQuestState() != Quest.QuestState.Default)
        {
            return;
        }

        Database.Instance.RerollQuest(m_Quest);
        CloseAndRefresh();
    }

    public void OnClose()
    {
        ScreenSystem.ShowQuestWindow(false);
    }

    private void CloseAndRefresh()
    {
        ScreenSystem.ShowQuestWindow(false);

        GameObject screen = ScreenSystem.GetCurrentScreen();
        QuestsScreen questsScreen = screen != null ? screen.GetComponent<QuestsScreen>() : null;
        if (questsScreen == null)
        {
            return;
        }

        // The grid children and the list are cleared, so UpdateQuests starts from an empty list.
        NGUITools.DestroyChildren(questsScreen.m_QuestGrid.transform);
        questsScreen.m_AllQuests.Clear();
        questsScreen.UpdateQuests();

        // A claim can change the slot count. With 2 slots and 4 buttons, buttons 0 and 1 are
        // enabled and 2 and 3 locked.
        int quickBoostSlots = Gameplay.Instance.GetQuickBoostSlotCount();
        for (int i = 0; i < questsScreen.m_BoostButtons.Length; i++)
        {
            questsScreen.m_BoostButtons[i].EnableBoostButton(i < quickBoostSlots, i);
        }
    }
}
