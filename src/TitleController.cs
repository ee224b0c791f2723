using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalnerio;

public class TitleController : MonoBehaviour {
	/// <summary>
	/// Set by the scenes that close the transition before loading the title, so it opens here.
	/// </summary>
	public static bool shouldShowTransitionOnStart;

	public TitleStageSelector stageSelector;
	public Button settings_btn;
	public SettingsCanvas settingsCanvas;

	AppDelegate appDelegate;

	void Start () {
		Main.initialize ();
		appDelegate = AppDelegate.Instance;
		appDelegate.onLoadFacebookFriendsScoresComplete.AddListener (stageSelector.updateFriendBadges);
		stageSelector.onClickStage_evt.AddListener (onClickStage);
		settings_btn.onClick.AddListener (openSettings);
		settingsCanvas.gameObject.SetActive (false);

		if (shouldShowTransitionOnStart) {
			shouldShowTransitionOnStart = false;
			TransitionSceneController.loadAndOpen ();
		}
	}

	void Update () {
		// With settings open, the back key closes them alone (SettingsCanvas.Update).
		if (Input.GetKeyUp (KeyCode.Escape) && !settingsCanvas.gameObject.activeSelf) {
			Utils.quitApplication ();
		}
	}

	void OnDestroy () {
		appDelegate.onLoadFacebookFriendsScoresComplete.RemoveListener (stageSelector.updateFriendBadges);
	}

	void onClickStage (int stageId) {
		// The selector makes only a playable stage the last selected one.
		if (stageId != Main.lastSelectedStageId) {
			return;
		}
		// An opened stage whose data is not made yet.
		if (Stage.getStageData (stageId) == null) {
			stageSelector.comingSoon_txt.gameObject.SetActive (true);
			return;
		}
		if (!appDelegate.hasEternalLife () && LifeModel.getCurrentValue () == 0) {
			NoLifeSceneController.show ();
			return;
		}
		GameController.stageId = stageId;
		TransitionSceneController.loadAndClose (() => {
			SceneManager.LoadScene ("game");
		});
	}

	void openSettings () {
		settingsCanvas.gameObject.SetActive (true);
		settingsCanvas.canvasGroup.alpha = 1;
		// 拍のインジケータで遅延を合わせられるよう音楽を流す
		settingsCanvas.musicController.playAfter1BeatByLatency ();
	}
}
