/*
 * Drives the world map through one registered instance. Awake stores that instance and its
 * location buttons, and other screens call the static methods to show or hide the map, move it,
 * open the buy window or enter a location. Entering or buying a location goes through gameplay and
 * the screen system. Update shows the treasure-chest button only while the map is shown and a
 * chest is ready outside the main menu.
 */
using UnityEngine;

public class GameWorld : MonoBehaviour {

	/// <summary>
	/// Set in Awake. Show returns while it is null, but the other static methods read it directly.
	/// </summary>
	public static GameWorld Instance = null;
	/// <summary>
	/// Written by OpenBuyLocationWindow and EnterLocation. Windows opened afterwards read it, as
	/// RefreshAllInfoWindow does.
	/// </summary>
	public static Database.LocationTypes m_SelectedLocation = Database.LocationTypes.None;

	public UITexture				m_MapTexture			= null;
	public GameObject				m_TreasureChestButton	= null;

	private LocationButton[]		m_LocationButtons		= null;
	private GameObject				m_TreasureChestFX		= null;
	/// <summary>
	/// Static and set only by Show, so Update keeps the chest button hidden while the map is
	/// hidden.
	/// </summary>
	private static bool				sShown					= false;

	void Awake() {
		Instance = this;
		// Passing true also finds buttons that are inactive, such as the ones Show(false) turned
		// off.
		m_LocationButtons = GetComponentsInChildren<LocationButton>(true);
	}

	void Update() {
		bool ready = sShown && Gameplay.Instance != null && !Gameplay.Instance.IsInMainMenu() && Gameplay.Instance.IsTreasureChestReady();
		// SetActive is called only when the wanted state differs from the current one.
		if( m_TreasureChestButton != null && m_TreasureChestButton.activeSelf != ready ) {
			m_TreasureChestButton.SetActive(ready);
		}
	}

	private LocationButton FindButton(Database.LocationTypes location) {
		foreach( LocationButton button in m_LocationButtons ) {
			if( button.m_Location == location ) {
				return button;
			}
		}
		return null;
	}

	public Transform GetLocationButton(Database.LocationTypes location) {
		LocationButton button = FindButton(location);
		return button != null ? button.transform : null;
	}

	// The map texture stays active while hidden: help arrows are parented to it from other screens.
	public static void Show(bool show) {
		if( Instance == null ) {
			return;
		}

		sShown = show;
		Instance.m_MapTexture.enabled = show;
		foreach( LocationButton button in Instance.m_LocationButtons ) {
			NGUITools.SetActive(button.gameObject, show);
			if( show ) {
				button.UpdateLocationState();
			}
		}
	}

	public static void LookAt(float x, float y) {
		Vector3 pos = Instance.transform.localPosition;
		// The map moves opposite to the point, so the point comes to the origin: LookAt(100, 50)
		// gives a local position of (-100, -50, z), and z stays the same.
		Instance.transform.localPosition = new Vector3(-x, -y, pos.z);
	}

	public static void OpenBuyLocationWindow(Database.LocationTypes location) {
		m_SelectedLocation = location;
		ScreenSystem.ShowBuyLocationWindow(true);
	}

	public static void EnterLocation(Database.LocationTypes location) {
		m_SelectedLocation = location;
		TipsManagement.Instance.LocationEntered(location);

		ScreenSystem.ScreenId screen = ScreenSystem.ScreenId.Location;
		// The city opens the market, the castle opens the quests, and every other location opens
		// the generic location screen.
		if( location == Database.LocationTypes.City ) {
			screen = ScreenSystem.ScreenId.Market;
		} else if( location == Database.LocationTypes.Castle ) {
			screen = ScreenSystem.ScreenId.Quests;
		}

		// Any running chest effect is destroyed before the screen changes.
		Instance.CleanupTreasureChestFX();
		ScreenSystem.SwitchToScreen(screen);
	}

	// The BuyLocationWindow checks affordability, plays its feedback and closes itself.
	public static void BuyLocation(Database.LocationTypes location, bool withGold) {
		if( !Gameplay.Instance.BuyLocation(location, withGold) ) {
			return;
		}

		// The button is updated only after Gameplay reports a successful purchase.
		LocationButton button = Instance.FindButton(location);
		if( button != null ) {
			button.UpdateLocationState();
			button.PlayUnlockFX();
		}
	}

	public void OnTreasureChestClicked() {
		// Guards against a click while Update has the button hidden.
		if( !m_TreasureChestButton.activeSelf ) {
			return;
		}

		uint gold = Gameplay.Instance.OpenTreasureChest();
		m_TreasureChestButton.SetActive(false);

		CleanupTreasureChestFX();
		// An empty object is kept in a field, so that CleanupTreasureChestFX can destroy it on the
		// next opening or when a location is entered.
		m_TreasureChestFX = new GameObject("TreasureChestFX");
		m_TreasureChestFX.transform.SetParent(transform, false);

		UAP_AccessibilityManager.Say("+" + Gameplay.FormatMoneyString(gold, false), true, true, UAP_AudioQueue.EInterrupt.Elements);
	}

	public void CleanupTreasureChestFX() {
		if( m_TreasureChestFX != null ) {
			Destroy(m_TreasureChestFX);
			m_TreasureChestFX = null;
		}
	}
}
