/*
 * Keeps the next time a gift coin can be collected in PlayerPrefs, stored as a string of
 * DateTime.ToBinary. Countdowns are worked out against DateTime.Now. When nothing is stored yet,
 * Awake sets the next time to now plus the cycle, and resetNextGiftAt does the same after a
 * collection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ギフトコインの次回受け取り可能時刻を管理するコンポーネント
/// </summary>
public class GiftCoinTimer : MonoBehaviour {

    const string PREFS_KEY = "giftCoin_nextGiftAt";
    private static GiftCoinTimer mInstance;

    private GiftCoinTimer() {}

    /// <summary>
    /// Cycle length in minutes, so each reset puts the next gift 60 minutes ahead.
    /// </summary>
    static readonly int recoverCycle = 60;

    public static GiftCoinTimer Instance {
        get {
            if (mInstance == null) {
                GameObject singleton = new GameObject("GiftCoinTimer");
                mInstance = singleton.AddComponent<GiftCoinTimer>();
            }
            return mInstance;
        }
    } 

    void Awake() {
        if (this.getNextGiftAt() == DateTime.MaxValue) {
            print("ギフトコインを一度も取得したことが無いので初期化します");
            this.resetNextGiftAt();
        }
    }

	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// ギフトコインの取得可能時間が近いことを教えてくれるテキストをつくる 
    /// </summary>
    public string getNextGiftAtString() {
        TimeSpan timespan = this.getTimeSpanToNextGift();
        if (timespan == TimeSpan.MaxValue) {
            return null;
        }
        // Shows only the minute and second parts, for example a 12 min 5 s span gives 12:05.
        return string.Format("{0}:{1:D2}", timespan.Minutes, timespan.Seconds);
    }

    /// <summary>
    /// ギフトコインの取得可能時間をリセットする 
    /// </summary>
    public void resetNextGiftAt() {
        TimeSpan timespan = TimeSpan.FromMinutes(recoverCycle);
        this.setNextGiftAt(DateTime.Now + timespan);
    }

    public bool canGetGiftCoin() {
        // True once the stored moment is now or already past, so the span is zero or negative.
        if (this.getTimeSpanToNextGift().TotalSeconds <= 0) {
            return true;
        } else {
            return false;
        }
    }

    public TimeSpan getTimeSpanToNextGift() {
        return this.getNextGiftAt() - DateTime.Now;
    }

    /// <summary>
    /// 次回のギフトコイン受け取り可能時刻を返す。
    /// </summary>
    DateTime getNextGiftAt() {
        // A missing or empty key maps to DateTime.MaxValue, which Awake reads as never collected.
        string str = PlayerPrefs.GetString(PREFS_KEY, null);
        if (string.IsNullOrEmpty(str)) {
            return DateTime.MaxValue;
        }
        long bin = Convert.ToInt64(str);
        return DateTime.FromBinary(bin);
    }

    void setNextGiftAt(DateTime dateTime) {
        if (dateTime == DateTime.MaxValue) {
            // Refusing MaxValue keeps the never-collected marker from being stored as a real time.
            throw new Exception("dateTime は MaxValue より小さい値を指定してください");
        }
        PlayerPrefs.SetString(PREFS_KEY, dateTime.ToBinary().ToString());
        PlayerPrefs.Save();
    }
}
