// Stand-in for the UAP screen-reader plug-in (UI Accessibility Plugin): accessibility is off, Say only logs.
using UnityEngine;

public static class UAP_AccessibilityManager
{
	public static bool IsEnabled()
	{
		return false;
	}

	public static bool IsTalkBackEnabled()
	{
		return false;
	}

	public static bool IsTalkBackEnabledAndTouchExploreActive()
	{
		return false;
	}

	public static void Say(string text, bool canBeInterrupted = true, bool allowVoiceOver = true, UAP_AudioQueue.EInterrupt interrupts = UAP_AudioQueue.EInterrupt.None)
	{
		if (!string.IsNullOrEmpty(text)) Debug.Log("[Say] " + text);
	}

	public static void EnableMagicGestures(bool enable)
	{
	}
}

public class UAP_AudioQueue
{
	public enum EInterrupt
	{
		None,
		Elements,
	}
}

public class UAP_BaseElement : MonoBehaviour
{
	public string m_Text;

	/// <summary>
	/// Does nothing here; in the plug-in it moves screen-reader focus to this element.
	/// </summary>
	public void SelectItem(bool forceRepeatItem)
	{
	}
}
