/*
 * Offers a rewarded video ad for gems. Watch shows an ad when one is available. Otherwise it
 * requests one and checks again four seconds later, closing with an error if the ad is still
 * missing. The result callback closes the window, and only result 0 grants the reward and saves
 * the count of ads taken.
 */
using UnityEngine;

public class WatchAdWindow : MonoBehaviour
{
	public UILabel m_TextLabel;

	bool m_DoubleReward = false;
	bool m_ShowingAd = false;

	public void Init(bool doubleReward)
	{
		m_DoubleReward = doubleReward;
		m_TextLabel.text = Localization.Get("WatchAd_Text_XX").Replace("XX", GetReward().ToString("0"));
	}

	int GetReward()
	{
		// One gem, or two when Init was given doubleReward.
		return m_DoubleReward ? 2 : 1;
	}

	public void OnWatch()
	{
		// This ignores further taps while an ad is playing.
		if (m_ShowingAd)
		{ return; }

		if (AdMobAds.IsAdAvailable())
		{
			ShowAd();
		}
		else
		{
			Gameplay.Instance.m_AdMobAds.LoadVideoAd(false, true);
			// There is a single recheck after 4 seconds, with no retries after that.
			Invoke("RecheckAd", 4f);
		}
	}

	void RecheckAd()
	{
		if (AdMobAds.IsAdAvailable())
		{
			ShowAd();
		}
		else
		{
			ScreenSystem.ShowWatchAdWindow(false);
			ScreenSystem.ShowConfirmationWindow(Localization.Get("Error"), Localization.Get("Ads_NoVideoAvailable"), false);
		}
	}

	void ShowAd()
	{
		m_ShowingAd = true;
		Gameplay.Instance.m_AdMobAds.ShowVideo(new AdMobAds.VideoAdFinishedCallback(HandleShowResult));
	}

	void HandleShowResult(int result)
	{
		m_ShowingAd = false;
		ScreenSystem.ShowWatchAdWindow(false);

		if (result == 0)
		{
			Gameplay.AddGems(GetReward());
			// The popup's flag is the opposite of m_DoubleReward.
			ScreenSystem.PlayGemPopupAnimation(!m_DoubleReward);
			SaveGame.saveGame.playerData_LowFrequency.m_AdOffersTaken++;
			SaveGame.saveGame.playerData_LowFrequency.Save();
		}
		else
		{
			ScreenSystem.ShowConfirmationWindow(Localization.Get("Error"), Localization.Get("Ads_NoVideoAvailable"), false);
		}
	}

	public void OnCancel()
	{
		ScreenSystem.ShowWatchAdWindow(false);
	}
}
