/*
 * Shows the player's progress percentage as faint text that follows the camera on x. The text
 * starts invisible and fades to 0.2 alpha one second after the game starts, except on stage 1
 * before it is cleared. It fades out on a miss and is rewritten only when the rounded-up
 * percentage changes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ProgressCanvas : MonoBehaviour {

	public GameController gameController;
	public Camera mainCamera;
	public Text progress_txt;

	int lastRatioInt = 0;

	// Use this for initialization
	void Start () {
		this.gameController.onGameStarted.AddListener ( onGameStarted );
		this.gameController.onMiss.AddListener ( onMiss );
		progress_txt.setAlpha ( 0f );
	}

	void onMiss() {
		progress_txt.DOFade ( 0f, 0.25f );
	}

	void onGameStarted() {
		// On stage 1, the percentage stays hidden until the stage has been cleared.
		if ( GameController.stageId == 1 && ! this.gameController.stageModel.isCleared ) {
			return;
		}
		progress_txt.DOFade ( 0.2f, 0.25f ).SetDelay ( 1f );
	}
	
	// Update is called once per frame
	void Update () {
		updateProgress ();
		transform.setLocalPositionX ( mainCamera.transform.localPosition.x );
	}


	void updateProgress() {
		var ratio = gameController.player.getProgressRatio ();
		var ratioInt = Mathf.CeilToInt ( ratio * 100 );

		// lastRatioInt starts at 0, so nothing is written while progress is 0; a ratio of 0.301
		// writes "31%".
		if ( ratioInt == lastRatioInt ) {
			return;
		}
		progress_txt.text = ratioInt + "%";
		lastRatioInt = ratioInt;
	}
}
