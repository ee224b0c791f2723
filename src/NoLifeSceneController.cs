/*
 * Shows the additive "no life" scene, where the player can restore ten lives for 100 coins, buy
 * coins or eternal life in the store, collect a timed gift coin, or watch a rewarded ad. The
 * static show method stores the header title and loads the scene. Start then wires the buttons and
 * the AppDelegate purchase events and fades in the main window. showWindow and hideWindow return
 * their fade tweens, so callers chain them in DOTween sequences: the main window hides, a life
 * indicator counts up, and close unloads the scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalnerio;
using DG.Tweening;
using Fabric.Answers;
using UnityEngine.Events;
using System;

/// <summary>
/// no lifeシーンのコントローラです。
/// </summary>
public class NoLifeSceneController : MonoBehaviour {
    public Button useCoin_btn;
    public Button buyCoin_btn;
    public Button buyEternalLife_btn;
    public Button howToGetCoin_btn; // コイン入手方法出る
    public Button close_btn;
    public Button closeHowToGetCoinWindow_btn;
    public GameObject noLife_window;
    public GameObject lifeIndicator_window;
    public GameObject howToGetCoin_window;
    public Text life_txt;
    public CanvasGroup canvasGroup;
    public AudioSource po_sound;
    public AudioSource medal_sound;
    public Image eternal_icon;
    public Text coin500Price_txt;// コインの価格テキスト
    public Text eternalLifePrice_txt;// コインの価格テキスト
    public Text header_txt;
    public Text nextGiftCoinAt_txt;
    public Button giftCoin_btn;
    public Button playAd_btn;
    AppDelegate appDelegate;
    /// <summary>
    /// Holds the title between the static show call and Start, because no scene instance exists yet
    /// when show runs.
    /// </summary>
    private static string _title;

    public static void show (string title = null) {
        // Returning early keeps a second copy of the scene from loading on top of the first.
        if (Utils.checkSceneLoadedAtStage ("noLife")) {
            print ("すでにnoLifeシーンはロードされています");
            return;
        }
        // A null or empty title falls back to the localized no-more-life text.
        if (string.IsNullOrEmpty (title)) title = LocalizedString.getString ("NO_MORE_LIFE");
        _title = title;
        SceneManager.LoadSceneAsync ("noLife", LoadSceneMode.Additive);
    }

    /**
	 * 初期化
	 */
    void Start () {
        appDelegate = AppDelegate.Instance;
        useCoin_btn.onClick.AddListener (useCoin);
        buyCoin_btn.onClick.AddListener (buyCoin);
        howToGetCoin_btn.onClick.AddListener (openHowToGetCoinWindow);
        closeHowToGetCoinWindow_btn.onClick.AddListener (closeHowToGetCoinWindow);
        giftCoin_btn.onClick.AddListener (receiveGiftCoin);
        close_btn.onClick.AddListener (close);
        playAd_btn.onClick.AddListener (playAd);
        buyEternalLife_btn.onClick.AddListener (buyEternalLife);

        // 課金イベント設定
        appDelegate.onPurchaseCompleteEvent.AddListener (onPurchaseComplete);
        appDelegate.onPurchaseFailedEvent.AddListener (onPurchaseFailed);

        header_txt.text = _title;
        // Combines the fixed amount with the store's localized price, e.g. "500 ($0.99)".
        coin500Price_txt.text = string.Format ("500 ({0})", appDelegate.coinProduct.metadata.localizedPriceString);
        eternalLifePrice_txt.text = appDelegate.eternalLifeProduct.metadata.localizedPriceString;
        lifeIndicator_window.SetActive (false);
        howToGetCoin_window.SetActive (false);
        showWindow (noLife_window);
    }
    void Update () {
        // Rebuilt every frame so the countdown to the next gift coin stays current.
        nextGiftCoinAt_txt.text = LocalizedString.getString ("NEXT_GIFT_COIN_AT") + GiftCoinTimer.Instance.getNextGiftAtString ();
        // Ad readiness is polled only on every 30th frame, and the button stays disabled while no
        // rewarded ad is ready.
        if (Time.frameCount % 30 == 0) playAd_btn.interactable = AppLovin.IsIncentInterstitialReady ();
    }

    /**
	 * 購入成功通知
	 */
    void onPurchaseComplete (string productId) {
        var sequence = DOTween.Sequence ().Append (hideWindow (noLife_window));
        // Any product id containing "coin" counts as the coin pack, and every other id counts as
        // eternal life. The coin case shows the +500 animation while the window hides. The eternal
        // case waits for the hide tween to finish.
        if (productId.Contains ("coin")) {
            CoinIncreaseSceneController.show (500, "購入");
        } else {
            sequence.AppendCallback (() => { showLifeIndicatorForEternal (); });
        }
    }

    void onPurchaseFailed () {
        DialogSceneController.showWithLocalize ("SPECIFIC_PURCHASE_ERROR_TITLE", "SPECIFIC_PURCHASE_ERROR_BODY", new DialogAction ("OK"));
    }
    void onCoinIncreaseAnimationComplete () {
        DialogSceneController.show ("コインを購入しました!", "続けて100コインで10ライフ回復します", new DialogAction ("OK", useCoin));
    }

    /**
	 * ライフ増加演出
	 */
    void showLifeIndicator () {
        life_txt.text = LifeModel.getCurrentValue ().ToString ();
        // The indicator fades in for 0.25 s and pauses 0.2 s. The count-up coroutine then runs
        // during a 1 s interval, after which the indicator fades out and the scene closes.
        DOTween.Sequence ()
            .Append (showWindow (lifeIndicator_window))
            .AppendInterval (0.2f)
            .AppendCallback (() => { StartCoroutine (increaseLifeAnimationLoop ()); })
            .AppendInterval (1f)
            .Append (hideWindow (lifeIndicator_window))
            .AppendCallback (close);
    }

    IEnumerator increaseLifeAnimationLoop () {
        // Counts from one above the current value for ten steps. With 3 lives the label shows 4
        // through 13, and the pitch rises 0.2 per step.
        int startValue = LifeModel.getCurrentValue () + 1;
        int targetValue = startValue + 10;
        for (int i = startValue; i < targetValue; i++) {
            life_txt.text = i.ToString ();
            po_sound.Play ();
            po_sound.pitch += 0.2f;
            // Each increment passes false, and a single LifeModel.save follows the loop.
            LifeModel.increment (1, false);
            yield return new WaitForSeconds (0.03f);
        }
        LifeModel.save ();
        print ("ライフを保存しました!");
    }

    void showLifeIndicatorForEternal () {
        life_txt.text = LifeModel.getCurrentValue ().ToString ();
        Sequence sequence = DOTween.Sequence ()
            .Append (showWindow (lifeIndicator_window));
        int lastVal = 0;
        float lastPlayTime = Time.time;// 音が再生された時間
        // Tweens from the current count to 999 over 3 s with InQuart, so the count starts slowly
        // and then races. Each value is rounded up, the sound plays at most once per 0.03 s, and
        // the pitch still rises 0.03 for each new number.
        sequence.Append (DOTween.To (f => {
            int a = Mathf.CeilToInt (f);
            life_txt.text = a.ToString ();
            if (a != lastVal) {
                if (Time.time - lastPlayTime > 0.03f) {
                    po_sound.Play ();
                    lastPlayTime = Time.time;
                }
                po_sound.pitch += 0.03f;
            }
            lastVal = a;
        }, LifeModel.getCurrentValue (), 999, 3f).SetEase (Ease.InQuart))
            .AppendCallback (() => {
                // At 999 the number is swapped for the eternal icon, which then gets a short
                // punch.
                life_txt.gameObject.SetActive (false);
                medal_sound.Play ();
                eternal_icon.gameObject.SetActive (true);
            })
            .Append (eternal_icon.rectTransform.DOPunchAnchorPos (new Vector2 (0, 10), 0.25f, 100, 1f, false))
            .AppendInterval (1f)
            .Append (hideWindow (lifeIndicator_window))
            .AppendCallback (close);
    }

    /**
	 * ライフ増加ボタンタッチイベント
	 */
    void playAd () {
        // Disabled at once so repeated taps don't open several ad scenes; Update re-enables it
        // when an ad is ready.
        playAd_btn.interactable = false;
        PlayAdSceneController.show();
    }

    void receiveGiftCoin () {
        // Swaps the gift button back to the countdown, grants 30 coins and restarts the gift
        // timer.
        giftCoin_btn.gameObject.SetActive (false);
        nextGiftCoinAt_txt.gameObject.SetActive (true);
        CoinIncreaseSceneController.show (30, "ギフトコイン");
        GiftCoinTimer.Instance.resetNextGiftAt ();
    }

    /**
	 * コイン一覧ボタンタッチイベント
	 */
    void openHowToGetCoinWindow () {
        if (GiftCoinTimer.Instance.canGetGiftCoin ()) {
            giftCoin_btn.gameObject.SetActive (true);
            nextGiftCoinAt_txt.gameObject.SetActive (false);
        } else {
            giftCoin_btn.gameObject.SetActive (false);
            nextGiftCoinAt_txt.gameObject.SetActive (true);
        }

        // These two tweens run at the same time, not one after the other.
        hideWindow (noLife_window);
        showWindow (howToGetCoin_window);
    }
    void closeHowToGetCoinWindow () {
        hideWindow (howToGetCoin_window);
        showWindow (noLife_window);
    }

    /**
	 * ウインドウを閉じるボタンイベント
	 */
    void close () {
        noLife_window.transform.DOScale (new Vector3 (0.8f, 0.8f), 0.25f);
        // The scene unloads only after the 0.25 s fade ends.
        canvasGroup.DOFade (0f, 0.25f).OnComplete (() => { SceneManager.UnloadScene ("noLife"); });
    }

    void useCoin () {
        // If the spend fails, a dialog offers the how-to-get-coin window. If it succeeds, the main
        // window hides and the ten-life count-up plays.
        var result = CoinModel.use (100);
        if (!result) {
            DialogSceneController.showWithLocalize (null, "NO_MORE_COIN", new DialogAction ("OK", openHowToGetCoinWindow));
        } else {
            DOTween.Sequence ().Append (hideWindow (noLife_window))
                .AppendCallback (() => {
                    showLifeIndicator ();
                });
        }
    }
    void buyCoin () {
        // The result arrives later through onPurchaseComplete or onPurchaseFailed.
        appDelegate.storeController.InitiatePurchase (appDelegate.coinProduct);
    }
    void buyEternalLife () {
        appDelegate.storeController.InitiatePurchase (appDelegate.eternalLifeProduct);
    }

    private Tween showWindow (GameObject obj) {
        // Resets alpha to 0 and scale to 0.8, then animates both back to full over 0.25 s. Only
        // the fade tween is returned for sequencing.
        obj.SetActive (true);
        obj.getCanvasGroup ().alpha = 0;
        obj.transform.localScale = new Vector3 (0.8f, 0.8f);
        obj.transform.DOScale (new Vector3 (1f, 1f), 0.25f);
        return obj.getCanvasGroup ().DOFade (1f, 0.25f);
    }
    private Tween hideWindow (GameObject obj) {
        obj.transform.DOScale (new Vector3 (0.8f, 0.8f), 0.25f);
        // The object is deactivated only when the fade finishes, so it stays visible while fading
        // out.
        return obj.getCanvasGroup ().DOFade (0f, 0.25f).OnComplete (() => {
            obj.SetActive (false);
        });
    }
}
