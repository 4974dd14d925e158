using UnityEngine;

public static class ServiceIDs {
	/// <summary>
	/// This app's page in the store.
	/// </summary>
	public static string GetMarketUrl() {
		return "market://details?id=" + Application.identifier;
	}
}
