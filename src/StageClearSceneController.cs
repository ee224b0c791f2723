/*
 * Runs the additively loaded stage-clear scene. The static show call hands in the GameController
 * before the load, and Awake copies it into the instance. Start picks either a next or a retry
 * button and fills in the header, the retry count and the optional clear time with medal. It then
 * pops everything in as one DOTween sequence. The buttons lead back into the game scene or to the
 * title, always through the transition scene's closing animation.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zalnerio;
using System;

public class StageClearSceneController : MonoBehaviour
{
	//*******************************
	//MARK: - Public
	static GameController _gameController;
	public GameController gameController;
	public Button next_btn;
	public Button title_btn;
	public Text header_txt;
	public Text retryCount_txt;
	public ReplayView replayView;
	public GameObject clearTime;
	public Text clearTime_txt;
	public Image medal_iv;
	
	public SpriteHolder sprites;
	public Sprite nextButton_spr;
	public Sprite retryButton_spr;

	public static void show(GameController gameController)
	{
		_gameController = gameController;
		UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("stageClear", UnityEngine.SceneManagement.LoadSceneMode.Additive);
	}

	#region MonoBehaviour
	void Awake()
	{
		gameController = _gameController;
		replayView.gameController = gameController;
	}

	void Start()
	{
		Fabric.Crashlytics.Crashlytics.Log (GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);

		next_btn.onClick.AddListener (onNextStageButtonTap);
		title_btn.onClick.AddListener (onBackToTitleButtonTap);

		// The first clear in this game gets the "next" sprite; later clears get the "retry"
		// sprite, and gotoNext branches on the same flag.
		if (gameController.clearedFirstTimeInThisGame) {
			next_btn.image.sprite = nextButton_spr;
		} else {
			next_btn.image.sprite = retryButton_spr;
		}

		retryCount_txt.gameObject.SetActive(false);
		clearTime.SetActive(false);

		// Everything is shrunk first so that the popIn tweens below can grow it back.
		next_btn.minimize ();
		title_btn.minimize ();
		header_txt.minimize ();
		retryCount_txt.minimize ();
		clearTime.minimize ();

		header_txt.text = string.Format(LocalizedString.getString("STAGE_CLEARED"), GameController.stageId);
		if (gameController.clearedFirstTimeInThisGame) {
			retryCount_txt.gameObject.SetActive(true);
			int retryCount = gameController.stageModel.retryCount;
			// A retry count of 0 shows the one-shot message instead of a total.
			if (retryCount != 0) {
				retryCount_txt.text = string.Format(LocalizedString.getString("TOTAL_RETRY_COUNT"), retryCount);
			} else {
				retryCount_txt.text = LocalizedString.getString("GOAL_IN_ONE");
			}
		}

		showClearTimeIfNeeded();

		float delay = 0.1f;
		Sequence sequence = DOTween.Sequence ();
		sequence.Join ( header_txt.popIn().SetDelay(delay));
		// Only active elements join the sequence, so hidden rows take no part in the animation.
		if (retryCount_txt.gameObject.activeSelf) {
			sequence.Join (retryCount_txt.popIn().SetDelay(delay));
		}
		if (clearTime.activeSelf) {
			sequence.Join (clearTime.popIn (0.25f, Ease.OutBounce).SetDelay (delay));
		}
		// Join places a tween at the time of the last item added, so the replay slide and both
		// buttons start at this screenshot callback, after the header group has popped in.
		sequence.AppendCallback (() => {
			replayView.takeScreenShot();
		});
		if (Zalnerio.Utils.checkInternetReachable ()) {
			replayView.gameObject.SetActive(true);
			sequence.Join (replayView.rectTransform.DOAnchorPosY (0f, 0.33f));
		}
		sequence.Join (next_btn.popIn().SetDelay(delay));
		sequence.Join (title_btn.popIn().SetDelay(delay));
		// The whole sequence waits 0.75 s before it starts.
		sequence.SetDelay (0.75f);
	}

	void showClearTimeIfNeeded() {
		// Clear time is shown only on repeat clears, and not when the newly achieved medal is
		// PLATINA.
		if (gameController.clearedFirstTimeInThisGame) {
			return;
		}
		if (gameController.newAchievedMedal == Medal.PLATINA) {
			return;
		}
		clearTime.SetActive(true);
		updateClearTimeView();
	}

	#endregion

	#region IBView
	public void onNextStageButtonTap() {
		Fabric.Crashlytics.Crashlytics.Log (GetType().FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name);
		gotoNext ();
	}

	void updateClearTimeView() {
		// Elapsed time is the span from game start to clear, for example 01:23 from 10:00:00 to
		// 10:01:23.
		TimeSpan clearTime = gameController.gameClearedAt - gameController.gameStartedAt;
		clearTime_txt.text = Utils.createTimeString (clearTime, Utils.Format.GAME);

		var medal = TimeAttackIndex.checkMedal (gameController.stageModel.stageId, clearTime);
		// With no medal the image is hidden; otherwise its sprite is swapped to match the medal.
		if (medal == Medal.NONE) {
			medal_iv.gameObject.SetActive(false);
		} else {
			medal_iv.sprite = sprites.getSpriteForMedal (medal);
		}
	}

	void gotoNext() {
		// Repeat clears reload the game scene without changing GameController.stageId, so the same
		// stage is replayed.
		if (!gameController.clearedFirstTimeInThisGame) {
			TransitionSceneController.loadAndClose (() => {
				UnityEngine.SceneManagement.SceneManager.LoadScene("game");
			});
		} else {
			// When no stage data exists for stageId + 1, the player is sent to the title instead.
			if (Stage.getStageData (GameController.stageId + 1) == null) {
				print ("次のステージは無いので戻ります");
				onBackToTitleButtonTap ();
				return;
			}

			GameController.stageDataForDev_str = null;
			// Running tweens are finished before the scene swap so none of them act on objects
			// that are about to be destroyed.
			DOTween.CompleteAll (false);
			GameController.stageId = Main.lastSelectedStageId;
			TransitionSceneController.loadAndClose (() => {
				UnityEngine.SceneManagement.SceneManager.LoadScene("game");
			});
		}
	}

	void onBackToTitleButtonTap() {
		// Tells the title scene to play its opening transition when it starts.
		TitleController.shouldShowTransitionOnStart = true;
		GameController.stageDataForDev_str = null;
		TransitionSceneController.loadAndClose (() => {
			UnityEngine.SceneManagement.SceneManager.LoadScene("title");
		});
	}

	#endregion
}
