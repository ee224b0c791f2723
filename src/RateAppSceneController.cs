/*
 * Shows the rate-this-app dialog as an additive scene. The canvas fades in after 0.5 s, the window
 * pops in after 1 s, and then the stars pop in one after another. OK opens the platform's store
 * page and, like Never, records the current app version and disables the dialog. Later and the
 * Escape key only close it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System.Linq;
using Zalnerio;

/// <summary>
/// アプリ評価シーンのコントローラです。
/// </summary>
public class RateAppSceneController : MonoBehaviour {
    public Text header_txt;
    public CanvasGroup canvasGroup;
    public GameObject window;
    public Button later_btn;
    public Button ok_btn;
    public Button never_btn;
    public Image[] stars;


    public static void show () {
        SceneManager.LoadSceneAsync ("rateApp", LoadSceneMode.Additive);
    }

    void Start () {
        ok_btn.onClick.AddListener (onOKButtonTap);
        never_btn.onClick.AddListener (onNeverButtonTap);
        later_btn.onClick.AddListener (onLaterButtonTap);

        header_txt.text = string.Format (LocalizedString.getString ("RATE_DIALOG_HEADER"), LocalizedString.getString ("STEPS"));

        // 全部見えない状態にしておく
        stars.ToList ().ForEach (star => {
            // Stars start at zero scale so popStarOnInit can grow them.
            star.transform.localScale = Vector3.zero;
        });
        
        canvasGroup.alpha = 0;
        canvasGroup.DOFade (1, 0.25f).SetDelay (0.5f);
        window.minimize ();
        window.popIn (0.25f, Ease.OutBack).SetDelay (1).OnComplete(popStarOnInit);
    }
    void Update () {
        if (Input.GetKeyUp (KeyCode.Escape)) {
            onLaterButtonTap ();
        }
    }

    void onOKButtonTap () {
        if (Application.platform == RuntimePlatform.Android) {
            Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.steps");
        } else {
            Application.OpenURL ("https://itunes.apple.com/app/id0000000000?mt=8");
        }
        // Rating also counts as never showing again, so the version is recorded before closing.
        onNeverButtonTap();
    }
    void onLaterButtonTap () {
        close ();
    }

    void onNeverButtonTap () {
        UserDefaults.neverShowRateAppDialog = true;
        UserDefaults.lastRateVersion = Utils.getAppVersion(); // 現バージョンを記録しておく
        print (UserDefaults.lastRateVersion);
        close ();
    }

    void close () {
        window.transform.DOScale (new Vector3 (0.8f, 0.8f, 0.8f), 0.25f);
        // Unloads only after the 0.25 s fade, so the close animation is seen.
        canvasGroup.DOFade (0, 0.25f).OnComplete (() => {
            SceneManager.UnloadScene ("rateApp");
        });
    }

    void popStarOnInit(){
        int counter = 0;
        stars.ToList().ForEach(star => {
            // The delay is index/20 seconds, so the first three stars start at 0, 0.05 and 0.1 s.
            star.transform.DOScale(new Vector3(1f, 1f), 0.25f).SetDelay(counter/20f).SetEase(Ease.OutBack);
            counter++;
        });
    }
}
