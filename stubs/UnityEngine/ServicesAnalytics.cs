// Stand-in for the Unity Analytics SDK (UnityEngine.Cloud.Analytics): prints the events it would send.
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		NotInitialized
	}

	public static class UnityAnalytics
	{
		private static string s_appId;

		public static AnalyticsResult StartSDK(string appId)
		{
			s_appId = appId;
			EngineHost.Print("analytics start: " + appId);
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			if (s_appId == null)
			{
				return AnalyticsResult.NotInitialized;
			}
			List<string> values = new List<string>();
			foreach (KeyValuePair<string, object> pair in eventData)
			{
				values.Add(pair.Key + "=" + pair.Value);
			}
			EngineHost.Print("analytics event: " + customEventName + " " + string.Join(", ", values));
			return AnalyticsResult.Ok;
		}
	}
}
