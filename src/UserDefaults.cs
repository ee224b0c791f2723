/*
 * Typed wrappers over PlayerPrefs for flags, counters and settings. Bools are stored as the ints 1
 * and 0 through setBool and getBool. Every setter and increment calls PlayerPrefs.Save right away,
 * so each change is written to disk at once. Getters return the stated default while a key is
 * absent.
 */
using UnityEngine;

public class UserDefaults : MonoBehaviour {

    public static bool hasReceivedFBLoginBonus
    {
        get { return getBool("hasReceivedFBLoginBonus", false); }
        set { setBool("hasReceivedFBLoginBonus", value); PlayerPrefs.Save(); }
    }

    public static bool hasReceivedFBInviteBonus {
        get { return getBool("hasReceivedFBInviteBonus", false); }
        set { setBool("hasReceivedFBInviteBonus", value); PlayerPrefs.Save(); }
    }


    public static bool neverShowRateAppDialog
    {
        get { return getBool("neverShowRateAppDialog", false); }
        set { setBool("neverShowRateAppDialog", value); PlayerPrefs.Save(); }
    }

    public static string lastRateVersion
    {
        // Returns null while the key was never set, unlike the int getters, which default to zero.
        get { return PlayerPrefs.GetString("lastRateVersion", null); }
        set { PlayerPrefs.SetString("lastRateVersion", value); PlayerPrefs.Save(); }
    }

    public static string appName
    {
        get { return PlayerPrefs.GetString("appName", null); }
        set { PlayerPrefs.SetString("appName", value); PlayerPrefs.Save(); }
    }

    public static bool shouldShowIntro
    {
        // Defaults to true, so the intro counts as due until something sets the flag false.
        get { return getBool("shouldShowIntro", true); }
        set { setBool("shouldShowIntro", value); PlayerPrefs.Save(); }
    }

    public static bool neverShowInviteFacebookFriendDialog {
        get { return getBool("neverShowInviteFacebookFriendDialog", false); }
        set { setBool("neverShowInviteFacebookFriendDialog", value); PlayerPrefs.Save(); }
    }
    /// <summary>
    /// Reads, adds and writes back with no bound. For example, a stored 40 plus the default amount
    /// of 1 gives 41. A negative amount lowers the total.
    /// </summary>
    public static void incrementTotalJumpCount(int amount = 1)
    {
        int current = getTotalJumpCount();
        PlayerPrefs.SetInt("totalJumpCount", current + amount);
        PlayerPrefs.Save();
    }
    public static int getTotalJumpCount()
    {
        return PlayerPrefs.GetInt("totalJumpCount", 0);
    }

    public static void incrementTotalRetryCount()
    {
        int current = getTotalRetryCount();
        PlayerPrefs.SetInt("totalRetryCount", current + 1);
        PlayerPrefs.Save();
    }
    public static int getTotalRetryCount()
    {
        return PlayerPrefs.GetInt("totalRetryCount", 0);
    }
    public static void setEveryplayRecordEnabled(bool val)
    {
        setBool("everyplayRecordEnabled", val);
        PlayerPrefs.Save();
    }
    public static bool getEveryplayRecordEnabled()
    {
        var defaultVal = true;

        // Recording defaults to on except on Android, where it defaults to off. A stored value
        // overrides either default.
        if (Application.platform == RuntimePlatform.Android) {
            defaultVal = false;
        }
        return getBool("everyplayRecordEnabled", defaultVal);
    }

    public static void setJumpSoundEnabled(bool val)
    {
        setBool("jumpSoundEnabled", val);
        PlayerPrefs.Save();
    }
    public static bool getJumpSoundEnabled()
    {
        return getBool("jumpSoundEnabled", true);
    }

    /// <summary>
    /// Stored as given, with no range check. getMusicLatency returns 0 until something is set.
    /// </summary>
    public static void setMusicLatency(int val) {
        PlayerPrefs.SetInt("musicLatency", val);
        PlayerPrefs.Save();
    }

    public static int getMusicLatency() {
        return PlayerPrefs.GetInt("musicLatency", 0);
    }

    public static void incrementStageClearCount()
    {
        int current = getStageClearCount();
        PlayerPrefs.SetInt("stageClearCount", current + 1);
        PlayerPrefs.Save();
    }
    public static int getStageClearCount()
    {
        return PlayerPrefs.GetInt("stageClearCount", 0);
    }

    static void setBool(string key, bool val)
    {
        // true is stored as 1 and false as 0.
        var intval = 0;
        if (val) {
            intval = 1;
        }
        PlayerPrefs.SetInt(key, intval);
    }
    static bool getBool(string key, bool defaultValue)
    {
        var defaultInt = 0;
        if (defaultValue) {
            defaultInt = 1;
        }
        // The default goes through the same 1 or 0 mapping, so an absent key returns defaultValue.
        // Any stored int other than 1, such as 2, reads as false.
        var val = PlayerPrefs.GetInt(key, defaultInt);
        return val == 1;
    }
}
