// Stand-in for the Google Play licence check plugin: the licence server stand-in always refuses.
using System;
using UnityEngine;
using UnityEngine.Events;

public class GooglePlayLicenseValidator : MonoBehaviour {
	[Serializable]
	public class CompleteEvent : UnityEvent<bool> {}

	public CompleteEvent onComplete = new CompleteEvent();

	// There is no key and no server that could grant a licence: the answer is always false.
	public void startProcess() {
		Debug.Log("GooglePlayLicenseValidator: the licence is refused");
		onComplete.Invoke(false);
	}
}
