/*
 * Runs the game-over overlay, which is loaded additively on top of the game scene. The static show
 * stores the GameController in a static field before loading "gameMiss", and Awake copies it into
 * the new instance, so show must run first. Start fills in the progress texts and zero-scales the
 * widgets. One DOTween sequence then pops the widgets in, takes a replay screenshot, slides the
 * replay view up when online, and pulses the retry button. The buttons lead to a reload of "game",
 * to "title", or to a rewarded ad.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Fabric.Answers;
using System.Reflection;
using Fabric.Crashlytics;

public class GameMissSceneController : MonoBehaviour {

	/// <summary>
	/// Handoff slot between the static show and Awake. It keeps its value after this scene is
	/// unloaded, until show is called again.
	/// </summary>
	private static GameController _gameController;

	GameController gameController;
	AppDelegate appDelegate;

	public Text header_txt;
	public Text progress_txt;
	public Button retry_btn;
	public Button title_btn;
	public ReplayView replayView;
	public Text currentbBestProgress_txt;
	public Image bestBadge;
	public Image lineJumpHint;
	public Image coinBalloon;
	public Button playAd_btn;
	public Button coinBalloonBG_btn;

	public static void show(GameController gameController){

		_gameController = gameController;
		SceneManager.LoadSceneAsync ("gameMiss",LoadSceneMode.Additive);

	}

	void Awake(){
		appDelegate = AppDelegate.Instance;
		// Null when the scene is loaded without going through show. Start checks for null before
		// reading player or stage data.
		gameController = _gameController;
		replayView.gameController = gameController;

		// On a purchase event, onPurchaseComplete hides the game's coin canvas.
		appDelegate.onPurchaseCompleteEvent.AddListener (onPurchaseComplete);



	}

	// Use this for initialization
	void Start () {
		
		Crashlytics.Log(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name);

		playAd_btn.onClick.AddListener (playAd);
		coinBalloonBG_btn.onClick.AddListener (playAd);


		retry_btn.onClick.AddListener(onRetryButtonTap);
		title_btn.onClick.AddListener(onBackToTitleButtonTap);

		// The balloon stays invisible unless showAdBalloonIfNeeded later scales it up.
		coinBalloon.transform.localScale = Vector3.zero;

		if (gameController != null) {
			var ratio = Zalnerio.Utils.percentString (gameController.player.getProgressRatio ());
			var columnId = Zalnerio.Utils.getSpreadsheetColumnId (gameController.player.getProgress ());
			// The ratio is shown full size, followed by the column id in parentheses at size 40 in
			// translucent white.
			progress_txt.text = string.Format ("{0}<size=40><color=#ffffff88>({1})</color></size>", ratio, columnId);

			currentbBestProgress_txt.text = LocalizedString.getString ("CURRENT_BEST") + ": " + gameController.stageModel.getProgressString ();
		}

		// Zero scale is the start state that createAppearTween grows from, which gives the pop-in
		// effect.
		minimize (lineJumpHint);
		minimize (header_txt);
		minimize (progress_txt);
		minimize (bestBadge);
		minimize (currentbBestProgress_txt);
		minimize (retry_btn);
		minimize (title_btn);

		replayView.gameObject.SetActive (true);
		replayView.rectTransform.anchoredPosition = new Vector2 (0f, -320f);

		var delay = 0.1f;

		// The Join calls start these tweens together. Most wait 0.1 s, while the best badge and
		// the current-best line start at once.
		var s = DOTween.Sequence ();
		s.Join (createAppearTween(header_txt).SetDelay(delay));
		s.Join (createAppearTween(progress_txt).SetDelay(delay));
		if (gameController != null && gameController.bestScoreUpdated) {
			s.Join (createAppearTween (bestBadge));
		}
		// The ad balloon check runs as soon as the current-best text finishes its 0.25 s pop, not
		// at the end of the whole sequence.
		s.Join (createAppearTween (currentbBestProgress_txt).OnComplete(() => {
			showAdBalloonIfNeeded();
		}));
		s.Join (createAppearTween(retry_btn).SetDelay(delay));
		s.Join (createAppearTween(title_btn).SetDelay(delay));

		// Appended, so the screenshot is taken after the appear tweens already in the sequence
		// have ended.
		s.AppendCallback (() => {
			replayView.takeScreenShot ();
		});

		if (gameController != null && gameController.player.shouldShowLineJumpHint ()) {
			s.Join(createAppearTween(lineJumpHint).SetDelay(delay));
		}


		//リプレイは接続中のとき、時間差でそっと降って来る
		if (Zalnerio.Utils.checkInternetReachable ()) {
			// The view starts at y = -320. It rises to -256, or all the way to 0 when a new best
			// score was set.
			float replayBottomY = -256f;
			if (gameController != null && gameController.bestScoreUpdated) {
				replayBottomY = 0f;
			}
			s.Join (replayView.rectTransform.DOAnchorPosY (replayBottomY, 0.33f).SetDelay(delay));
		}
			
		// Appended last, so the pulse starts after everything else. It runs 1000 one-second yoyo
		// loops between scale 1 and 1.1, and retry cuts it short with CompleteAll.
		s.Append (retry_btn.transform.DOScale (new Vector3 (1.1f, 1.1f), 1.0f).SetLoops (1000, LoopType.Yoyo).SetEase (Ease.InSine));

		// Delays the start of the whole sequence by 0.2 s after Start.
		s.SetDelay (0.2f);
	}

	void onPurchaseComplete (string productId)
	{
		gameController.coinCanvas.gameObject.SetActive (false);
	}

	void showAdBalloonIfNeeded(){

		if (appDelegate.hasEternalLife ()) {
			return;
		}

		// With more than 100 coins, the balloon appears only when the play count is a multiple of
		// 3. For example, play 6 shows it and play 7 does not. With 100 coins or fewer, this check
		// is skipped.
		if (CoinModel.getCurrentValue() > 100 && GameController.playCountOnThisSession % 3 != 0) {
			print ("現在は広告表示のタイミングではありません。" + GameController.playCountOnThisSession % 3);
			return;
		}

		// The balloon grows from 0.66 to full size with an elastic ease, but only if the
		// incentivized interstitial is already loaded.
		if (AppLovin.IsIncentInterstitialReady()) {
			print ("広告吹き出しを表示します");
			coinBalloon.transform.localScale = new Vector3 (0.66f, 0.66f);
			coinBalloon.transform.DOScale (new Vector3 (1f, 1f), 1.0f).SetEase (Ease.OutElastic);
		} else {
			print ("広告がロードされていないので吹き出しは表示しません");
		}
	}

	void playAd(){
		Crashlytics.Log(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name);
		// Both ad entry points are disabled so repeated taps cannot open the ad scene twice. The
		// callback passed to show only shrinks the balloon away.
		playAd_btn.interactable = false;
		coinBalloonBG_btn.interactable = false;
		PlayAdSceneController.show (() => {
			coinBalloon.transform.DOScale(Vector3.zero, 0.25f);
		});
	}
		

	Tween createAppearTween(Component obj){
		// The tween grows the object to scale 1 over 0.25 s, and OutBack makes it overshoot
		// slightly. The tween is returned unstarted so callers can add a delay or callback and put
		// it in a sequence.
		return obj.transform.DOScale (new Vector3 (1f, 1f), 0.25f).SetEase (Ease.OutBack);

	}

	void minimize (Component obj){
		obj.transform.localScale = Vector3.zero;
	}


	public void onRetryButtonTap(){

		Crashlytics.Log(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name);
		// Eternal life skips the life check. Otherwise, zero lives opens the no-life scene instead
		// of retrying.
		if (appDelegate.hasEternalLife ()) {
			retry ();
			return;
		}
		if (LifeModel.getCurrentValue () == 0) {

			NoLifeSceneController.show ();

			return;
		}

		retry ();
	}

	void retry (){
		// Finishes every running tween, including the long retry pulse, before the scene changes.
		DOTween.CompleteAll ();
		System.Action reload = () => TransitionSceneController.loadAndClose (() => {
			SceneManager.LoadScene ("game");
		});
		// Every ninth play shows an interstitial first, and the retry goes on when it closes.
		if (!AdSceneController.showIfNeeded (reload)) {
			reload ();
		}
	}

	public void onBackToTitleButtonTap(){

		Crashlytics.Log(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name);

		// The transition flag and the cleared stage string are set before the title scene loads,
		// so its start code sees them.
		TitleController.shouldShowTransitionOnStart = true;

		GameController.stageDataForDev_str = null;

		TransitionSceneController.loadAndClose (() => {
			SceneManager.LoadScene ("title");
		});
	}
}
