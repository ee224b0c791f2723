/*
 * Shows the player's coin and life counts by polling CoinModel and LifeModel every frame and
 * rewriting the text only when a value has changed. A rise in coins plays a short punch animation
 * on the coin text. Tapping the coin button opens the store unless canOpenStore is false. fadeIn
 * activates the canvas and fades it in.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


public class CoinCanvas : MonoBehaviour
{
    public Button coin_btn;
    public Text coin_txt;
    public Text life_txt;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// These hold the last shown values so Update can skip unchanged frames; Start seeds them
    /// before the first Update.
    /// </summary>
    private int lastCoinValue;
    private int lastLifeValue;

    private Tween coinPunchTween;
    private Tween lifePunchTween;

    [HideInInspector]
    public bool canOpenStore = true;


    private void Awake() {
        this.canvasGroup = this.GetComponent<CanvasGroup>();
    }

    private void Start() {
        this.coin_btn.onClick.AddListener(this.onCoinButtonTap);

        this.lastCoinValue = CoinModel.getCurrentValue();
        this.coin_txt.text = this.lastCoinValue.ToString();

        this.lastLifeValue = LifeModel.getCurrentValue();
        this.life_txt.text = this.lastLifeValue.ToString();
    }

    private void Update() {
        this.updateCoinValue();
        this.updateLifeValue();
    }

    private void updateLifeValue() {
        int lifeValue = LifeModel.getCurrentValue();

        if (lifeValue == this.lastLifeValue) {
            return;
        }

        this.life_txt.text = lifeValue.ToString();

        this.lastLifeValue = lifeValue;
    }

    private void updateCoinValue() {
        int coinValue = CoinModel.getCurrentValue();

        if (coinValue == this.lastCoinValue) {
            return;
        }

        this.coin_txt.text = coinValue.ToString();

        // Only increases punch. A running punch is killed with completion first, so the text snaps
        // back to its resting position before the new offset starts.
        if (coinValue > this.lastCoinValue) {
            if(this.coinPunchTween != null) {
                this.coinPunchTween.Kill(true);
            }

            this.coinPunchTween = this.coin_txt.rectTransform.DOPunchAnchorPos(new Vector2(0f, 10f), 0.25f, 100);
        }

        this.lastCoinValue = coinValue;
    }

    private void onCoinButtonTap() {
        if (!this.canOpenStore) {
            return;
        }

        NoLifeSceneController.show(LocalizedString.getString("STORE_HEADER"));
    }

    public Tween fadeIn() {
        // Returns null when the canvas is already active, so callers must null-check the result.
        if (this.gameObject.activeSelf == true) {
            print("すでに表示されています");
            return null;
        }

        this.gameObject.SetActive(true);

        // Alpha is reset to 0 so the fade always starts from transparent.
        this.canvasGroup.alpha = 0;
        return this.canvasGroup.DOFade(1f, 0.25f);
    }

    public void toWhite() {
        this.coin_txt.DOColor(Color.white, 0.25f);
        this.life_txt.DOColor(Color.white, 0.25f);
    }
}
