/// <summary>
/// Confirmation window is a app modal popup window which prevents the user from doing something in an non-intended way.
/// e.g. close the application while the ads are still playing, or quickly reset the game without economy boost.
/// </summary>

using UnityEngine;

public class ConfirmationWindow : MonoBehaviour {
	
	public delegate void GenericCallbackFunc();
	
	public UILabel m_HeadingLabel;
	public UILabel m_TextLabel;
	
	public UIButton m_OKButton_Right;
	public UIButton m_OKButton_Center;
	public UIButton m_CancelButton;
	public UIWidget m_MainContainer;
	
	public TweenPosition m_ClosingTween;

	private GenericCallbackFunc m_OnOKCallback;
	private GenericCallbackFunc m_OnCancelCallback;

	private bool m_WasCanceled;	// determines, if the OnOKCallback or OnCancelCallback function shall be called. Is automatically set to true when OnCancel is called

	/// <summary>
	/// Init the window
	/// </summary>
	/// <param name="heading">text that describes what the user is asked about</param>
	/// <param name="text">text asking the user, if he really wants to do X.</param>
	/// <param name="showCancelButton">if true, shows the OKButton_Right and the CancelButton. If false then it only shows OKButton_Center</param>
	/// <param name="onOKCallback">Callback which is called, if the user presses the OK button. </param>
	/// <param name="onCancelCallback">Callback which is called, if the user presses the CANCEL button.</param>
	public void Init(string heading, string text, bool showCancelButton, GenericCallbackFunc onOKCallback, GenericCallbackFunc onCancelCallback = null) {
		// The panel is a quarter of the UI root's active height, e.g. an active height of 1080
		// gives 270.
		m_MainContainer.height = (int) (ScreenSystem.GetUIRoot().activeHeight/ 4f);

		m_HeadingLabel.text = heading;
		m_TextLabel.text = text;
		
		// hide either the OK_Center or the OK_Right + Cancel button
		if(showCancelButton == true) {
			// Buttons are only ever hidden here, never shown, so this expects all three buttons to
			// start active.
			NGUITools.SetActive(m_OKButton_Center.gameObject, false);
		}
		else {
			NGUITools.SetActive(m_OKButton_Right.gameObject, false);
			NGUITools.SetActive(m_CancelButton.gameObject, false);
		}

		// store the callbacks for later use
		m_OnOKCallback = onOKCallback;
		m_OnCancelCallback = onCancelCallback;
	}
	
	public void OnCancel() {
		m_WasCanceled = true;
		CloseWindow();
	}

	public void OnOK() {
		m_WasCanceled = false;
		CloseWindow();
	}
	
	public void CloseWindow() {
		// The target is twice the screen height below, so the window is fully off screen before
		// CloseTweenDone runs.
		m_ClosingTween.to.y = -Screen.height * 2f;
		m_ClosingTween.enabled = true;
		m_ClosingTween.ResetToBeginning();
		m_ClosingTween.PlayForward();
	}
	
	/// <summary>
	/// The window is hidden before the callback runs. m_WasCanceled starts false, so a close
	/// without OnCancel runs the OK callback.
	/// </summary>
	public void CloseTweenDone() {
		ScreenSystem.HideConfirmationWindow();
		if(m_WasCanceled == true) {
			if(m_OnCancelCallback != null) {
				m_OnCancelCallback();
			}
		}
		else {
			if(m_OnOKCallback != null) {
				m_OnOKCallback();
			}
		}
	}
}
