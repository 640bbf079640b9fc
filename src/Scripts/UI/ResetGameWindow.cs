/*
 * Runs the reset confirmation. OnReset resets the game, closes the window and switches to the map.
 * OnCancel removes the blur and tweens the window to twice the screen height below, for example
 * -2160 when the screen is 1080 high. The tween's end calls CloseTweenDone.
 */
using UnityEngine;

public class ResetGameWindow : MonoBehaviour
{
	public TweenPosition m_ClosingTween;

	public void OnReset()
	{
		Gameplay.Instance.ResetGame();
		ScreenSystem.ShowResetGameWindow(false);
		ScreenSystem.SwitchToScreen(ScreenSystem.ScreenId.MapView);
	}

	public void OnCancel()
	{
		ScreenSystem.BlurScreen(false);
		CloseWindow();
	}

	public void CloseWindow()
	{
		m_ClosingTween.to.y = -Screen.height * 2f;
		m_ClosingTween.enabled = true;
		m_ClosingTween.ResetToBeginning();
		m_ClosingTween.PlayForward();
	}

	public void CloseTweenDone()
	{
		ScreenSystem.ShowResetGameWindow(false);
	}
}
