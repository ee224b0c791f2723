using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using Zalnerio;

public class AdSceneController : MonoBehaviour {
	public Button ok_btn;
	public Button cancel_btn;
	public GameObject window;
	public CanvasGroup canvasGroup;
	public GameObject talkBalloon;

	public static int playCountOnThisSession = 0;

	/// <summary>
	/// 設定した周期に広告を表示します。プレイ回数が初期値のときは呼ばれません。
	/// </summary>
	/// <returns><c>true</c> 広告を表示した, <c>false</c>表示しなかった</returns>
	/// <param name="onComplete">On complete.</param>
	public static bool showIfNeeded(Action onComplete = null){
		// Zero is excluded because 0 % 9 is also 0; ads fall on plays 9, 18, 27 and so on.
		if (GameController.playCountOnThisSession == 0) {
			return false;
		}

		if (GameController.playCountOnThisSession % 9 != 0) {
			return false;
		}

		// When false is returned, onComplete is not called and the caller must continue by itself.
		if (AppLovin.HasPreloadedInterstitial () == false) {
			Debug.LogWarning ("まだ広告がロードされていません");
			return false;
		}

		print("広告を表示します");
		// Finishes running tweens without their callbacks before the ad scene loads over them.
		DOTween.CompleteAll (false);

		showDialog (onComplete);

		return true;
	}

	/// <summary>
	/// Static so it survives the additive scene load; each showDialog replaces the previous one.
	/// </summary>
	static Action _onCompletedAction;

	public static void showDialog(Action onCompletedAction = null) {
		_onCompletedAction = onCompletedAction;
		SceneManager.LoadSceneAsync("ad", LoadSceneMode.Additive);

	}

	void Start() {
		showAd ();
	}

	void onAppLovinEventReceived(string evt){
		print (evt);
		// Completion waits for the interstitial to be hidden; the dialog closes only then, as it
		// is the object that receives this event.
		if (evt == "HIDDENINTER") {
			close ();
			if (_onCompletedAction != null) {
				_onCompletedAction ();
			}
		}
	}

	void onOKButtonTap(){
		showAd ();
	}

	void showAd() {
		print ("広告を表示します");
		track (true);

		// AppLovinのコールバックを受け取るときの対象となるGameObject名を更新
		// A unique name ensures AppLovin's callbacks, which target a GameObject by name, reach
		// only this instance.
		gameObject.name = System.Guid.NewGuid().ToString("N");
		AppLovin.SetUnityAdListener (gameObject.name);
		AppLovin.ShowInterstitial ();
	}

	void onCancelButtonTap(){
		track (false);
		close ();
		if (_onCompletedAction != null) {
			_onCompletedAction ();
		}
	}

	void close() {
		window.transform.DOScale (new Vector3 (0.8f, 0.8f, 0.8f), 0.25f);
		canvasGroup.DOFade (0, 0.25f).OnComplete(() => {
			// Unloads only after the 0.25 s fade, so the closing animation is visible.
			SceneManager.UnloadScene("ad");
		});
	}

	void track(bool showAd){
		string eventName = "Ad Dialog Closed";
		Dictionary<string, object> attribute = new Dictionary<string, object> ();
		attribute.Add ("showAd", showAd);
		Fabric.Answers.Answers.LogCustom (eventName, attribute);
	}
}
