/*
 * Runs the post-game share panel: sharing, LINE sharing, replaying the Everyplay recording, iOS
 * video download, and sliding the panel up. A share tap sets a pending flag. It then shares at
 * once if a screenshot exists or a video id is known; otherwise it opens Everyplay's sharing
 * modal. When Everyplay reports an upload start, the video id is stored and openShareActivityVC
 * consumes the pending flag. The share text combines stage, progress, optional hashtags and the
 * video link. It goes out through a native iOS routine or an Android send intent, with the
 * screenshot attached when one exists and storage writing is granted.
 */
using UnityEngine;
using Evr;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using Fabric.Crashlytics;
using System.Reflection;
using System.Runtime.InteropServices;

public class ReplayView : MonoBehaviour {

	public GameController gameController;
	/// <summary>
	/// -1 means no upload has started; the share text then leaves out the video link.
	/// </summary>
	public int lastVideoId = -1;
	public Button share_btn;
	public Button play_btn;
	public Button line_btn;
	public Button download_btn;
	public Button header_btn;
	public TextureCrossFader crossFaderView;
	public Text header_txt;

	/// <summary>
	/// Pending requests set by button taps and cleared by openShareActivityVC when the share opens.
	/// </summary>
	bool shouldShareOnUploadStartDelegate;
	bool shouldShareWithLineOnUploadStartDelegate;
	/// <summary>
	/// Once set, a share opens right away, and Android attaches the saved screenshot.
	/// </summary>
	private bool takeScreenShotCompleted;

	public RectTransform rectTransform {
		get {
			return transform as RectTransform;
		}
	}
	//iosネイティブのダウンロードメソッド
	[DllImport("__Internal")]
	private static extern void downloadVideo();

	[DllImport("__Internal")]
	private static extern void shareByInstagram();

	[DllImport("__Internal")]
	private static extern void hideEveryplay();

	[DllImport("__Internal")]
	private static extern void Myapp_Share(string text,string url);

	// Use this for initialization
	void Awake () {
		// UploadDidStart is a static event, so OnDestroy removes this handler to stop calls into a
		// destroyed view.
		Everyplay.UploadDidStart += UploadDidStartDelegate;
	}

	void Start () {
		download_btn.onClick.AddListener (onDownloadButtonTap);
		share_btn.onClick.AddListener (onShareButtonTap);
		play_btn.onClick.AddListener (onPlayButtonTap);
		line_btn.onClick.AddListener (onLineButtonTap);
		header_btn.onClick.AddListener ( onHeaderButtonTap );
		if ( gameController != null && gameController.thumbPool.availableThumbnailCount > 0 ) {
			// Only the first availableThumbnailCount textures are handed to the cross-fader.
			crossFaderView.textures = gameController.thumbPool.thumbnailTextures.Take ( gameController.thumbPool.availableThumbnailCount ).ToArray ();
		}
		// Everyplayが有効でないなら、Playボタンを非表示にし、headerのテキストを変更する。
		if ( ! GameController.shouldRecordWithEveryplay ()) {
			header_txt.text = "Share Score!";
			play_btn.gameObject.SetActive ( false );
		}
		
		// Outside iOS, the download button is hidden and share moves to (-110, 20).
		if ( Application.platform != RuntimePlatform.IPhonePlayer ) {
			download_btn.gameObject.SetActive ( false );
			var rt = share_btn.transform as RectTransform;
			rt.anchoredPosition = new Vector2 ( -110, 20 );
		}
	}

	void OnDestroy() {
		Everyplay.UploadDidStart -= UploadDidStartDelegate;
	}

	public void UploadDidStartDelegate ( int videoId ) {
		Debug.Log ( "(*************** UploadDidStartDelegate " + videoId);
		this.lastVideoId = videoId;
		this.openShareActivityVC();
	}

	void onHeaderButtonTap() {
		this.rectTransform.DOAnchorPosY ( 0f, 0.33f );
	}

	void onLineButtonTap() {        
		print ( this.createLineMessageBody() );
		this.shouldShareWithLineOnUploadStartDelegate = true;
		this.onShareButtonTapInternal ();
	}

	void onDownloadButtonTap(){
		// iOS制限を回避するEveryPlayのネイティブプラグイン
		downloadVideo ();
	}

	void onShareButtonTap() {
		// Records the class and method name in the Crashlytics log.
		Crashlytics.Log ( this.GetType().FullName + "." + MethodBase.GetCurrentMethod ().Name );
		print ( createTweetBody());
		this.shouldShareOnUploadStartDelegate = true;
		this.onShareButtonTapInternal ();
	}

	void onShareButtonTapInternal() {
		// A captured screenshot comes first; without one, a known video id shares directly, and
		// otherwise the Everyplay modal opens and the share waits for an upload.
		if ( this.takeScreenShotCompleted ) {
			this.openShareActivityVC ();
			return;
		}
		if ( this.lastVideoId == -1 ) {
			EveryplayShareGuideSceneController.show ();
			Everyplay.ShowSharingModal ();
		} else {
			openShareActivityVC ();
		}
	}

	void onEveryplayShareButtonTap() {
		Everyplay.ShowSharingModal ();
	}


	/// 動画をリプレイする
	void onPlayButtonTap() {
		Everyplay.PlayLastRecording ();
	}

	public void takeScreenShot () {
		// Everyplay's recording takes the place of a screenshot when it is used. Otherwise, both
		// cross-fader images show the capture and the texture list is cleared.
		if ( GameController.shouldRecordWithEveryplay () ) {
			Debug.LogWarning ( "Everyplayがサポートされているため、自前のスクリーンキャプチャは動作させません" );
			return;
		}
		Zalnerio.Utils.Instance.takeScreenShot ( (Texture2D tex, byte[] textureBytes ) => {
			crossFaderView.front_img.texture = tex;
			crossFaderView.back_img.texture = tex;
			crossFaderView.textures = null;
			this.takeScreenShotCompleted = true;
		});
	}

	void openShareActivityVC() {
		// LINE is checked first. Each flag is cleared before acting, so a repeated upload event
		// does not share twice.
		if ( this.shouldShareWithLineOnUploadStartDelegate ) {
			this.shouldShareWithLineOnUploadStartDelegate = false;
			this.openLine ();
			return;
		}
		if ( this.shouldShareOnUploadStartDelegate ) {
			this.shouldShareOnUploadStartDelegate = false;
			this.hideEveryplayUniversal ();
			this.share ();
		}
	}

	void openLine () {
		// Builds an Android send intent with the message text, targeted at LINE's package.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
		AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");  
		intentObject.Call<AndroidJavaObject>("setPackage", "jp.naver.line.android");
		intentObject.Call<AndroidJavaObject>("setType", "text/plain");
		intentObject.Call<AndroidJavaObject>("setAction", "android.intent.action.SEND");
		intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", createLineMessageBody());
		currentActivity.Call ("startActivity", intentObject);
		intentObject.Dispose ();
		currentActivity.Dispose ();
	}

	/// Stepsゲーム動画撮影のためのガイドシーンがいるかもしれないため、それを非表示にする。
	/// 動画については自前で撮るようになったため、現在は「動画」というよりは「ScreenShot」になっている。
	void hideEveryplayUniversal() {
		Everyplay.hide ();
		EveryplayShareGuideSceneController.dismiss ();
	}

	/// twitter投稿時のmessage bodyと、Line投稿時のmessage bodyで hash tag を除いてすべて同じ
	string createLineMessageBody() {
		return this.createShareBodyInternal ( false );
	}

	string createTweetBody() {
		return this.createShareBodyInternal ( true );
	}

	/** @param withHashTag : Trueの場合は、Steps、Stage番号のハッシュタグを含める。*/
	string createShareBodyInternal( bool withHashTag ) {
		// With hashtags on stage 3, the tag is "#Steps #StepsStage3". The suffix holds the video
		// URL (or nothing), the tag and the download line, and the localized format receives the
		// stage, the progress string and the suffix.
		var ratio = gameController.player.getProgressRatio ();
		var ratioInt = Mathf.CeilToInt ( ratio * 100 );

		string tag = string.Empty;
		if ( withHashTag ) {
			tag = "#Steps #StepsStage{0}";
			tag = string.Format ( tag, GameController.stageId );
		}
		string everyplayURL = string.Empty;
		if (lastVideoId != -1) {
			everyplayURL = string.Format ("http://everyplay.com/videos/{0}", this.lastVideoId);
		}
		string suffix = string.Format ( "\n{0}\n{1}\n\nDOWNLOAD NOW!\nhttps://download.example/app", everyplayURL, tag );

		// Uses the same rounding up as getProgressString, so a ratio of 0.992 already selects the
		// cleared message.
		if ( ratioInt == 100 ) {
			var format = LocalizedString.getString ( "SHARE_CLEARED" );
			return string.Format ( format, GameController.stageId, gameController.player.getProgressString(), suffix );
		} else {
			var format = LocalizedString.getString ( "SHARE_PROGRESS" );
			return string.Format ( format, GameController.stageId, gameController.player.getProgressString(), suffix );
		}
	}

	void share() {
		print ( createTweetBody());
		// The Java calls are Android's; iOS has its own share routine.
		if ( Application.platform == RuntimePlatform.IPhonePlayer ) {
			ShareForIOS ();
		} else {
			ShareForAndroid ();
		}
	}

	void ShareForIOS() {
		string text = createTweetBody();
		string url = "http://www.example.com/";
		Myapp_Share(text,url);
	}

	public int getAndroidAPIVersion() {
		// Reads Build.VERSION.SDK_INT from the Java side.
		AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION"); 
		return version.GetStatic<int>("SDK_INT");
	}

	bool checkWriteExternalStorageGranted() {
		// Runtime permissions start at API 23; below that the permission is granted at install.
		if ( getAndroidAPIVersion() < 23 ) {
			print ( "Android 6.0未満なので WRITE_EXTERNAL_STORAGE は許可されています。" );
			return true;
		} else {
			// 6.0以降なら、パーミッションは Manifest.permission.WRITE_EXTERNAL_STORAGE で確認
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			// checkSelfPermission returns 0 (PERMISSION_GRANTED) when allowed.
			return currentActivity.Call<int>("checkSelfPermission", "android.permission.WRITE_EXTERNAL_STORAGE") == 0;
		}
	}

	/// text + image の共有
	void ShareForAndroid() {
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
		AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");  
		intentObject.Call<AndroidJavaObject>("setType", "text/plain");
		intentObject.Call<AndroidJavaObject>("setAction", "android.intent.action.SEND");
		intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", createTweetBody());
		// The screenshot is attached only when it was captured and storage writing is granted;
		// otherwise only text is sent.
		if (  this.takeScreenShotCompleted && this.checkWriteExternalStorageGranted()  ) {
			print ( "スクリーンショットを添付します。" + Application.persistentDataPath + "/screenshot.png" );
			AndroidJavaClass uriClass = new AndroidJavaClass( "android.net.Uri" );
			AndroidJavaObject screenshotFile = new AndroidJavaObject( "java.io.File", Application.persistentDataPath + "/screenshot.png" );
			// With the image attached, the intent declares an image so that image apps take it.
			intentObject.Call<AndroidJavaObject>("setType", "image/png");
			intentObject.Call<AndroidJavaObject>("putExtra", "android.intent.extra.STREAM", uriClass.CallStatic<AndroidJavaObject>( "fromFile", screenshotFile ) );
		}
		// The chooser lets the user pick the receiving app with no title.
		AndroidJavaObject createdIntentObj = intentObject.CallStatic<AndroidJavaObject>("createChooser", intentObject, string.Empty);
		createdIntentObj.Call<AndroidJavaObject>("putExtra", "android.intent.extra.EXTRA_INITIAL_INTENTS", intentObject);
		currentActivity.Call ("startActivity", createdIntentObj);
		intentObject.Dispose ();
		currentActivity.Dispose ();
	}
}
