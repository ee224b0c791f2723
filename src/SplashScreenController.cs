/*
 * Holds the app on the splash screen until startup work is done. Start launches three independent
 * tasks: audio latency estimation, saving the locale to the Parse user, and an Android license
 * check. Update polls their flags every frame. Once latency is known, the license is valid and
 * Unity's splash has gone, it loads the intro or title scene once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Parse;
using Fabric.Answers;

public class SplashScreenController : MonoBehaviour {
    /// <summary>
    /// ブリック
    /// </summary>
    public Brick brickForPreload;

    public GooglePlayLicenseValidator licenseValidator;

    private bool splashScreenFinished;
    private bool checkEstimatedAudioLatencyFinished;
    private bool licenseCheckComplete;
    private bool licenseValid;

    // Use this for initialization
    void Start () {
        AppDelegate appDelegate = AppDelegate.Instance;
        Main.initialize ();
        startCheckEstimatedAudioLatency ();
        saveLocaleToParse ();
        licenseCheck ();
    }

    /**
    * 正規のアプリかどうか
    */
    void licenseCheck () {
        // Androidでなければスキップ
        if (Application.platform != RuntimePlatform.Android) {
            // Non-Android platforms, offline devices and development builds skip the check and
            // count as valid.
            licenseValid = true;
            return;
        }
        // ネット無ければスキップ
        if (!Zalnerio.Utils.checkInternetReachable()) {
            licenseValid = true;
            return;
        }

        // 開発ビルドの場合はスキップ
        if (Zalnerio.Utils.checkDevelopBuild()) {
            licenseValid = true;
            return;
        }

        licenseValidator.onComplete.AddListener ((bool success) => {
            print("*********** ライセンスチェックの結果が帰ってきました!" + success);
            // Unityのジェネインチェックに通らなければinvalid
            if(Application.genuineCheckAvailable && !Application.genuine){
                print("Unityのgenuineチェックに失敗しました。");
                success = false;
            }

            // Marking completion here keeps the 2 s timeout below from validating a failed check.
            // On failure licenseValid stays false, so Update never leaves the splash.
            licenseCheckComplete = true;
            if (success) {
                licenseValid = true;
            } else {
                DialogSceneController.show (null, "LICENSE CHECK FAILED", new DialogAction ("OK"));
            }
        });
        licenseValidator.startProcess ();

        // 2秒経過しても返事が来なければ無視
        Zalnerio.Utils.Instance.setTimeout(() => { 
            // If no answer arrives within 2 s, the license is treated as valid.
            if(!licenseCheckComplete){
                licenseValid = true;
            }
        }, 2f);
    }
    /**
     * Parseに自分のデータがあった場合は言語を更新
     */
    void saveLocaleToParse () {
        var currentUser = ParseUser.CurrentUser;
        // With no logged-in user nothing is saved; otherwise the system language name is written
        // asynchronously.
        if (currentUser == null) return;
        currentUser["locale"] = Application.systemLanguage.ToString();
        currentUser.SaveAsync ();
    }
    /**
     * 音の遅延時間を取得
     */
    void startCheckEstimatedAudioLatency () {
        // The editor and iPhone skip estimation. Elsewhere a saved positive latency is reused, and
        // only a missing or zero value starts the estimator.
        if (Application.isEditor || Application.platform == RuntimePlatform.IPhonePlayer) {
            checkEstimatedAudioLatencyFinished = true;
            return;
        }
        // 保存済みの値から
        var val = UserDefaults.getMusicLatency ();
        print ("savedLatency=" + val);
        if (val > 0) {
            print ("すでにオーディオ遅延は取得済みです。");
            MusicController.deviceLatency = (uint)val;
            checkEstimatedAudioLatencyFinished = true;
        } else {
            StartCoroutine (checkLatencyLoop ());
        }
    }
    IEnumerator checkLatencyLoop () {
        print("遅延の推定を開始します");
        CriAtomExLatencyEstimator.InitializeModule ();
        int counter = 0;
        uint latency = 0;
        while (true) {
            var info = CriAtomExLatencyEstimator.GetCurrentInfo ();
            if (info.status.Equals(CriAtomExLatencyEstimator.Status.Done)) {
                latency = info.estimated_latency;
                break;
            } else {
                counter++;
                // Polls once per frame. After 121 frames without a Done status it gives up, and
                // latency stays 0.
                if (counter > 120) {
                    print ("遅延推定タイムアウト!");
                    break;
                }
                yield return null;
            }
        }
        CriAtomExLatencyEstimator.FinalizeModule ();
        print ("遅延推定完了!" + latency);
        uint fixedLatency = latency;

        // Latencies of 127 or less become 0, except on models matching the name check, which keep
        // the measured value and lose the jump sound. Larger values are kept and also disable it.
        // For example, 90 on another device stores 0, while 200 stores 200. Because 0 is stored
        // too, the next launch estimates again.
        if (latency <= 127) {
            // KYOCERA端末かどうか
            if (SystemInfo.deviceModel.Contains ("KYOCERA")) {
                UserDefaults.setJumpSoundEnabled (false);
            } else {
                fixedLatency = 0;
            }
        } else {
            // 遅延が大きい端末ではジャンプ音を無効にする
            UserDefaults.setJumpSoundEnabled (false);
        }

        UserDefaults.setMusicLatency ((int)fixedLatency);
        MusicController.deviceLatency = fixedLatency;
        checkEstimatedAudioLatencyFinished = true;
    }

    /// <summary>
    /// スプラッシュが消え、初期化処理が完了したらシーン移動
    /// </summary>
    void Update () {
        // オーディオ遅延
        if (!checkEstimatedAudioLatencyFinished) return;
        // すでに処理済み
        if (splashScreenFinished) return;
        // スプラッシュスクリーン表示中
        if (Application.isShowingSplashScreen) return;
        // ライセンス認証中 もしくは未初期化
        if (!licenseValid) return;

        // ここに来る時は、スプラッシュ消えて、初期化完了し、かつライセンスチェックが完了した時
        onSplashScreenFinshed ();
        // Set after the scene load so the transition runs only once.
        splashScreenFinished = true;
    }

    /**
     * スプラッシュスクリーンが完全に消えきった時の挙動
     */
    private void onSplashScreenFinshed () {
        // コアが1つ以下の機種では録画不可に
        Everyplay.SetDisableSingleCoreDevices (true);

        // ログイン出来ていなければイントロへ、そうでなければそのままタイトルへ。
        if (ParseUser.CurrentUser == null || UserDefaults.shouldShowIntro) {

            // The flag is cleared before loading, so the intro appears again only if something
            // sets the flag again.
            UserDefaults.shouldShowIntro = false;

            SceneManager.LoadScene ("intro");
        } else {
            SceneManager.LoadScene ("title");
        }
    }
}
