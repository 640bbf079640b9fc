using UnityEngine;

public class BottomMenu : MonoBehaviour
{
    /// <summary>
    /// The label for the screen name
    /// </summary>
    public UILabel m_ScreenNameLabel;
    /// <summary>
    /// The transform of the back button.
    /// </summary>
    public Transform m_BackButtonTransform;

    /// <summary>
    /// Awake sets this, so the most recently woken menu wins; the static helpers do nothing or
    /// return null while it is unset.
    /// </summary>
    static private BottomMenu Instance = null;

    /// <summary>
    ///     Awake is called when the script instance is being loaded.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }
    
    /// <summary>
    ///     Called When [BACK] Button is pressed.
    ///     Goes to the previous screen available.
    /// </summary>
    public void OnBack()
    {
        // Open windows are closed before the current screen handles back, even when the checks
        // below return early.
        ScreenSystem.CloseOpenWindows();

        if (ScreenSystem.GetCurrentScreen() == null)
        {
            Debug.Log("ScreenSystem.GetCurrentScreen() == NULL");
            return;
        }
        if (ScreenSystem.GetCurrentScreen().GetComponent<GameScreen>() == null)
        {
            Debug.Log("ScreenSystem.GetCurrentScreen().GetComponent<GameScreen>() == NULL for " + ScreenSystem.GetCurrentScreen().name);
            return;
        }
        ScreenSystem.GetCurrentScreen().GetComponent<GameScreen>().OnBack();

    }

    //--------------------------------------------------

    /// <summary>
    /// Called when player presses HELP button.
    /// </summary>
    public void OnHelp()
    {
        // NONE stays the topic on any screen not matched below.
        HelpWindow.HelpTopic helpTopic = HelpWindow.HelpTopic.NONE;
        ScreenSystem.ScreenId screenId = ScreenSystem.GetCurrentScreenID();

      if( screenId == ScreenSystem.ScreenId.MapView)
      {
          // On the map, an open buy-location window takes priority over the world map topic.
          if( ScreenSystem.Instance.m_BuyLocationWindow != null)
          {
              helpTopic = HelpWindow.HelpTopic.BUYLOCATION;
          }
          else
          {
            helpTopic = HelpWindow.HelpTopic.WORLDMAP;
        }
      }
      if( screenId == ScreenSystem.ScreenId.Market)
      {
        helpTopic = HelpWindow.HelpTopic.CITY;
      }
		if( screenId == ScreenSystem.ScreenId.Homestead)
		{
			helpTopic = HelpWindow.HelpTopic.HOMESTEAD;
		}

        // The location type stays None except on the Location screen.
        Database.LocationTypes eLocType = Database.LocationTypes.None;
      if( screenId == ScreenSystem.ScreenId.Location)
      {
        helpTopic = HelpWindow.HelpTopic.LOCATION;

        // Without a current screen, no help window is shown at all.
        if( ScreenSystem.GetCurrentScreen() == null)
          return;

        // The cast requires the Location screen's GameScreen to be a LocationScreen; any other
        // type throws InvalidCastException.
        LocationScreen locScreen = (LocationScreen) ScreenSystem.GetCurrentScreen().GetComponent<GameScreen>();
        eLocType = locScreen.GetLocationType();
      }
      if( screenId == ScreenSystem.ScreenId.Princess)
      {
        helpTopic = HelpWindow.HelpTopic.PRINCESS;
      }
	  // The three castle tabs share one help topic.
	  if( screenId == ScreenSystem.ScreenId.Quests || screenId == ScreenSystem.ScreenId.Boosts || screenId == ScreenSystem.ScreenId.Upgrades)
	  {
		  helpTopic = HelpWindow.HelpTopic.CASTLE;
	  }

      ScreenSystem.ShowHelpWindow( helpTopic, eLocType);
    }

    //--------------------------------------------------

    /// <summary>
    /// Sets the screen name, displayed on the left in top bar.
    /// </summary>
    /// <param item="sScreenName">Screen Name.</param>
    public static void SetScreenName(string sScreenName)
    {
        //If this instance does not exist, return.
        if (Instance == null)
            return;

        Instance.m_ScreenNameLabel.text = sScreenName;

    }

    //--------------------------------------------------

    static public Transform GetBackButtonTransform()
    {
        if (Instance == null)
        {
            return null;
        }

        return Instance.m_BackButtonTransform;
    }

    //--------------------------------------------------
}
