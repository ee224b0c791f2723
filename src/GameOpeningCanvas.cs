/*
 * Shows the stage intro: the stage number, the try count while the stage is uncleared, a pulsing
 * tap-to-start label, and the stage's clear ratio when statistics are present. When the game
 * starts, it hides the prompt, fades the other parts out after a one-second delay, and then
 * deactivates its own object.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zalnerio;

public class GameOpeningCanvas : MonoBehaviour
{
    public GameController gameController;
    public Text stageId_txt;
    public Text retryCount_txt;

    public ClearRatioView clearRatioView;
    public Text tapToStart_txt;

    void Start()
    {
        gameController.onGameStarted.AddListener(onGameStarted);

        stageId_txt.text = "Stage " + gameController.stageModel.stageId;

        if (gameController.stageModel.isCleared)
        {
            retryCount_txt.gameObject.SetActive(false);
        }
        else
        {
            // retryCount counts earlier tries, so with 0 retries this shows try 1, passed through
            // addCounterSuffixIfNeeded into TRY_COUNT.
            var n = gameController.stageModel.retryCount + 1;
            var nStr = Utils.addCounterSuffixIfNeeded(n);
            var str = LocalizedString.getString("TRY_COUNT");
            retryCount_txt.text = string.Format(str, nStr);
        }

        tapToStart_txt.setAlpha(0.33f);
        // Yoyo loops swing the alpha between 0.33 and 1 every 0.33 s.
        tapToStart_txt.DOFade(1, 0.33f).SetLoops(1000, LoopType.Yoyo);

        showStatics();
    }

    void onGameStarted()
    {
        tapToStart_txt.gameObject.SetActive(false);

        var seq = DOTween.Sequence();
        seq.Join(stageId_txt.DOFade(0, 0.25f));
        seq.Join(retryCount_txt.DOFade(0, 0.25f));
        seq.Join(clearRatioView.canvasGroup.DOFade(0, 0.25f));

        // The delay holds the whole sequence for 1 s; the deactivating callback runs once the 0.25
        // s fades finish.
        seq.SetDelay(1);
        seq.AppendCallback(() => {
                gameObject.SetActive(false);
            }
        );
    }

    void showStatics()
    {
        if(Main.stageStatics == null)
        {
            clearRatioView.gameObject.SetActive (false);
            return;
        }
        
        // The key is built from the static GameController.stageId, e.g. stage 3 gives "stage3".
        string key = "stage" + GameController.stageId;
        if(Main.stageStatics.ContainsKey (key) == false)
        {
            clearRatioView.gameObject.SetActive (false);
            return;
        }

        var ratio = Main.stageStatics.Get<float>(key);

        // The stored value is scaled by 100, e.g. 0.42 becomes 42.
        clearRatioView.percent = ratio * 100;
        clearRatioView.gameObject.SetActive (true);
    }
}
