/*
 * Drives the top bar during play: the money, storage and gem labels with their accessibility
 * texts, a storage-full warning, the watch-ad button with its timer, and the quick boost slot
 * icons. Update refreshes money and storage on a half-second countdown, while the ad button and
 * the boost icons are checked every frame. Buttons wired to the bar switch to the Quests or Shop
 * screen or open the watch-ad window.
 */
using System;
using UnityEngine;

public class TopMenu : MonoBehaviour
{
	public UILabel m_MoneyLabel;
	public UAP_BaseElement m_MoneyLabel_Access;
	public UILabel m_StorageLabel;
	public UAP_BaseElement m_StorageLabel_Access;
	public UILabel m_GemCountLabel;
	public UIProgressBar m_AdTimerProgress;
	public GameObject m_WatchAdButton;
	public TweenScale m_TweenStorageFull;
	public TweenScale m_TweenStorageFullConstant;
	/// <summary>
	/// Edge flag for the full-storage announcement. It is true while storage has room and is
	/// cleared once the announcement is spoken, so the heading is said once each time storage
	/// fills, not on every refresh.
	/// </summary>
	bool m_StorageHadSpaceLeft = true;
	/// <summary>
	/// m_BoostIndicators, m_BoostColorTweens and m_BoostParticles are read with the same index in
	/// Update, so the latter two arrays need at least as many entries as m_BoostIndicators.
	/// </summary>
	public UISprite[] m_BoostIndicators;
	public TweenColor[] m_BoostColorTweens;
	public ParticleSystem[] m_BoostParticles;
	public int[] m_BoostUsedStates = new int[] {-1, -1, -1, -1};

	string m_BoostLocked = "icon_padlock";
	string m_BoostActive = "boost_potion";
	string m_BoostAvailable = "boost_potion_empty";

	/// <summary>
	/// Seconds until the next money and storage refresh. The first refresh comes after 1 second and
	/// later ones every 0.5 seconds.
	/// </summary>
	private float m_PriceRecheckTimer = 1.0f;

	void OnEnable()
	{
		// Refreshes at once on enable, so the bar does not show old values until the timer runs
		// out.
		UpdateMoneyAndStorageDisplay();
		UpdateAdOfferButton();
	}
	
	public void UpdateMoneyAndStorageDisplay()
	{
		// When there is no Gameplay instance or play isn't active, the labels keep their previous
		// text.
		if(Gameplay.Instance == null)
		{ return; }

		if(!Gameplay.Instance.IsActivelyPlaying())
		{ return; }
		
		m_MoneyLabel.text = Gameplay.FormatMoneyString(Gameplay.Instance.GetMoney());
		// The localized template's XX is replaced by the money string from FormatMoneyString
		// called with false.
		m_MoneyLabel_Access.m_Text = Localization.Get("Accessibility_YourMoney_XX")
			.Replace("XX", Gameplay.FormatMoneyString(Gameplay.Instance.GetMoney(), false));
		m_StorageLabel.text = Gameplay.Instance.GetStorageUsageString();
		m_StorageLabel_Access.m_Text = Localization.Get("Accessibility_YourStorage_XX")
			.Replace("XX", Gameplay.FormatNumberString((int) Gameplay.Instance.GetStorageUsage()));	

		m_GemCountLabel.text = Gameplay.GetPlayerGemCount().ToString("N0");
		
		// While storage is full, the label turns red and the looping tween runs. The full heading
		// is put in front of the accessibility text on each refresh, which works because that text
		// is rebuilt above every time.
		if (Gameplay.Instance.IsStorageFull())
		{
			m_StorageLabel.color = Gameplay.Instance.m_RedColor;
			m_TweenStorageFullConstant.enabled = true;

			m_StorageLabel_Access.m_Text = Localization.Get("Notification_StorageFull_Heading")
				+ " " + m_StorageLabel_Access.m_Text;
			if (m_StorageHadSpaceLeft)
			{
				UAP_AccessibilityManager.Say(Localization.Get("Notification_StorageFull_Heading"), true, true);
				m_StorageHadSpaceLeft = false;
			}
		}
		else
		{
			m_StorageLabel.color = Color.white;
			m_TweenStorageFullConstant.enabled = false;
			m_StorageHadSpaceLeft = true;
		}
	}

	/// <summary>
	/// Restarts the one-shot tween from its beginning, so a repeated alert replays it instead of
	/// carrying on from where it was.
	/// </summary>
	public void StorageIsFullAlert()
	{
		m_TweenStorageFull.enabled = true;
		m_TweenStorageFull.ResetToBeginning();
		m_TweenStorageFull.PlayForward();
	}

	private void UpdateAdOfferButton()
	{
		bool showAdOffer = Gameplay.ShowAdOfferButton();
		// ShowWatchAdButton is only called when the wanted visibility differs from the button's
		// current state, so its spoken message happens once per change, not every frame.
		if (showAdOffer != m_WatchAdButton.activeSelf)
		{
			ShowWatchAdButton(showAdOffer);
		}
		if (showAdOffer)
		{
			// The timer bar is only updated while the offer is shown.
			m_AdTimerProgress.Set(Gameplay.GetAdTimerProgress());
		}
		
	}

	void Update()
	{
		m_PriceRecheckTimer -= Time.deltaTime;
		if (m_PriceRecheckTimer < 0f)
		{
			m_PriceRecheckTimer = 0.5f; // Update twice a second.
			UpdateMoneyAndStorageDisplay();
		}
		UpdateAdOfferButton();
		
		
		// Each indicator takes one of three looks: a padlock for slots at or past the unlocked
		// count, an empty potion with the colour tween for an unlocked slot with no boost, and a
		// potion with particles for a slot holding a boost. For example, with 2 slots and 4
		// indicators, indices 2 and 3 show padlocks.
		int quickBoostSlotCount = Gameplay.Instance.GetQuickBoostSlotCount();
		for (int i = 0; i < m_BoostIndicators.Length; ++i)
		{
			if (i >= quickBoostSlotCount)
			{
				// The slot isn't available yet.
				if (m_BoostIndicators[i].spriteName != m_BoostLocked)
				{
					m_BoostIndicators[i].spriteName = m_BoostLocked;
				}
				m_BoostIndicators[i].color = Color.white;
				m_BoostColorTweens[i].enabled = false;
				continue;
			}
			
			QuickBoostSlot quickBoostSlot = Gameplay.Instance.m_BoostsAndUpgrades.GetBoostSlot(i);
			if (quickBoostSlot == null)
			{
				// A null slot only stops the tween; its sprite and particles are left as they
				// were.
				m_BoostColorTweens[i].enabled = false;
				continue;
			}
			
			if (quickBoostSlot.GetQuickBoost() == null)
			{
				m_BoostIndicators[i].color = Color.white;
				// Comparing sprite names makes Stop and Play run only when the look changes, not
				// every frame.
				if (m_BoostIndicators[i].spriteName != m_BoostAvailable)
				{
					m_BoostParticles[i].Stop();
					m_BoostIndicators[i].spriteName = m_BoostAvailable;
				}
				m_BoostColorTweens[i].enabled = true;
			}
			else
			{
				m_BoostIndicators[i].color = Color.white;

				if (m_BoostIndicators[i].spriteName != m_BoostActive)
				{
					m_BoostParticles[i].Play();
					m_BoostIndicators[i].spriteName = m_BoostActive;
				}
				m_BoostColorTweens[i].enabled = false;
			}
		}
	}

	public void OnBoostBarClicked()
	{
		// Skips the switch when Quests is already the current screen. The current screen object
		// must carry a GameScreen component.
		if (ScreenSystem.GetCurrentScreen() != null
			&& ScreenSystem.GetCurrentScreen().GetComponent<GameScreen>().m_ScreenId == ScreenSystem.ScreenId.Quests)
		{ return; } // Don't go to the same screen.

		ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Quests);
	}
	
	public void OnGemButtonClicked()
	{
		// No shop switch happens when AdMobAds.AreWeInChina returns true.
		if (AdMobAds.AreWeInChina())
		{ return; }

		ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.Shop);
		ScreenSystem.CloseOpenWindows();
	}

	public void ShowWatchAdButton(bool bShow)
	{
		// Don't say the ad is available if we're not playing the game yet.
		if (Gameplay.Instance != null
		&& !Gameplay.Instance.IsInMainMenu())
		{
			if (bShow)
			{
				UAP_AccessibilityManager.Say( Localization.Get("Accessibility_VideoAvailable")
					, true, true);
			}
			else
			{

				UAP_AccessibilityManager.Say( Localization.Get("Accessibility_VideoRanOut")
					, true, true);
			}
		}

		// The button is toggled in every case; only the spoken message depends on the game state.
		NGUITools.SetActive(m_WatchAdButton, bShow);
	}

	public void OnWatchAdButton()
	{
		ScreenSystem.ShowWatchAdWindow(true);
	}
}
