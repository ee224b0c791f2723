using UnityEngine;
using DG.Tweening;

public class CoinModel : MonoBehaviour {

    static Tween useTween;

	public static void save () {
		PlayerPrefs.Save ();
	}

    /// <summary>
    /// Returns false with no change if value exceeds the balance. Otherwise it returns at once
    /// while the stored count runs down over 0.5 s. Rounding up keeps every stored step at or above
    /// the target, e.g. 500 to 400 stores 450 at the midpoint. It is saved to disk only when the
    /// tween completes. A running tween is completed first, so that a change made meanwhile is not
    /// overwritten by it.
    /// </summary>
    public static bool use(int value)
    {
        if (useTween != null) useTween.Complete();
        var current = getCurrentValue();
        if (current < value) {
            return false;
        }

        var next = current - value;
        useTween = DOTween.To(x => {
            PlayerPrefs.SetInt("coin", Mathf.CeilToInt(x));
        }, current, next, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
            PlayerPrefs.Save();
        });
        return true;
    }

    /// <summary>
    /// Pass save as false to batch several changes, then call save once.
    /// </summary>
    public static void increment(int value = 1, bool save = true)
    {
        if (useTween != null) useTween.Complete();
        var val = getCurrentValue();
        PlayerPrefs.SetInt("coin", val + value);
        if (save) {
            PlayerPrefs.Save();
        }
    }

    public static int getCurrentValue()
    {
        // 500 is the starting balance when no coin key exists; a negative stored value reads as 0.
        var val = PlayerPrefs.GetInt("coin", 500);
        if (val < 0) {
            return 0;
        }
        return val;
    }
}
