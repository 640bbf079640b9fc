/*
 * Debug panel that shows the player's money, the daily punch card stamp level and the
 * accessibility status, with buttons that change money and stamp level. Init fills every label
 * once. Each money or stamp button writes its change through Gameplay, then refreshes its label
 * from Gameplay's stored value. Closing slides the panel off screen with a tween, and
 * CloseTweenDone clears ScreenSystem's reference and destroys the panel.
 */
using UnityEngine;

public class DebugWindow : MonoBehaviour {
	
	public UIWidget m_MainContainer;
	public UILabel m_MoneyLabel;
	public UILabel m_PunchCardDaysLabel;
	public UILabel m_AccessibilityLabel;
	public TweenPosition m_ClosingTween;

	/// <summary>
	/// Stays -1 until Init runs UpdateStampLevel. The increase and decrease buttons step from this
	/// cached value.
	/// </summary>
	private int m_StampLevel = -1;
	
	public void Init() {
		// The height is a fraction of the UI root's active height, e.g. 1080 / 1.75 = 617.1,
		// truncated to 617.
		m_MainContainer.height = (int) (ScreenSystem.GetUIRoot().activeHeight/ 1.75f);
		Vector3 pos = m_MainContainer.transform.position;
		pos.y = 0.1f;
		m_MainContainer.transform.position = pos;

		m_MoneyLabel.text = Gameplay.Instance.GetMoneyStringFromFile();
		UpdateStampLevel();

		// fill in accessibility info
		m_AccessibilityLabel.text = "Accessibility:\n";
		// TE needs TalkBack plus active touch exploration, CA needs TalkBack alone, and VO is
		// always written as Off.
		m_AccessibilityLabel.text += "TE: " + ((UAP_AccessibilityManager.IsTalkBackEnabledAndTouchExploreActive())? "On" : "Off");
		m_AccessibilityLabel.text += "   CA: " + ((UAP_AccessibilityManager.IsTalkBackEnabled())? "True" : "False");
		m_AccessibilityLabel.text += "   VO: " + "Off";
	}

	private void UpdateStampLevel() {
		// Reading the level back after every debug change keeps the cached value and the label
		// equal to what the punch card actually stored.
		m_StampLevel = Gameplay.Instance.m_DailyPunchCard.GetPrincessLevel();
		m_PunchCardDaysLabel.text = m_StampLevel.ToString("0");
	}

	public void CloseWindow() {
		// A target y of twice the screen height below places the panel fully off screen at any
		// resolution. ResetToBeginning lets the tween replay from its start.
		m_ClosingTween.to.y = -Screen.height * 2f;
		m_ClosingTween.enabled = true;
		m_ClosingTween.ResetToBeginning();
		m_ClosingTween.PlayForward();
	}
	
	public void CloseTweenDone() {
		ScreenSystem.ShowDebugMenu(false);
		// The reference is cleared before the destroy so that ScreenSystem does not keep pointing
		// at a destroyed window.
		ScreenSystem.Instance.m_DebugWindow = null;

		NGUITools.Destroy(this.gameObject);
	}

	public void AddMoney() {
		// check for modifiers
		if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			Gameplay.Instance.DEBUG_AddMoney(10000000);
		}
		else if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) {
			Gameplay.Instance.DEBUG_AddMoney(100000);
		}
		else {
			Gameplay.Instance.DEBUG_AddMoney(1000);
		}

		// get new money value
		Gameplay.Instance.GetMoneyStringFromFile();
		m_MoneyLabel.text = Gameplay.FormatMoneyString(Gameplay.Instance.GetMoney(), false);
	}

	public void RemoveMoney() {
		// check for modifiers
		if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			Gameplay.Instance.DEBUG_AddMoney(-1000);
		}
		else if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) {
			Gameplay.Instance.DEBUG_AddMoney(-10000);
		}
		else {
			Gameplay.Instance.DEBUG_AddMoney(-100);
		}

		// get new money value
		m_MoneyLabel.text = Gameplay.Instance.GetMoneyStringFromFile();
	}

	public void ResetAll() {
		Gameplay.Instance.DEBUG_ResetAll();
	}

	public void IncreasePunchCardLevel() {
		m_StampLevel ++;

		// The level is clamped to 0..35 before it is written, so pressing at 35 writes 35 again.
		if(m_StampLevel > 35) {
			m_StampLevel = 35;
		}

		Gameplay.Instance.m_DailyPunchCard.Debug_SetStampLevel(m_StampLevel);
		UpdateStampLevel();
	}

	public void DecreasePunchCardLevel() {
		m_StampLevel --;
		
		if(m_StampLevel < 0) {
			m_StampLevel = 0;
		}
		
		Gameplay.Instance.m_DailyPunchCard.Debug_SetStampLevel(m_StampLevel);
		UpdateStampLevel();
	}


	public void ToggleDebugLabel() {
		// debug: find the debug canvas and switch it on/off
		GameObject debugCanvasObject = GameObject.Find("DebugCanvas");
		if(debugCanvasObject != null) {
			Debug.Log("Toggling Debug Canvas");
			debugCanvasObject.transform.GetChild(0).gameObject.SetActive( ! debugCanvasObject.transform.GetChild(0).gameObject.activeSelf);
		}
		else {
			Debug.Log("Couldn't find debug canvas");
		}
	}
}
