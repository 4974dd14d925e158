// Stand-in for the analytics service: it prints each event and keeps it so a test can read it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Analytics {
	public static class AnalyticsService {
		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> sent = new List<KeyValuePair<string, Dictionary<string, object>>>();

		public static void SendEvent(string eventName, Dictionary<string, object> data) {
			sent.Add(new KeyValuePair<string, Dictionary<string, object>>(eventName, data));
			Debug.Log("analytics: " + eventName + " " + string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value)));
		}
	}
}
