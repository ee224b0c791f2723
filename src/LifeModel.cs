/*
 * Keeps a life count under the PlayerPrefs key life, defaulting to 10 and clamped at zero on read.
 * Decrement stops at zero and returns false, and increment can defer saving when save is false.
 */
using UnityEngine;
using UnityEngine.Events;

public class LifeModel : MonoBehaviour {
	public static void save() {
		PlayerPrefs.Save();
	}

	public static void increment(int amount, bool save = true) {
		int currentValue = LifeModel.getCurrentValue();
		
		PlayerPrefs.SetInt("life", currentValue + amount);
		if (save) {
			PlayerPrefs.Save();
		}
	}
	
	public static bool decrement() {
		int currentValue = LifeModel.getCurrentValue();
		if (currentValue == 0) {
			return false;
		}
		
		PlayerPrefs.SetInt("life", currentValue - 1);
		PlayerPrefs.Save();
		
		return true;
	}

	public static int getCurrentValue() {
		int value = PlayerPrefs.GetInt("life", 10);
		if (value < 0) {
			value = 0;
		}
		return value;
	}
}
