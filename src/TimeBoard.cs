/*
 * Shows the gold, silver and bronze target times only for a cleared stage without a gold medal;
 * otherwise the board deactivates itself at Start.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zalnerio;

public class TimeBoard : MonoBehaviour {
	public GameController gameController;
	public Text goldTime_txt;
	public Text silverTime_txt;
	public Text bronzeTime_txt;
	RectTransform rectTransform;

	void Start() {
		rectTransform = transform as RectTransform;

		if (!gameController.stageModel.isCleared) {
			gameObject.SetActive(false);
			return;
		}
		
		if (gameController.stageModel.achievedMedal >= Medal.GOLD) {
			gameObject.SetActive(false);
			return;
		}

		gameController.onGameStarted.AddListener(onGameStarted);

		// The array is read as gold, silver and bronze at positions 0-2.
		var ts = TimeAttackIndex.getIndexes(gameController.stageModel.stageId);

		goldTime_txt.text = Utils.createTimeString(ts[0]);
		silverTime_txt.text = Utils.createTimeString(ts[1]);
		bronzeTime_txt.text = Utils.createTimeString(ts[2]);
	}
	
	void onGameStarted() {
		// When the game starts, the board slides up by its own height over 0.25 s.
		rectTransform.DOAnchorPosY(rectTransform.rect.height, 0.25f).SetEase(Ease.InOutQuart);
	}
}
