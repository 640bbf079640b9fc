// Stand-in for Unity's service modules: UnityEngine.Events (UnityEvent), Unity Analytics (logged), Unity Ads (ShowResult), and the namespaces UnityEngine.UI and Stores that src only names in `using` lines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public class UnityEvent<T0, T1, T2>
	{
		private readonly List<UnityAction<T0, T1, T2>> m_Listeners = new List<UnityAction<T0, T1, T2>>();

		public void AddListener(UnityAction<T0, T1, T2> call)
		{
			m_Listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0, T1, T2> call)
		{
			m_Listeners.RemoveAll(listener => listener.Equals(call));
		}

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			foreach (UnityAction<T0, T1, T2> listener in m_Listeners.ToArray())
			{
				listener(arg0, arg1, arg2);
			}
		}
	}
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		/// <summary>
		/// Returns nothing here, while Unity Analytics returns an AnalyticsResult and sends the
		/// event.
		/// </summary>
		public static void CustomEvent(string customEventName)
		{
			Debug.Log("[Analytics] " + customEventName);
		}

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Debug.Log("[Analytics] " + customEventName + " " + string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value)));
		}
	}
}

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished
	}
}

namespace UnityEngine.UI
{
	internal class NamespacePlaceholder { }
}

namespace Stores
{
	internal class NamespacePlaceholder { }
}
