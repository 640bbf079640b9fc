/*
 * Shows one quest in a list, refreshing its progress text, bar and done marker every frame once
 * Init has set the quest. Clicking it opens the quest window.
 */
using UnityEngine;

public class QuestButton : MonoBehaviour
{
    public UIWidget m_Container;
    public UILabel m_DescriptionLabel;
    public UILabel m_ProgressLabel;
    public UIProgressBar m_ProgressBar;
    public GameObject m_DoneMarker;

    private Quest m_Quest;

    public void Init(Quest quest)
    {
        m_Quest = quest;
        m_DescriptionLabel.text = quest.GetQuestDescription();
        UpdateProgress();
    }

    void Update()
    {
        // Before Init there is no quest, so nothing refreshes.
        if (m_Quest != null)
        {
            UpdateProgress();
        }
    }

    private void UpdateProgress()
    {
        m_ProgressLabel.text = m_Quest.GetProgressString();
        // Progress is clamped for the bar, so 1.4 shows as full.
        m_ProgressBar.value = Mathf.Clamp(m_Quest.GetProgressValue(), 0f, 1f);
        NGUITools.SetActive(m_DoneMarker, m_Quest.GetQuestState() == Quest.QuestState.Done);
    }

    public void OnClick()
    {
        ScreenSystem.ShowQuestWindow(true, m_Quest);
    }
}
