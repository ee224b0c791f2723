/*
 * Utils is a MonoBehaviour that mostly serves as a bag of static helpers. Its lazily created
 * singleton GameObject exists to run coroutines for delayed actions and screenshot capture. The
 * screenshot path works like this: shareScreenShot calls takeScreenShot, which deletes the old
 * file, requests a capture and polls until the file both exists and decodes to a usable texture;
 * its callback then builds an Android send intent pointing at that same file. App name, identifier
 * and version are read from the Parse installation and cached in static fields once non-empty.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;
using System.IO;
using Parse;

namespace Zalnerio {
	public class Utils : MonoBehaviour {
		/// <summary>
		/// Created on first access of Instance. Unity's overloaded null check also makes a
		/// destroyed instance read as null, so a new "Utils" object is then built.
		/// </summary>
		static Utils mInstance = null;
		/// <summary>
		/// Null or empty means not yet known, so the getter reads the Parse installation again on
		/// the next call.
		/// </summary>
		static string _appName = null;
		static string _appIdentifier = null;
		static string _appVersion = null;

		Utils() {}

		public static Utils Instance {
			get {
				if(mInstance == null) {
					GameObject go = new GameObject ("Utils");
					mInstance = go.AddComponent<Utils> ();
				}
				return mInstance;
			}
		}

		/// <summary>
		/// Runs the action once after the delay in seconds, on this object's coroutine.
		/// </summary>
		public void setTimeout(Action action, float delay) {
			StartCoroutine(setTimeoutLoop (action, delay));
		}

		IEnumerator setTimeoutLoop(Action action, float delay) {
			yield return new WaitForSeconds (delay);
			action ();
		}

		public static void quitApplication() {
			print("アプリを終了します");
			// Android only: the activity is sent to the background with moveTaskToBack, not
			// terminated.
			AndroidJavaClass clsUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject objActivity = clsUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			objActivity.Call<bool> ("moveTaskToBack", true);
		}

		/// <summary>
		/// Compares names across every currently loaded scene, including additively loaded ones.
		/// </summary>
		public static bool checkSceneLoadedAtStage(string name) {
			for (int i = 0; i < SceneManager.sceneCount; i++) {
				if (SceneManager.GetSceneAt (i).name == name) {
					return true;
				}
			}

			return false;
		}

		[DllImport("__Internal")]
		private static extern
		 void shareImage(string text, byte[] imageBytes, int imageLength);


		/// <summary>
		/// The callback runs right after the chooser is started, not when the user finishes
		/// sharing.
		/// </summary>
		public static void shareScreenShot(string body, Action callback = null) {
			// スクショを撮影
			Instance.takeScreenShot ((tex, bytes) => {
				AndroidJavaClass unityPlayerClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
				AndroidJavaObject currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject> ("currentActivity");
				
				AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
				intentObject.Call<AndroidJavaObject> ("setType", "image/png");

				intentObject.Call<AndroidJavaObject> ("setAction", "android.intent.action.SEND");
				
				intentObject.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.TEXT", body);

				AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");

				AndroidJavaObject fileObject = new AndroidJavaObject ("java.io.File", Application.persistentDataPath + "/screenshot.png");

				// The attached stream is the file takeScreenShotLoop waited for, so the texture
				// itself is not used here.
				intentObject.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.STREAM", uriClass.CallStatic<AndroidJavaObject> ("fromFile", fileObject));

				AndroidJavaObject chooser = intentObject.CallStatic<AndroidJavaObject> ("createChooser", intentObject, "");
				chooser.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.EXTRA_INITIAL_INTENTS", intentObject);
				currentActivity.Call ("startActivity", chooser);

				intentObject.Dispose();
				currentActivity.Dispose();
				// The share reads the file, so the texture is not needed.
				Destroy (tex);

				if (callback != null)
					callback ();
			});
		}

		// createTimeString に渡すフォントサイズ
		public static class Format {
			public const int GAME = 64;
		}

		public static string createTimeString(TimeSpan ts, int baseFontSize=44){
			// TimeSpan.Minutes is the 0–59 component, so whole hours are dropped; 1h02m03s shows
			// as 02:03.
			return createTimeString (ts.Minutes, ts.Seconds, ts.Milliseconds, baseFontSize);
		}

		public static string createTimeString(int m, int s, int ms, int baseFontSize=44){
			// With baseFontSize 44, smallFontSize is ceil(35.2) = 36. For m=1, s=5, ms=7, "007" is
			// cut to "00", giving <size=44>01:05.</size><size=36>00</size>, i.e. hundredths
			// truncated.
			int smallFontSize = Mathf.CeilToInt (baseFontSize * 0.8f);
			return string.Format ("<size={3}>{0}:{1}.</size><size={4}>{2}</size>", m.ToString ("D2"), s.ToString ("D2"), ms.ToString("D3").Substring(0, 2), baseFontSize, smallFontSize);
		}

		/// <summary>
		/// Returns false and shows an OK-only localized alert when the device reports no network.
		/// </summary>
		public static bool checkInternetReachableAndShowDialog() {
			// 通信ができなかったらアラート表示
			if (checkInternetReachable () == false) {
				string message = string.Empty;
				if (checkLanguageIsJapanese ()) {
					message = "通信に失敗しました。電波の良い場所でもう一度お試しください。";
				} else {
					message = "Could not connect to server. Please try again later in a location with better connectivity.";
				}

				DialogSceneController.show(null, message, new DialogAction("OK", null), null);
				return false;
			}

			return true;
		}

		public static bool checkInternetReachable() {
			// Only the device's network state is checked; the server may still be unreachable.
			return Application.internetReachability != NetworkReachability.NotReachable;
		}

		public static bool checkDevelopBuild() {
			string appName = getAppName ();
			// A null name, as before Parse is set up, counts as not a develop build.
			if (string.IsNullOrEmpty (appName) == false && appName.Contains ("[DEV]")) {
				return true;
			}

			return false;
		}

		public static string getAppName() {
			if (string.IsNullOrEmpty (_appName) == false) {
				return _appName;
			}

			// Before Parse has an application id, null is returned and nothing is cached, so later
			// calls retry.
			if (string.IsNullOrEmpty (ParseClient.CurrentConfiguration.ApplicationId)) {
				Debug.LogWarning ("まだParseが初期化されていません");
				return null;
			}
			
			var installation = ParseInstallation.CurrentInstallation;
			if (string.IsNullOrEmpty (installation.AppName)) {
				// SaveAsync is not awaited and the property is read at once, so it may still be
				// empty; the empty value is cached, and the next call retries.
				installation.SaveAsync();
			}
			
			_appName = installation.AppName;
			return _appName;
		}

		public static string getAppIdentifier() {
			if (string.IsNullOrEmpty (_appIdentifier) == false) {
				return _appIdentifier;
			}

			if (string.IsNullOrEmpty (ParseClient.CurrentConfiguration.ApplicationId)) {
				Debug.LogWarning ("まだParseが初期化されていません");
				return null;
			}
			
			var installation = ParseInstallation.CurrentInstallation;
			if (string.IsNullOrEmpty (installation.AppIdentifier)) {
				Debug.Log ("ParseInstallation から AppIdentifier を取得します。");
				installation.SaveAsync();
			}

			_appIdentifier = installation.AppIdentifier;
			return _appIdentifier;
		}

		public static string getAppVersion() {
			if (string.IsNullOrEmpty (_appVersion) == false) {
				return _appVersion;
			}

			if (string.IsNullOrEmpty (ParseClient.CurrentConfiguration.ApplicationId)) {
				Debug.LogWarning ("まだParseが初期化されていません");
				return null;
			}
			
			var installation = ParseInstallation.CurrentInstallation;
			if (string.IsNullOrEmpty (installation.AppVersion)) {
				Debug.Log ("ParseInstallation から AppVersion を取得します。");
				installation.SaveAsync();
			}

			_appVersion = installation.AppVersion;
			return _appVersion;
		}

		public void takeScreenShot(Action<Texture2D, byte[]> callback) {
			StartCoroutine (takeScreenShotLoop (callback));
		}

		IEnumerator takeScreenShotLoop(Action<Texture2D, byte[]> callback) {
			// The polled path must match where CaptureScreenshot writes a relative name:
			// persistentDataPath on device, the working directory in the editor.
			string imagePath = Application.persistentDataPath + "/screenshot.png";
			if (Application.isEditor) {
				imagePath = "screenshot.png";
			}
			// The earlier capture is removed first, or the wait below would pass on it at once.
			File.Delete(imagePath);
			Application.CaptureScreenshot("screenshot.png");

			// ファイルが保存されるまで待つ
			while (File.Exists(imagePath) == false) {
				yield return null;
			}

			bool writeComplete = false;
			// Starts at 0×0; LoadImage resizes it to the decoded image.
			Texture2D tex = new Texture2D (0, 0);
			byte[] bytes = null;
			while (!writeComplete) {
				// ロードする
				bytes = File.ReadAllBytes(imagePath);

				// テキストに読み込む
				tex.LoadImage(bytes);
				// A file still being written may decode small or fail, so reading repeats each
				// frame until the width reaches 64. The caller receives ownership of tex and must
				// destroy it.
				if (tex.width < 64) {
					// 正方形前提なので、64ピクセル以下は読み込みが終わっていないと判断する
					yield return null;
					continue;
				}
				
				print("スクリーンショットの書き込みが完了しました");

				writeComplete = true;
			}

			callback (tex, bytes);
		}
		
		/// <summary>
		/// Zero-based: 0→"A", 25→"Z", 26 gives first=1 and second=0, so "AA"; 701 gives "ZZ". Only
		/// two letters are built.
		/// </summary>
		public static string getSpreadsheetColumnId(int val) {
			int j = 0;
			string[] alpha = new string[26];
			for (char i = 'A'; i <= 'Z' ; i++) {
				alpha [j] = i + string.Empty;
				j++;
			}
			
			int first = Mathf.FloorToInt(val / 26f);
			if (first == 0)
				return alpha [val];
			
			int second = val % 26;
			return alpha [first - 1] + alpha [second];
		}

		/// <summary>
		/// English 21 → "21st" and 11 → "11th", since only the listed days get st/nd/rd. French 1 →
		/// "1er", others → "ème". Other languages give the bare number.
		/// </summary>
		public static string addCounterSuffixIfNeeded(int count){
			string suffix = getDaySuffix(count);
			return string.Format("{0}{1}", count, suffix);
		}

		/// <summary>
		/// 英語圏でのdayの後ろにつけるAB表現に変換する
		/// </summary>
		static string getDaySuffix(int day) {
			if (Application.systemLanguage == SystemLanguage.English) {
				switch(day) {
				case 1:
				case 21:
				case 31:
					return "st";
				case 2:
				case 22:
					return "nd";
				case 3:
				case 23:
					return "rd";
				default :
					return "th";
				}
			} else if (Application.systemLanguage == SystemLanguage.French) {
				// 一日のみ特別処理 (フランス語)
				switch(day) {
				case 1:
					return "er";
				default:
					return "ème";
				}
			}

			return string.Empty;
		}

		public static bool checkLanguageIsJapanese() {
			return Application.systemLanguage == SystemLanguage.Japanese;
		}

		public static Color createColorFromHex(string hex) {
			Color color = new Color ();
			// A string ColorUtility cannot parse yields red.
			if (ColorUtility.TryParseHtmlString (hex, out color)) {
				return color;
			}

			return Color.red;
		}

		/// <summary>
		/// h is in degrees (0–360), s and b in percent; (120, 100, 100) gives pure green.
		/// </summary>
		public static Color createColorFromHSB(int h, int s, int b) {
			return Color.HSVToRGB (h / 360f, s / 100f, b / 100f);
		}

		public static string percentString(float pct) {
			// Rounds up: 0.123 → 12.3 → "13%".
			return Mathf.CeilToInt (pct * 100) + "%";
		}
	}
}
