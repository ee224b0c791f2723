/*
 * Darkens the background on a miss by showing the dark image and fading it from transparent to
 * opaque over half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BackgroundCanvas : MonoBehaviour {

	public GameController gameController;

	public RawImage dark_image;

	void Start () {
		this.gameController.onMiss.AddListener (onMiss);
	}

	void onMiss() {
		dark_image.gameObject.SetActive (true);
		dark_image.setAlpha (0);

		dark_image.DOFade(1, 0.5f);
	}

}
