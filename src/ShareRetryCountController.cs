/*
 * Shows a dialog reporting how many retries a stage took, and lets the player share a screenshot
 * with that text or close it. Start reads the static stageId and retryCount, so both must be set
 * before the scene loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Zalnerio;

public class ShareRetryCountController : MonoBehaviour {

    public static int stageId = 0;
    public static int retryCount;
    public CanvasGroup canvasGroup;
    public GameObject window;
    public Text stage_txt;
    public Text retryCount_txt;
    public Button share_btn;
    public Button cancel_btn;

    void Start () {
        share_btn.onClick.AddListener(share);
        cancel_btn.onClick.AddListener(close);
        
        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, 0.25f).SetDelay(0.5f);
        window.minimize ();
        window.popIn (0.25f, Ease.OutBack).SetDelay (1);

        stage_txt.text = string.Format(LocalizedString.getString("RETRY_COUNT_HEADER"), stageId);
        // The count is wrapped in a size-50 rich-text tag before it goes into the localized
        // sentence.
        var retryCountString = string.Format("<size=50>" +  LocalizedString.getString("COUNT_WITH_UNIT") + "</size>", retryCount);
        retryCount_txt.text = string.Format(LocalizedString.getString("RETRY_COUNT_EXCEEDED"), retryCountString);
    }
    void Update () {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            close();
        }
    }
    
    void share () {
        string tweetContent = string.Format(LocalizedString.getString("RETRY_COUNT_EXCEEDED_TWEET"), stageId, retryCount);
        // The share text is the localized message plus a fixed download line, and the dialog
        // closes in the share callback.
        tweetContent += "\n\nDOWNLOAD HERE!\nhttps://download.example/steps";
        Utils.shareScreenShot(tweetContent, () => { 
            close();
        });
    }
    
    void close () {
        SceneManager.UnloadScene ("shareRetryCount");
    }
}
