/*
 * Runs one play of a stage scene. Awake loads or opens the stage record and subscribes to the
 * friend-score event. Start sets colours, builds the stage, warms up brick effects behind the
 * loading mask and logs a start event. The first tap starts the clock and the music. The player's
 * clear or miss event then goes through onGameFinished into a handler that updates the stage
 * record, saves it, reports to analytics, leaderboards and the Parse backend, and picks the
 * follow-up dialog. Pauses push the start time forward, so clear times leave out paused time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalnerio;
using DG.Tweening;
using Fabric.Answers;
using Fabric.Crashlytics;
using Parse;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{

	/// <summary>
	/// Stage to play, set before this scene loads. It is read in Awake and Start and chooses the
	/// colour band and the sheet name used by reloadStageInternal.
	/// </summary>
	public static int stageId = 2;
	/// <summary>
	/// Raw stage data downloaded by reloadStageInternal. It is static so it survives the reload of
	/// the "game" scene and reaches stage.initialize; backToTitle clears it.
	/// </summary>
	public static string stageDataForDev_str;
	/// <summary>
	/// Counts games started during this run of the app, across scene loads; startGameIfNeeded adds
	/// one per game.
	/// </summary>
	public static int playCountOnThisSession;

	public GameMainCamera mainCamera;
	public MusicController musicController;
	public Player player;
	public Stage stage;
	public Button reloadStageData_btn;
	public Text retryCount_txt;
	public GameObject jump_btn;
	/// <summary>
	/// Brick whose particles and markers are switched on in Start and hidden ten frames later, so
	/// each effect is shown once while the loading mask covers the screen.
	/// </summary>
	public Brick brickForPreload;
	public GameObject loadingMask;
	public GameObject fpsCounter;
	public GameObject perfectIndicator;
	public GameObject timeIndicator;
	public GameObject timeBoard;
	public Button pause_btn;
	public EveryplayThumbnailPool thumbPool;
	public CoinCanvas coinCanvas;

	/// <summary>
	/// Result flags filled while a game ends; they are public so code that is given this controller
	/// can read them.
	/// </summary>
	[HideInInspector] public bool bestScoreUpdated;
	[HideInInspector] public bool clearedFirstTimeInThisGame;
	/// <summary>
	/// True only when the stage already holds GOLD. An off-beat tap clears it, and a clear while it
	/// is still true gives PLATINA.
	/// </summary>
	[HideInInspector] public bool inPerfectChallenge;
	[HideInInspector] public Medal newAchievedMedal;
	[HideInInspector] public int pickedCoinCount;

	public readonly UnityEvent onGameStarted = new UnityEvent();
	public readonly UnityEvent onMiss = new UnityEvent();
 	public readonly UnityEvent onStageClear_evt = new UnityEvent();
 	public readonly UnityEvent onPerfectChallengeFailed = new UnityEvent();

	public StageModel stageModel {
		get { return _stageModel; }
	}
	public bool gameStarted {
		get { return _gameStarted; }
	}
	/// <summary>
	/// Set on the first tap and moved forward by the length of each pause, so gameClearedAt minus
	/// this value is play time without pauses.
	/// </summary>
	public System.DateTime gameStartedAt {
		get { return _gameStartedAt; }
	}
	public System.DateTime gameClearedAt {
		get { return _gameClearedAt; }
	}

	private StageModel _stageModel;
	private AppDelegate appDelegate;
	private bool _gameStarted;
	private bool gameFinished;
	private System.DateTime _gameStartedAt;
	private System.DateTime _gameClearedAt;
  /// <summary>
  /// Friends ahead of the stored best position, loaded in Start and reloaded when the friend scores
  /// arrive; null means none were loaded.
  /// </summary>
  private RemoteUser[] strongerFriendUsers;


  /// <summary>
  /// Runs before Start, so the stage record exists when Start reads it; a stage with no record in
  /// the db gets one from StageModel.openStage.
  /// </summary>
  void Awake()
  {
	appDelegate = AppDelegate.Instance;
    loadingMask.SetActive(true);
    TransitionSceneController.load();

    Main.initialize();
    Brick.resetPerlinNoiseSeed();

	// Removed again in OnDestroy, so the event stops calling this object once the scene unloads.
	appDelegate.onLoadFacebookFriendsScoresComplete.AddListener(onLoadFacebookFriendsScoresComplete);

	_stageModel = Main.db.findStageById(stageId);
	if (_stageModel == null) {
		_stageModel = StageModel.openStage(stageId);
	}
  }

	void Start () {
		Crashlytics.Log("GameController.Start");
		applyColorScheme();
		stage.initialize(stageId, stageDataForDev_str);
	    Application.targetFrameRate = 60; // 60 FPS

	    coinCanvas.canOpenStore = false;
	    coinCanvas.gameObject.SetActive(false);

	    pause_btn.onClick.AddListener(delegate { onPause(); });
	    player.ball.musicController = this.musicController;

		// Clearing and missing are the two ways a game ends; both handlers call onGameFinished
		// first.
		player.onStageClearedEvent.AddListener(onStageClear);
		player.onMissedEvent.AddListener(onMissedGame);

		brickForPreload.addDummyFriendBalloon();
		brickForPreload.stepParticle.gameObject.SetActive(true);
		brickForPreload.goal_particle.gameObject.SetActive(true);
		brickForPreload.missPoint.gameObject.SetActive(true);
		brickForPreload.sideJumpArrow.gameObject.SetActive(true);
		brickForPreload.bestScoreFlag.gameObject.SetActive(true);

		// After ten frames the preload brick is hidden and the mask dropped; recording starts only
		// once the opening transition has finished.
		StartCoroutine(this.waitForFramesAndAction(10, delegate {
			brickForPreload.gameObject.SetActive(false);
			loadingMask.SetActive(false);
			TransitionSceneController.current.open(delegate {
				if (shouldRecordWithEveryplay()) {
					Everyplay.StartRecording();
					Everyplay.TakeThumbnail();
				}
			});
		}));

		timeIndicator.SetActive(true);
		timeBoard.SetActive(true);
		perfectIndicator.SetActive(true);

		var eventName_str = "stage start";
		var dict = new Dictionary<string, object>();
		dict.Add("alreadyCleared", stageModel.isCleared);
		dict.Add("retryCount", stageModel.retryCount);
		dict.Add("stageId", stageId);
		Tracker.track(eventName_str, dict);

		// スクリーンショットを削除しておく
		if (Application.isEditor) {
			System.IO.File.Delete("screenshot.png");
		} else {
			System.IO.File.Delete(Application.persistentDataPath + "/screenshot.png");
		}


		// Develop builds keep the stage reload button and the FPS counter; other builds hide both.
		if(Utils.checkDevelopBuild()){
		  reloadStageData_btn.gameObject.SetActive(true);
		}else{
		  reloadStageData_btn.gameObject.SetActive(false);
		  fpsCounter.SetActive(false);
		}

		// A stage already holding gold turns this attempt into a perfect challenge from the start.
		if (stageModel.achievedMedal == Medal.GOLD) {
			inPerfectChallenge = true;
		}

		// Uses the stored best brick position, not this run's progress.
		strongerFriendUsers = FacebookUtils.getStrongerFriends(stageId, stageModel.progressBrickPosition);
		if (strongerFriendUsers != null) {
			print("stage" + stageId + "で自分より進んでいるユーザーは" + strongerFriendUsers.Length + "人います");
		}
		// When the reload finishes, the app event calls onLoadFacebookFriendsScoresComplete.
		StartCoroutine(FacebookUtils.reloadFacebookFriendsScoresCoroutine());
	}

	void Update()
    {
		// Before the first tap, Escape goes back to the title; after it, Escape toggles pause, and
		// onPause ignores that once the game has finished.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if(!gameStarted){
			    backToTitle();
			}else{
				togglePause();
			}
			return;
		}
	}

	/// <summary>
	/// Going to the background opens the pause menu; onPause does nothing if the game has not
	/// started, has finished, or is already paused.
	/// </summary>
	void OnApplicationPause (bool pause) {
		if (pause) onPause();
	}

	void OnDestroy () {
	  appDelegate.onLoadFacebookFriendsScoresComplete.RemoveListener(onLoadFacebookFriendsScoresComplete);
	}

	/// <summary>
	/// Recording needs both the user's setting and device support.
	/// </summary>
	public static bool shouldRecordWithEveryplay() {
		if (!UserDefaults.getEveryplayRecordEnabled()) {
			return false; // 録画オフ
		}
 		if (!Everyplay.IsRecordingSupported()) {
			return false; // EveryplayがiOS8.0以上対応のため
		}
		return true;
	}

	public void reloadStage () {
	  StartCoroutine(reloadStageInternal());
	}

	public void reloadTkmStage () {
	  StartCoroutine(reloadStageInternal(true));
	}

	/// <summary>
	/// Downloads the worksheet feed, finds the entry titled "stage{id}", or "stage{id}_tkm" when
	/// tkm is set (stageId 5 gives "stage5_tkm"), and takes the href of its fourth link as the CSV
	/// address. The CSV text goes into stageDataForDev_str, and reloading "game" passes it to
	/// stage.initialize.
	/// </summary>
	IEnumerator reloadStageInternal(bool tkm = false) {
	  retryCount_txt.gameObject.SetActive(true);
	  retryCount_txt.text = "データベースと通信しています...";

	  reloadStageData_btn.gameObject.SetActive(false);

	  WWW www = new WWW("https://spreadsheets.google.com/feeds/worksheets/SPREADSHEET_ID/public/values");
	  yield return www;
	  Debug.Log("WWWTest response: " + www.text);

	  string targetName = "stage"+stageId;
	  if (tkm) {
	    targetName = "stage"+stageId+"_tkm";
	  }

	  System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
	  // With no resolver, loading the feed fetches no external DTDs or entities.
	  xmlDoc.XmlResolver = null;
	  xmlDoc.Load(new System.IO.StringReader(www.text));
	  System.Xml.XmlNodeList entries = xmlDoc.GetElementsByTagName("entry");

	  string csvUrl_str = null;

	  // The loop does not stop at a match, so the last entry with the matching title wins.
	  foreach (System.Xml.XmlElement entry in entries) {
	    string title = entry["title"].InnerText;
	    if (title == targetName) {
	      System.Xml.XmlNodeList links = entry.GetElementsByTagName("link");
	      System.Xml.XmlElement link = links[3] as System.Xml.XmlElement;
	      csvUrl_str = link.GetAttribute("href");
	    }
	  }

	  // No matching sheet: the message stays on screen and the button comes back so the user can
	  // retry.
	  if (csvUrl_str == null) {
	    retryCount_txt.text = targetName + " のシートが見つかりません";
	    reloadStageData_btn.gameObject.SetActive(true);
	    yield break;
	  }

	  retryCount_txt.text = "ステージデータの読み込みを開始します...";

	  www = new WWW(csvUrl_str);
	  yield return www;
	  Debug.Log("WWWTest response: " + www.text);
	  stageDataForDev_str = www.text;

	  SceneManager.LoadScene("game");
	}

	/// <summary>
	/// Recomputes the friends ahead from the same stored position, then redraws the balloons.
	/// </summary>
	void onLoadFacebookFriendsScoresComplete() {
		strongerFriendUsers = FacebookUtils.getStrongerFriends(stageId, stageModel.progressBrickPosition);
		stage.updateAllFriendBalloons();
	}

	/// <summary>
	/// The first tap starts the game. During a perfect challenge every tap must land within 0.15 of
	/// a beat by checkIfNearBeat; the first one that doesn't ends the challenge, and the event
	/// fires only once because the flag is cleared.
	/// </summary>
	public void onScreenTap(){
		Crashlytics.Log("GameController.onScreenTap");
		startGameIfNeeded();

		if(inPerfectChallenge && !musicController.checkIfNearBeat(0.15f)){
			inPerfectChallenge = false;
			onPerfectChallengeFailed.Invoke();
		}
	}


  	void onStageClear(){
		Crashlytics.Log("GameController.onStageClear");
		onGameFinished();
		// Set after onGameFinished and before achieveNewMedal and showMedalDialogIfNeeded, which
		// both measure the time from this value.
		_gameClearedAt = System.DateTime.Now;
		stage.lightUpBricks(player.getProgress());

		mainCamera.transform.DOLocalRotate(new Vector3(-20, 0),1).SetEase(Ease.OutSine);


		// Setting clearedFirstTimeInThisGame here makes achieveNewMedal return NONE, so a first
		// clear never awards a medal.
		if(!stageModel.isCleared) {
			print("初クリア!");
			clearedFirstTimeInThisGame = true;
			stageModel.isCleared = true;
			sendProgressToParse(stageId, 100);
			sendClearLogToParse(stageModel);
		}

		// Read before achieveNewMedal, which overwrites stageModel.achievedMedal when a better
		// medal is earned.
		var oldMedal = stageModel.achievedMedal;
		newAchievedMedal = achieveNewMedal();
		var receiveCoinAmount = calcMedalCoinAmount(oldMedal, newAchievedMedal);

		// Creates an opened record for the next stage only if none exists; the "bestStage" user
		// property is set only in that case.
		var nextStageModel = Main.db.findStageById(stageId+1);
		if (nextStageModel == null) {
			print("Stage#"+(stageId+1)+"のモデルを作成します");
			nextStageModel = new StageModel();
			nextStageModel.stageId = stageId+1;
			nextStageModel.isOpened = true;
			Main.db.addStage(nextStageModel);

			var amplitude = Amplitude.Instance;
			var properties = new Dictionary<string, object>(); 
			properties.Add("bestStage", stageId);
			amplitude.setUserProperties(properties);
		}


		Main.lastSelectedStageId += 1;
		Main.db.save();

		StageClearSceneController.show(this);
		// Leaderboard value is the cleared stage id.
		Social.ReportScore(stageId, "jp.zalnerio.steps.bestStageId", (bool result) => {
			Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
		});

		sendNotificationToPassedUsers();
		saveReachedDataToParseIfNeeded();

		var eventName_str = "stage clear";
		var dict = new Dictionary<string, object>();
		dict.Add("stageId", stageModel.stageId);
		dict.Add("retryCount", stageModel.retryCount);
		Tracker.track(eventName_str, dict);

		UserDefaults.incrementStageClearCount();

		Everyplay.SetMetadata("stage", stageId);
		Everyplay.SetMetadata("progress", 100);
		waitAndStopRecording();

		incrementTotalRetryCountAndReport();
    		incrementTotalJumpCountAndReport(player.totalJumpCount);

		// The medal dialog comes before the rate prompt; the rate prompt is tried only if no medal
		// dialog is shown.
		bool showingMedalDialog = showMedalDialogIfNeeded(newAchievedMedal, receiveCoinAmount);
		if(!showingMedalDialog){
			waitAndShowRateAppCanvasIfNeededOnClear();
		}

		onStageClear_evt.Invoke();
	}

	void onMissedGame(){
		Crashlytics.Log("GameController.onMissedGame");
		onGameFinished();

		// A life is used on every miss unless eternal life is active.
		if (!appDelegate.hasEternalLife()) {
			// ライフを消費する
			coinCanvas.fadeIn();
			coinCanvas.toWhite();
			LifeModel.decrement();
		}

		// Retries are counted only until the stage has been cleared.
		if(!stageModel.isCleared){
			// リトライ回数をインクリメント
			stageModel.retryCount++;
		}
		if(player.getProgressRatio() > stageModel.progress){
			// ベストスコアを更新
			bestScoreUpdated = true;
			stageModel.progress = player.getProgressRatio();
			// Stored as one less than player.getProgress(), e.g. 12 is saved as 11;
			// getPassedFriendUsers compares friends against the live getProgress().
			stageModel.progressBrickPosition = player.getProgress() - 1;
			stageModel.progressBrickLine = player.currentLineNumber;
			sendProgressToParse(stageId, player.getProgressRatioInInt());
		}

		Main.db.save();
		int progress = player.getProgress();

		GameMissSceneController.show(this);
		stage.fadeOutBricks(player.currentLineNumber, progress);
		sendNotificationToPassedUsers();
		saveReachedDataToParseIfNeeded();

		onMiss.Invoke();

		var eventName_str = "miss";
		var dict = new Dictionary<string, object>();
		dict.Add("progress", player.getProgressRatioInInt());
		dict.Add("alreadyCleared", stageModel.isCleared);
		dict.Add("position", stageModel.progressBrickPosition);
		dict.Add("line", stageModel.progressBrickLine);
		dict.Add("retryCount", stageModel.retryCount);
		dict.Add("stageId", stageId);
		Tracker.track(eventName_str, dict);

		Everyplay.SetMetadata("stage", stageId);
		Everyplay.SetMetadata("progress", player.getProgressRatioInInt());
		waitAndStopRecording();

		incrementTotalRetryCountAndReport();
    		incrementTotalJumpCountAndReport(player.totalJumpCount);

		// The share dialog has priority; the rate prompt is tried only when the share dialog was
		// not shown.
		var showingShareRetryDialog = showShareRetryCountDialogIfNeeded();
		if(!showingShareRetryDialog){
			showingShareRetryDialog = showRateAppDialogIfNeededOnMiss();
		}

	}

	void onGameFinished () {
		// gameFinished makes onPause return early from here on.
		gameFinished =  true;
		jump_btn.SetActive(false);
		Everyplay.TakeThumbnail();
		musicController.stop();

		coinCanvas.canOpenStore = true;
		Tracker.logReceiveCoin(pickedCoinCount, "ゲーム中に拾った");
	}

	/// <summary>
	/// Coins for a medal upgrade: BRONZE 5 and PLATINA 30 whatever came before; SILVER 15 from
	/// NONE, 10 from BRONZE; GOLD 30 from NONE, 25 from BRONZE, 15 from SILVER. Every other pair
	/// gives 0, e.g. SILVER over SILVER.
	/// </summary>
	int calcMedalCoinAmount(Medal oldMedal, Medal newMedal) {
		if (newMedal == Medal.NONE) {
			return 0;
		}
		if (newMedal == Medal.BRONZE) {
			return 5;
		}
		if (newMedal == Medal.PLATINA) {
			return 30;
		}
		if (newMedal == Medal.SILVER) {
			if (oldMedal == Medal.NONE) return 15;
			if (oldMedal == Medal.BRONZE) return 10;
		}
		if (newMedal == Medal.GOLD) {
			if (oldMedal == Medal.NONE) return 30;
			if (oldMedal == Medal.BRONZE) return 25;
			if (oldMedal == Medal.SILVER) return 15;
		}

		return 0;
	}

	void togglePause(){
		// A time scale near zero means paused; resuming goes through the pause scene, if one
		// exists.
		if(Time.timeScale <= 0.01){
			GamePauseSceneController scene = GamePauseSceneController.Instance;
			if(scene != null){
				scene.resume();
			}
		}else{
			onPause();
		}
	}

	void backToTitle(){
		TitleController.shouldShowTransitionOnStart = true;
		// Clearing the downloaded data makes the next game load use its normal stage data.
		stageDataForDev_str = null;
		TransitionSceneController.loadAndClose(delegate {
			SceneManager.LoadScene("title");
		});
	}

	void onPause(){
		// Paused means a time scale near zero.
		if(Time.timeScale <= 0.01){
			print("すでにポーズ中です");
			return; // すでにポーズ中
		}

		if (!gameStarted) return;
		if (gameFinished) return;

		Time.timeScale = 0;
		musicController.pause();
		var pausedAt = System.DateTime.Now;

		// The resume callback adds the paused time to the start time. For example, a start at t
		// and a 30 s pause move the start to t+30 s, so the measured clear time drops by 30 s.
		GamePauseSceneController.show(delegate {
			var pausedTime = System.DateTime.Now - pausedAt;
			_gameStartedAt += pausedTime;
			Time.timeScale = 1;
			musicController.resume();

		});
	}

	void applyColorScheme () {
		// Stages come in bands: up to 9, 10–18, 19–27, then everything above. Brick colours are
		// static and shared by all bricks, and Start calls this before stage.initialize.
		if (stageId <= 9) {
			mainCamera.setBackgroundColor(Utils.createColorFromHex("#F0EAC1"));
			Brick.defaultColor = Utils.createColorFromHSB(202, 100, 98);
			Brick.steppedColor = AppColors.pink2;
		} else if (stageId <= 18) {
			mainCamera.setBackgroundColor(Utils.createColorFromHex("#e6e4d5"));
			Brick.defaultColor = Utils.createColorFromHex("#66cccc");
			Brick.steppedColor = Utils.createColorFromHex("#ff8b4d");
		} else if (stageId <= 27) {
			mainCamera.setBackgroundColor(Utils.createColorFromHex("#f2eac2"));
			Brick.defaultColor = Utils.createColorFromHex("#468966");
			Brick.steppedColor = Utils.createColorFromHex("#b64926");
		} else {
			mainCamera.setBackgroundColor(Utils.createColorFromHex("#e9ebd5"));
			Brick.defaultColor = Utils.createColorFromHex("#0097db");
			Brick.steppedColor = Utils.createColorFromHex("#9ed2f0");
		}
		// Fog takes the background colour.
		RenderSettings.fogColor = mainCamera.getBackgroundColor();
	}

	RemoteUser[] getPassedFriendUsers() {
		if (strongerFriendUsers == null) return null;
		var progress = player.getProgress();
		// A friend counts as passed when their reachedPosition is below the current progress; at
		// progress 20 a friend at 15 is passed and one at 25 is not.
		return strongerFriendUsers.Where(user => user.reachedPosition < progress).ToArray();
	}

	void sendNotificationToPassedUsers() {
		var passedUsers = getPassedFriendUsers();
		if (passedUsers == null || passedUsers.Length == 0) {
			print("追い抜いた友達はいません");
			return;
		}

		print("追い抜いたユーザーが" + passedUsers.Length + "人いました");

		// Builds one Push object per passed friend, with the sender's name as argument and the
		// friend's locale; nothing is sent when the name is missing.
		FacebookUtils.getMyName(delegate (string myName) {
			if (myName == null) {
				Debug.LogWarning("myNameがありません");
				return;
			}

			var pushObjList = passedUsers.ToList()
				.Select(user => {
					var pushObj = new ParseObject("Push");
					pushObj["targetUser"] = user;
					pushObj["message"] = "PASSED"; // 宛先のロケールに合わせてメッセージを作成する際参照．
					pushObj["args"] = new List<string>{ myName }; // 可変パラメータ
					pushObj["locale"] = user.locale;
					return pushObj;
				})
				.ToArray();
			// All pushes are saved in one call; the task's exception is printed, and it is null
			// when the save succeeded.
			ParseObject.SaveAllAsync(pushObjList).ContinueWith(delegate (System.Threading.Tasks.Task t) {
				print (t.Exception);
			});
		});
	}

	void startGameIfNeeded(){
		// Only the first call does anything; later taps return here.
		if (gameStarted) return;
		_gameStartedAt = System.DateTime.Now;
		reloadStageData_btn.gameObject.SetActive(false);
		_gameStarted = true;
		musicController.playAfter1BeatByLatency();
		onGameStarted.Invoke();
		if (shouldRecordWithEveryplay()) {
			Everyplay.TakeThumbnail();
		}
		playCountOnThisSession++;

		// answers.comの計測開始
		var levelName = "" + stageModel.stageId;
		Answers.LogLevelStart(levelName);
	}

	// この関数がアラートを表示させる場合はtrueを返す
	bool showShareRetryCountDialogIfNeeded(){
		if(stageModel.isCleared){
			// クリアできてたら何もしない
			return false;
		}
		// Fires on every 50th retry, e.g. 50 or 100, and never at 0.
		if (stageModel.retryCount > 0 && stageModel.retryCount % 50 == 0) {
			ShareRetryCountController.stageId = stageId;
			ShareRetryCountController.retryCount = stageModel.retryCount;
			SceneManager.LoadScene("shareRetryCount", LoadSceneMode.Additive);
			return true;
		}
		return false;
	}

	void saveReachedDataToParseIfNeeded () {
		var user = ParseUser.CurrentUser as RemoteUser;
		if (user == null) return;
		// Writes only when progress is not behind the stored record. With reachedStage 4 and
		// position 30: stage 4 at position 25 is skipped, stage 4 at 30 is saved, stage 5 is
		// always saved.
		if (stageId < user.reachedStage) {
			print("スコアが更新されなかったのでParseにデータは送信しません");
			return;
		}
		if (stageId == user.reachedStage && player.getProgress() < user.reachedPosition) {
			print(string.Format("スコアが更新されなかったのでParseにデータは送信しません。{0}=>{1}", user.reachedPosition, player.getProgress()));
			return;
		}

		print("スコアが更新されたのでParseにデータを保存します");

		var progress = player.getProgressRatio();
		user.reachedStage = stageId;
		user.reachedProgress = progress;
		user.reachedPosition = player.getProgress();
		user.reachedLine = player.currentLineNumber;

		user.SaveAsync().ContinueWith (t => {
			if (t.IsFaulted) {
				Debug.LogError("Parseへの進捗データの保存に失敗しました");
				return;
			}
			print("Parseに進捗データを保存しました");
		});
	}

    void incrementTotalRetryCountAndReport(){
		// Adds to the local total every time; the leaderboard report is skipped in the editor.
		UserDefaults.incrementTotalRetryCount();
		if (!Application.isEditor) {
			Social.ReportScore(UserDefaults.getTotalRetryCount(), "jp.zalnerio.steps.totalRetryCount", (bool result) => {
				Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
			});
		}
    }

    void incrementTotalJumpCountAndReport (int amount) {
      // Adds this game's jump count to the local total; the leaderboard report is skipped in the
      // editor.
      UserDefaults.incrementTotalJumpCount(amount);
			if (!Application.isEditor) {
				Social.ReportScore(UserDefaults.getTotalJumpCount(), "jp.zalnerio.steps.totalJumpCount", (bool result) => {
					Debug.Log(result ? "Reported achievement" : "Failed to report achievement");
				});
			}
    }

	/// <summary>
	/// Called only on a first clear, and records how many retries it took.
	/// </summary>
	void sendClearLogToParse(StageModel stageModel) {
		var user = ParseUser.CurrentUser;
		if(user == null) {
			print("currentUserが無いのでクリアログを保存しません。");
			return;
		}
		var clearLogObj = ParseObject.Create("ClearLog");
		clearLogObj["user"] = user;
		clearLogObj["stageId"] = stageModel.stageId;
		clearLogObj["retryCount"] = stageModel.retryCount;
		clearLogObj.SaveAsync();
	}

	void sendProgressToParse(int stageId, int progress){
		// The Amplitude property is set even without a user; the Parse field is named per stage,
		// e.g. "stage7", and receives 100 on a clear.
		var instance = Amplitude.Instance;
		var property_name_str = "stage" + stageId + "Progress";
		instance.setUserProperty(property_name_str, progress);

		var user = ParseUser.CurrentUser;
		if(user == null) {
			print("currentUserが無いので進捗を保存しません。");
			return;
		}
		user["stage"+stageId] = progress;
		user.SaveAsync();
	}

	// 今回の挑戦で達成した新規のメダルを計算する(実際のメダルの達成は再計算する)
	Medal achieveNewMedal()
	{
		// A first clear gives no medal. A perfect challenge gives PLATINA. Otherwise the clear
		// time picks a medal through TimeAttackIndex, and it is saved only if it ranks above the
		// stored one by enum order.
		if (clearedFirstTimeInThisGame) {
			return Medal.NONE;
		}
		if(inPerfectChallenge){
			stageModel.achievedMedal = Medal.PLATINA;
			Main.db.save();
			return stageModel.achievedMedal;
		}
		System.TimeSpan timespan = gameClearedAt - gameStartedAt;
		Medal achievedMedal = TimeAttackIndex.checkMedal(stageId, timespan);
		if(achievedMedal == Medal.NONE){
			return Medal.NONE;
		}
		if(achievedMedal <= stageModel.achievedMedal){
			return Medal.NONE; // 既存の記録より弱いので新規メダルは無い
		}
		stageModel.achievedMedal = achievedMedal;
		Main.db.save();
		return stageModel.achievedMedal;
	}

	// @return ダイアログを表示させたか?
	bool showMedalDialogIfNeeded (Medal medal, int receiveCoinAmount = 0) {
		// NONE shows nothing. Otherwise the medal scene opens after 0.5 s with the pause-free
		// clear time, and the coin dialog follows when it closes.
		if(medal == Medal.NONE){
			return false;
		}

		System.TimeSpan time = gameClearedAt - gameStartedAt;
		Utils.Instance.setTimeout(delegate {
			MedalAchievedSceneController.show(stageId, medal, time, delegate {
				CoinIncreaseSceneController.show(receiveCoinAmount, "メダル", null);
			});
		}, 0.5f);
		return true;
	}

	bool waitAndShowRateAppCanvasIfNeededOnClear () {
		print("******" + UserDefaults.lastRateVersion + " / " + Utils.getAppVersion());
		// At most one rate prompt per app version; stages below 3 never prompt.
		if (UserDefaults.lastRateVersion == Utils.getAppVersion()) {
			print("このバージョンではアプリ評価アラート表示済みです");
			return false;
		}
		if (stageId < 3) {
			return false;
		}

		// Shown after a one-second delay; true is returned at once.
		Utils.Instance.setTimeout(delegate {
			print("評価お願いアラートを表示します。");
			RateAppSceneController.show();
		}, 1);
		return true;
	}

	bool showRateAppDialogIfNeededOnMiss(){
		// On a miss the prompt needs a stage above 2 and a retry count that is a positive multiple
		// of 40, e.g. 40 or 80.
		if (UserDefaults.lastRateVersion == Utils.getAppVersion()) {
			print("このバージョンではアプリ評価アラート表示済みです");
			return false;
		}

		if (stageId <= 2) {
			return false;
		}

		if (stageModel.retryCount == 0) {
			return false;
		}
		if (stageModel.retryCount % 40 != 0) {
			return false;
		}

		Utils.Instance.setTimeout(delegate {
			RateAppSceneController.show();
		}, 1);
		return true;
	}

	void waitAndStopRecording () {
		if (!shouldRecordWithEveryplay()) {
			return;
		}
		// Stopping one second after the game ends keeps that last second in the recording.
		Utils.Instance.setTimeout(delegate {
			Everyplay.StopRecording();
			print("録画を停止しました");
		}, 1f);
	}
}
