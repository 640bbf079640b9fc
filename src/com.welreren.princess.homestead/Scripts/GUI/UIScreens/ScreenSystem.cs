/*
 * Runs the game's UI as a singleton that keeps one full-screen UI prefab open at a time under the
 * UI root and spawns overlay windows as children of the overlay camera. Switching screens goes
 * through SwitchToScreen, which turns off input, closes the current screen or parks it as the
 * previous one, and starts the OpenNewScreen coroutine. That coroutine waits for m_CurrentScreen
 * to be null, unloads the screen recorded by CloseCurrentScreen, loads the new prefab from
 * Resources and opens it. The static fields m_CurrentScreen, m_PreviousScreen and m_ScreenToUnload
 * are shared by these static methods. Each window's Show method creates or destroys its window and
 * sets a single blur flag, which Update fades in or out through FadeBlur.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ScreenSystem class
/// Handles the opening/closing of screens/Windows from prefabs
/// Makes sure that only one screen at a time is opened
/// Screens are added/removed as children of the UIRoot gameobject
/// Prefabs must be located in Application/Resources/UIElements/Screens/
/// </summary>
public class ScreenSystem : MonoBehaviour
{
	/// <summary>
	/// Hidden in the inspector because Start reads it from the UIRoot component on this object's
	/// first child.
	/// </summary>
	[HideInInspector]
    public UIRoot m_UIRoot;
    /// <summary>
    /// Handed out by GetUICamera.
    /// </summary>
    public Camera m_UICamera;
	/// <summary>
	/// Singleton set in Start. Most static methods dereference it without a null check, so they
	/// must not run before Start or after the instance is gone.
	/// </summary>
	public static ScreenSystem Instance;
    /// <summary>
    /// DisableAllUserInput blocks input by disabling this camera. The overlay camera is a separate
    /// field and is not affected.
    /// </summary>
    public UICamera m_2DUICamera;
    /// <summary>
    /// Parent for every overlay window, and the default parent of the help arrow.
    /// </summary>
    public UICamera m_OverlayCamera;
    public GameObject m_PrincessModel;
    /// <summary>
    /// Shown and hidden through EnableHomesteadModel.
    /// </summary>
    public GameObject m_HomesteadModel;
	
	
	/// <summary>
	/// Dimming overlay whose alpha FadeBlur moves toward the blur state on every Update.
	/// </summary>
	[Header("Screen fading")]
	public UITexture m_FadeTexture;
    /// <summary>
    /// A single flag, not a count. BlurScreen(false) clears it no matter how many windows are still
    /// open.
    /// </summary>
    bool m_BlurEnabled;
	
    /// <summary>
    /// Destroyed immediately in Start.
    /// </summary>
    public GameObject m_PreloadRoot;
    /// <summary>
    /// Activated in Start, then faded by the tween and destroyed 5 seconds after the fade begins.
    /// </summary>
    public GameObject m_LoadingScreen;
    /// <summary>
    /// Enabled and played forward in Update once the fade-out flag is set.
    /// </summary>
    public TweenAlpha m_LoadingScreenFadeoutTween;
    /// <summary>
    /// Set by FadeOutLoadingScreen and consumed in the next Update, so the fade starts only once.
    /// </summary>
    bool m_LoadingScreenStartFadeout;
    
    /// <summary>
    /// Toggled by ShowLoadingScreen. It is a separate object from the startup loading screen.
    /// </summary>
    public GameObject m_WaitLoadingScreen;

	// Catch up mechanics
    public GameObject m_TimeCatchupScreen;

    /// <summary>
    /// OpenNewScreen maps each value to a prefab name, and UnloadScreen maps it to a cached asset
    /// field. None means no screen and has no prefab.
    /// </summary>
    public enum ScreenId
    {
        Main,
        MapView,
        StartOver,
        Location,
        Market,
        Quests,
        Upgrades,
        Boosts,
        Shop,
        MoreGames,
        Princess,
        Merchant,
        Homestead,
        RestartRewards,
        None
    }

    /// <summary>
    /// Used as the parameter of OpenConfirmationWindow.
    /// </summary>
    public enum WindowId
    {
        TurnEnded,
        Quit,
        None
    }

	/// <summary>
	/// These fields are the assets UnloadScreen passes to Resources.UnloadAsset, one for each
	/// ScreenId except None.
	/// </summary>
	GameObject m_MainScreen;
	GameObject m_MapViewScreen;
	GameObject m_StartOverScreen;
	GameObject m_LocationScreen;
	GameObject m_MarketScreen;
	GameObject m_QuestsScreen;
	GameObject m_UpgradesScreen;
	GameObject m_BoostsScreen;
	GameObject m_ShopScreen;
	GameObject m_MoreGamesScreen;
	GameObject m_PrincessScreen;
	GameObject m_MerchantScreen;
	GameObject m_HomesteadScreen;
    GameObject m_RestartRewardsScreen;

    /// <summary>
    /// Id of the screen last passed to CloseCurrentScreen. OpenNewScreen reads it through
    /// UnloadScreen before loading the next prefab.
    /// </summary>
    static ScreenSystem.ScreenId m_ScreenToUnload = ScreenSystem.ScreenId.None;

    /// <summary>
    /// Compares m_ScreenToUnload against every id. Because the checks are equality tests on one
    /// value, at most one branch unloads an asset, and None skips all of them.
    /// </summary>
    public static void UnloadScreen()
    {
        if ( m_ScreenToUnload != ScreenId.None )
        {
            if ( m_ScreenToUnload == ScreenId.Main )
            {
                Resources.UnloadAsset( Instance.m_MainScreen );
            }
            if ( m_ScreenToUnload == ScreenId.MapView )
            {
                Resources.UnloadAsset( Instance.m_MapViewScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Location )
            {
                Resources.UnloadAsset( Instance.m_LocationScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Market )
            {
                Resources.UnloadAsset( Instance.m_MarketScreen );
            }
            if ( m_ScreenToUnload == ScreenId.StartOver )
            {
                Resources.UnloadAsset( Instance.m_StartOverScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Quests )
            {
                Resources.UnloadAsset( Instance.m_QuestsScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Upgrades )
            {
                Resources.UnloadAsset( Instance.m_UpgradesScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Boosts )
            {
                Resources.UnloadAsset( Instance.m_BoostsScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Shop )
            {
                Resources.UnloadAsset( Instance.m_ShopScreen );
            }
            if ( m_ScreenToUnload == ScreenId.MoreGames )
            {
                Resources.UnloadAsset( Instance.m_MoreGamesScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Princess )
            {
                Resources.UnloadAsset( Instance.m_PrincessScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Merchant )
            {
                Resources.UnloadAsset( Instance.m_MerchantScreen );
            }
            if ( m_ScreenToUnload == ScreenId.Homestead )
            {
                Resources.UnloadAsset( Instance.m_HomesteadScreen );
            }
            if ( m_ScreenToUnload == ScreenId.RestartRewards )
            {
                Resources.UnloadAsset( Instance.m_RestartRewardsScreen );
            }
        }
    }

    /// <summary>
    /// Starts at (0,0), so the first CheckForResolutionChange call sees a different size and sends
    /// the resolution notifications once at startup.
    /// </summary>
    private Vector2 m_lastResolution = new Vector2(0,0);

	// Use this for initialization
	void Start()
	{
        // Iff no instance set the instance, otherwise delete doubled root UI
        m_UIRoot = transform.GetChild(0).GetComponent<UIRoot>();
		// The first instance to run Start becomes the singleton. Any later one destroys its own
		// GameObject and returns before it touches shared state. m_UIRoot is still assigned on the
		// duplicate before this check.
		if (Instance==null)
		{
			Instance = this;
		}
		else
		{
			// DestroyImmediate removes the duplicate within this frame. The return keeps it from
			// showing the loading screen or switching screens.
			DestroyImmediate(gameObject);
			return;
		}

        // Static fields outlive instances, so the current screen is cleared before the first
        // switch to keep OpenNewScreen from waiting on a stale object.
        m_CurrentScreen = null;

        // Shows the loading screen, then sets the fade flag half a second later through Invoke.
        // Update reacts to that flag.
        NGUITools.SetActive( m_LoadingScreen, true );
        Invoke( "FadeOutLoadingScreen", 0.5f );

        // The preload objects are removed before the game world is enabled and the first screen
        // opens.
        DestroyImmediate( m_PreloadRoot );
        m_PreloadRoot = null;

        m_GameWorld.SetActive( true );

        // Frame rate is capped at 30. FadeBlur scales by Time.deltaTime, so fade speed in seconds
        // does not depend on this cap.
        Application.targetFrameRate = 30;

        // Enable main menu screen at the start
        SwitchToScreen( ScreenSystem.ScreenId.Main );
	}

    /// <summary>
    /// Only sets a flag, so the tween starts and destruction is scheduled on the next Update.
    /// </summary>
    void FadeOutLoadingScreen()
    {
        m_LoadingScreenStartFadeout = true;
    }

    public static Camera GetUICamera() { return Instance.m_UICamera ; }

	/// <summary>
	/// Null between a close and the end of OpenNewScreen, and also when a load fails.
	/// </summary>
	static GameObject m_CurrentScreen;
    public static GameObject GetCurrentScreen() { return m_CurrentScreen; }
    /// <summary>
    /// Returns None when there is no current screen or it lacks a GameScreen component. Otherwise
    /// it returns the id that OpenNewScreen stamped on it.
    /// </summary>
    public static ScreenSystem.ScreenId GetCurrentScreenID()
    {
        if (m_CurrentScreen != null && m_CurrentScreen.GetComponent<GameScreen>() != null)
        {
            return m_CurrentScreen.GetComponent<GameScreen>().m_ScreenId;
        }

        return ScreenId.None;
    }

    // Reference to the last screen. Used to return from windows to the last screen instead of going to some default screen.
    static GameObject m_PreviousScreen;
    /// <summary>
    /// Non-null only while a screen is parked by SwitchToScreen with a prevScreen argument.
    /// </summary>
    public static GameObject GetPreviousScreen() { return m_PreviousScreen; }

    /// <summary>
    /// If a screen is parked, this closes the current one and reactivates and resumes the parked
    /// screen synchronously, ignoring the screen argument. Otherwise it falls back to a normal
    /// SwitchToScreen. The return path neither toggles user input nor starts the coroutine.
    /// </summary>
    public static void ReturnOrSwitchToScreen( ScreenSystem.ScreenId screen )
    {
        if ( m_PreviousScreen != null )
        {
            CloseCurrentScreen();

            m_PreviousScreen.SetActive( true );
            m_CurrentScreen = m_PreviousScreen;
            m_PreviousScreen = null;
            m_CurrentScreen.GetComponent<GameScreen>().Resume();
        }
        else
        {
            SwitchToScreen( screen );
        }
    }

    /// <summary>
    /// Passing true disables the 2D UI camera, and passing false re-enables it.
    /// </summary>
    public static void DisableAllUserInput( bool bDisable )
    {
        Instance.m_2DUICamera.enabled = !bDisable;
    }

    /// <summary>
    /// Switch to the screen with the specified id
    /// if prevScreen != null, prevScreen is kept (deactivated) for when the window closes.
    /// This system assumes that the prevScreen won't have too much going on.
    /// </summary>
    public static void SwitchToScreen( ScreenSystem.ScreenId screen, GameObject prevScreen = null )
    {
        // Switching to the id already shown is only warned about. The switch still goes ahead and
        // reloads the screen.
        if (m_CurrentScreen != null && screen == m_CurrentScreen.GetComponent<GameScreen>().m_ScreenId )
        {
            Debug.LogWarning("Trying to switch from screen '" + m_CurrentScreen.GetComponent<GameScreen>().m_ScreenId + "' to screen '" + screen + "'! Probably by mistake.");
        }

        // Input stays off until OpenNewScreen reaches its end, which runs whether or not the
        // prefab loaded.
        DisableAllUserInput( true );

        // Clean up previous screen (from previous use)
        if ( m_PreviousScreen != null )
        {
            // Only one parked screen is kept. Any earlier one is destroyed here before a new one
            // can be parked.
            NGUITools.DestroyImmediate( m_PreviousScreen );
        }

        // Parking path. The given screen is deactivated without Close and m_CurrentScreen is
        // cleared, so the coroutine's wait loop ends at once and m_ScreenToUnload stays unchanged.
        if ( prevScreen != null )
        {
            m_PreviousScreen = prevScreen;
            m_PreviousScreen.SetActive( false );
            m_CurrentScreen = null;
        }
        else
        {
            // Normal path. The current screen is asked to close, but m_CurrentScreen is not
            // cleared here, so OpenNewScreen waits for it to become null.
            CloseCurrentScreen();
        }

        // Only Upgrades turns the menu background on during a switch.
        if ( screen == ScreenId.Upgrades )
        {
            ShowBackground( true );
        }

        // Started by name, so the string must match the coroutine's method name. Code before its
        // first yield runs inside this call.
        Instance.StartCoroutine( "OpenNewScreen", screen );
    }

    /// <summary>
    /// Marks the screen as closing, calls its Close, and records its id for UnloadScreen. It leaves
    /// m_CurrentScreen set.
    /// </summary>
    public static void CloseCurrentScreen()
    {
        if ( m_CurrentScreen != null )
        {
            m_CurrentScreen.GetComponent<GameScreen>().m_IsClosing = true;
            m_CurrentScreen.GetComponent<GameScreen>().Close();
            m_ScreenToUnload = m_CurrentScreen.GetComponent<GameScreen>().m_ScreenId;
        }
    }

    /// <summary>
    /// The only accessor here that returns null instead of failing when the singleton is missing.
    /// </summary>
    public static UIRoot GetUIRoot() {
		if (Instance == null)
		{
			return null;
		}
		return Instance.m_UIRoot;
	}

    /// <summary>
    /// Opens the requested screen once the previous one is gone. It loads the prefab, adds it under
    /// the UI root, tags it with the id and opens it, then restores input and triggers the
    /// accessibility announcement.
    /// </summary>
    public IEnumerator OpenNewScreen( ScreenSystem.ScreenId screen )
    {
        // Wait till current screen is fully closed if needed.
        while ( m_CurrentScreen != null )
        {
            // Polls once per frame. If m_CurrentScreen is never cleared, the coroutine waits
            // forever and input stays disabled.
            yield return null;
        }

        // Unloading happens before the new load, so the previous screen's asset is released first.
        UnloadScreen();

        // Stays empty for None, so the load path ends at the folder name and the error branch
        // below handles the result.
        string ScreenToLoad = string.Empty;

        if ( screen == ScreenId.Main )
            ScreenToLoad = "Screen_MainMenu";

        if ( screen == ScreenId.MapView )
            ScreenToLoad = "Screen_MapView";

        if ( screen == ScreenId.Location )
            ScreenToLoad = "Screen_Location";

        if ( screen == ScreenId.Market )
            ScreenToLoad = "Screen_Market";

        if ( screen == ScreenId.StartOver )
            ScreenToLoad = "Screen_StartOver";

        if ( screen == ScreenId.Quests )
            ScreenToLoad = "Screen_Quests";

        if ( screen == ScreenId.Upgrades )
            ScreenToLoad = "Screen_Upgrades";

        if ( screen == ScreenId.Boosts )
            ScreenToLoad = "Screen_Boosts";

        if (screen == ScreenId.Shop)
            ScreenToLoad = "Screen_Shop";

        if (screen == ScreenId.MoreGames)
            ScreenToLoad = "Screen_MoreGames";

        if (screen == ScreenId.Princess)
            ScreenToLoad = "Screen_Princess";

        if (screen == ScreenId.Merchant)
            ScreenToLoad = "Screen_Merchant";

        if (screen == ScreenId.Homestead)
            ScreenToLoad = "Screen_Homestead";

        if (screen == ScreenId.RestartRewards)
            ScreenToLoad = "Screen_RestartRewards";

        GameObject ScreenPrefab = null;
        // For example, ScreenId.Market loads "UIElements/Screens/Screen_Market". A missing prefab
        // yields null after the as-cast.
        ScreenPrefab = Resources.Load( "UIElements/Screens/" + ScreenToLoad ) as GameObject;
        if ( ScreenPrefab == null )
        {
            Debug.LogError( "Could not load UIScreen " + ScreenToLoad + "! Check if prefab is existing and correct name is used." );
        }
        else
        {
            // Instantiates the prefab as a child of the UI root, which becomes the new current
            // screen.
            m_CurrentScreen = NGUITools.AddChild( m_UIRoot.gameObject, ScreenPrefab );
        }

        // After a failed load, m_CurrentScreen stays null and the rest of the method still runs.
        if ( m_CurrentScreen != null )
        {
            GameScreen gameScreen = m_CurrentScreen.GetComponent<GameScreen>();

            if ( gameScreen == null )
            {
                Debug.LogError( "Error opening screen. Screen prefab " + ScreenToLoad + " does not seem to have GameScreen script attached!" );
            }
            else
            {
                // The id is assigned from the parameter before Open, so GetCurrentScreenID and
                // UnloadScreen use the requested id whatever the prefab holds.
                gameScreen.m_ScreenId = screen;
                gameScreen.Open();
            }
        }

        // Re-enables the 2D UI camera turned off in SwitchToScreen, including when the load
        // failed.
        DisableAllUserInput( false );

        // accessibility - silence old screen in any case
        UAP_AccessibilityManager.Say( string.Empty, true, true, UAP_AudioQueue.EInterrupt.Elements );

        // accessibility - announce new screen
        Invoke("ScreenChanged_Accessibility", Time.deltaTime * 1.1f);

        // any time world map shows up, also check for necessary tips
        if ( screen == ScreenId.MapView )
        {
            // Every entry to MapView informs the tips system.
            TipsManagement.Instance.GotoWorldMap();
        }
    }

    /// <summary>
    /// Called slightly more than one frame after the switch through Invoke. When accessibility is
    /// on, it selects the screen-name element and plays the change sound if one is assigned.
    /// </summary>
    private void ScreenChanged_Accessibility()
    {
        if (UAP_AccessibilityManager.IsEnabled())
        {
            m_ScreenName_Access.SelectItem(false);

            // only if accessibility is enabled
            if (m_ScreenChangedSound != null) {
                m_ScreenChangedSound.Play();
            }
        }
    }

    // For NGUI Resolution handling
    private void CheckForResolutionChange()
    {
        // Check for orientation change
        if (Screen.width != m_lastResolution.x || Screen.height != m_lastResolution.y)
        {
            // The new size is stored before notifying, so each change is reported once.
            m_lastResolution.x = Screen.width;
            m_lastResolution.y = Screen.height;

            // The current screen is told directly. The broadcast below reaches this object and its
            // children, and the option means nothing fails when no receiver exists.
            if (m_CurrentScreen)
            {
                m_CurrentScreen.GetComponent<GameScreen>().ResolutionChanged();
            }

            BroadcastMessage( "OnResolutionChanged", SendMessageOptions.DontRequireReceiver );
        }
    }

	// Update is called once per frame
	void Update()
	{
        // One-shot. The flag is reset at once so the tween and destruction are set up only once.
        if (m_LoadingScreenStartFadeout)
        {
            m_LoadingScreenStartFadeout = false;

            // Destruction is delayed 5 seconds, giving the fade tween time to play first.
            Destroy( m_LoadingScreen, 5.0f );
            
            m_LoadingScreenFadeoutTween.enabled = true;
            m_LoadingScreenFadeoutTween.PlayForward();
        }

        CheckForResolutionChange();        

        // Escape, which Unity also reports for the Android back button, is passed to the current
        // screen as "back".
        if ( Input.GetKeyDown( KeyCode.Escape ) && m_CurrentScreen != null )
        {
            GameScreen gameScreen = m_CurrentScreen.GetComponent<GameScreen>();
            if ( gameScreen != null )
                gameScreen.HandleSystemKey( "back" );
        }

        // In the editor only, F1 toggles the debug window, using whether m_DebugWindow is null to
        // decide the direction.
        if ( Application.isEditor && Input.GetKeyDown( KeyCode.F1 ) )
        {
            if ( m_DebugWindow == null )
                ShowDebugMenu( true );
            else
                ShowDebugMenu( false );
        }

        // Runs every frame, so the overlay keeps moving toward the state set by BlurScreen.
        FadeBlur( Instance.m_FadeTexture );
	}

	// Background clicked, used to closed opened screens
    public void BackgroundClicked(bool test = true)
    {
		// Passes the click to the current screen. The test parameter is not read.
		if (m_CurrentScreen)
		{
			m_CurrentScreen.GetComponent<GameScreen>().BackgroundClicked();
		}
	}
	
	/// <summary>
	/// Selected by ScreenChanged_Accessibility after each switch so the screen reader focuses it.
	/// </summary>
	public UAP_BaseElement m_ScreenName_Access;
	
	/// <summary>
	/// ShowTopAndBottomMenu toggles this menu together with m_BottomMenu.
	/// </summary>
	public TopMenu m_TopMenu;
    public BottomMenu m_BottomMenu;

    /// <summary>
    /// Activated in Start before the first screen is opened.
    /// </summary>
    public GameObject m_GameWorld;
    public UIPanel m_DragRoot;

    /// <summary>
    /// Returned by GetPlayableArea.
    /// </summary>
    public UIPanel m_PlayableAreaPanel;
    
    // Windows
    OptionsMenu m_OptionsMenu;
    BuildingInfoWindow m_BuildingInfoWindow;
    WatchAdWindow m_WatchAdWindow;
    /// <summary>
    /// Public, unlike the other window fields. Its null state is what the F1 toggle checks.
    /// </summary>
    public DebugWindow m_DebugWindow;
    BoostConfirmationWindow m_BoostConfirmationWindow;
    BoostInfoWindow m_BoostInfoWindow;
    ConfirmationWindow m_ConfirmationWindow;
    HelpWindow m_HelpWindow;
    /// <summary>
    /// ShowMainMenuFX shows and hides this object, and forces it off when accessibility is on.
    /// </summary>
    public GameObject m_MenuFX;
    public GameObject m_MenuBackground;
    /// <summary>
    /// Optional. ScreenChanged_Accessibility checks it for null before playing.
    /// </summary>
    public UIPlaySound m_ScreenChangedSound;

    /// <summary>
    /// Does nothing if the singleton or the catch-up screen object is missing.
    /// </summary>
    public static void ShowTimeCatchupScreen( bool bShow )
    {
        if (Instance == null || Instance.m_TimeCatchupScreen == null)
            return;
    	
        NGUITools.SetActive( Instance.m_TimeCatchupScreen, bShow );
    }
    
    /// <summary>
    /// Every WindowId value, including TurnEnded, falls into an empty branch.
    /// </summary>
    public static void OpenConfirmationWindow( WindowId id )
    {
        switch ( id )
        {
            case ScreenSystem.WindowId.TurnEnded:
            {
                break;
            } // End of WindowId.TurnEnded

            default:
            {
                break;
            }
        }
    }

    /// <summary>
    /// Common window pattern. True enables blur, instantiates the prefab under the overlay camera,
    /// and initialises it. False clears blur and destroys only a window this class is tracking.
    /// </summary>
    public static void ShowWatchAdWindow( bool bShow, bool bDoubleReward = false )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_WatchAdWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/WatchAdWindow" ) as GameObject ).GetComponent<WatchAdWindow>();

            Instance.m_WatchAdWindow.Init( bDoubleReward );
        }
        else if ( Instance.m_WatchAdWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_WatchAdWindow.gameObject );
            Instance.m_WatchAdWindow = null;
        }
    }
    /// <summary>
    /// Location and building are passed to Init as given, including when they are null.
    /// </summary>
    public static void ShowBuildingInfoWindow( bool bShow, Location location = null, Building building = null )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_BuildingInfoWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/BuildingInfoWindow" ) as GameObject ).GetComponent<BuildingInfoWindow>();
            Instance.m_BuildingInfoWindow.Init( location, building );
        }
        else if ( Instance.m_BuildingInfoWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_BuildingInfoWindow.gameObject );
            Instance.m_BuildingInfoWindow = null;
        }
    }

    /// <summary>
    /// Also restores the top and bottom menus. It dereferences m_HelpWindow, so the window must be
    /// open.
    /// </summary>
    public static void CloseHelpWindow()
    {
        ShowTopAndBottomMenu( true );
        BlurScreen( false );
        NGUITools.Destroy( Instance.m_HelpWindow.gameObject );
        Instance.m_HelpWindow = null;
    }

    /// <summary>
    /// Acts as a toggle on whether a help window exists. The topic and location are only used when
    /// opening.
    /// </summary>
    public static void ShowHelpWindow( HelpWindow.HelpTopic topic , Database.LocationTypes location )
    {
        if ( Instance.m_HelpWindow == null )
        {
            BlurScreen( true );

            Instance.m_HelpWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/HelpWindow" ) as GameObject ).GetComponent<HelpWindow>();
            Instance.m_HelpWindow.Init( topic, location );
        }
        else
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_HelpWindow.gameObject );
            Instance.m_HelpWindow = null;
        }
    }

    /// <summary>
    /// Disables the current screen so that the child menu Objects like the options-menu can be enabled
    /// </summary>
    public void DisableCurrentScreen()
    {
        if ( m_CurrentScreen != null )
        {
            NGUITools.SetActive( m_CurrentScreen.gameObject, false );
        }
    }

    /// <summary>
    /// Enables the current screen to disable child-objects again
    /// </summary>
    public void EnableCurrentScreen()
    {
        if ( m_CurrentScreen != null )
        {
            NGUITools.SetActive( m_CurrentScreen.gameObject, true );
        }
    }

    public void FadeInFinished()
    {
    }

    /// <summary>
    /// Same create and destroy pattern as the other windows, with the prefab under
    /// UIElements/Options.
    /// </summary>
    public static void ShowOptionsMenu( bool bShow )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_OptionsMenu = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/Options/OptionsMenu" ) as GameObject ).GetComponent<OptionsMenu>();
            Instance.m_OptionsMenu.Init();
        }
        else if ( Instance.m_OptionsMenu != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_OptionsMenu.gameObject );
            Instance.m_OptionsMenu = null;
        }
    }

    /// <summary>
    /// Opens the options menu when none is tracked and closes it otherwise.
    /// </summary>
    public static void ToggleOptionsMenu()
    {
        if ( Instance.m_OptionsMenu == null )
        {
            ShowOptionsMenu( true );
        }
        else
        {
            ShowOptionsMenu( false );
        }
    }

    /// <summary>
    /// Called from Update on F1. It follows the same pattern as the other windows.
    /// </summary>
    public static void ShowDebugMenu( bool bShow )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_DebugWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/DebugWindow" ) as GameObject ).GetComponent<DebugWindow>();
            Instance.m_DebugWindow.Init();
        }
        else if ( Instance.m_DebugWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_DebugWindow.gameObject );
            Instance.m_DebugWindow = null;
        }
    }
    
    public static UIPanel GetPlayableArea()
    {
        return Instance.m_PlayableAreaPanel;
    }

    public static void ShowRewardedAdWindow( bool bShow )
    {
    }

    /// <summary>
    /// Both menus are always set to the same state.
    /// </summary>
    public static void ShowTopAndBottomMenu( bool bShow )
    {
        NGUITools.SetActive( Instance.m_TopMenu.gameObject, bShow );

        NGUITools.SetActive( Instance.m_BottomMenu.gameObject, bShow );
    }

    public BuyLocationWindow m_BuyLocationWindow;
    public static BuyLocationWindow GetCurrentBuyLocationWindow()
    {
        return Instance.m_BuyLocationWindow;
    }

    public ExtendStorageWindow m_BuyExtraStorageWindow;
    public RefreshAllInfoWindow m_RefreshAllInfoWindow;
    public RateAppWindow m_RateAppWindow;
    public QuestInfoWindow m_QuestWindow;

    /// <summary>
    /// The location comes from GameWorld.m_SelectedLocation, not from a parameter, so it must be
    /// selected before opening.
    /// </summary>
    public static void ShowBuyLocationWindow( bool bShow )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_BuyLocationWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/BuyLocationWindow" ) as GameObject ).GetComponent<BuyLocationWindow>();
            Instance.m_BuyLocationWindow.Init( GameWorld.m_SelectedLocation );
        }
        else if ( Instance.m_BuyLocationWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_BuyLocationWindow.gameObject );
            Instance.m_BuyLocationWindow = null;
        }
    }

    /// <summary>
    /// Unlike most Show methods, this returns early when the singleton is missing.
    /// </summary>
    public static void ShowQuestWindow( bool bShow, Quest quest = null )
    {
        if ( Instance == null )
        {
            return;
        }

        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_QuestWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/QuestWindow" ) as GameObject ).GetComponent<QuestInfoWindow>();
            Instance.m_QuestWindow.Init( quest );
        }
        else if ( Instance.m_QuestWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_QuestWindow.gameObject );
            Instance.m_QuestWindow = null;
        }
    }

    public static void ShowBoostConfirmationWindow( bool bShow, QuickBoost boost = null )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_BoostConfirmationWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/BoostConfirmationWindow" ) as GameObject ).GetComponent<BoostConfirmationWindow>();
            Instance.m_BoostConfirmationWindow.Init( boost );
        }
        else if ( Instance.m_BoostConfirmationWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_BoostConfirmationWindow.gameObject );
            Instance.m_BoostConfirmationWindow = null;
        }
    }

    TutorialWindow m_TutorialWindow;
    /// <summary>
    /// Same pattern. The tutorial id defaults to None.
    /// </summary>
    public static void ShowTutorialWindow(bool bShow, TutorialWindow.ETutorialID id = TutorialWindow.ETutorialID.None)
    {
        if (bShow)
        {
            BlurScreen(true);

            Instance.m_TutorialWindow = NGUITools.AddChild(Instance.m_OverlayCamera.gameObject, Resources.Load("UIElements/TutorialWindow") as GameObject).GetComponent<TutorialWindow>();
            Instance.m_TutorialWindow.Init(id);
        }
        else if (Instance.m_TutorialWindow != null)
        {
            BlurScreen(false);

            NGUITools.Destroy(Instance.m_TutorialWindow.gameObject);
            Instance.m_TutorialWindow = null;
        }
    }

    public HelpArrow m_HelpArrow;
    /// <summary>
    /// Keeps at most one arrow. Any existing one is removed first, the arrow defaults to the
    /// overlay camera as parent, and it takes the parent's layer so the same camera renders it.
    /// Returns the new arrow, or null when hiding.
    /// </summary>
    public static HelpArrow ShowHelpArrow(bool bShow, Vector2 pos = new Vector2(), float dir = 0f, GameObject parent = null)
    {
        if (bShow)
        {
            if (Instance.m_HelpArrow != null)
            {
                ShowHelpArrow(false);
            }

            if (parent == null)
            {
                parent = Instance.m_OverlayCamera.gameObject;
            }

            GameObject go = Resources.Load("UIElements/HelpArrow") as GameObject;
            // The HelpArrow component may sit below the prefab root, so layer moving and Init
            // start from the component's own transform.
            Instance.m_HelpArrow = NGUITools.AddChild(parent.gameObject, go).GetComponentInChildren<HelpArrow>();

            MoveToLayer(Instance.m_HelpArrow.transform, parent.layer);

            Instance.m_HelpArrow.Init(pos, dir);

            return Instance.m_HelpArrow;
        }
        else
        {
            if (Instance.m_HelpArrow != null)
            {
                Instance.m_HelpArrow.RemoveArrow();

                Instance.m_HelpArrow = null;
            }
        }

        return null;
    }

    /// <summary>
    /// Depth-first recursion that sets the given layer on root and every descendant.
    /// </summary>
    static void MoveToLayer(Transform root, int layer) 
    {
        root.gameObject.layer = layer; 
        int count = root.childCount; 
        for (int i = 0; i < count; i++) 
        { 
            MoveToLayer(root.GetChild(i), layer); 
        } 
    }

    /// <summary>
    /// Always creates a new window and overwrites the tracked reference. Both callbacks are passed
    /// to Init unchanged and may be null.
    /// </summary>
    public static void ShowConfirmationWindow( string heading, string text, bool showCancelButton, ConfirmationWindow.GenericCallbackFunc onOKCallback = null, ConfirmationWindow.GenericCallbackFunc onCancelCallback = null )
    {
        BlurScreen( true );

        Instance.m_ConfirmationWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/ConfirmationWindow" ) as GameObject ).GetComponent<ConfirmationWindow>();
        Instance.m_ConfirmationWindow.Init( heading, text, showCancelButton, onOKCallback, onCancelCallback );
    }

    /// <summary>
    /// Blur is cleared only while no options menu is open, so a confirmation shown over options
    /// keeps the screen dimmed. Blur is cleared even when no confirmation window exists.
    /// </summary>
    public static void HideConfirmationWindow()
    {
        if (Instance.m_OptionsMenu == null)
        {
            BlurScreen(false);
        }

        if ( Instance.m_ConfirmationWindow == null )
        {
            return;
        }

        NGUITools.Destroy( Instance.m_ConfirmationWindow.gameObject );
        Instance.m_ConfirmationWindow = null;
    }

    /// <summary>
    /// Returns false when the singleton is missing.
    /// </summary>
    public static bool IsConfirmationWindowOpen()
    {
        if ( Instance == null )
        {
            return false;
        }

        return Instance.m_ConfirmationWindow != null;
    }

    public static void ShowBuyExtraStorageWindow( bool bShow )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_BuyExtraStorageWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/ExtendStorageWindow" ) as GameObject ).GetComponent<ExtendStorageWindow>();
            Instance.m_BuyExtraStorageWindow.Init();
        }
        else if ( Instance.m_BuyExtraStorageWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_BuyExtraStorageWindow.gameObject );
            Instance.m_BuyExtraStorageWindow = null;
        }
    }

    public static void ShowRefreshAllInfoWindow( bool bShow )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_RefreshAllInfoWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/RefreshAllInfoWindow" ) as GameObject ).GetComponent<RefreshAllInfoWindow>();
            Instance.m_RefreshAllInfoWindow.Init();
        }
        else if ( Instance.m_RefreshAllInfoWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_RefreshAllInfoWindow.gameObject );
            Instance.m_RefreshAllInfoWindow = null;
        }
    }

    public static void ShowBoostInfoWindow( bool bShow, QuickBoostSlot boostSlot = null )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_BoostInfoWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/BoostInfoWindow" ) as GameObject ).GetComponent<BoostInfoWindow>();
            Instance.m_BoostInfoWindow.InitBoostInfoWindow( boostSlot );
        }
        else if ( Instance.m_BoostInfoWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_BoostInfoWindow.gameObject );
            Instance.m_BoostInfoWindow = null;
        }
    }

    public static void ShowRateWindow( bool bShow)
    {
        if ( bShow)
        {
            BlurScreen( true );

            Instance.m_RateAppWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load("UIElements/RateAppWindow") as GameObject ).GetComponent<RateAppWindow>();
            Instance.m_RateAppWindow.Init();
        }
        else if ( Instance.m_RateAppWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_RateAppWindow.gameObject );
            Instance.m_RateAppWindow = null;
        }
    }

    public RestartAnimationWindow m_RestartAnimationWindow;
    public static void ShowRestartAnimationWindow( bool bShow )
    {
        if ( bShow )
        {
            Instance.m_RestartAnimationWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/RestartAnimationWindow" ) as GameObject ).GetComponent<RestartAnimationWindow>();
        }
        else if ( Instance.m_RestartAnimationWindow != null )
        {
            NGUITools.Destroy( Instance.m_RestartAnimationWindow.gameObject );
            Instance.m_RestartAnimationWindow = null;
        }
    }

    ResetGameWindow m_ResetGameWindow;

    public static void ShowResetGameWindow( bool bShow )
    {
        if ( bShow )
        {
            BlurScreen( true );

            Instance.m_ResetGameWindow = NGUITools.AddChild( Instance.m_OverlayCamera.gameObject, Resources.Load( "UIElements/ResetGameWindow" ) as GameObject ).GetComponent<ResetGameWindow>();

        }
        else if ( Instance.m_ResetGameWindow != null )
        {
            BlurScreen( false );

            NGUITools.Destroy( Instance.m_ResetGameWindow.gameObject );
            Instance.m_ResetGameWindow = null;
        }
    }

    /// <summary>
    /// The first group asks windows to close themselves through their own CloseWindow. The rest use
    /// the Show toggles. The last two calls run unconditionally because those methods handle an
    /// absent window themselves.
    /// </summary>
    public static void CloseOpenWindows()
    {
        if ( Instance.m_BuyLocationWindow != null )
        {
            Instance.m_BuyLocationWindow.CloseWindow();
        }
        if ( Instance.m_BuyExtraStorageWindow != null )
        {
            Instance.m_BuyExtraStorageWindow.CloseWindow();
        }
        if ( Instance.m_ResetGameWindow != null )
        {
            Instance.m_ResetGameWindow.CloseWindow();
        }
        if ( Instance.m_ResetGameWindow != null )
        {
            Instance.m_ResetGameWindow.CloseWindow();
        }
        if ( Instance.m_HelpWindow != null )
        {
            // With a help window open, ShowHelpWindow takes its closing branch, so these arguments
            // are ignored.
            ShowHelpWindow( HelpWindow.HelpTopic.NONE, Database.LocationTypes.None );
        }
        if ( Instance.m_BuyExtraStorageWindow != null )
        {
            ShowBuyExtraStorageWindow( false );
        }
        if ( Instance.m_RefreshAllInfoWindow != null )
        {
            ShowRefreshAllInfoWindow( false );
        }
        if ( Instance.m_RateAppWindow != null )
        {
            ShowRateWindow( false );
        }
        if ( Instance.m_QuestWindow != null )
        {
            ShowQuestWindow( false );
        }

        // Safe to call unconditionally, since the false branch only acts when a boost confirmation
        // window is tracked.
        ShowBoostConfirmationWindow( false );
        HideConfirmationWindow();
    }

    /// <summary>
    /// Accessibility overrides the request, so the effects stay hidden for screen-reader users.
    /// </summary>
    public static void ShowMainMenuFX( bool bShow )
    {
        if (UAP_AccessibilityManager.IsEnabled())
        {
            bShow = false;
        }

        Instance.m_MenuFX.SetActive( bShow );
    }

    /// <summary>
    /// Only records the desired state. FadeBlur does the visible fade during Update.
    /// </summary>
    public static void BlurScreen( bool bShow )
    {
        if ( Instance == null )
        {
            return;
        }

        Instance.m_BlurEnabled = bShow;
    }

    public static void EnableHomesteadModel( bool bShow )
    {
        Instance.m_HomesteadModel.SetActive( bShow );
    }

    /// <summary>
    /// Moves alpha by 3 per second toward 0.7 while blur is on, or toward 0 while off, and disables
    /// the texture once alpha is 0. At 30 fps each frame moves about 0.1, so a full fade-in takes 7
    /// frames.
    /// </summary>
    public static void FadeBlur( UITexture blackTexture )
    {
        if ( blackTexture == null )
        {
            return;
        }

        if ( Instance.m_BlurEnabled )
        {
            blackTexture.enabled = true;

            if ( blackTexture.alpha < 0.7f )
            {
                blackTexture.alpha += ( 3.0f * Time.deltaTime );
            }
        }
        else if ( blackTexture.alpha > 0 )
        {
            blackTexture.alpha -= ( 3.0f * Time.deltaTime );
        }
        else
        {
            blackTexture.enabled = false;
        }

        // Absorbs overshoot. For example, 0.65 plus 0.1 becomes 0.7, and a fade-out step below
        // zero becomes 0, which lets the next frame disable the texture.
        blackTexture.alpha = Mathf.Clamp( blackTexture.alpha, 0, 0.7f );
    }

    /// <summary>
    /// SwitchToScreen calls this only for Upgrades.
    /// </summary>
    public static void ShowBackground( bool bShow )
    {
        Instance.m_MenuBackground.SetActive( bShow );
    }

    /// <summary>
    /// Does nothing if the singleton is missing. Otherwise it shows or hides the waiting screen.
    /// </summary>
    public static void ShowLoadingScreen( bool show )
    {
        if ( Instance == null )
        {
            return;
        }

        Instance.m_WaitLoadingScreen.SetActive( show );
    }

    /// <summary>
    /// Popup animation and the gem sprite widget used with it.
    /// </summary>
    [Header( "Gem Popup" )]
    public GemPopup m_GemPopUp;
    public UIWidget m_GemSprite;

    /// <summary>
    /// Passes the single-gem flag to the popup's Play. It does nothing if the singleton is missing.
    /// </summary>
    public static void PlayGemPopupAnimation( bool bSingleGem )
    {
        if ( Instance == null )
        {
            return;
        }

        Instance.m_GemPopUp.Play( bSingleGem );
    }
}
