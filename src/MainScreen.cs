using UnityEngine;
using System;

#if UNITY_ANDROID
	using GooglePlayGames;
	using GooglePlayGames.BasicApi;
#endif

public class MainScreen : GameScreen {

	public UILabel							m_BetaVersionLabel			= null;
	public UILabel							m_VersionLabel				= null;
	public TweenAlpha						m_FadeInTween				= null;
	public TweenAlpha						m_FadeOutTween				= null;
	public UITexture						m_LogoTexture				= null;
	private string							m_CurrentLanguage 			= null;
	private ScreenSystem.ScreenId 			m_NextScreen 				= ScreenSystem.ScreenId.None;
	private float							m_LogoTapTimer				= -1f;

	public override void Start() {
		base.Start();
		
		if( ScreenSystem.GetUIRoot() == null ) {
			// This should be the first frame of the game, and not be hit again.
			return;
		}

		ScreenSystem.ShowTopAndBottomMenu( false );
		GameWorld.Show(false);
		ScreenSystem.ShowBackground( true );
	}

	public void Update() {
		if( m_LogoTapTimer > 0 ) {
			m_LogoTapTimer -= Time.deltaTime;
		}

		if( m_CurrentLanguage != Localization.language ){
			m_CurrentLanguage = Localization.language;
			var logoTex = Resources.Load("Textures/Logos/Logo_"+Localization.language) as Texture2D;
			if(logoTex){
				m_LogoTexture.mainTexture = logoTex;
			}else{
				m_LogoTexture.mainTexture = Resources.Load("Textures/Logos/Logo_English") as Texture2D;
			}
		}
	}

	private void OnEnable() {
		DateTime time = UnbiasedTime.Instance.Now();
		m_VersionLabel.text = time.Second.ToString("0");
		m_VersionLabel.text = "Version " + Application.version;

		if( m_BetaVersionLabel != null ) {
			m_BetaVersionLabel.text = "BETA VERSION " + Application.version;
		}

		UAP_AccessibilityManager.EnableMagicGestures(true);
	}

	public override void Open() {
		if( Gameplay.Instance.IsActivelyPlaying() ) {
			Gameplay.Instance.SaveGame_Full();
			Gameplay.Instance.SetNotActivelyPlaying();
		}

		ScreenSystem.ShowMainMenuFX(true);
	}

	public void GoToNextScreen() {
		ScreenSystem.ShowMainMenuFX(false);
		ScreenSystem.SwitchToScreen(m_NextScreen);
	}

	public void OnPlay() {
		Gameplay.Instance.ContinueGame();
		m_NextScreen = ScreenSystem.ScreenId.MapView;
	
		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

	public void OnMoreGames() {
		m_NextScreen = ScreenSystem.ScreenId.MoreGames;
		Gameplay.MoreGamesScreenOpened();
	
		m_FadeOutTween.ResetToBeginning();
		m_FadeOutTween.PlayForward();
	}

	public void OnOptions() {
		ScreenSystem.ToggleOptionsMenu();
	}
	
	public override void OnBack() {
		if( Gameplay.Instance.IsCatchingUp() ) {
			// Can't back out when we're resuming.
			return;
		}

		ReallyQuit();
	}

	public void OnQuitGame () {
#if UNITY_WP_8_1
		Invoke("ReallyQuit", 0.1f );
#else
	#if UNITY_ANDROID
		UAP_AccessibilityManager.Say( Localization.Get( "Accessibility_Goodbye" ), true, true, UAP_AudioQueue.EInterrupt.Elements );
		UAP_AccessibilityManager.Say( Localization.Get( "Accessibility_PleaseResumeTalkback" ), true, true, UAP_AudioQueue.EInterrupt.Elements );
			
    	Invoke("ReallyQuit", 2.5f );
	#else
			ReallyQuit();
	#endif
#endif
	}

	private void ReallyQuit() {
		Application.Quit();
	}

	public void OnDebugMenu() {
		ScreenSystem.ShowDebugMenu( true );
	}

	public void OnLogoTapped() {
	}
}
