using System;
using System.Collections;
using UnityEngine;
using Ads;

public enum AdsLoadState { Closed, Failed }

/// <summary>
/// Shows the ad network's ads and keeps whether the player bought them away (VIP).
/// </summary>
public class AdManager : MonoBehaviour {
	const string IS_VIP = "IsVIP";
	private static AdManager instance;

	void Awake() {
		instance = this;
	}

	public static bool isVIP {
		get { return GameDataBridge.GetBool(IS_VIP, false); }
	}

	public static void SetVIP(bool value) {
		GameDataBridge.SetBool(IS_VIP, value);
		GameController.RefreshRemoveAdsButtonView();
	}

	public static Coroutine ShowRewardedAds(string unitId, Action<AdsLoadState> onResult) {
		return instance.StartCoroutine(instance.ShowAds(unitId, onResult));
	}

	public static Coroutine ShowInterstitialAds(string unitId, Action<AdsLoadState> onResult) {
		return instance.StartCoroutine(instance.ShowAds(unitId, onResult));
	}

	/// <summary>
	/// Asks the ad network for the player's consent; the coroutine ends when it has answered.
	/// </summary>
	public static Coroutine RequestPermission() {
		return instance.StartCoroutine(instance.AskConsent());
	}

	IEnumerator ShowAds(string unitId, Action<AdsLoadState> onResult) {
		bool? closed = null;
		AdNetwork.Show(unitId, isClosed => closed = isClosed);
		while (closed == null) {
			yield return null;
		}
		onResult(closed == true ? AdsLoadState.Closed : AdsLoadState.Failed);
	}

	IEnumerator AskConsent() {
		bool answered = false;
		AdNetwork.RequestConsent(() => answered = true);
		while (!answered) {
			yield return null;
		}
	}
}
