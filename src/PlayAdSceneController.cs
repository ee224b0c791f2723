/*
 * Loads the additive ad scene and shows a rewarded ad in Start. On the reward event it grants the
 * reported coin amount, preloads the next ad, runs the caller's completion action and unloads
 * itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Fabric.Crashlytics;

/// <summary>
/// ライフ増加シーンのコントローラです。
/// </summary>
public class PlayAdSceneController : MonoBehaviour {
    private static System.Action _onCompleteAction;
    public static void show (Action onCompleteAction = null) {
        _onCompleteAction = onCompleteAction;
        SceneManager.LoadScene ("playAd", LoadSceneMode.Additive);
    }

    void Start () {
        Crashlytics.Log ("PlayAdSceneController.Start");
        // A unique random name is registered as the ad listener, so ad events addressed to that
        // name reach this object.
        gameObject.name = Guid.NewGuid ().ToString ("N");
        AppLovin.SetUnityAdListener (gameObject.name);
        AppLovin.ShowRewardedInterstitial ();
    }

    void onAppLovinEventReceived (string evt) {
        print ("************ onAppLovinEventReceived evt=" + evt);
        if (evt.Contains ("REWARDAPPROVEDINFO")) {
            // 動画閲覧完了
            string[] fields = evt.Split ('|');
            // The second '|'-separated field is parsed and then truncated to an int, so an amount
            // of 30.0 grants 30 coins.
            double amount = double.Parse (fields [1]);
            CoinIncreaseSceneController.show ((int)amount, "広告閲覧");
            AppLovin.LoadRewardedInterstitial ();
            if (_onCompleteAction != null) _onCompleteAction ();
            close ();
        }
    }

    /**
	 * ウインドウを閉じるボタンイベント
	 */
    private void close () {
        SceneManager.UnloadScene ("playAd");
    }
}
