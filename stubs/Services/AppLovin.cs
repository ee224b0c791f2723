// Stand-in for the AppLovin ads SDK (no ad network here): an ad is ready once loaded, and showing
// one reports back to the listener GameObject's onAppLovinEventReceived, as the SDK does.
//
// A rewarded ad approves RewardAmount coins at once: "REWARDAPPROVEDINFO|20". An interstitial is
// closed a second after it shows: it reports "HIDDENINTER" on the main thread, and the next one
// is preloaded.
using System.Threading.Tasks;

public static class AppLovin {
	public const int RewardAmount = 20;

	static string listenerName;
	static bool interstitialLoaded;
	static bool rewardedLoaded;

	public static void InitializeSdk() {
		UnityEngine.Debug.Log("AppLovin: SDK initialized");
		preloadInterstitial();
	}

	public static void LoadRewardedInterstitial() {
		rewardedLoaded = true;
		UnityEngine.Debug.Log("AppLovin: rewarded ad loaded");
	}

	public static bool IsIncentInterstitialReady() { return rewardedLoaded; }

	public static bool HasPreloadedInterstitial() { return interstitialLoaded; }

	public static void SetUnityAdListener(string gameObjectName) { listenerName = gameObjectName; }

	public static void ShowInterstitial() {
		if (!interstitialLoaded) {
			UnityEngine.Debug.Log("AppLovin: no interstitial loaded, nothing shown");
			return;
		}
		UnityEngine.Debug.Log("AppLovin: showing an interstitial");
		interstitialLoaded = false;
		// Shown from a frame, so the continuation waits for a later frame on the main thread.
		Task.Delay(1000).ContinueWith(_ => {
			send("HIDDENINTER");
			preloadInterstitial();
		}, TaskScheduler.Current);
	}

	public static void ShowRewardedInterstitial() {
		if (!rewardedLoaded) {
			UnityEngine.Debug.Log("AppLovin: no rewarded ad loaded, nothing shown");
			return;
		}
		UnityEngine.Debug.Log("AppLovin: showing a rewarded ad (" + RewardAmount + " coins)");
		// Unloaded before the report, as the listener loads the next one while handling it.
		rewardedLoaded = false;
		send("REWARDAPPROVEDINFO|" + RewardAmount);
	}

	static void preloadInterstitial() {
		interstitialLoaded = true;
		UnityEngine.Debug.Log("AppLovin: interstitial preloaded");
	}

	static void send(string evt) {
		var target = listenerName == null ? null : UnityEngine.GameObject.Find(listenerName);
		if (target == null) {
			UnityEngine.Debug.LogWarning("AppLovin: no listener object " + listenerName + " for " + evt);
			return;
		}
		target.SendMessage("onAppLovinEventReceived", evt);
	}
}
