/*
 * Runs the options menu. Init builds the language buttons from the localization file's header, and
 * UpdateTexts refreshes every label and button from the current audio, language and account state.
 * The toggles and account actions change that state and then call UpdateTexts again. Cloud saving
 * and loading go through PlayerOnlineServices with callbacks, and every failure is shown in a
 * confirmation window through ShowError.
 */
using UnityEngine;

public class OptionsMenu : MonoBehaviour
{
	public UILabel m_MusicLabel;
	public UILabel m_SFXLabel;
	public UILabel m_LanguageLabel;
	public UILabel m_AccountLabel;
	public UILabel m_CloudSaveLabel;
	public GameObject m_ConnectButton;
	public GameObject m_UnlinkButton;
	public UIGrid m_LanguageGrid;

	public void Init()
	{
		// One button per language the localization file holds (its header: KEY,English,...)
		string header = (Resources.Load("Localization") as TextAsset).text.Split('\n')[0].Trim();
		// A column name that does not parse as an ELanguage is skipped. The parse is
		// case-sensitive and the fields are not trimmed; only the whole line is, which removes a
		// trailing carriage return.
		foreach (string name in header.Split(','))
		{
			LanguageButton.ELanguage language;
			if (!System.Enum.TryParse(name, out language))
			{ continue; }

			GameObject go = NGUITools.AddChild(m_LanguageGrid.gameObject, Resources.Load("UIElements/Options/LanguageButton") as GameObject);
			// The button is named after its language, and it stores that language for OnLanguage.
			go.name = language.ToString();
			go.GetComponent<LanguageButton>().m_Language = language;
		}
		m_LanguageGrid.Reposition();

		UpdateTexts();
	}

	void UpdateTexts()
	{
		m_MusicLabel.text = Localization.Get("Music") + ": " + Localization.Get(GameAudio.m_MusicEnabled ? "On" : "Off");
		m_SFXLabel.text = Localization.Get("SFX") + ": " + Localization.Get(GameAudio.m_SFXEnabled ? "On" : "Off");
		m_LanguageLabel.text = Localization.language;

		foreach (LanguageButton button in m_LanguageGrid.GetComponentsInChildren<LanguageButton>())
		{
			// The highlight is on only for the button whose language name equals the current
			// language string.
			NGUITools.SetActive(button.m_HighlightTexture.gameObject, button.m_Language.ToString() == Localization.language);
		}

		bool linked = PlayerOnlineServices.IsGameServiceLinked();
		// When linked, the display name replaces XX in the localized text.
		m_AccountLabel.text = linked ? Localization.Get("Options_ConnectedAs_XX").Replace("XX", PlayerOnlineServices.GetUserDisplayName()) : Localization.Get("Options_NotConnected");
		NGUITools.SetActive(m_ConnectButton, !linked);
		NGUITools.SetActive(m_UnlinkButton, linked);

		UpdateCloudSaveData();
	}

	public void UpdateCloudSaveData()
	{
		string metaData = PlayerOnlineServices.GetCloudSaveMetaData();
		// Empty metadata means no cloud save exists; anything else replaces XX in the last-save
		// text.
		m_CloudSaveLabel.text = metaData.Length > 0 ? Localization.Get("Options_LastCloudSave_XX").Replace("XX", metaData) : Localization.Get("Options_NoCloudSave");
	}

	public void OnMusic()
	{
		GameAudio.EnableMusic(!GameAudio.m_MusicEnabled);
		// The new state is read after the toggle and stored as 1 or 0, and Save writes it at once.
		PlayerPrefs.SetInt("Options_Music", GameAudio.m_MusicEnabled ? 1 : 0);
		PlayerPrefs.Save();
		UpdateTexts();
	}

	public void OnSFX()
	{
		GameAudio.EnableSFX(!GameAudio.m_SFXEnabled);
		PlayerPrefs.SetInt("Options_SFX", GameAudio.m_SFXEnabled ? 1 : 0);
		PlayerPrefs.Save();
		UpdateTexts();
	}

	public void OnLanguage(LanguageButton button)
	{
		// Setting the language here refreshes only this menu's labels through UpdateTexts.
		Localization.language = button.m_Language.ToString();
		UpdateTexts();
	}

	public void OnConnectAccount()
	{
		PlayerOnlineServices.ConnectToNewGameServiceAccount(OnAccountConnected, ShowError);
	}

	void OnAccountConnected()
	{
		UpdateTexts();
		ScreenSystem.ShowConfirmationWindow(Localization.Get("Options_Account"), Localization.Get("Options_AccountConnected"), false);
	}

	public void OnUnlinkAccount()
	{
		PlayerOnlineServices.UnlinkGameServiceAccount();
		UpdateTexts();
	}

	public void OnSaveToCloud()
	{
		// During active play the full save is written first, so the exported string holds the
		// current progress.
		if (Gameplay.Instance.IsActivelyPlaying())
		{
			Gameplay.Instance.SaveGame_Full();
		}
		PlayerOnlineServices.SaveToCloud(SaveGame.saveGame.SaveToExportString(), OnSavedToCloud, ShowError);
	}

	void OnSavedToCloud(string message)
	{
		UpdateCloudSaveData();
		ScreenSystem.ShowConfirmationWindow(Localization.Get("Options_CloudSave"), Localization.Get("Options_CloudSaveDone"), false);
	}

	public void OnLoadFromCloud()
	{
		PlayerOnlineServices.LoadFromCloud(OnLoadedFromCloud, ShowError);
	}

	void OnLoadedFromCloud(string saveString)
	{
		// If the import fails, the error is shown and the menu stays open.
		if (!SaveGame.saveGame.LoadFromImportString(saveString))
		{
			ShowError(Localization.Get("Options_CloudLoadFailed"));
			return;
		}

		// Back to the main menu: Play continues from the loaded save.
		ScreenSystem.ShowOptionsMenu(false);
		// Outside the main menu, play is marked inactive before the switch.
		if (ScreenSystem.GetCurrentScreenID() != ScreenSystem.ScreenId.Main)
		{
			Gameplay.Instance.SetNotActivelyPlaying();
			ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Main);
		}
		ScreenSystem.ShowConfirmationWindow(Localization.Get("Options_CloudSave"), Localization.Get("Options_CloudLoadDone"), false);
	}

	void ShowError(string message)
	{
		ScreenSystem.ShowConfirmationWindow(Localization.Get("Error"), message, false);
	}

	public void OnClose()
	{
		ScreenSystem.ShowOptionsMenu(false);
	}
}
