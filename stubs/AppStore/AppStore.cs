// Stand-in for the app store's in-app purchases. It answers unpaid: only a test's own call may set
// paying, and nothing in the game or the example does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Store {
	public static class AppStore {
		static readonly List<string> owned = new List<string>();

		public static bool paying { get; set; }

		public static void Purchase(string productId, Action<bool> onResult) {
			Debug.Log("store: purchase " + productId + (paying ? " paid" : " unpaid"));
			if (paying) {
				owned.Add(productId);
			}
			onResult(paying);
		}

		public static void Restore(Action<string[]> onResult) {
			Debug.Log("store: restore " + owned.Count + " product(s)");
			onResult(owned.ToArray());
		}
	}
}
