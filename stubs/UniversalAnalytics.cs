// Stand-in for the Google Universal Analytics plug-in: hits are logged, not sent.
using System.Collections.Generic;
using UnityEngine;

public static class UniversalAnalytics
{
	public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
}

public class GoogleUniversalAnalytics
{
	public enum HitType
	{
		Event
	}

	private readonly List<string> m_HitParameters = new List<string>();

	public void beginHit(HitType hitType)
	{
		m_HitParameters.Clear();
		m_HitParameters.Add("t=" + hitType.ToString().ToLowerInvariant());
	}

	public void addScreenName(string screenName)
	{
		m_HitParameters.Add("cd=" + screenName);
	}

	public void addEventCategory(string category)
	{
		m_HitParameters.Add("ec=" + category);
	}

	public void addEventAction(string action)
	{
		m_HitParameters.Add("ea=" + action);
	}

	public void addEventLabel(string label)
	{
		m_HitParameters.Add("el=" + label);
	}

	public void sendHit()
	{
		Debug.Log("[Universal Analytics] hit " + string.Join("&", m_HitParameters));
		m_HitParameters.Clear();
	}
}
