using System.Collections.Generic;
using Analytics;

/// <summary>
/// Collects named values into a data set and sends the set as one analytics event.
/// </summary>
public static class AnalyticsManager {
	private static readonly Dictionary<string, Dictionary<string, object>> dataSets = new Dictionary<string, Dictionary<string, object>>();

	public static void StartNewDataSet(string key) {
		dataSets[key] = new Dictionary<string, object>();
	}

	public static void AddStringData(string key, string name, string value) {
		dataSets[key][name] = value;
	}

	public static void AddIntData(string key, string name, int value) {
		dataSets[key][name] = value;
	}

	/// <summary>
	/// Sends the set and drops it.
	/// </summary>
	public static void Send(string key) {
		AnalyticsService.SendEvent(key, dataSets[key]);
		dataSets.Remove(key);
	}
}
