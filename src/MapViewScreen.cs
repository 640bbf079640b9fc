/*
 * World-map screen that leads to the main menu, the market and the quests. Start registers the
 * first instance as the static Instance, shows the menus and the game world, and schedules the
 * preload root for destruction. Each navigation method records its target screen and starts the
 * fade-out; GoToNextScreen then clears the treasure chest effects and switches screens.
 */
using UnityEngine;

using MEC;
using Stores;

public class MapViewScreen : GameScreen {

	public TweenAlpha				m_FadeInTween			= null;
	public TweenAlpha				m_FadeOutTween			= null;

	private ScreenSystem.ScreenId   m_NextScreen 			= ScreenSystem.ScreenId.None;

	public static MapViewScreen Instance = null;
	
	public override void Start() {
		base.Start();

		if( ScreenSystem.GetUIRoot() == null ) {
			// This should be the first frame of the game, and not be hit again.
			return;
		}

		// The first instance to pass the UI-root check becomes Instance, and any later one
		// destroys its own game object at once.
		if( Instance == null ) {
			Instance = this;
		} else {
			DestroyImmediate(gameObject);
		}

		ScreenSystem.ShowTopAndBottomMenu( true );
		GameWorld.Show(true);
		ScreenSystem.ShowBackground( false );
		BottomMenu.SetScreenName(Localization.Get("WorldMap"));

		if( ScreenSystem.Instance.m_PreloadRoot != null  ){
			// Destroyed after three seconds, and the reference is cleared right away so a later
			// Start does not schedule it again.
			Destroy(ScreenSystem.Instance.m_PreloadRoot, 3);
			ScreenSystem.Instance.m_PreloadRoot = null;
		}
	}

	public void Update() {
	}

	public void GoToMarket() {
		m_NextScreen = ScreenSystem.ScreenId.Market;

		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

	public void GoToQuests(){
		m_NextScreen = ScreenSystem.ScreenId.Quests;
		
		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

	public void GoToNextScreen() {
		GameWorld.Instance.CleanupTreasureChestFX();
		ScreenSystem.SwitchToScreen( m_NextScreen );
	}

	public override void OnBack() {
		ScreenSystem.CloseOpenWindows();

		m_NextScreen = ScreenSystem.ScreenId.Main;

		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

}
