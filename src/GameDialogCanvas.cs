/*
 * Fades its CanvasGroup in or out over 0.33 s and returns the tween so callers can chain onto it.
 */
using UnityEngine;
using DG.Tweening;

public class GameDialogCanvas : MonoBehaviour {
	public CanvasGroup canvasGroup;

	#region Public
	public Tweener show() {
		gameObject.SetActive (true);
		canvasGroup.alpha = 0f;
		return canvasGroup.DOFade (1, 0.33f);
	}

	/// <summary>
	/// The callback is invoked without a null check, so callers must pass one.
	/// </summary>
	public Tweener hide(TweenCallback callback) {
		return canvasGroup.DOFade (0, 0.33f)
			.OnComplete (() => {
				gameObject.SetActive (false);
				callback ();
			});
	}
	#endregion
}
