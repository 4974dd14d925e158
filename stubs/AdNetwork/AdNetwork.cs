// Stand-in for the ad network: consent requests and full-screen ads. It prints what it is asked,
// keeps the ad units it showed, and reports each ad as closed at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ads {
	public static class AdNetwork {
		public static readonly List<string> shown = new List<string>();

		public static int consentRequests { get; private set; }

		public static void RequestConsent(Action onDone) {
			consentRequests++;
			Debug.Log("ads: consent asked");
			onDone();
		}

		public static void Show(string unitId, Action<bool> onClosed) {
			shown.Add(unitId);
			Debug.Log("ads: show " + unitId);
			onClosed(true);
		}
	}
}
