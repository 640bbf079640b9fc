// Stand-in for the AdMob rewarded-video ad service: LoadVideoAd makes one ad available, ShowVideo plays it and reports on the next frame.
using System.Collections;
using UnityEngine;

public class AdMobAds : MonoBehaviour
{
	public delegate void VideoAdFinishedCallback(int result);

	private const int sResultWatched = 0;
	private const int sResultNoAd = 1;

	private static AdMobAds sInstance;

	private bool m_AdAvailable = false;

	void Awake()
	{
		sInstance = this;
	}

	public static bool AreWeInChina()
	{
		return false;
	}

	public static bool IsAdAvailable()
	{
		return sInstance != null && sInstance.m_AdAvailable;
	}

	public void LoadVideoAd(bool showWhenLoaded, bool inBackground)
	{
		m_AdAvailable = true;
	}

	public void ShowVideo(VideoAdFinishedCallback callback)
	{
		int result = m_AdAvailable ? sResultWatched : sResultNoAd;
		m_AdAvailable = false;
		StartCoroutine(ReportNextFrame(callback, result));
	}

	private IEnumerator ReportNextFrame(VideoAdFinishedCallback callback, int result)
	{
		yield return null;
		Debug.Log("[AdMob] Video ad result " + result);
		callback(result);
	}
}
