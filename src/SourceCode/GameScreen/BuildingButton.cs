using UnityEngine;
using System;

/// <summary>
/// One pooled row for a single building slot. Init binds it to a location and building, and
/// Activate(true) attaches the press and production handlers. Call Activate(false) before Init
/// rebinds it to another building, or the old building keeps raising OnProductionFinished here.
/// </summary>
public class BuildingButton : MonoBehaviour
{
	public UIDragScrollView m_DragComponent;
	public UIWidget m_Container;									// Container for this BuildingButton (for visibility)
	public UISprite m_ProductSprite;                                // Placeholder for Product Sprite
	public UISprite m_NoProductSelected;                            // Icon for Accessibility in cases when no Product was selected
	public UIButton m_ActionButton;                                 // For color feedback accessibility when owner is sleeping
	public UIProgressBar m_ProductProgress;                         // Slider bar for visual feedback on production state
	public UILabel m_ProductionTime;								// Show countdown for production time (also on storage sprite in accessibility mode)
	public UAP_BaseElement m_ExpansionSlot_Access;					// if ghost mode is enabled
    public UAP_BaseElement m_ProductionTime_Access;					// if ghost mode is enabled
    public UAP_BaseElement m_AutomationTimerLabel_Access;			// if ghost mode is enabled
    public UILabel m_ProductionCount;								// Show product count
    public AudioSource m_ProductionSFX_Access;                      // Tick tick tick tick
    public UIPlaySound m_ProductionFinished_Access;                 // Tonk
    public UIWidget m_ArrowTarget_ManualProduction;
    public UIWidget m_ArrowTarget_EnterBuilding;
    public UISprite m_TimerSprite;
    public ParticleSystem m_NewBuildingFX;
    private bool m_IsFocussed_Access;
	
    [Header("Automation")]
	public UILabel m_AutomationTimerLabel;					        // Shows the time until automation stops
	public UILabel m_ProblemLabel;                                  // Shows if there's a problem with the production
	public UISprite m_AutomationSprite;
	public TweenRotation m_AutomationSpriteRotation;
	public UIPlaySound m_AutomationSound;
    public UIPlaySound m_TapSound;
    public UIPlaySound m_ErrorSound;

    private Location    m_Location;
	private Building	m_Building;

	private float 		m_SpawnTimer = -1.0f;

	// Timer vars
	int     m_WasProducingLastFrame = -1;
	float	m_StaggeredUpdateTimer_TwicePerSec = -1; 
	float   m_StaggeredUpdateTimer_TwicePerSec2 = -1;
    float   m_StaggeredUpdateTimer_ProgressSlider = -1;

    private bool m_FirstTimeVisible = true;


    public void Init( Location location, Building building, UIScrollView scrollViewParent )
    {
        // Null-check
        if( location == null || building == null )
        {
            Debug.LogWarning( "Received NULL parameter. This should never happen." );
            return;
        }
        // -1 matches neither 0 nor 1, so the next visible Update always reapplies the rotation and
        // timer colour, whatever this button showed for its previous building.
        m_WasProducingLastFrame = -1;
        m_StaggeredUpdateTimer_TwicePerSec = -1;
        // Both half-second timers fire 0.25 s apart (for example at 0, 0.25, 0.5, 0.75 s), so
        // their label work falls on different frames.
        m_StaggeredUpdateTimer_TwicePerSec2 = 0.25f;    // Because building time is updated twice as often as wake times, but because of intervals, that means every .25 secs
        m_StaggeredUpdateTimer_ProgressSlider = -1;
        // Clears any popup throttle left over from the button's previous use.
        m_SpawnTimer = -1;

		// Assign Vars
		m_Location = location;
		m_Building = building;
        // Pooled buttons get reparented, so the drag target must be set again on every Init.
        m_DragComponent.scrollView = scrollViewParent;
    }

	public void StartButton( ) 
	{
        // Init basic stuff
        UpdateProductionInfo( );

        // Accessibility
        if( UAP_AccessibilityManager.IsEnabled() )
        {
            // m_Index is zero-based and spoken one-based, so index 0 reads as slot 1.
            m_ExpansionSlot_Access.m_Text = Localization.Get( "Accessibility_ExpansionSlot_XX" ).Replace("XX", (m_Building.m_Index+1).ToString("0") );

            if( m_Building.GetProduct() != Database.Products.None )
            {
                m_ExpansionSlot_Access.m_Text += ". " + Database.Instance.GetProductName( m_Building.GetProduct() );
            }
            
            AudioClip productionSFXClip = Database.Instance.GetProductionSFXForLocation( m_Location.GetLocationType() );
            if( productionSFXClip != null )
            {
                m_ProductionSFX_Access.clip = productionSFXClip;
            }
        }
    }

    public void Accessibility_Selected( bool receiveFocus )
    {
        m_IsFocussed_Access = receiveFocus;
        if( !m_IsFocussed_Access )
        {
            m_ProductionSFX_Access.Stop( );
        }
    }

    private void UpdateProductionInfoAccessibilityLabel( Database.Products product )
    {
        if ( Database.Instance == null || m_ProductionTime_Access == null ) 
        {
            return;
        }

        int productionCount = Database.Instance.GetProductionCount( product );

        // XX of YY in ZZ seconds
        string accessText = Localization.Get( "Accessibility_OutputDesc_XX_YY_ZZ" );

        accessText = accessText.Replace( "XX", productionCount.ToString( "0" ) );
        accessText = accessText.Replace( "YY", Database.Instance.GetProductName( product ) );
        accessText = accessText.Replace( "ZZ", Database.Instance.GetProductionTime( m_Building.GetProduct() ).ToString("0.#") );
        m_ProductionTime_Access.m_Text = accessText;
    }

	public void UpdateProductionInfo() 
	{
		// Null-check
		if( m_Building == null || Database.Instance == null )
		{
			return;
		}

		Database.Products product = m_Building.GetProduct();

        // Basic display functions which update both regardless of product or no product
		if ( m_ProductionTime != null ) 
		{
            // "0.##" drops trailing zeros: 2.5 gives "2.5s" and 3 gives "3s".
            m_ProductionTime.text = Database.Instance.GetProductionTime( product ).ToString( "0.##" ) + "s";
        }
        if ( m_ExpansionSlot_Access != null ) 
        {
            // The text is rebuilt from scratch here, so the ". product" suffix added below is not
            // appended again on every call.
            m_ExpansionSlot_Access.m_Text = Localization.Get( "Accessibility_ExpansionSlot_XX" ).Replace("XX", (m_Building.m_Index+1).ToString("0") );
        }

        // Only display a few things if a product is selected
		if( product != Database.Products.None )
		{
            // Accessibility
            if ( m_ExpansionSlot_Access != null ) 
            {
                m_ExpansionSlot_Access.m_Text += ". " + Database.Instance.GetProductName( product );
            }

			// 0) Show product sprite
			if ( m_ProductSprite != null ) 
			{
				m_ProductSprite.spriteName = Database.Instance.GetProductSpriteName( product );
			}

			// 1) Hide no product selected sprite (accessibility)
			if ( m_NoProductSelected != null && m_ProductSprite != null && m_TimerSprite != null && m_ProductionTime != null )
            {
                NGUITools.SetActive( m_NoProductSelected.gameObject, false );
                NGUITools.SetActive( m_ProductSprite.gameObject, true );
                NGUITools.SetActive( m_TimerSprite.gameObject, true );
                NGUITools.SetActive( m_ProductionTime.gameObject, true );
            }

            // 2) Display count
            if( m_ProductionCount != null )
			{
				m_ProductionCount.enabled = true;
		        m_ProductionCount.text = Database.Instance.GetProductionCount( product ).ToString("0");
			}

            UpdateProductionInfoAccessibilityLabel( product );
            
            // 4) Hide problem warning
            if( m_ProblemLabel != null )
            {
                NGUITools.SetActive( m_ProblemLabel.gameObject, false );
            }
		}
		
		// No product selected
		else
		{
			// 0) Update sprite
			if ( m_ProductSprite != null ) 
			{
				m_ProductSprite.spriteName = Database.Instance.GetProductSpriteName( product );
			}

			// 1) Hide production count
			if( m_ProductionCount != null )
			{
				m_ProductionCount.enabled = false;
			}

			// 2) Enable the button & Show the no product button sprite
			if( m_ActionButton != null && m_NoProductSelected != null && m_ProductSprite != null && m_TimerSprite != null && m_ProductionTime != null && m_AutomationTimerLabel != null && m_AutomationSprite != null )
            {
                NGUITools.SetActive( m_NoProductSelected.gameObject, true );
                NGUITools.SetActive( m_ProductSprite.gameObject, false );
                NGUITools.SetActive( m_TimerSprite.gameObject, false );
                NGUITools.SetActive( m_AutomationSprite.gameObject, false );
                m_ActionButton.isEnabled = true;
                
                NGUITools.SetActive( m_AutomationTimerLabel.gameObject, false );
                NGUITools.SetActive( m_ProductionTime.gameObject, false );
            }
            
			// 3) Show problem
			if( m_ProblemLabel != null )
			{
				NGUITools.SetActive( m_ProblemLabel.gameObject, true );
				m_ProblemLabel.text = Localization.Get( "No_Product_Selected" );
			}
		}

		// 5) Look for production errors
		CheckForErrors( );
	}

	public void CheckForErrors( ) 
	{		
		// Null-check
		if( m_ProblemLabel == null || m_Building == null ) 
		{
			return;
		}
		
		// Show/Hide & Update Warning Text
		if( m_Building.GetProductionError() == Building.EProductionError.MissingIngredients ) 
		{
			NGUITools.SetActive( m_ProblemLabel.gameObject, true );
			m_ProblemLabel.text = Localization.Get( "No_Enough_Ingredients" );
		}

		if( m_Building.GetProductionError() == Building.EProductionError.StorageFull )
		{
			NGUITools.SetActive( m_ProblemLabel.gameObject, true );
			m_ProblemLabel.text = Localization.Get( "Storage_Is_Full" );
		}

		if( m_Building.GetProductionError() == Building.EProductionError.None )
		{
			NGUITools.SetActive( m_ProblemLabel.gameObject, false );
		}

		// Hide timer if not automated
		if( m_AutomationTimerLabel != null && m_AutomationSprite != null ) 
		{
			// The timer shows only on non-manual buildings with no error or with timed-out
			// automation. It is hidden for missing ingredients or full storage.
			bool showAutomationTimer = ( (m_Building.GetProductionError() == Building.EProductionError.None || m_Building.GetProductionError() == Building.EProductionError.AutomationTimedOut) && !m_Building.IsManual() );

			NGUITools.SetActive( m_AutomationTimerLabel.gameObject, showAutomationTimer );
			NGUITools.SetActive( m_AutomationSprite.gameObject, showAutomationTimer );
		}
	}

	// Button Callbacks
	public void OnBuildingDetails()
	{
		ScreenSystem.ShowBuildingInfoWindow( true, m_Location, m_Building );
    }

	public void OnProductionFinished( Database.Products product, int productCount, int buildingIndex ) 
	{
		// Create a production popup, respecting how many buildings are placed
		if( m_Container.isVisible ) 
		{
			// Dont allow too many production popups
			if(	m_SpawnTimer > 0.0f )
			{
				return;
			}
			m_SpawnTimer = 0.5f;

			for(int i = 0; i < productCount; ++i )
			{
				GameObject prefabGO = Resources.Load( "UIElements/ProductPopup" ) as GameObject;
				GameObject instGO = NGUITools.AddChild( ScreenSystem.Instance.m_OverlayCamera.gameObject, prefabGO );

				ProductPopup productPopupComp = instGO.GetComponent<ProductPopup>();
				productPopupComp.Init( m_ProductSprite );
                
                // Accessibility
                if( m_IsFocussed_Access && GameAudio.m_SFXEnabled )
                {
                    // Sounds are staggered 0.15 s apart: 3 products play at 0, 0.15 and 0.30 s.
                    // Invoke finds the method by its string name, so renaming it silences this
                    // without a compile error.
                    Invoke( "PlayProductionFinishedSFX", i * 0.15f );
                }
			}
		}
	}

    private void PlayProductionFinishedSFX()
    {
        m_ProductionFinished_Access.Play( );
    }

    public void PlayUnlockFX()
    {
        // Indicate unlocking of a new location by playing a particle effect
        if( m_NewBuildingFX != null )
        {
            m_NewBuildingFX.gameObject.SetActive( true );
        }
    }

	public void OnProduceProduct( GameObject go, bool bDown ) 
	{
		// The onPress listener fires on both press and release, so releases are ignored.
		if( !bDown ||m_Building == null )
        {
            // Only allow press action, not release 
            return;
        }

        if( m_Building.GetProduct() == Database.Products.None ) 
		{
			// No product selected 
			OnBuildingDetails();
		}
        else
        {
            // A negative value forces the progress slider to refresh on the next Update.
            m_StaggeredUpdateTimer_ProgressSlider = -1;
            // Non-interactable buildings take taps only when manual, and then play a half-volume
            // tap. They skip the storage alert and the error sound.
            if( m_Building.m_Interactable == false )
            {
                if( m_Building.IsManual() )
                {
                    m_Building.OnManual_ButtonPressed();

					m_TapSound.volume = 0.5f;
                    m_TapSound.Play();

                }
                return;
            }
            
            if ( Gameplay.Instance.IsStorageFull() )
			{
				ScreenSystem.Instance.m_TopMenu.StorageIsFullAlert();
			}

			// Wake time needs to be checked after the next button press, so cache the wake time
			int oldWakeTime = (int)m_Building.GetRemainingWakeTime();

            // The storage alert above does not block the press; the press is still attempted.
            if( m_Building.OnManual_ButtonPressed() == false )
			{
				m_ErrorSound.Play();
			}
			else 
			{
				// Non-manual buildings can increase the wake time with each manual tap
				if( !m_Building.IsManual() && oldWakeTime != (int)m_Building.GetRemainingWakeTime() )
				{
					m_AutomationSound.Play();
				}

				m_TapSound.volume = 1f;
				m_TapSound.Play();
			}
        }
	}


	void Update() 
	{
		// Null-check
		if( m_Building == null ) 
		{
			return;
		}
		
		// Container isn't visible, so skipping any visual updates
		if( !m_Container.isVisible ) 
		{
			return;
		}

		bool producing = m_Building.IsActivelyProducing();

        // Update Progress Slider at a lower frequency to compensate for performance
        m_StaggeredUpdateTimer_ProgressSlider -= Time.deltaTime;
        // The initial -1 makes the first visible frame update the slider immediately.
        if( m_StaggeredUpdateTimer_ProgressSlider < 0 )
        {
            m_ProductProgress.value = m_Building.m_ProgressValue;

            if( UAP_AccessibilityManager.IsEnabled() )
            {
                // With accessibility on, the slider updates every 0.1 s instead of every 0.03 s.
                m_StaggeredUpdateTimer_ProgressSlider = 0.1f;
            }
            else
            {
                m_StaggeredUpdateTimer_ProgressSlider = 0.03f;
            }
        }
        
        // Accessibility
        if( m_IsFocussed_Access && GameAudio.m_SFXEnabled )
        {
            if( producing )
            {
                if( !m_ProductionSFX_Access.isPlaying )
                {
                    m_ProductionSFX_Access.Play();
                }
            }
            else
            {
                if( m_ProductionSFX_Access.isPlaying )
                {
                    m_ProductionSFX_Access.Stop( );
                }
            }
            // Pitch follows progress linearly: 0 gives 0.8, 0.5 gives 1.0, and 1 gives 1.2.
            m_ProductionSFX_Access.pitch = 0.8f + m_Building.m_ProgressValue * 0.4f;
        }

		if(	m_SpawnTimer > 0.0f ) 
		{
			m_SpawnTimer -= Time.deltaTime;
		}
		
		int currentlyProducing = ( producing == true ) ? 1 : 0;

		// Has the state changed since last frame?
		if( m_WasProducingLastFrame != currentlyProducing ) 
		{
			m_AutomationSpriteRotation.enabled = producing;
			m_AutomationTimerLabel.color = ( producing ) ? Color.white : Gameplay.Instance.m_RedColor;

			m_WasProducingLastFrame = currentlyProducing;
		}

		// Staggered update: called twice a second
		m_StaggeredUpdateTimer_TwicePerSec2 -= Time.unscaledDeltaTime;
		if( m_StaggeredUpdateTimer_TwicePerSec2 < 0.0f ) 
		{
			m_StaggeredUpdateTimer_TwicePerSec2 = 0.5f;

			m_ProductionTime.text = m_Building.GetRemainingActionTimeAsString();
		}

		// Staggered update inside: only called periodically - twice a second
		m_StaggeredUpdateTimer_TwicePerSec -= Time.unscaledDeltaTime;
		if( m_StaggeredUpdateTimer_TwicePerSec < 0.0f ) 
		{
			m_StaggeredUpdateTimer_TwicePerSec = 0.5f;
			
			// This variable also indicates if automation/asleep is active
			if( !m_Building.IsManual() ) 
			{
				m_AutomationTimerLabel.text = m_Building.GetRemainingWakeTimeAsString();
			    
				// Accessibility
				if( UAP_AccessibilityManager.IsEnabled() )
				{
					float remainingWakeTime = m_Building.GetRemainingWakeTime();

					// 0) Stopped
					if( remainingWakeTime <= 0.0f )
					{
						m_AutomationTimerLabel_Access.m_Text = Localization.Get( "Accessibility_AutomationRunOut" );
					}
					// 1) Display time as minutes and seconds
					else
					{
						int minutes = 0;
						// Whole minutes are peeled off and the rest is rounded to seconds: 125.4 s
						// gives 2 minutes and 5 seconds.
						while( remainingWakeTime > 60.0f )
						{
							remainingWakeTime -= 60.0f;
							minutes++;
						}

						m_AutomationTimerLabel_Access.m_Text = Localization.Get( "Accessibility_AutomationDuration_XX_YY" );
						m_AutomationTimerLabel_Access.m_Text = m_AutomationTimerLabel_Access.m_Text.Replace( "XX", minutes.ToString( "0" ) );
						m_AutomationTimerLabel_Access.m_Text = m_AutomationTimerLabel_Access.m_Text.Replace( "YY", Mathf.RoundToInt(remainingWakeTime).ToString( "0" ) );
					}
				}
			}

			// This also polls errors twice a second, so the label follows building state changes
			// that happen without a press.
			CheckForErrors();
		}
	}

    private void OnDestroy()
    {
    }

    public void RefreshAutomation()
    {
        if( m_Building.IsManual() ) 
		{
			return;
		}

		// Manual buildings are left untouched, as they have no automation to refresh.
		m_Building.OnWorkerWakeUp_ButtonPressed( false, false );
    }
   
    public void Activate( bool enable )
    {
        // Only the first show goes through NGUITools.SetActive. m_FirstTimeVisible also records
        // that the handlers have been attached at least once.
        if( enable && m_FirstTimeVisible )
        {
            NGUITools.SetActive( gameObject, enable );
            m_FirstTimeVisible = false;
        }
        else
        {
            gameObject.SetActive( enable );
        }

		if( !enable ) 
		{
			// Before the first show nothing was attached, so the pool's initial Activate(false)
			// skips unsubscribing.
			if( !m_FirstTimeVisible )
			{
				UIEventListener.Get( m_ActionButton.gameObject ).onPress -= OnProduceProduct;
				if (m_Building != null)
				{
					m_Building.m_ProductionFinished -= OnProductionFinished;
				}
			}
		}
		else
		{
			// Every Activate(true) adds the handlers again. It must be paired with
			// Activate(false), or a single press runs OnProduceProduct twice. Call Init first so
			// that m_Building is set and the production event gets hooked.
			UIEventListener.Get( m_ActionButton.gameObject ).onPress += OnProduceProduct;
			if (m_Building != null)
			{
				m_Building.m_ProductionFinished += OnProductionFinished;
			}
		}
	}

}
