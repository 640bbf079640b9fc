/// <summary>
/// Button for buying/entering a location. The OnButtonClick will display the BuyLocation or EnterLocation button, depending on whether the player owns the location already or not.
/// </summary>

using UnityEngine;

public class LocationButton : MonoBehaviour {
	
	public UISprite			m_LocationTexture;		// texture displaying the location, greyed out when the player doesn't own that location
	public UILabel			m_LocationName;			// name of the location, displayed if the player already owns it. Otherwise its hidden ("???")
	public Database.LocationTypes	m_Location;

	private UAP_BaseElement m_BuyLocationButton_Access;	// reference to the location button attached to the 4 button panel
	public UIButton			m_BuyLocationButton;	// reference to the location button attached to the 4 button panel
	public UIButton			m_EnterLocationButton;	// reference to the location button attached to the 4 button panel

	/// <summary>
	/// Update re-checks the status icon every 0.15 seconds rather than every frame.
	/// </summary>
	private float m_StatusTimer = 0.15f;
	private bool m_PlayerOwnsLocation = false;
	public GameObject m_StatusIcon;

	public TweenAlpha m_UnlockFadeTween;
	GameObject m_UnlockFX;

	/// <summary>
	/// Queries gameplay if the player already owns this location. Updates this button accordingly.
	/// </summary>
	public void UpdateLocationState() {
		// Ownership is cached for Update, which only shows status icons for owned locations, so
		// this must run again after a purchase.
		m_PlayerOwnsLocation = Gameplay.Instance.OwnsLocation(m_Location);

		if(m_BuyLocationButton != null) {
			// update accessibility
			if(m_BuyLocationButton_Access == null) {
				// The accessibility component is looked up once and then reused.
				m_BuyLocationButton_Access = m_BuyLocationButton.GetComponent<UAP_BaseElement>();
			}
			if(m_PlayerOwnsLocation == false) {
				// This reads the name label's current text, which is set before this runs. Owned
				// locations keep their existing accessibility text.
				m_BuyLocationButton_Access.m_Text = m_LocationName.text + ": " + Localization.Get("Accessibility_YouDontOwnThisProperty");
			}

			NGUITools.SetActive(m_BuyLocationButton.gameObject, ! m_PlayerOwnsLocation);
		}

		if(m_EnterLocationButton != null) {
			NGUITools.SetActive(m_EnterLocationButton.gameObject, m_PlayerOwnsLocation);
		}

		NGUITools.SetActive(m_LocationName.gameObject, m_PlayerOwnsLocation);

		if(m_StatusIcon != null) {
			// The icon is hidden here and set again on the next status tick.
			NGUITools.SetActive(m_StatusIcon.gameObject, false);
		}
	}

	/// <summary>
	/// Check the locations/buildings to display the 'exclamation state' when something inside the location is available. E.g. cash storage full, or castle boost is available
	/// </summary>
	public void Update() {
		if(m_Location == Database.LocationTypes.None) {
			return;
		}

		m_StatusTimer -= Time.deltaTime;
		if(m_StatusTimer < 0) {
			m_StatusTimer = 0.15f;
			if(m_PlayerOwnsLocation) {
				if(m_Location == Database.LocationTypes.City) {
					if(m_StatusIcon != null) {
						NGUITools.SetActive(m_StatusIcon.gameObject, Gameplay.Instance.IsStorageFull());
					}

				}
				else if(m_Location == Database.LocationTypes.Princess) {
					// The princess alert is shown only after more than 420 seconds of total play
					// time.
					if(m_StatusIcon != null && Gameplay.Instance != null && Gameplay.Instance.GetTotalPlayTimeInSecs() > 420f) {
						NGUITools.SetActive(m_StatusIcon.gameObject, Gameplay.Instance.m_DailyPunchCard.CanBePunched());
					}
				}
				else if(m_Location == Database.LocationTypes.Castle) {
					if(m_StatusIcon != null) {
						NGUITools.SetActive(m_StatusIcon.gameObject, Gameplay.Instance.m_BoostsAndUpgrades.IsBoostAvailable());
					}
				}
				else if(m_Location == Database.LocationTypes.Merchant) {
					// This is always false, so the merchant icon stays hidden.
					bool ShowMerchantAlert = false;

					// this will be just when we can switch merchant environments
					if(m_StatusIcon != null) {
						NGUITools.SetActive(m_StatusIcon.gameObject, ShowMerchantAlert);
					}
				}
				else if(m_Location != Database.LocationTypes.None && m_Location != Database.LocationTypes.Homestead) {
					if(Gameplay.Instance == null || Gameplay.Instance.GetLocation(m_Location) == null || m_StatusIcon == null) {
						Debug.LogError("Could not query production location for " + m_Location);
					}
					else {
						NGUITools.SetActive(m_StatusIcon, Gameplay.Instance.GetLocation(m_Location).HasProductionErrors());
					}

				}
			}
		}
	}

	/// <summary>
	/// user has clicked on a location button
	/// </summary>
	public void OnBuyLocation() {
		GameWorld.OpenBuyLocationWindow(m_Location);
	}

	/// <summary>
	/// user has clicked to enter the scene the location represents. E.g the Castle
	/// </summary>
	public void OnEnterLocation() {
		GameWorld.EnterLocation(m_Location);
	}

	/// <summary>
	/// gets called, when the player buys a location
	/// </summary>
	public void PlayUnlockFX() {

		// The effect becomes a child of this button and keeps its local transform. Its render
		// queue follows the location texture.
		m_UnlockFX = (GameObject)Instantiate(Resources.Load("Particles/BuildingUnlockFX"), gameObject.transform, false);
		m_UnlockFX.GetComponent<RenderQueueModifier>().m_target = m_LocationTexture;
			
		m_UnlockFadeTween.enabled = true;
		m_UnlockFadeTween.ResetToBeginning();
		m_UnlockFadeTween.PlayForward();
	}

	public void OnDisable()
	{
		// Only the latest effect is tracked, and it is destroyed when the button is disabled.
		if(m_UnlockFX)
			Destroy(m_UnlockFX);
	}
}
