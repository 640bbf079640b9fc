/*
 * Window for buying a storage extension. Init shows the current capacity, the extension size (the
 * base per-extension amount times a modifier, rounded) and the price, which is coloured red when
 * the player's money falls short. A successful OnBuy records the goal capacity, buys the storage,
 * and lets Update count the displayed capacity up toward that goal frame by frame. A failed money
 * check plays a tween and speaks a message through the accessibility manager instead. Closing
 * slides the window off and hands control back to ScreenSystem.
 */
using UnityEngine;

public class ExtendStorageWindow : MonoBehaviour {

	public UIWidget m_MainContainer;
	public TweenPosition m_ClosingTween;
	public UILabel m_UpdradeCost;
	public TweenScale m_NoMoneyTween;
	public UILabel m_CurrentStorage;
	public UILabel m_Extenstion;
	public UAP_BaseElement m_Extenstion_Access;
	/// <summary>
	/// The target capacity for the count-up; it is set only by OnBuy.
	/// </summary>
	float m_GoalAmount = 0f;
	/// <summary>
	/// The capacity currently displayed, which moves toward m_GoalAmount while the animation runs.
	/// </summary>
	float m_CurrentAmount = 0f;
	float m_ExtensionAmount = 50f;
	public ParticleSystem m_UpgradeFX;
	public TweenPosition m_CountUpTween;
	bool m_PlayUpgradeAnim = false;
	public UIPlaySound m_StorageUp;


	// Use this for initialization
	public void Init () {
		m_CurrentStorage.text = Gameplay.Instance.GetStorage().ToString("N0");
		m_CurrentAmount = Gameplay.Instance.GetStorage();
		// Example: 50 per extension times a modifier of 1.5 gives +75.
		m_ExtensionAmount = Mathf.RoundToInt(Gameplay.Instance.m_StoragePerExtension * Gameplay.Instance.GetStorageModifier());
		m_Extenstion.text = "+" + m_ExtensionAmount.ToString("N0");
		m_Extenstion_Access.m_Text = Localization.Get("Accessibility_StorageUpgrade_XX").Replace("XX", m_ExtensionAmount.ToString("N0"));
		UpdatePriceLabel();
		m_MainContainer.height = (int) (ScreenSystem.GetUIRoot().activeHeight/ 2.3f);
		Vector3 pos = m_MainContainer.transform.position;
		pos.y = 0.1f;
		m_MainContainer.transform.position = pos;
	}

	private void UpdatePriceLabel() {
		uint price = Gameplay.Instance.GetStoragePrice();
		m_UpdradeCost.text = Gameplay.FormatMoneyString(price, false);
		// A price equal to the money counts as affordable and is shown in white.
		if(price <= Gameplay.Instance.GetMoney()) {
			m_UpdradeCost.color = Color.white;
		}
		else {
			m_UpdradeCost.color = Gameplay.Instance.m_RedColor;
		}
	}

	public void OnCancel() {
		ScreenSystem.BlurScreen(false);
		CloseWindow();
	}

	public void OnBuy() {
		ulong money = Gameplay.Instance.GetMoney();
		uint price = Gameplay.Instance.GetStoragePrice();
		if(price <= money) {
			// The goal is computed before BuyStorage, while GetStorage still returns the old
			// capacity, e.g. 500 + 75 = 575.
			m_GoalAmount =  Gameplay.Instance.GetStorage() + Mathf.RoundToInt(Gameplay.Instance.m_StoragePerExtension * Gameplay.Instance.GetStorageModifier());
			Gameplay.Instance.BuyStorage();
			UpdatePriceLabel();
			PlayUpgradeAnim();
			m_StorageUp.Play();
		}
		else {
			m_NoMoneyTween.enabled = true;
			m_NoMoneyTween.ResetToBeginning();
			m_NoMoneyTween.PlayForward();
			UAP_AccessibilityManager.Say( Localization.Get("Accessibility_NotEnoughGold"), true, true, UAP_AudioQueue.EInterrupt.Elements);
		}
	}

	public void CloseWindow() {
		m_ClosingTween.to.y = -Screen.height * 2f;
		m_ClosingTween.enabled = true;
		m_ClosingTween.ResetToBeginning();
		m_ClosingTween.PlayForward();
	}
	
	public void CloseTweenDone() {
		ScreenSystem.ShowBuyExtraStorageWindow(false);
	}

	public void Update() {
		if(m_PlayUpgradeAnim) {
			if(m_CurrentAmount < m_GoalAmount) {
				// The count rises by half the base per-extension amount per second, so a +50 step
				// with base 50 takes two seconds.
				float speed = Gameplay.Instance.m_StoragePerExtension / 2f;
				m_CurrentAmount += speed * Time.deltaTime;
				m_ExtensionAmount -= speed * Time.deltaTime;
				if(m_ExtensionAmount < 0f) {
					m_ExtensionAmount = 0f;
				}
			}
			// Clamps any overshoot to the goal and stops the animation. Setting the style to Once
			// lets the count-up tween finish instead of looping.
			if(m_CurrentAmount > m_GoalAmount) {
				m_CurrentAmount = m_GoalAmount;
				m_ExtensionAmount = 0f;
				m_PlayUpgradeAnim = false;
				m_CountUpTween.style = UITweener.Style.Once;
			}
			m_CurrentStorage.text = m_CurrentAmount.ToString("N0");
		}
	}

	public void PlayUpgradeAnim() {
		m_CountUpTween.ResetToBeginning();
		m_PlayUpgradeAnim = true;
		m_CountUpTween.enabled = true;

		// The template effect is cloned under the same parent, so each purchase gets a fresh
		// particle instance and the template itself stays untouched.
		GameObject particleEffect = Instantiate(m_UpgradeFX.gameObject);
		particleEffect.transform.SetParent(m_UpgradeFX.gameObject.transform.parent);
		particleEffect.gameObject.SetActive(true);
	}
}
