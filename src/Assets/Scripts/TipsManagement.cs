/*
 * Tracks which one-off gameplay hints have been shown and which step of a guided help-arrow
 * tutorial the player has reached, and stores both in SaveGame.tutorialData. Screen and gameplay
 * code call the public hooks. Each hook compares the current tutorial id, arrow target and screen
 * fields, then either draws an arrow anchored to a UI transform, moves the state on to the next
 * step, or removes the arrow. Update polls every m_RecheckDuration seconds for conditions such as
 * queued tips, logs in storage, unclaimed quests and money for automation, and stops at the first
 * check that fires. Tips appear through a confirmation window or a delayed tutorial window, and
 * CanShowTip holds back new ones while either is open or pending.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TipsManagement : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until this component has awoken. If several instances
    /// awake, the last one wins. Other code and GotoWorldMap reach the manager through this field.
    /// </summary>
    public static TipsManagement Instance = null;

    /// <summary>
    /// One-shot flags. Each is set to true when its tip is shown or its player action is seen. Only
    /// Load (all flags) and OnResetGame (one flag) set them back to false.
    /// </summary>
    private bool m_FirstGameEver_Shown = false;
    private bool m_HasTriedBoosts = false;
    private bool m_HasAutomatedBuildings = false;
    private bool m_MarketHallTip_Shown = false;
    private bool m_HasSoldSomething = false;
    private bool m_TimeToClaimQuests_Shown = false;
    private bool m_HowToHarvest_Shown = false;
    private bool m_CastleScreen_Shown = false;
    private bool m_UpgradesScreen_Shown = false;
    private bool m_Princess_Shown = false;
    private bool m_Homestead_Shown = false;

    /// <summary>
    /// Together these three fields describe the active tutorial step: the screen it belongs to, the
    /// element the arrow points at, and the tutorial id. None in all three means no step is active.
    /// They are saved as ints, and RemoveHelpArrow resets all three.
    /// </summary>
    private ScreenSystem.ScreenId m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.None;
    private TutorialWindow.EHelpArrowTargetId m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.None;
    private TutorialWindow.ETutorialID m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.None;

    /// <summary>
    /// Countdown used by Update. Awake replaces the -1 start value with m_RecheckDuration, so the
    /// periodic checks first run about 5 seconds after leaving the main menu.
    /// </summary>
    private float m_RecheckTimer = -1f;
    private float m_RecheckDuration = 5f;

    /// <summary>
    /// Holds the heading and hint set by ShowTip until ShowNextTip reads them, which may happen
    /// after an Invoke delay.
    /// </summary>
    private string m_NextHeading = string.Empty;
    private string m_NextHint = string.Empty;

    /// <summary>
    /// Tutorial id saved by ShowTip_New and read half a second later by ShowTip_Delayed.
    /// </summary>
    private TutorialWindow.ETutorialID m_NextTipID = TutorialWindow.ETutorialID.None;

    #region Queue

    /// <summary>
    /// Selects which player event releases a queued tip. None tips are released by the periodic
    /// check in Update. EnterDepartment tips are released by LocationEntered, and ManualWork tips
    /// by ManualWorkDone.
    /// </summary>
    [Serializable]
    public enum TipQueueAction
    {
        None = 0,
        EnterDepartment,
        ManualWork
    }

    [Serializable]
    public class SQueuedTip
    {
        /// <summary>
        /// Marked Serializable because the queue is stored inside the save data through Save and
        /// Load.
        /// </summary>
        public TipQueueAction m_Action = TipQueueAction.None;
        /// <summary>
        /// Holds text that was already localized when it was queued, so a saved entry keeps the
        /// language that was active at that time.
        /// </summary>
        public string m_TipText = string.Empty;
    }

    #endregion

    /// <summary>
    /// Set by ShowTip_New and cleared by ShowTip_Delayed. For that half second CanShowTip returns
    /// false, so no confirmation-window tip can open while a tutorial window is about to appear.
    /// </summary>
    private bool m_Blocked = false;

    /// <summary>
    /// Load replaces this list with the saved list object and Save hands the same object back.
    /// Because List is a reference type, the manager and the save data share one list after either
    /// call.
    /// </summary>
    private List<SQueuedTip> m_QueuedTips = new List<SQueuedTip>();

    void Awake()
    {
        Instance = this;
        // Starts the countdown at the full duration, so the first checks run about 5 seconds in
        // rather than on the first frame.
        m_RecheckTimer = m_RecheckDuration;
    }

    /// <summary>
    /// Clears only the unclaimed-quests flag, so that hint can appear again after a reset. Every
    /// other flag and the tutorial step stay as they were.
    /// </summary>
    public void OnResetGame()
    {
        m_TimeToClaimQuests_Shown = false;
    }

    //* Load / Save
    public void Load(ref SaveGame saveGame)
    {
        // Loads every flag. The enum fields are stored as ints and cast back, and a C# cast does
        // not validate, so an int that matches no member still loads as an unnamed enum value.
        m_FirstGameEver_Shown = saveGame.tutorialData.m_FirstGameEver_Shown;
        m_HasTriedBoosts = saveGame.tutorialData.m_HasTriedBoosts;
        m_HasAutomatedBuildings = saveGame.tutorialData.m_HasAutomatedBuildings;
        m_MarketHallTip_Shown = saveGame.tutorialData.m_MarketHallTip_Shown;
        m_HasSoldSomething = saveGame.tutorialData.m_HasSoldSomething;
        m_TimeToClaimQuests_Shown = saveGame.tutorialData.m_TimeToClaimQuests_Shown;
        m_HowToHarvest_Shown = saveGame.tutorialData.m_HowToHarvest_Shown;
        m_CastleScreen_Shown = saveGame.tutorialData.m_CastleScreen_Shown;
        m_UpgradesScreen_Shown = saveGame.tutorialData.m_UpgradesScreen_Shown;
        m_Princess_Shown = saveGame.tutorialData.m_Princess_Shown;
        m_Homestead_Shown = saveGame.tutorialData.m_Homestead_Shown;
        m_CurrentHelpArrowTutorialId = (TutorialWindow.ETutorialID)saveGame.tutorialData.m_CurrentHelpArrowTutorialId;
        m_CurrentHelpArrowScreen = (ScreenSystem.ScreenId)saveGame.tutorialData.m_CurrentHelpArrowScreen;
        m_CurrentHelpArrowTarget = (TutorialWindow.EHelpArrowTargetId)saveGame.tutorialData.m_CurrentHelpArrowTarget;

        // Takes over the saved queue object itself, not a copy of it.
        m_QueuedTips = saveGame.tutorialData.m_QueuedTips;
    }

    public void Save(ref SaveGame saveGame)
    {
        // Must mirror Load field for field. A new flag has to be added in both methods, or it will
        // not survive a reload.
        saveGame.tutorialData.m_FirstGameEver_Shown = m_FirstGameEver_Shown;
        saveGame.tutorialData.m_HasTriedBoosts = m_HasTriedBoosts;
        saveGame.tutorialData.m_HasAutomatedBuildings = m_HasAutomatedBuildings;
        saveGame.tutorialData.m_MarketHallTip_Shown = m_MarketHallTip_Shown;
        saveGame.tutorialData.m_HasSoldSomething = m_HasSoldSomething;
        saveGame.tutorialData.m_TimeToClaimQuests_Shown = m_TimeToClaimQuests_Shown;
        saveGame.tutorialData.m_HowToHarvest_Shown = m_HowToHarvest_Shown;
        saveGame.tutorialData.m_CastleScreen_Shown = m_CastleScreen_Shown;
        saveGame.tutorialData.m_UpgradesScreen_Shown = m_UpgradesScreen_Shown;
        saveGame.tutorialData.m_Princess_Shown = m_Princess_Shown;
        saveGame.tutorialData.m_Homestead_Shown = m_Homestead_Shown;
        saveGame.tutorialData.m_CurrentHelpArrowTutorialId = (int)m_CurrentHelpArrowTutorialId;
        saveGame.tutorialData.m_CurrentHelpArrowScreen = (int)m_CurrentHelpArrowScreen;
        saveGame.tutorialData.m_CurrentHelpArrowTarget = (int)m_CurrentHelpArrowTarget;

        saveGame.tutorialData.m_QueuedTips = m_QueuedTips;
    }

    /// <summary>
    /// Marks every hint as seen, clears the tutorial step and the queue, then writes the state into
    /// the global save and persists it with tutorialData.Save.
    /// </summary>
    public void SaveAllTipsAsDone()
    {
        m_FirstGameEver_Shown = true;
        m_HasTriedBoosts = true;
        m_HasAutomatedBuildings = true;
        m_MarketHallTip_Shown = true;
        m_HasSoldSomething = true;
        m_TimeToClaimQuests_Shown = true;
        m_HowToHarvest_Shown = true;
        m_CastleScreen_Shown = true;
        m_UpgradesScreen_Shown = true;
        m_Princess_Shown = true;
        m_Homestead_Shown = true;
        m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.None;
        m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.None;
        m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.None;
        m_QueuedTips.Clear();

        // Save only copies fields into SaveGame.saveGame. The following tutorialData.Save call is
        // what persists them.
        Save(ref SaveGame.saveGame);
        SaveGame.saveGame.tutorialData.Save();
    }

    /// <summary>
    /// Persists the current tip state at once. GotoWorldMap uses this so the first-game tutorial is
    /// not shown a second time after a restart.
    /// </summary>
    public void QuickSave()
    {
        Save(ref SaveGame.saveGame);
        SaveGame.saveGame.tutorialData.Save();
    }

    /// <summary>
    /// During the first-sell step, points at the back button and leaves the step fields unchanged
    /// (setValues false), steering the player out toward the market. During the boosts step, points
    /// at the castle screen's first boost button.
    /// </summary>
    public void OnCastleEntered(QuestsScreen castle)
    {
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_04_FirstSell)
        {
            ShowHelpArrow(ScreenSystem.ScreenId.Location, TutorialWindow.EHelpArrowTargetId.BackButton, TutorialWindow.ETutorialID.Tut_04_FirstSell, false);
        }
        else if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_06_Boosts)
        {
            Transform target = castle.m_ArrowTarget_FirstBoostButton;
            // ShowHelpArrow returns an object carrying a UIWidget. Anchoring all four of its edges
            // to the target keeps the arrow sitting on that element even if the element moves or
            // resizes. Every other arrow in this class uses the same pattern.
            UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), -90f, target.gameObject).GetComponent<UIWidget>();
            widget.leftAnchor.target = target;
            widget.rightAnchor.target = target;
            widget.topAnchor.target = target;
            widget.bottomAnchor.target = target;
        }
    }

    /// <summary>
    /// The first-sell tutorial window and the slider arrow appear only while nothing has been sold,
    /// the step is Tut_04, and GetStorageUsage returns more than 1. Once something has been sold, a
    /// leftover Tut_04 step is cleared instead.
    /// </summary>
    public void OnMarketEntered(MarketScreen market)
    {
        if (m_HasSoldSomething == false)
        {
            if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_04_FirstSell)
            {
                if (Gameplay.Instance.GetStorageUsage() > 1f)
                {
                    ShowTip_New(TutorialWindow.ETutorialID.Tut_04_FirstSell);

                    // Always points at the first product button's slider, so m_AllProductButtons
                    // must hold at least one entry.
                    Transform target = market.m_AllProductButtons[0].m_ArrowTargetSlider;
                    UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), -90f, target.gameObject).GetComponent<UIWidget>();
                    widget.leftAnchor.target = target;
                    widget.rightAnchor.target = target;
                    widget.topAnchor.target = target;
                    widget.bottomAnchor.target = target;
                }
            }
        }
        else
        {
            if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_04_FirstSell)
            {
                RemoveHelpArrow();
            }
        }
    }

    /// <summary>
    /// Opening the boosts screen during the boosts step ends that step, and RemoveHelpArrow sets
    /// all step fields back to None.
    /// </summary>
    public void OnBoostsScreenOpened()
    {
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_06_Boosts)
        {
            RemoveHelpArrow();
        }
    }

    /// <summary>
    /// Only during the world-map step, and only in the Lumberyard purchase window, draws an arrow
    /// on the gold buy button. Other locations get no arrow.
    /// </summary>
    public void OnBuyLocationWindowOpened(BuyLocationWindow window, Database.LocationTypes location)
    {
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_01_WorldMap)
        {
            if (location == Database.LocationTypes.Lumberyard)
            {
                Transform target = window.m_ArrowTarget_BuyButtonGold;
                UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), 90f, target.gameObject).GetComponent<UIWidget>();
                widget.leftAnchor.target = target;
                widget.rightAnchor.target = target;
                widget.topAnchor.target = target;
                widget.bottomAnchor.target = target;
            }
        }
    }
    /// <summary>
    /// No-op hook. Closing a purchase window has no tutorial effect.
    /// </summary>
    public void OnBuyLocationWindowClosed(Database.LocationTypes location)
    { }

    /// <summary>
    /// Two independent checks for the Lumberyard info window. In the select-logs step with the
    /// first-product target, the arrow goes to the first product. In the automate step with the
    /// automate-button target, it goes to the automate button.
    /// </summary>
    public void OnBuildingInfoWindowOpened(BuildingInfoWindow window, Database.LocationTypes location)
    {
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_02_SelectLogs)
        {
            if (location == Database.LocationTypes.Lumberyard)
            {
                if (m_CurrentHelpArrowTarget == TutorialWindow.EHelpArrowTargetId.LumberyardFirstProduct)
                {
                    Transform target = window.m_ArrowTarget_FirstProduct;
                    UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), -90f, target.gameObject).GetComponent<UIWidget>();
                    widget.leftAnchor.target = target;
                    widget.rightAnchor.target = target;
                    widget.topAnchor.target = target;
                    widget.bottomAnchor.target = target;
                }
            }
        }
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_05_Automate)
        {
            if (location == Database.LocationTypes.Lumberyard)
            {
                if (m_CurrentHelpArrowTarget == TutorialWindow.EHelpArrowTargetId.LumberyardBuildingInfoAutomateButton)
                {
                    // Show arrow next to automate
                    Transform target = window.m_ArrowTarget_Automate;
                    UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), 90f, target.gameObject).GetComponent<UIWidget>();
                    widget.leftAnchor.target = target;
                    widget.rightAnchor.target = target;
                    widget.topAnchor.target = target;
                    widget.bottomAnchor.target = target;
                }
            }
        }
    }

    /// <summary>
    /// After the first product is picked in the select-logs step, moves the target to the OK button
    /// and points there. Because the target changes first, a second pick in the same window no
    /// longer matches, and OnBuildingInfoWindowClosed can tell that the pick happened.
    /// </summary>
    public void OnProductSelected(BuildingInfoWindow window, Database.LocationTypes location, Database.Products product)
    {
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_02_SelectLogs)
        {
            if (location == Database.LocationTypes.Lumberyard)
            {
                if (m_CurrentHelpArrowTarget == TutorialWindow.EHelpArrowTargetId.LumberyardFirstProduct)
                {
                    m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.LumberyardBuildingInfoOKButton;

                    Transform target = window.m_ArrowTarget_OKButton;
                    UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), 35f, target.gameObject).GetComponent<UIWidget>();
                    widget.leftAnchor.target = target;
                    widget.rightAnchor.target = target;
                    widget.topAnchor.target = target;
                    widget.bottomAnchor.target = target;
                }
            }
        }
    }

    /// <summary>
    /// Completes select-logs only when the OK-button target was reached, meaning a product was
    /// picked. It then moves on to manual production and shows that tutorial window.
    /// </summary>
    public void OnBuildingInfoWindowClosed(Database.LocationTypes location)
    {
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_02_SelectLogs)
        {
            if (location == Database.LocationTypes.Lumberyard)
            {
                if (m_CurrentHelpArrowTarget == TutorialWindow.EHelpArrowTargetId.LumberyardBuildingInfoOKButton)
                {
                    // Must come before the three assignments below, because RemoveHelpArrow resets
                    // all step fields to None and would otherwise wipe the new step.
                    RemoveHelpArrow();

                    m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.LumberyardFirstBuildingManualButton;
                    m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.Tut_03_ManualProduction;
                    m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.Location;

                    ShowTip_New(TutorialWindow.ETutorialID.Tut_03_ManualProduction);
                }
            }
        }

        // Runs the location logic again for the screen now in front. Right after the step change
        // above, the Lumberyard matches the Tut_03 branch, so the arrow moves to the first
        // building's manual button.
        LocationScreenOpened(location);
    }

    /// <summary>
    /// Starts the location-side steps. For example, in Tut_01 on the Lumberyard the step becomes
    /// Tut_02 with screen Location. The block below then sees those values in the same call and
    /// draws the arrow on the first building.
    /// </summary>
    public void LocationScreenOpened(Database.LocationTypes location)
    {
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_01_WorldMap)
        {
            if (location == Database.LocationTypes.Lumberyard)
            {
                RemoveHelpArrow();

                m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.LumberyardFirstProduct;
                m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.Tut_02_SelectLogs;
                m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.Location;
            }
        }

        // Only steps whose screen is Location get an arrow here. Each branch also requires the
        // Lumberyard.
        if (m_CurrentHelpArrowScreen == ScreenSystem.ScreenId.Location)
        {
            // Tut_02_SelectLogs
            if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_02_SelectLogs)
            {
                if (location == Database.LocationTypes.Lumberyard)
                {
                    ShowHelpArrow(ScreenSystem.ScreenId.Location, TutorialWindow.EHelpArrowTargetId.LumberyardFirstBuilding, TutorialWindow.ETutorialID.Tut_02_SelectLogs, false);
                }
            }

            // Tut_03__ManualProduction
            if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_03_ManualProduction)
            {
                if (location == Database.LocationTypes.Lumberyard)
                {
                    ShowHelpArrow(ScreenSystem.ScreenId.Location, TutorialWindow.EHelpArrowTargetId.LumberyardFirstBuildingManualButton, TutorialWindow.ETutorialID.Tut_03_ManualProduction, false);
                }
            }

            // Tut_05_Automate
            if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_05_Automate)
            {
                if (location == Database.LocationTypes.Lumberyard)
                {
                    // ShowHelpArrow stores LumberyardFirstBuilding as the target, and the next
                    // line then replaces it with the automate button. That order lets
                    // OnBuildingInfoWindowOpened match on the automate target once the building is
                    // opened.
                    ShowTip_New(TutorialWindow.ETutorialID.Tut_05_Automate);

                    ShowHelpArrow(ScreenSystem.ScreenId.Location, TutorialWindow.EHelpArrowTargetId.LumberyardFirstBuilding, TutorialWindow.ETutorialID.Tut_05_Automate);
                    m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.LumberyardBuildingInfoAutomateButton;
                }
            }

            // Tut_07_SpeedUpAutomation
            if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_07_SpeedUpAutomation)
            {
                if (location == Database.LocationTypes.Lumberyard)
                {
                    // Clears the step before the hint, so the speed-up hint appears only on the
                    // first Lumberyard visit after automation.
                    RemoveHelpArrow();

                    ShowTip(Localization.Get("Tut_Hint"), Localization.Get("Hint_SpeedUp_Automated"), 0.5f);
                }
            }
        }

        // Checked without the screen test, because the first-sell step's screen is Market. Any
        // location screen then shows a back-button arrow leading toward the market.
        if(m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_04_FirstSell)
        {
            ShowHelpArrow(ScreenSystem.ScreenId.Location, TutorialWindow.EHelpArrowTargetId.BackButton, TutorialWindow.ETutorialID.Tut_04_FirstSell, false);
        }
    }

    /// <summary>
    /// Does nothing while another tip is open or pending. Each one-time hint is tied to one
    /// location type, so at most one of the four can match in a single call.
    /// </summary>
    public void LocationEntered(Database.LocationTypes department)
    {
        if(CanShowTip() == false)
        {
            return;
        }

        // Harvest
        if (m_HowToHarvest_Shown == false)
        {
            if(department == Database.LocationTypes.Lumberyard)
            {
                m_HowToHarvest_Shown = true;
                // ShowTip_New sets m_Blocked, so the Check_QueuedTips call at the end of this
                // method returns false, and no queued tip stacks on the harvest tutorial in the
                // same visit.
                ShowTip_New(TutorialWindow.ETutorialID.Tut_02_SelectLogs);
            }
        }

        // Castle
        if (m_CastleScreen_Shown == false)
        {
            if(department == Database.LocationTypes.Castle)
            {
                // The castle hint waits until no tutorial step is active. Its flag stays false, so
                // it is tried again on a later castle visit.
                if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.None)
                {
                    m_CastleScreen_Shown = true;
                    ShowTip(Localization.Get("Tut_Hint"), Localization.Get("Hint_Castle"), 0.5f);
                }
            }
        }

        // Homestead
        if(m_Homestead_Shown == false)
        {
            if(department == Database.LocationTypes.Homestead)
            {
                m_Homestead_Shown = true;
                ShowTip(Localization.Get("Tut_Hint"), Localization.Get("Hint_Homestead"), 1.0f);
            }
        }

        // Princess
        if(m_Princess_Shown == false)
        {
            if(department == Database.LocationTypes.Princess)
            {
                m_Princess_Shown = true;
                ShowTip(Localization.Get("Tut_Hint"), Localization.Get("Hint_Princess"), 0.5f);
            }
        }

        // Shows at most one tip queued for entering a location.
        Check_QueuedTips(TipQueueAction.EnterDepartment);
    }

    /// <summary>
    /// In the world-map step, buying the Lumberyard also speaks a localized instruction through the
    /// UAP accessibility manager.
    /// </summary>
    public void OnBuyLocation(Database.LocationTypes department)
    {
        if (department == Database.LocationTypes.Lumberyard)
        {
            if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_01_WorldMap)
            {
                UAP_AccessibilityManager.Say(Localization.Get("Accessibility_LumberyardInstruction"), true, true, UAP_AudioQueue.EInterrupt.Elements);
            }
        }
    }

    public void OnBuyBuilding(Database.LocationTypes department)
    {
        // Each building purchase rechecks whether the Lumberyard has enough slots to start the
        // boosts step.
        Check_UseBoostsTip();
    }

    public void UpgradesScreenEntered()
    {
        if (CanShowTip() == false)
        {
            return;
        }
        // Shows the upgrades hint once. If CanShowTip blocks it, the flag stays false and the hint
        // is tried on the next entry.
        if (m_UpgradesScreen_Shown == false)
        {
            m_UpgradesScreen_Shown = true;
            ShowTip(Localization.Get("Tut_Hint"), Localization.Get("Hint_Upgrades"), 0.5f);
        }
    }

    public void ManualWorkDone(Database.LocationTypes department)
    {
        // Releases one ManualWork tip, such as the quick-boosts hint queued by Check_UseBoostsTip.
        Check_QueuedTips(TipQueueAction.ManualWork);
    }

    // Update is called once per frame
    void Update()
    {
        // The countdown does not advance in the main menu, so time spent there does not count
        // toward the next check.
        if (Gameplay.Instance.IsInMainMenu() == true)
        {
            return;
        }

        // Once the timer reaches zero, it resets and the checks run in priority order, stopping at
        // the first one that acts. At most one tip comes from each tick, roughly every 5 seconds.
        if (m_RecheckTimer > 0f)
        {
            m_RecheckTimer -= Time.deltaTime;
        }
        else
        {
            m_RecheckTimer = m_RecheckDuration;

            if(Check_QueuedTips(TipQueueAction.None))
            {
                return;
            }
            if(Check_MarketHallTip())
            {
                return;
            }
            if(Check_UnclaimedQuestsTip())
            {
                return;
            }
            if(Check_BuyWorkerTip())
            {
                return;
            }
        }
    }

    /// <summary>
    /// Shows the first entry in list order whose action matches, removes it, and returns true.
    /// Returning right after RemoveAt keeps the loop from running on a shifted list. It returns
    /// false when blocked or when nothing matches.
    /// </summary>
    private bool Check_QueuedTips(TipQueueAction action)
    {
        if(CanShowTip() == false)
        {
            return false;
        }

        if (m_QueuedTips.Count > 0)
        {
            for (int i = 0; i < m_QueuedTips.Count; i++)
            {
                if (m_QueuedTips[i].m_Action == action)
                {
                    ShowTip(Localization.Get("Tut_Hint"), m_QueuedTips[i].m_TipText, 0.5f);
                    m_QueuedTips.RemoveAt(i);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds to the end of the queue. Entries with the same action come out in the order they were
    /// added.
    /// </summary>
    private void QueueTip(TipQueueAction action, string tipText)
    {
        SQueuedTip tip = new SQueuedTip();
        tip.m_Action = action;
        tip.m_TipText = tipText;

        m_QueuedTips.Add(tip);
    }

    /// <summary>
    /// The tip fires when three or more quests are unclaimed. It is queued with action None rather
    /// than shown, so Check_QueuedTips displays it on a following tick. Returning true ends the
    /// current tick.
    /// </summary>
    private bool Check_UnclaimedQuestsTip()
    {
        if (CanShowTip() == false)
        {
            return false;
        }
        if (m_TimeToClaimQuests_Shown == true)
        {
            return false;
        }
        if (Database.Instance.GetUnclaimedQuestCount() >= 3)
        {
            m_TimeToClaimQuests_Shown = true;
            QueueTip(TipQueueAction.None, Localization.Get("Hint_Unclaimed_Quests"));
            return true;
        }

        return false;
    }

    /// <summary>
    /// The first time storage holds 10 or more logs, shows the first-sell hint and switches the
    /// step to Tut_04, which targets the market. SoldProduct also sets this flag, so selling before
    /// reaching 10 logs skips the tip.
    /// </summary>
    private bool Check_MarketHallTip()
    {
        if (CanShowTip() == false)
        {
            return false;
        }

        if (m_MarketHallTip_Shown == true)
        {
            return false;
        }
        if (Gameplay.Instance != null)
        {
            if (Gameplay.Instance.GetProductCountInStorage(Database.Products.Logs) >= 10f)
            {
                m_MarketHallTip_Shown = true;

                // Clears a still-active manual-production step before the new step is assigned
                // below, since RemoveHelpArrow would reset values set earlier.
                if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_03_ManualProduction)
                {
                    RemoveHelpArrow();
                }

                ShowTip(Localization.Get("Tut_Hint"), Localization.Get("Hint_FirstSell"), 0.5f);
                m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.Tut_04_FirstSell;
                m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.Market;
                m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.Market;

                // Draws the new step's arrow for the screen in front. A location screen gets the
                // back-button arrow. On the map, GotoWorldMap points at the City button because
                // the step is now Tut_04. Other screens get no arrow until a later hook runs.
                GameObject currentScreen = ScreenSystem.GetCurrentScreen();
                if(currentScreen != null)
                {
                    if(currentScreen.GetComponent<LocationScreen>() != null)
                    {
                        ShowHelpArrow(ScreenSystem.ScreenId.Location, TutorialWindow.EHelpArrowTargetId.BackButton, TutorialWindow.ETutorialID.Tut_04_FirstSell, false);
                    }
                    else if(currentScreen.GetComponent<MapViewScreen>() != null)
                    {
                        GotoWorldMap();
                    }
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The automate tip requires an owned Lumberyard, at least one sale, and money at least equal
    /// to the Lumberyard automation price. The cheap flag test comes first, so once the tip has
    /// fired the remaining checks are skipped.
    /// </summary>
    private bool Check_BuyWorkerTip()
    {
        if (m_HasAutomatedBuildings == true)
        {
            return false;
        }
        if (CanShowTip() == false)
        {
            return false;
        }
        if(Gameplay.Instance.OwnsLocation(Database.LocationTypes.Lumberyard) == false)
        {
            return false;
        }
        if(m_HasSoldSomething == false)
        {
            return false;
        }
        if (Gameplay.Instance.GetMoney() >= Database.Instance.GetAutomationPrice(Database.LocationTypes.Lumberyard))
        {
            // The flag is set when the tip is shown, not only when a building is automated, so
            // this tip fires at most once.
            m_HasAutomatedBuildings = true;

            ShowTip(Localization.Get("Tut_Hint"), Localization.Get("Hint_Automate"), 0.5f);
            // Only the step state is set here. The arrow appears on the next GotoWorldMap
            // (Lumberyard button) or on the next Lumberyard LocationScreenOpened.
            m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.Tut_05_Automate;
            m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.Location;
            m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.LumberyardBuildingInfoAutomateButton;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Once the Lumberyard has two or more slots, queues the quick-boosts hint for the next manual
    /// work and starts the boosts step aimed at the castle. Unlike the other checks, this one does
    /// not consult CanShowTip.
    /// </summary>
    private bool Check_UseBoostsTip()
    {
        if(m_HasTriedBoosts == true)
        {
            return false;
        }

        int slotCount = Gameplay.Instance.GetSlotCountForLocation(Database.LocationTypes.Lumberyard);
        if(slotCount >= 2)
        {
            m_HasTriedBoosts = true;

            QueueTip(TipQueueAction.ManualWork, Localization.Get("Hint_QuickBoosts"));
            m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.Tut_06_Boosts;
            m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.CastleBoostButton;
            m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.Quests;

            // Draws the castle arrow right away, because the new step is Tut_06.
            GotoWorldMap();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Automating any building sets the flag. If the player was in the automate step, it moves on
    /// to the speed-up step, whose hint appears on the next Lumberyard LocationScreenOpened.
    /// </summary>
    public void OnBuildingAutomated()
    {
        m_HasAutomatedBuildings = true;

        if(m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_05_Automate)
        {
            RemoveHelpArrow();

            m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.Tut_07_SpeedUpAutomation;
            m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.LumberyardFirstBuildingManualButton;
            m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.Location;
        }
    }

    /// <summary>
    /// Using a boost marks boosts as tried, so Check_UseBoostsTip will not start the boosts step.
    /// It also ends the boosts step if that step is active.
    /// </summary>
    public void OnPlayerUsedBoost()
    {
        m_HasTriedBoosts = true;

        if(m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_06_Boosts)
        {
            RemoveHelpArrow();
        }
    }

    /// <summary>
    /// Any sale also marks the market tip as shown, so Check_MarketHallTip never fires after a
    /// sale. A manual-production or first-sell step ends here.
    /// </summary>
    public void SoldProduct(Database.Products product)
    {
        m_HasSoldSomething = true;
        m_MarketHallTip_Shown = true;

        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_04_FirstSell || m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_03_ManualProduction)
        {
            RemoveHelpArrow();
        }
    }

    /// <summary>
    /// Redraws the arrow that suits the active step on the map, then runs the once-only first-game
    /// tutorial.
    /// </summary>
    public void GotoWorldMap()
    {
        // A step stored with screen MapView is redrawn exactly as stored. The calls below pass
        // setValues false, so they draw without changing the step's own screen or target.
        if (m_CurrentHelpArrowScreen == ScreenSystem.ScreenId.MapView)
        {
            ShowHelpArrow(m_CurrentHelpArrowScreen, m_CurrentHelpArrowTarget, m_CurrentHelpArrowTutorialId, true);
        }
        
        // The world-map, select-logs, manual-production and automate steps all continue at the
        // Lumberyard, so the map arrow points there.
        if (m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_01_WorldMap ||
            m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_02_SelectLogs ||
            m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_03_ManualProduction ||
            m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_05_Automate)
        {
            TipsManagement.Instance.ShowHelpArrow(ScreenSystem.ScreenId.MapView, TutorialWindow.EHelpArrowTargetId.Lumberyard, m_CurrentHelpArrowTutorialId, false);
        }

        if(m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_04_FirstSell)
        {
            TipsManagement.Instance.ShowHelpArrow(ScreenSystem.ScreenId.MapView, TutorialWindow.EHelpArrowTargetId.Market, m_CurrentHelpArrowTutorialId, false);
        }

        if(m_CurrentHelpArrowTutorialId == TutorialWindow.ETutorialID.Tut_06_Boosts)
        {
            TipsManagement.Instance.ShowHelpArrow(ScreenSystem.ScreenId.MapView, TutorialWindow.EHelpArrowTargetId.Castle, m_CurrentHelpArrowTutorialId, false);
        }

        // When blocked, the arrows above are still drawn but the first-game tutorial waits for a
        // later call.
        if (CanShowTip() == false)
        {
            return;
        }

        if (m_FirstGameEver_Shown == false)
        {
            // Beginning of game tutorial. Should show only once, ever
            ShowTip_New(TutorialWindow.ETutorialID.Tut_01_WorldMap);

            m_FirstGameEver_Shown = true;

            QuickSave();
        }
    }

    #region Basics

    /// <summary>
    /// With accessibility enabled, the tip opens after delayInSecs. Otherwise it opens at once and
    /// the delay is ignored, so the 1.0 passed for the homestead hint only matters in accessibility
    /// mode.
    /// </summary>
    private void ShowTip(string heading, string hint, float delayInSecs = 0.5f)
    {
        m_NextHeading = heading;
        m_NextHint = hint;

        if(UAP_AccessibilityManager.IsEnabled() == true)
        {
            // Invoke finds the method by its string name, so renaming ShowNextTip without updating
            // this string stops these tips from opening, and the compiler will not report it.
            Invoke("ShowNextTip", delayInSecs);
        }
        else
        {
            ShowNextTip();
        }
    }

    private void ShowNextTip()
    {
        ScreenSystem.ShowConfirmationWindow(m_NextHeading, m_NextHint, false);
    }

    /// <summary>
    /// Returns true only when no confirmation window is open and no tutorial window is pending from
    /// ShowTip_New.
    /// </summary>
    private bool CanShowTip()
    {
        if (ScreenSystem.IsConfirmationWindowOpen() == false && m_Blocked == false)
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Help Arrow

    /// <summary>
    /// Shows a tutorial window after a fixed half-second delay, blocking other tips until it
    /// appears. A second call within that half second overwrites m_NextTipID before the first
    /// delayed call reads it.
    /// </summary>
    private void ShowTip_New(TutorialWindow.ETutorialID tipID)
    {
        m_Blocked = true;

        m_NextTipID = tipID;

        // Same string-based Invoke as ShowTip. The name must match ShowTip_Delayed.
        Invoke("ShowTip_Delayed", 0.5f);
    }

    private void ShowTip_Delayed()
    {
        m_Blocked = false;

        ScreenSystem.ShowTutorialWindow(true, m_NextTipID);
    }

    /// <summary>
    /// Returns before changing anything when no screen is current, so even with setValues true the
    /// step is not recorded in that case. Each branch that draws an arrow returns. Unmatched
    /// combinations, a missing LocationScreen component, or a null manual-production target fall
    /// through to the back-button test and draw nothing unless the target is BackButton.
    /// </summary>
    public void ShowHelpArrow(ScreenSystem.ScreenId screen, TutorialWindow.EHelpArrowTargetId target, TutorialWindow.ETutorialID tutorialId, bool setValues = true)
    {
        if(ScreenSystem.GetCurrentScreen() == null)
        {
            return;
        }

        // Callers that only redraw an arrow pass false, so the stored step fields are left
        // unchanged.
        if(setValues == true)
        {
            m_CurrentHelpArrowScreen = screen;
            m_CurrentHelpArrowTarget = target;
            m_CurrentHelpArrowTutorialId = tutorialId;
        }

        if (screen == ScreenSystem.ScreenId.MapView)
        {
            if (target == TutorialWindow.EHelpArrowTargetId.Lumberyard)
            {
                // Map arrows are created on the map texture's object but anchored to a location
                // button, and the map view is then moved with GameWorld.LookAt to fixed
                // coordinates.
                UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), 200f, GameWorld.Instance.m_MapTexture.gameObject).GetComponent<UIWidget>();

                Transform target2 = GameWorld.Instance.GetLocationButton(Database.LocationTypes.Lumberyard);
                widget.leftAnchor.target = target2;
                widget.rightAnchor.target = target2;
                widget.topAnchor.target = target2;
                widget.bottomAnchor.target = target2;

                GameWorld.LookAt(-1.8f, -0.1f);
                return;
            }
            else if (target == TutorialWindow.EHelpArrowTargetId.Market)
            {
                UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), -20f, GameWorld.Instance.m_MapTexture.gameObject).GetComponent<UIWidget>();

                // The Market target points at the City location button.
                Transform target2 = GameWorld.Instance.GetLocationButton(Database.LocationTypes.City);
                widget.leftAnchor.target = target2;
                widget.rightAnchor.target = target2;
                widget.topAnchor.target = target2;
                widget.bottomAnchor.target = target2;

                GameWorld.LookAt(-1.3f, -0.1f);
                return;
            }
            else if (target == TutorialWindow.EHelpArrowTargetId.Castle)
            {
                UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), -20f, GameWorld.Instance.m_MapTexture.gameObject).GetComponent<UIWidget>();

                Transform target2 = GameWorld.Instance.GetLocationButton(Database.LocationTypes.Castle);
                widget.leftAnchor.target = target2;
                widget.rightAnchor.target = target2;
                widget.topAnchor.target = target2;
                widget.bottomAnchor.target = target2;

                GameWorld.LookAt(-1.3f, -0.1f);
                return;
            }
        }
        else if (screen == ScreenSystem.ScreenId.Location && ScreenSystem.GetCurrentScreen() != null)
        {
            if (target == TutorialWindow.EHelpArrowTargetId.LumberyardFirstBuilding)
            {
                LocationScreen location = ScreenSystem.GetCurrentScreen().GetComponent<LocationScreen>();
                if (location != null)
                {
                    // Always uses the first building in m_AllBuildings, so the location screen
                    // must have at least one building.
                    Transform target2 = location.m_AllBuildings[0].m_ArrowTarget_EnterBuilding.transform;
                    UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), -90f, target2.gameObject).GetComponent<UIWidget>();
                    widget.leftAnchor.target = target2;
                    widget.rightAnchor.target = target2;
                    widget.topAnchor.target = target2;
                    widget.bottomAnchor.target = target2;
                    return;
                }
            }
            else if (target == TutorialWindow.EHelpArrowTargetId.LumberyardFirstBuildingManualButton)
            {
                LocationScreen location = ScreenSystem.GetCurrentScreen().GetComponent<LocationScreen>();
                if (location != null)
                {
                    // The manual-production arrow is drawn only if the first building provides
                    // that target. Without it nothing is drawn, even though the step is still
                    // recorded.
                    if (location.m_AllBuildings[0].m_ArrowTarget_ManualProduction != null)
                    {
                        Transform target2 = location.m_AllBuildings[0].m_ArrowTarget_ManualProduction.transform;
                        UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), -90f, target2.gameObject).GetComponent<UIWidget>();
                        widget.leftAnchor.target = target2;
                        widget.rightAnchor.target = target2;
                        widget.topAnchor.target = target2;
                        widget.bottomAnchor.target = target2;
                        return;
                    }
                }
            }
        }

        // Checked for any screen value, so callers can ask for the back-button arrow while the
        // current step names another screen.
        if (target == TutorialWindow.EHelpArrowTargetId.BackButton)
        {
            Transform target2 = BottomMenu.GetBackButtonTransform();
            UIWidget widget = ScreenSystem.ShowHelpArrow(true, new Vector2(0f, 0f), 45f, target2.gameObject).GetComponent<UIWidget>();
            widget.leftAnchor.target = target2;
            widget.rightAnchor.target = target2;
            widget.topAnchor.target = target2;
            widget.bottomAnchor.target = target2;
            return;
        }
    }

    /// <summary>
    /// Hides the arrow and resets all three step fields to None. Callers moving on to another step
    /// must assign the new values after this call.
    /// </summary>
    private void RemoveHelpArrow()
    {
        ScreenSystem.ShowHelpArrow(false, new Vector2(0f, 0f), 0f, null);
        m_CurrentHelpArrowScreen = ScreenSystem.ScreenId.None;
        m_CurrentHelpArrowTarget = TutorialWindow.EHelpArrowTargetId.None;
        m_CurrentHelpArrowTutorialId = TutorialWindow.ETutorialID.None;
    }

    #endregion
}
