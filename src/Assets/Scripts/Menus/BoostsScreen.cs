/*
 * When the screen starts, it fills a grid with a QuickBoostButton for every quick boost whose
 * requirements are met. CurrentSlotIndex carries the slot chosen on a BoostButton into this
 * screen. Back closes open windows and plays the fade-out tween, whose end the scene wires to
 * GoToNextScreen, returning to Quests.
 */
using UnityEngine;

public class BoostsScreen : GameScreen
{
    public static int CurrentSlotIndex = 0;

    public TweenAlpha m_FadeInTween;
    public TweenAlpha m_FadeOutTween;
    public UIGrid m_BoostGrid;

    public BetterList<QuickBoostButton> m_AllBoosts = new BetterList<QuickBoostButton>();

    public override void Start()
    {
        base.Start();
        // Without a UI root, only the base start-up runs and no buttons are built.
        if (ScreenSystem.GetUIRoot() == null) { return; }

        ScreenSystem.ShowTopAndBottomMenu(true);
        GameWorld.Show(false);
        BottomMenu.SetScreenName(Localization.Get("QuickBoosts"));

        foreach (QuickBoost boost in Database.Instance.GetQuickBoosts())
        {
            if (!boost.AreRequirementsMet()) { continue; }

            QuickBoostButton button = NGUITools.AddChild(m_BoostGrid.gameObject, Resources.Load("UIElements/QuickBoostButton") as GameObject).GetComponent<QuickBoostButton>();
            button.Init(boost);
            m_AllBoosts.Add(button);
        }
        // The grid is laid out once, after all buttons are added.
        m_BoostGrid.Reposition();

        TipsManagement.Instance.OnBoostsScreenOpened();
    }

    public void GoToNextScreen()
    {
        ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Quests);
    }

    public override void OnBack()
    {
        ScreenSystem.CloseOpenWindows();

        m_FadeOutTween.ResetToBeginning();
        m_FadeOutTween.PlayForward();
    }
}
