/*
 * Builds the castle screen. On start it shows the top and bottom menus, hides the game world,
 * fills a scrolling grid with a button for each quest that is neither inactive nor grandfathered,
 * and enables boost buttons up to the player's quick-boost slot count. Leaving the screen goes
 * through a fade-out tween: GoToViewUpgrades or OnBack stores the target in m_NextScreen and plays
 * the tween, and GoToNextScreen switches to whatever screen was stored. Resetting progress first
 * runs a gem-spending check and shows a cloud error window if it fails.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestsScreen : GameScreen
{
    /// <summary>
    /// The loops index m_BoostButtons up to this count, so the array needs at least four entries.
    /// </summary>
    private const int BoostButtonCount = 4;

    public TweenAlpha m_FadeInTween;
    public TweenAlpha m_FadeOutTween;
    public BoostButton[] m_BoostButtons;
    public Transform m_ArrowTarget_FirstBoostButton;

    public GameObject m_QuestContainer;
    public UIGrid m_QuestGrid;
    public UIScrollView m_QuestScrollView;

    /// <summary>
    /// Stays None until a navigation method sets it.
    /// </summary>
    private ScreenSystem.ScreenId m_NextScreen = ScreenSystem.ScreenId.None;
    public BetterList<QuestButton> m_AllQuests = new BetterList<QuestButton>();

    public override void Start()
    {
        base.Start();
        // With no UI root the screen returns early, so menus, quests and boost buttons are left
        // untouched.
        if (ScreenSystem.GetUIRoot() == null) { return; }

        ScreenSystem.ShowTopAndBottomMenu(true);
        UpdateQuests();

        GameWorld.Show(false);
        BottomMenu.SetScreenName(Localization.Get("Castle"));

        int quickBoostSlots = Gameplay.Instance.GetQuickBoostSlotCount();
        for (int i = 0; i < BoostButtonCount; i++)
        {
            // With 2 slots, buttons 0 and 1 are enabled and buttons 2 and 3 are disabled, and each
            // button receives its own index.
            m_BoostButtons[i].EnableBoostButton(i < quickBoostSlots, i);
        }

        TipsManagement.Instance.OnCastleEntered(this);
    }

    public void EnableAllBoostButtons()
    {
        for (int i = 0; i < BoostButtonCount; i++)
        {
            // Only disabled buttons are switched on, so buttons that are already enabled are not
            // initialised again.
            if (!m_BoostButtons[i].IsButtonEnabled())
            {
                m_BoostButtons[i].EnableBoostButton(true, i);
            }
        }
    }

    public void GoToViewUpgrades()
    {
        m_NextScreen = ScreenSystem.ScreenId.Upgrades;
        m_FadeOutTween.ResetToBeginning();
        m_FadeOutTween.PlayForward();
    }

    public void GoToResetProgress()
    {
        if (Gameplay.PerformGemSpendingCheck() == false)
        {
            ScreenSystem.ShowConfirmationWindow(Localization.Get("Cloud_Error"), Localization.Get("Cloud_CoudNotConnect"), false, null, null);
        }
        else
        {
            ScreenSystem.ShowResetGameWindow(true);
        }
    }

    public void GoToNextScreen()
    {
        ScreenSystem.SwitchToScreen(m_NextScreen, null);
    }

    public override void OnBack()
    {
        ScreenSystem.CloseOpenWindows();

        m_NextScreen = ScreenSystem.ScreenId.MapView;
        m_FadeOutTween.ResetToBeginning();
        m_FadeOutTween.PlayForward();

        // The world is shown again because Start hid it for this screen.
        GameWorld.Show(true);
    }

    public void UpdateQuests()
    {
        List<Quest> allQuests = Database.Instance.GetQuests();
        for (int questIndex = 0; questIndex < allQuests.Count; questIndex++)
        {
            Quest quest = allQuests[questIndex];

            if (quest.GetQuestState() == Quest.QuestState.Grandfathered || quest.GetQuestState() == Quest.QuestState.Inactive) { continue; }

            GameObject questObject = NGUITools.AddChild(m_QuestGrid.gameObject, Resources.Load("UIElements/QuestButton") as GameObject);
            QuestButton button = questObject.GetComponent<QuestButton>();
            button.Init(quest);
            // The width matches the panel, and both side anchors point at the panel so each button
            // follows its width.
            button.m_Container.width = (int)m_QuestScrollView.panel.width;
            button.m_Container.leftAnchor.target = m_QuestScrollView.panel.transform;
            button.m_Container.rightAnchor.target = m_QuestScrollView.panel.transform;

            // The list is never cleared here, so calling this again appends another full set of
            // buttons.
            m_AllQuests.Add(button);
        }

        m_QuestGrid.Reposition();

        MEC.Timing.RunCoroutine(_ResetScrollView());
    }

    private IEnumerator<float> _ResetScrollView()
    {
        // Waits one frame so the measuring happens after the frame in which the buttons were
        // added.
        yield return 0f;

        if (m_AllQuests.size > 0)
        {
            // The first button's height becomes every row's height, which assumes all quest
            // buttons are the same height.
            m_QuestGrid.cellHeight = m_AllQuests[0].m_Container.height;
            m_QuestGrid.Reposition();
        }

        m_QuestScrollView.RestrictWithinBounds(true);
        m_QuestScrollView.ResetPosition();
    }
}
