/*
 * Screen that promotes another game. Update reloads the logo whenever the localisation language
 * changes and falls back to the English logo when no texture exists for that language. Back and
 * the store button both start the fade-out, and GoToNextScreen always returns to the main screen.
 */
using UnityEngine;

public class MoreGamesScreen : GameScreen {

	public TweenAlpha				m_FadeInTween			= null;
	public TweenAlpha				m_FadeOutTween			= null;
	public UITexture				m_LogoTexture			= null;
	private string					m_CurrentLanguage		= null;

	public UIWidget					m_MainContainer			= null;

	public override void Start() {
		base.Start();

		if( ScreenSystem.GetUIRoot() == null ) {
			// This should be the first frame of the game, and not be hit again.
			return;
		}
		
		ScreenSystem.ShowTopAndBottomMenu( false );
		GameWorld.Show(false);
		BottomMenu.SetScreenName(Localization.Get("More_Games"));
	}

	public void Update() {
		if( m_CurrentLanguage != Localization.language ){
			m_CurrentLanguage = Localization.language;
			var logoTex = Resources.Load("Textures/Misc/UnlockIt/Logo_"+Localization.language) as Texture2D;
			if(logoTex){
				m_LogoTexture.mainTexture = logoTex;
			}else{
				m_LogoTexture.mainTexture = Resources.Load("Textures/Misc/UnlockIt/Logo_English") as Texture2D;
			}
		}
	}

	public void GoToNextScreen() {
		ScreenSystem.SwitchToScreen( ScreenSystem.ScreenId.Main );
	}

	public override void OnBack() {
		ScreenSystem.CloseOpenWindows();
		
		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

	public void GoToAppStore() {
		// After logging the analytics event, this opens the store page and then runs the same
		// fade-out as the back button.
		UnityEngine.Analytics.Analytics.CustomEvent("MoreGame_TryButtonClicked");

		Application.OpenURL( "market://details?id=com.WelvaVo.UnlockIt&utm_source=Crafting%20Kingdom%20More%20Games%20Button" );
		OnBack();
	}

}
