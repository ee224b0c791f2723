/*
 * Sets up the app's services once per process and holds shared static state: the locally loaded
 * database, the newest stage statistics record from Parse, and the stage id last selected.
 * initialize returns early with a message if it already ran. Otherwise it sets the frame rate,
 * configures the Parse client and registers the RemoteUser subclass, and starts Amplitude. It then
 * makes sure stage 1 exists, selects the furthest stage reached and records launch-time user
 * properties. Finally it starts the statistics fetch, Game Center sign-in, the Android resolution
 * change and the AppLovin rewarded ad load. The statistics arrive asynchronously, so stageStatics
 * can still be null after initialize returns.
 */
using UnityEngine;
using Parse;
using UnityEngine.SocialPlatforms;

public class Main : MonoBehaviour {

	static private bool isInitialized;

	/// <summary>
	/// Loaded by the static initializer, so the database exists before initialize runs; db only
	/// exposes this one instance.
	/// </summary>
	private static DataBase _db =  DataBase.load ();
	public static DataBase db {
		get {
			return _db;
		}
	}

	/// <summary>
	/// Null until the query in loadStageStaticsIfNeeded completes without fault; readers must allow
	/// for null.
	/// </summary>
	public static ParseObject stageStatics;

	/// <summary>
	/// Stays 1 when the database reports no furthest stage.
	/// </summary>
	public static int lastSelectedStageId = 1;

	public static void initialize() {
		if ( isInitialized ) {
			print ( "すでに初期化されています" );
			return;
		}
		Application.targetFrameRate = 60;
		var config = new ParseClient.Configuration {
			WindowsKey = "hoge",
			ApplicationId = "YOUR_PARSE_APPLICATION_ID",
			Server = "https://parse-server.example/parse/"
		};
		ParseClient.Initialize (config);
		// Registration lets Parse hand back objects of that class as RemoteUser instances.
		ParseObject.RegisterSubclass <RemoteUser>();
		Amplitude amplitude = Amplitude.Instance;
		amplitude.logging = true;
		amplitude.init("YOUR_AMPLITUDE_API_KEY");

		// On a first launch there is no stage 1 record, so it is opened here to give the player a
		// starting stage.
		var takeoffStage = db.findStageById ( 1 );
		if ( takeoffStage == null ) {
			print ("stage1がオープンされていないので作成します");
			StageModel.openStage ( 1 );
		}
		var forwardestStage = db.getForwardestStageModel ();
		if ( forwardestStage != null ) {
			lastSelectedStageId = forwardestStage.stageId;
		}
		// Whole seconds since the Unix epoch, truncated to int; a launch 1,500,000,000.7 seconds
		// after 1970 records 1500000000.
		System.DateTime unixEpoch = new System.DateTime( 1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc );
		int secondsSinceEpoch = (int)( System.DateTime.UtcNow - unixEpoch).TotalSeconds;

		Amplitude.Instance.setUserProperty("lastLaunchedTime", secondsSinceEpoch);
		Amplitude.Instance.setUserProperty("lastLaunchedAt", System.DateTime.UtcNow.ToString() );

		// These steps run before the flag is set, so if any of them throws, the flag stays false
		// and a later call runs the whole sequence again.
		loadStageStaticsIfNeeded ();
		initializeGameCenter ();
		changeResolution ();
		AppLovin.InitializeSdk ();
		AppLovin.LoadRewardedInterstitial ();

		isInitialized = true;
	}

	/// <summary>
	/// On Android, renders at half the native resolution but never below 480 pixels high. For
	/// example, 1920x1080 becomes 960x540, while 800x480 would halve to 240 high, so it is lifted
	/// to 480 high and 480*(800/480) = 800 wide.
	/// </summary>
	static void changeResolution() {
		if (Application.platform != RuntimePlatform.Android) {
			return;
		}
		int width = Screen.width / 2;
		int height = Screen.height / 2;
		if (height < 480) {
			float ratio = (float)Screen.width / (float)Screen.height;
			height = 480;
			width = (int)(480 * ratio);
		}
		Screen.SetResolution(width, height, true);
	}
	
	private static void initializeGameCenter() {
		// The result is only logged on failure; play continues either way.
		Social.localUser.Authenticate ( (bool success) => {
			if ( success ) {
			} else {
				Debug.Log ( "GameCeter Authentication failed" );
			}
		} );
	}

	private static void loadStageStaticsIfNeeded() {
		if ( stageStatics != null ) {
			return;
		}
		// Sorting by createdAt descending makes FirstAsync return the newest record.
		var query = ParseObject.GetQuery ( "StageStatics" );
		query = query.OrderByDescending ( "createdAt" );
		query.FirstAsync ().ContinueWith(t => {
			// Without a result the statistics stay null, and the opening shows no clear ratio.
			if ( t.IsFaulted ) {
				Debug.LogWarning ( "StageStatics の取得に失敗しました" );
				return;
			}
			stageStatics = t.Result;
		});
	}

	/// <summary>
	/// With no current user, signs up with a random 32-hex-digit GUID (format "N") as both name and
	/// password, and stores the system language as the locale.
	/// </summary>
	private static void loginIfNeeded() {
		if ( ParseUser.CurrentUser != null ) {
			print ( "すでにログイン済みです。" );
			return;
		}

		print ( "ログインします。" );
		ParseUser user = new ParseUser () {
			Username = System.Guid.NewGuid().ToString("N"),
			Password = System.Guid.NewGuid().ToString("N")
		};
		user ["locale"] = Application.systemLanguage.ToString ();
		user.SignUpAsync ().ContinueWith(t => {
			print ( "ログイン完了!" );
		});
	}


}
