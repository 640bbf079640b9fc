/*
 * Shows the machines of the currently selected location as a scrolling grid of pooled buttons,
 * followed by a button that buys one more. OnEnable binds the screen to the location chosen on the
 * world map and sets its background, its stats and the tint of the refresh-all icon. Start then
 * fills the grid in a coroutine that first waits one frame. Buying a building appends a button
 * and, once the list is long, scrolls to it; closing the screen hands the building buttons back to
 * the pool. OnBack picks the map view as the next screen and starts the fade-out, and
 * GoToNextScreen performs the switch.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;

public class LocationScreen : GameScreen {

    public TweenAlpha				m_FadeInTween			= null;
	public TweenAlpha				m_FadeOutTween			= null;
	public UILabel					m_BuildingCountLabel	= null;
	public UILabel					m_AutomationCountLabel	= null;
	public UISprite					m_RefreshAllIcon		= null;
	public UIGrid					m_BuildingGrid			= null;
	public UIScrollView				m_BuildingsScrollView	= null;
	public UITexture 				m_BackgroundImage		= null; 
	public GameObject				m_AddBuildingButtonPrefab	= null;
	public GameObject				m_BuildingButtonPrefab		= null;
	/// <summary>
	/// Holds the building buttons in grid order, and entry i is built from the location's building
	/// i. AddNewBuilding relies on the last entry being the newest.
	/// </summary>
	public BetterList<BuildingButton> m_AllBuildings = new BetterList<BuildingButton>();
	private AddBuildingButton		m_AddBuildingButton		= null;
	private GameObject				m_FocusBuilding			= null;
	private Location				m_Location				= null; 

	private ScreenSystem.ScreenId   m_NextScreen 			= ScreenSystem.ScreenId.None;
	public UIPlaySound				m_NewBuildingSFX		= null;
	public UIPlaySound				m_AutomationSound		= null;

	/// <summary>
	/// Set when a drag starts and cleared when the scroll view stops moving; Update only culls
	/// buttons while it is set.
	/// </summary>
	private bool					m_ScrollViewDragging	= false;

	public override void Start() {
		base.Start();

		// When we launch the app the first time, the main canvas has to initialize.
		// Unfortunately, the Start function of a script component is run before the canvas
		// has a chance to setup the screen, so we need a 1-frame delay until we can move around.
		if( ScreenSystem.GetUIRoot() == null ) {
			// This should be the first frame of the game, and not be hit again.
			return;
		}

		// The grid is built in a coroutine on the LateUpdate segment, which waits one more frame
		// before reading the panel size.
		Timing.RunCoroutine(_UpdateBuildings(), Segment.LateUpdate);

		// These drag handlers are attached only when Start gets past the early return for a
		// missing UI root.
		m_BuildingsScrollView.onDragStarted += OnScrollViewDragStart;
		m_BuildingsScrollView.onStoppedMoving += OnScrollViewDragEnded;
	}

	private void OnScrollViewDragStart() {
		m_ScrollViewDragging = true;
	}

	private void OnScrollViewDragEnded() {
		m_ScrollViewDragging = false;
	}

	private void OnEnable() {
		// Resolved on every enable, so the screen follows whichever location was last selected on
		// the map. The other methods read m_Location and assume this has run.
		m_Location = Gameplay.Instance.GetLocation( GameWorld.m_SelectedLocation );

		BottomMenu.SetScreenName(Database.GetLocationName(GameWorld.m_SelectedLocation));

		string backgroundTextureName = "";
		// Each listed location type maps to its own background texture folder entry under
		// Resources.
		switch(m_Location.GetLocationType() ) {
		case Database.LocationTypes.Blacksmith:		backgroundTextureName = "Blacksmith_Background";	break;
		case Database.LocationTypes.Lumberyard:		backgroundTextureName = "Lumberyard_Background";	break;
		case Database.LocationTypes.Quarry:			backgroundTextureName = "Quarry_Background";		break;
		case Database.LocationTypes.Furnace:		backgroundTextureName = "Furnace_Background";	 	break;
		case Database.LocationTypes.Farm: 			backgroundTextureName = "Farm_Background";	 		break;
		case Database.LocationTypes.Workshop: 		backgroundTextureName = "Workshop_Background";	 	break;
		case Database.LocationTypes.Jeweler: 		backgroundTextureName = "Jeweler_Background";	 	break;
		case Database.LocationTypes.Mine: 			backgroundTextureName = "Mine_Background";		 	break;
		}
		m_BackgroundImage.mainTexture = Resources.Load ("Textures/LocationBackgrounds/" + backgroundTextureName) as Texture;

		// White when refresh-all is unlocked for this location type, red otherwise;
		// RefreshAllButton makes the same check before acting.
		m_RefreshAllIcon.color = Gameplay.Instance.HasRefreshAllUnlockedForLocation(m_Location.GetLocationType()) ? Color.white : Gameplay.Instance.m_RedColor;

		UpdateLocationStats();

		GameWorld.Show(false);
		ScreenSystem.ShowBackground(false);
	}

	public void Update() {
		// Culling only runs while the user drags and screen-reader accessibility is off.
		if( !m_ScrollViewDragging ) {
			return;
		}

		if( UAP_AccessibilityManager.IsEnabled()) {
			return;
		}
		
		CullButtons();
	}

	private void CullButtons() {
	}

	public override void Open() {}

	public void GoToNextScreen() {
		ScreenSystem.SwitchToScreen( m_NextScreen );
	}

	public override void OnBack() {
		ScreenSystem.CloseOpenWindows();

		// The target is chosen before the fade-out starts, so GoToNextScreen switches to the map.
		m_NextScreen = ScreenSystem.ScreenId.MapView;
		GameWorld.Show( true );
		ScreenSystem.ShowBuildingInfoWindow(false, null, null);

		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

	IEnumerator<float> _UpdateBuildings() {
		// Waits one frame so the UI root and panels are set up before buttons are sized from the
		// panel width.
		yield return 0f;

		int machineCount = m_Location.GetSlotCount();
		for( int i = 0; i < machineCount; i++ ){
			CreateBuildingButton(i);
		}

		// The add button is created after all building buttons so it is the last grid child,
		// stretched to the panel width and anchored to both panel edges.
		m_AddBuildingButton = NGUITools.AddChild(m_BuildingGrid.gameObject, m_AddBuildingButtonPrefab).GetComponent<AddBuildingButton>();
		m_AddBuildingButton.Init( AddNewBuilding, m_Location.GetLocationType() );
		m_AddBuildingButton.m_Container.width = (int)m_BuildingsScrollView.panel.width;
		m_AddBuildingButton.m_Container.leftAnchor.target = m_BuildingsScrollView.panel.transform;
		m_AddBuildingButton.m_Container.rightAnchor.target = m_BuildingsScrollView.panel.transform;
		
		// Snaps the scroll view inside its bounds and back to its start, then lays out the grid
		// with all children present.
		m_BuildingsScrollView.RestrictWithinBounds(true);
		m_BuildingsScrollView.ResetPosition();
		m_BuildingGrid.Reposition();

		//Update a frame later.
		yield return 0f;
		// Two frames pass before the tips system is told this location screen opened.
		yield return 0f;

		TipsManagement.Instance.LocationScreenOpened(m_Location.GetLocationType());
	}

 	private BuildingButton CreateBuildingButton(int i){
		int scrollWidth = (int)m_BuildingsScrollView.panel.width;
		// Takes a button from the pool and reparents it under the grid, keeping its world
		// position, instead of instantiating a new one.
		BuildingButton buildingButton = BuildingButtonPool.GetBuildingButtonFromPool();
		buildingButton.transform.SetParent(m_BuildingGrid.transform, true);
		buildingButton.Init(m_Location, m_Location.GetBuilding(i), m_BuildingsScrollView);
		buildingButton.Activate(true);
		// The name uses the list size before the add, so the first button is BuildingButton_0 and
		// the name matches its index.
		buildingButton.name = "BuildingButton_" + m_AllBuildings.size.ToString();
		
		buildingButton.m_Container.width = scrollWidth;
		
		// Each new button sets the grid cell to its own height and the panel width, so all cells
		// take the size of the last button created.
		m_BuildingGrid.cellHeight = buildingButton.m_Container.height;
		m_BuildingGrid.cellWidth = scrollWidth;

       	m_AllBuildings.Add(buildingButton);
		buildingButton.StartButton();
		m_BuildingGrid.Reposition();

		return buildingButton;
	}

	public void AddNewBuilding() {
		Gameplay.Instance.BuyBuilding(m_Location.GetLocationType());

		// The new building's index is taken as the slot count minus one after the purchase. With 3
		// slots before buying, the count becomes 4 and button 3 is created.
		CreateBuildingButton(m_Location.GetSlotCount()-1).PlayUnlockFX();
		m_NewBuildingSFX.Play();

		// Moves the add button behind the new building button so it stays last in the grid.
		m_AddBuildingButton.transform.SetAsLastSibling();
		m_BuildingGrid.Reposition();

		// Only with more than four buttons does the view scroll to the newest one; the fifth
		// building is the first to trigger it.
		if( m_AllBuildings.size > 4 ) {
			Timing.RunCoroutine(_FocusOnNewestBuilding());
		}

		UpdateLocationStats();
	}

	IEnumerator<float> _FocusOnNewestBuilding() {
		// Waits a frame so the grid reposition has placed the new button before its position is
		// read.
		yield return 0f;

		m_FocusBuilding = m_AllBuildings[m_AllBuildings.size-1].gameObject;

		// Negating the building's position in panel space gives the offset that brings it to the
		// panel origin. An axis the view cannot scroll keeps the panel's current position.
		Vector3 offset = -m_BuildingsScrollView.panel.cachedTransform.InverseTransformPoint(m_FocusBuilding.transform.position);
		if( !m_BuildingsScrollView.canMoveHorizontally ) { offset.x = m_BuildingsScrollView.panel.cachedTransform.localPosition.x; }
		if( !m_BuildingsScrollView.canMoveVertically ) { offset.y = m_BuildingsScrollView.panel.cachedTransform.localPosition.y; }

		// Springs the panel toward that offset with strength 5 rather than jumping there.
		SpringPanel.Begin(m_BuildingsScrollView.panel.cachedGameObject, offset, 5.0f);

		// Playing the animation for the accessibility cycle moves focus away from the tiles we are tweening, so select the last one to be spawned.
		if( UAP_AccessibilityManager.IsEnabled()) {
			UAP_BaseElement baseElement = m_FocusBuilding.GetComponentInChildren<UAP_BaseElement>();
			if( baseElement != null ) {
				baseElement.SelectItem( false );
			}
		}
	}

	IEnumerator<float> _ResetScrollView() {
		// Update a frame later.
		yield return 0f;

		// The cell height is read from the first button only when one exists; with none, the grid
		// keeps its old cell height.
		if( m_AllBuildings.size > 0 ) {
			m_BuildingGrid.cellHeight = m_AllBuildings[0].m_Container.height;
			m_BuildingGrid.Reposition();
		}
		

		m_BuildingsScrollView.RestrictWithinBounds(true);
		m_BuildingsScrollView.ResetPosition();
	}

	public void UpdateLocationStats() {
		int slotCount = m_Location.GetSlotCount();

		m_BuildingCountLabel.text = slotCount.ToString("0");
		m_AutomationCountLabel.text = Gameplay.Instance.GetAutomationCount(m_Location.GetLocationType()).ToString("0");
	}

	public void RefreshAllButton() {
		// While refresh-all is locked, the info window opens instead of a refresh.
		bool refreshAllUnlocked = Gameplay.Instance.HasRefreshAllUnlockedForLocation(m_Location.GetLocationType());
		if( !refreshAllUnlocked ) {
			ScreenSystem.ShowRefreshAllInfoWindow(true);
			return;
		}

		// The sound respects the SFX setting, while the spoken announcement is queued regardless.
		if( GameAudio.m_SFXEnabled ) {
			m_AutomationSound.Play();
		}
		UAP_AccessibilityManager.Say(Localization.Get("Accessibility_AllStationsRefreshed"), true, true, UAP_AudioQueue.EInterrupt.Elements);

		foreach( BuildingButton button in m_AllBuildings ) {
			button.RefreshAutomation();
		}
	}

	public Database.LocationTypes GetLocationType() {
		// Until OnEnable has bound a location, this returns None instead of dereferencing null.
		if( m_Location != null ) {
			return m_Location.GetLocationType();
		}

		return Database.LocationTypes.None;
	}

	protected override void OnClose() {
		// Hands each button back to the pool and clears its slot in the list.
		for( int i = 0; i < m_AllBuildings.size; i++ ) {
			BuildingButtonPool.ReturnBuildingButton(m_AllBuildings[i]);
			m_AllBuildings[i] = null;
		}
	}
}
