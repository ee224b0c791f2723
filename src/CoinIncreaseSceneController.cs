/*
 * Plays a coin-reward animation in an additively loaded scene and credits the coins as they land.
 * show stores the amount and a callback in statics that Start reads after the scene loads. Each
 * spawned coin flies to a random spot, then into a fixed target, and adds coinMultiplier coins on
 * arrival. The last arrival adds the remainder, saves, unloads the scene and runs the callback.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System;

public class CoinIncreaseSceneController : MonoBehaviour
{
    static int _increaseCoinValue = 30;
    static Action _onCompleteAction;

    public Text coin_txt;
    public Image coin_img;
    public Canvas canvas;
    public AudioSource coin_sound;

    int completeCount;
    int coinMultiplier = 1;


    /// <summary>
    /// Both skip paths still run the callback at once, so callers get completion whether or not the
    /// animation plays.
    /// </summary>
    public static void show(int increaseCoinValue, string note, Action onCompleteAction = null)
    {
        // 永久ライフを持っていたら表示しない
        if (AppDelegate.Instance.hasEternalLife())
        {
            print("永久ライフを持っているので CoinIncreaseScene は表示しません");

            if (onCompleteAction != null) onCompleteAction();

            return;
        }

        if (increaseCoinValue == 0)
        {
            Debug.LogWarning("increaseCoinValue が0なので、CoinIncreaseScene は表示しません");

            if (onCompleteAction != null) onCompleteAction();

            return;
        }

        _increaseCoinValue = increaseCoinValue;
        _onCompleteAction = onCompleteAction;
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("coinIncrease", UnityEngine.SceneManagement.LoadSceneMode.Additive);

        Tracker.logReceiveCoin(increaseCoinValue, note);
    }


    void Start()
    {
        // For example, 150 gives multiplier 2, so 75 coins each add 2; 99 keeps 1 and spawns 99
        // coins.
        if (_increaseCoinValue >= 100)
        {
            coinMultiplier = 2;
        }

        StartCoroutine(spawnLoop());
    }

    IEnumerator spawnLoop()
    {
        int len = _increaseCoinValue / coinMultiplier;

        for (int i = 0; i < len; i++)
        {
            spawnCoin();

            coin_sound.Play();

            // Yielding null spawns one coin per frame instead of all at once.
            yield return null;
        }
    }

    void spawnCoin()
    {
        var coin = Instantiate(coin_img);
        coin.transform.SetParent(canvas.transform);

        coin.rectTransform.anchoredPosition = new Vector2(-568.0f, -320.0f);
        coin.rectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.Range(-30, 30));


        var sequence = DOTween.Sequence();

        sequence
            .Append(coin.rectTransform.DOAnchorPos(new Vector2(UnityEngine.Random.Range(-1136, 0), UnityEngine.Random.Range(-640, 0)), 1.0f).SetEase(Ease.OutExpo))
            .AppendInterval(0.2f);

        var duration = 0.66f;
        sequence
            .Append(coin.rectTransform.DOAnchorPos(new Vector2(-45, -90), duration).SetEase(Ease.InQuart))
            .Join(coin.rectTransform.DOScale(new Vector3(0.2f, 0.2f), duration).SetEase(Ease.InQuart));

        sequence.OnComplete(() =>
        {
            CoinModel.increment(coinMultiplier, false);
            Destroy(coin.gameObject);

            completeCount++;

            // This uses the same quotient as spawnLoop, so only the last arrival finishes; 101
            // gives 50 coins adding 100, plus 1 below.
            if (completeCount == _increaseCoinValue / coinMultiplier)
            {
                // An odd amount of 100 or more leaves one coin that no flying coin carries.
                CoinModel.increment(_increaseCoinValue % coinMultiplier, false);
                // The total is saved once at the end rather than per coin.
                CoinModel.save();
                close();
            }
        });
    }


    void close()
    {
        UnityEngine.SceneManagement.SceneManager.UnloadScene("coinIncrease");

        if (_onCompleteAction != null) _onCompleteAction();
    }

}
