using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;

//-----------------------------------------------------------

public class BoostConfirmationWindow : MonoBehaviour
{
    /// <summary>
    /// The label for the text of the message
    /// </summary>
    public UILabel m_TextLabel;

    /// <summary>
    /// Top label. Displayed when Unity Ads available.
    /// </summary>
    [SerializeField]
    public UILabel m_TextLabelHeader1;

    /// <summary>
    /// The Android price label.
    /// </summary>
    public UILabel m_PriceLabel_Android;

    /// <summary>
    /// The iOS price labels.
    /// </summary>
    public UILabel m_PriceLabel_iOS;

    /// <summary>
    /// The watch button which triggers the ad video
    /// </summary>
    public UIButton m_WatchButton;

    /// <summary>
    /// The button to buy the ad-free boost
    /// </summary>
    public UIButton m_BuyButton;

    /// <summary>
    /// The main container
    /// </summary>
    public UIWidget m_MainContainer;
    /// <summary>
    /// Tween for closing the window
    /// </summary>
    public TweenPosition m_ClosingTween;
    /// <summary>
    /// The worl;ing icon
    /// </summary>
    public GameObject m_WorkingIcon;
    /// <summary>
    /// The cancel buttons
    /// </summary>
    public GameObject m_CancelButton;
    /// <summary>
    /// The ok buttons
    /// </summary>
    public GameObject m_OKButton;
    /// <summary>
    /// The store-specific purchase buttons.
    /// </summary>
    public GameObject m_Android_PurchaseButton;
    public GameObject m_iOS_PurchaseButton;
    public GameObject m_iOS_RestoreButton;

    /// <summary>
    /// Is the player watching a video right now?
    /// </summary>
    public static bool m_IsWatchingBoost = false;
    /// <summary>
    /// Is it time to close the ad now?
    /// </summary>
    private bool m_AdShownFinished = false;
    /// <summary>
    /// Is the boost activation to happen on next frame?
    /// </summary>
    private bool m_ActivateBoostNextFrame = false;
    /// <summary>
    /// Is ad being shown now?
    /// </summary>
    private bool m_ShowingAd = false;
    /// <summary>
    /// Is boost activated already?
    /// </summary>
    private bool m_BoostActivated = false;
    /// <summary>
    /// Should we fallback to UnityAds if AdMob isn't configured?
    /// </summary>
    private bool m_UnityAdsFallback = true;
    /// <summary>
    /// ID of boost for which this confirmation window is created
    /// </summary>
    static private string m_BoostID = string.Empty;

    /// <summary>
    /// Load the window with input data
    /// </summary>     
    /// <param item='boost'>
    /// The boost object we operate with
    /// </param>
    public void Init(QuickBoost boost)
    {
        //Call this window's init
        m_BoostID = boost.GetID();
        // Clone returns object, hence the cast back to string for the shared next-boost ID.
        Gameplay.m_NextBoostID = (string)boost.GetID().Clone();
        // The container height scales with the UI root, e.g. an active height of 1280 gives 1280 /
        // 1.45 = 882.75, truncated to 882.
        m_MainContainer.height = (int)(ScreenSystem.GetUIRoot().activeHeight / 1.45f);

        //Move an empty container to the center, so tween goes to middle in Y.
        Vector3 v = m_MainContainer.transform.position;
        // Only y is zeroed; x and z are kept, so the closing tween starts from the vertical
        // middle.
        v.y = 0;
        m_MainContainer.transform.position = v;   // Note: Assumes that the container's position is always at (0f, 0f, 0f) besides the y.
    }

    //--------------------------------------------------

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        //If black box is on, then give the boost immediately.
        if (Gameplay.GetAFB())
        {
            // ActivateBoost switches to Quests and starts the closing tween, but the rest of Start
            // still runs, so buttons and prices are set up while the window slides out.
            ActivateBoost();
        }

        // Show/hide relevant UI elements.
        m_iOS_PurchaseButton.SetActive(false);
        m_iOS_RestoreButton.SetActive(false);
        m_Android_PurchaseButton.SetActive(false);

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            m_iOS_PurchaseButton.SetActive(true);
            m_iOS_RestoreButton.SetActive(true);
        }
        else
        {
            m_Android_PurchaseButton.SetActive(true);
        }

        // The same price goes to both labels because only one of them is shown.
        string priceString = IAPSystem.GetProductPrice(EProducts.AdFreeBoosts);
        m_PriceLabel_Android.text = priceString;
        m_PriceLabel_iOS.text = priceString;
    }

    /// <summary>
    /// Closes the window
    /// </summary>
    public void OnCancel()
    {
        // CloseWindow does not clear the blur, so the cancel path clears it here.
        ScreenSystem.BlurScreen(false);
        CloseWindow();
    }

    /// <summary>
    /// Called from the managed Android plugin as a fallback result callback.
    /// </summary>
    public void GetFallbackCallback()
    {
        // The fallback counts as AdMob result 0, which HandleShowResult treats as success, so the
        // boost activates on the next frame.
        HandleShowResult(0);
    }
    /// <summary>
    /// Try to watch a video
    /// </summary>
    public void OnWatchVideo()
    {
        // Once any ad result has arrived, this button only closes the window.
        if (!m_AdShownFinished)
        {
            bool inChina = AdMobAds.AreWeInChina();
            if (inChina)
            {
                // Google Analytics tracking
                UniversalAnalytics.gua.beginHit(GoogleUniversalAnalytics.HitType.Event);
                UniversalAnalytics.gua.addScreenName("Boosts");
                UniversalAnalytics.gua.addEventCategory("TryWatchVideo");
                UniversalAnalytics.gua.addEventAction(inChina ? "TryWatchVideoChina" : "TryWatchVideo");
                UniversalAnalytics.gua.sendHit();

                ScreenSystem.ShowConfirmationWindow(Localization.Get("Error"), Localization.Get("Ads_NoVideoAvailable"), false, null, null);
                return;
            }   // end-if we are in China

            // With the screen reader on, the prompt is spoken first and the ad is shown one second
            // later. The Invoke uses the method name as a string, so renaming ShowRewardedAd
            // breaks it without a compile error.
            if (UAP_AccessibilityManager.IsEnabled())
            {
                UAP_AccessibilityManager.Say(Localization.Get("Accessibility_PleaseResumeTalkbackToCloseAd"), true, true);
                Invoke("ShowRewardedAd", 1f);
            }
            else
            {
                ShowRewardedAd();
            }
        }
        else
        {   //Close
            CloseWindow();
        }
    }
    /// <summary>
    /// Closes the window
    /// </summary>
    public void CloseWindow()
    {
        // Drop the purchase listener so a late IAP result cannot activate a boost for a closing
        // window.
        IAPSystem.m_IAPResultListeners.RemoveListener(PurchaseCallback);
        // Twice the screen height puts the container fully off screen, e.g. 1920 gives -3840.
        m_ClosingTween.to.y = -(Screen.height * 2);          // Order main container to move out of screen.
        m_ClosingTween.enabled = true;
        // Rewind before playing so the tween starts from its beginning even if it has already run.
        m_ClosingTween.ResetToBeginning();
        m_ClosingTween.PlayForward();
    }

    /// <summary>
    /// This function is normally called when User Closes The Window.
    /// </summary>
    void OnDestroy()
    {
        // m_IsWatchingBoost is static and outlives this instance, so it is reset here in case the
        // window is destroyed during an ad.
        IAPSystem.m_IAPResultListeners.RemoveListener(PurchaseCallback);
        m_IsWatchingBoost = false;
    }

    /// <summary>
    /// Called by tween when its done.
    /// </summary>
    public void CloseTweenDone()
    {
        //destroy self
        ScreenSystem.ShowBoostConfirmationWindow(false);
    }

    /// <summary>
    /// Shows the ad
    /// </summary>
    public void ShowRewardedAd()
    {
        //Show the working icon
        m_WorkingIcon.SetActive(true);
        // The message labels are hidden while the working icon shows.
        m_TextLabel.gameObject.SetActive(false);
        m_TextLabelHeader1.gameObject.SetActive(false);

        if (IsAdAvailable())
        {
            //Disable the buttons
            m_CancelButton.SetActive(false);
            // Cancel and OK are hidden while the ad starts, and EnableButtons, invoked by name,
            // brings them back after 4 seconds.
            m_OKButton.SetActive(false);

            // Enable buttons after 4 seconds
            Invoke("EnableButtons", 4);

            //Try to show the ad
            TryShowAd();
        }
        else
        {
            // No ad is ready, so ask AdMob to load one and check again in 4 seconds. RecheckAds
            // tries only once before showing the error.
            Gameplay.Instance.m_AdMobAds.LoadVideoAd(false, true);          // Attempt to load in the background (no prep time).
            //Disable the buttons
            m_CancelButton.SetActive(false);
            m_OKButton.SetActive(false);

                        // Retry after 4 seconds
                        Invoke("RecheckAds", 4);
        }
    }

    //--------------------------------------------------

    /// <summary>
    /// Try to show an ad video.
    /// </summary>
    /// <returns> Always false. </returns>
    private bool TryShowAd()
    {
        if (AdMobAds.IsAdAvailable())
        {
	        // Show the AdMob ad
	        Gameplay.Instance.m_AdMobAds.ShowVideo(new AdMobAds.VideoAdFinishedCallback(HandleShowResult));
        // Nothing in this class clears m_ShowingAd, so after one show IsAdAvailable stays false
        // for this window.
        m_ShowingAd = true;
        m_IsWatchingBoost = true;
      }
        return false;
    }

    //--------------------------------------------------

    /// <summary>
    /// Is an ad available to play?
    /// </summary>
    /// <returns> True, if we don't currently around showing and AdMob is available. </returns>
    private bool IsAdAvailable()
    {
        // The local flag is checked first so a second show cannot start while one is in progress.
        if (m_ShowingAd)
          return false;

        if (AdMobAds.IsAdAvailable())
            return true;

        return false;
    }
    /// <summary>
    /// Rechecks the ad servers.
    /// </summary>
    private void RecheckAds()
    {
        if( IsAdAvailable())
        {
            //Disable the buttons
            m_CancelButton.SetActive(false);
            m_OKButton.SetActive(false);

            // Enable buttons after 4 seconds
            Invoke("EnableButtons", 4);

            //Try to show the ad
            TryShowAd();
        }
        else
        {   // Still none, show an errro window
            // Closing the error window also closes this window and goes to the Quests screen.
            ScreenSystem.ShowConfirmationWindow(Localization.Get("Error"), Localization.Get("BoostConfirmation_TryLater"), false, OnUserClosedInfoWindow, null);
        }
    }
    /// <summary>
    /// Enables the buttons.
    /// </summary>
    private void EnableButtons()
    {
        m_CancelButton.SetActive(true);
        m_OKButton.SetActive(true);
    }
    /// <summary>
    /// Called when User Closes an Error Window out of [OK]
    /// </summary>
    public void OnUserClosedInfoWindow()
    {
        ScreenSystem.ShowBoostConfirmationWindow(false);
        ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Quests);
    }
    //--------------------------------------------------

    /// <summary>
    /// Called when the user completes the AdMob rewarded video
    /// </summary>
    /// <param item='result'> The ad result. </param>
    private void HandleShowResult( int adMobResult)
    {
        m_AdShownFinished = true;      // Forget we were showing an ad, so we don't prevent other ads from showing.
        m_IsWatchingBoost = false;
        // 0 is the only success code; any other is reported as e.g. "AdMob 3".
        if (adMobResult == 0)
        {
            // Activation is deferred to Update, so the boost is applied from the frame loop rather
            // than inside the ad callback.
            m_ActivateBoostNextFrame = true;
        }
        else
        {
            Gameplay.Instance.BoostAdFailed("AdMob " + adMobResult.ToString("0"));

            // On failure this window is closed directly through ScreenSystem, without the closing
            // tween.
            ScreenSystem.ShowBoostConfirmationWindow(false);
            ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Quests);
        }
    }

      //--------------------------------------------------

      /// <summary>
      /// Called when the user completes the UnityAds rewarded video
      /// </summary>
      /// <param item='result'> The ad result. </param>
      private void HandleShowResultUnityAds(ShowResult result)
      {
          m_AdShownFinished = true;      // Forget we were showing an ad, so we don't prevent other ads from showing.
          m_IsWatchingBoost = false;
          // Only Finished returns early; Failed, Skipped and any other value fall through to the
          // failure path.
          switch (result)
          {
              case ShowResult.Finished:
                  m_ActivateBoostNextFrame = true;
                  return;
              case ShowResult.Failed:
                  Debug.LogError("The ad failed to be shown.");
                  break;
              case ShowResult.Skipped:
                  Debug.Log("The ad was skipped before reaching the end.");
                  break;
          }

          // The enum name is appended, e.g. "UnityAds Skipped".
          Gameplay.Instance.BoostAdFailed("UnityAds " + result.ToString());

          ScreenSystem.ShowBoostConfirmationWindow(false);
          ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Quests);
      }

    //--------------------------------------------------

    /// <summary>
    /// Called when the OS pauses/unpauses app.
    /// </summary>
    /// <param item='isPaused'> True if just entered pause. </param>
    private void OnApplicationPause(bool isPaused)
    {
      if (!isPaused)                  // If we resumed the app, just came out of pause
        ActivateBoostIfSufficientDuration();
    }

    //--------------------------------------------------

    /// <summary>
    /// Called when the app gains or loses focus.
    /// </summary>
    /// <param item='focus'> Has the app gained focus? (false if losing focus). </param>
    private void OnApplicationFocus(bool focus)
    {
      if (focus)                  // If we resumed the app, just came into focus
        ActivateBoostIfSufficientDuration();
    }

    //--------------------------------------------------

    /// <summary>
    /// This function is called when the game is unpaused or regains focus.
    /// </summary>
    private void ActivateBoostIfSufficientDuration()
    {
    }

    //--------------------------------------------------

    /// <summary>
    /// Called every frame.
    /// </summary>
    private void Update()
    {
      if (m_ActivateBoostNextFrame)
      {
        m_ActivateBoostNextFrame = false;
        ActivateBoost();
      }
    }

    //--------------------------------------------------

    /// <summary>
    /// Activates the quick boost in the current boost slot.
    /// </summary>
    private void ActivateBoost()
    {
      // Start, the ad reward, purchase and restore all lead here; the flag makes activation happen
      // at most once per window.
      if (m_BoostActivated)
        return;

      m_BoostActivated = true;            // Prevent some future bugs triggering this more than once.
      // "XX" in the localized text is replaced by the boost length in minutes, formatted with no
      // decimals.
      UAP_AccessibilityManager.Say(Localization.Get("Accessibility_BoostActiveDuration_XX").Replace("XX", Database.Instance.GetBoostDurationInMin().ToString("0")), true);
      m_ActivateBoostNextFrame = false;

      QuickBoostSlot boostSlot = Gameplay.Instance.m_BoostsAndUpgrades.GetBoostSlot(BoostsScreen.CurrentSlotIndex);
      // With no slot, the failure is reported but the screen still switches and the window still
      // closes.
      if (boostSlot == null)
      {
        Debug.LogWarning("Could not retrieve boost slot with index " + BoostsScreen.CurrentSlotIndex);
        Gameplay.Instance.BoostAdFailed("Invalid Slot " + BoostsScreen.CurrentSlotIndex.ToString("0"));
      }
      else
      {
          //Activate boost in current slot
          boostSlot.ActivateBoost(m_BoostID);
      }

      ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Quests);

      CloseWindow();
    }

    //--------------------------------------------------

    /// <summary>
    /// Called when player presses purchase ad-free boosts button.
    /// </summary>
    public void OnPurchaseAdFree()
    {
      // The check runs before the listener is added, so an offline press leaves no listener
      // behind.
      if (!Gameplay.Instance.AreWeOnline()  ||  !IAPSystem.IsInitialized())
      {
        ScreenSystem.ShowConfirmationWindow(Localization.Get("NoInternetConnection"), Localization.Get("SorryNoInternetConnection"), false);
        return;
      }

      // A listener is added on every press, and PurchaseCallback removes it on the first result it
      // receives.
      IAPSystem.m_IAPResultListeners.AddListener(PurchaseCallback);       // Listen for when purchase is complete.
      IAPSystem.PurchaseProduct(EProducts.AdFreeBoosts);
    }

    //--------------------------------------------------

    /// <summary>
    /// Callback from IAP for when the ad-free boosts product purchase was complete.
    /// </summary>
    /// <param name="product">Type of product whose purchase was completed.</param>
    /// <param name="successful">True if the purchase was successfully completed.</param>
    /// <param name="message">If unsuccessful, an error message about what went wrong.</param>
    private void PurchaseCallback(EProducts product, bool successful, string message)
    {
      // Removing first means each added listener handles exactly one result.
      IAPSystem.m_IAPResultListeners.RemoveListener(PurchaseCallback);    // Stop listening.

      // A success for any other product takes the error path with its message.
      if (successful  &&  product == EProducts.AdFreeBoosts)
      {
        PurchaseSuccessful();
      }
      else
      {
        PaymentSystemError(message);
      }
    }

    //--------------------------------------------------

    /// <summary>
    /// Purchase was successful.
    /// </summary>
    private void PurchaseSuccessful()
    {
        ActivateBoost();
    }

    //--------------------------------------------------

    /// <summary>
    /// Purchase was not successful.
    /// </summary>
    /// <param name="errorMsg">Details about what went wrong.</param>
    private void PaymentSystemError(string errorMsg)
    {
        ScreenSystem.ShowConfirmationWindow(Localization.Get("Error"), errorMsg, false);
    }

    //--------------------------------------------------

    /// <summary>
    /// User pressed restore purchases button.
    /// </summary>
    public void OnRestorePurchases()
    {
      // Restore shares PurchaseCallback, so a restored AdFreeBoosts purchase activates the boost
      // like a new one.
      IAPSystem.m_IAPResultListeners.AddListener(PurchaseCallback);       // Listen for when restore is complete.
      IAPSystem.RestorePurchases();
    }

    //--------------------------------------------------
}
