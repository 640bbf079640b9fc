/*
 * Runs the rate prompt. Rate opens the store page for this app's identifier and then does what
 * Never does: it sets the saved suppress flag and closes. Later only closes.
 */
using UnityEngine;

public class RateAppWindow : MonoBehaviour
{
	public UILabel m_TextLabel;

	public void Init()
	{
		m_TextLabel.text = Localization.Get("RateApp_Text");
	}

	public void OnRate()
	{
		Application.OpenURL("market://details?id=" + Application.identifier);
		OnNever();
	}

	public void OnLater()
	{
		ScreenSystem.ShowRateWindow(false);
	}

	public void OnNever()
	{
		SaveGame.saveGame.playerData_LowFrequency.m_SuppressRateAppScreen = 1;
		SaveGame.saveGame.playerData_LowFrequency.Save();
		ScreenSystem.ShowRateWindow(false);
	}
}
