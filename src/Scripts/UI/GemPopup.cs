/*
 * Shows a "+1" or "+2" gem gain that fades and scales in, flies from the screen centre toward the
 * HUD gem sprite, plays one or two sounds, and then hides itself.
 */
using UnityEngine;

public class GemPopup : MonoBehaviour {
	
	public UIWidget m_GemGainedWidget;
	public UILabel m_GemGainedLabel;
	public TweenPosition m_TweenPosition;
	public TweenAlpha m_TweenAlpha;
	public TweenScale m_TweenScale;
	public TweenScale m_TweenScaleOut;
	public UIWidget m_TweenHelper;
	public UIPlaySound m_GemSound;

	public void Play (bool bSingleGem) {
		Invoke("PlayGemSound", 0f);
		if(!bSingleGem) {
			// A double gain plays a second sound 0.25 seconds after the first.
			Invoke("PlayGemSound", 0.25f);
		}
		m_GemGainedWidget.transform.position = new Vector3(0f,0f,0f);
		NGUITools.SetActive(this.gameObject, true);
		m_TweenAlpha.enabled = true;
		m_TweenAlpha.ResetToBeginning();
		m_TweenAlpha.PlayForward();
		m_TweenScale.enabled = true;
		m_TweenScale.ResetToBeginning();
		m_TweenScale.PlayForward();
		// The helper is placed on the gem sprite in world space, so its localPosition gives the
		// flight target in this popup's local space.
		m_TweenHelper.transform.position = ScreenSystem.Instance.m_GemSprite.transform.position;
		m_TweenPosition.enabled = true;
		m_TweenPosition.from = m_GemGainedWidget.transform.localPosition;
		m_TweenPosition.to = m_TweenHelper.transform.localPosition;
		m_TweenPosition.ResetToBeginning();
		m_TweenPosition.PlayForward();
		m_TweenScaleOut.enabled = true;
		m_TweenScaleOut.ResetToBeginning();
		m_TweenScaleOut.PlayForward();
		if(bSingleGem) {
			m_GemGainedLabel.text = "+1";
		} else {
			m_GemGainedLabel.text = "+2";
		}
		// Hiding happens after a fixed 2 seconds, independent of the tween durations.
		Invoke("Hide", 2f);
	}

	private void Hide() {
		NGUITools.SetActive(this.gameObject, false);
	}

	private void PlayGemSound() {
		m_GemSound.Play();
	}
}
