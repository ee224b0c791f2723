/*
 * Runs an additive "transition" scene whose images and container animate to cover or uncover the
 * screen. The static loaders record a start type and a callback, and the new instance's Start
 * reads them to pick open, close or nothing. load and loadAndOpen load the scene synchronously,
 * while loadAndClose loads it asynchronously.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class TransitionSceneController : MonoBehaviour {
	public Image[] images;
	public GameObject container;

	enum StartType {
		NONE,
		OPEN,
		CLOSE
	}

	/// <summary>
	/// Static fields carry the request across the scene load, so each loader sets both fields
	/// before loading.
	/// </summary>
	static TransitionSceneController.StartType startType = StartType.NONE;
	static System.Action _callback;

	public static void load() {
		startType = StartType.NONE;
		_callback = null;
		SceneManager.LoadScene ("transition", LoadSceneMode.Additive);
	}

	public static void loadAndOpen(System.Action callback = null) {
		startType = StartType.OPEN;
		_callback = callback;
		SceneManager.LoadScene ("transition", LoadSceneMode.Additive);
	}

	public static void loadAndClose(System.Action callback = null) {
		startType = StartType.CLOSE;
		_callback = callback;
		SceneManager.LoadSceneAsync ("transition", LoadSceneMode.Additive);
	}

	#region IBView
	/// <summary>
	/// Set in Awake so other code can reach the most recently loaded instance.
	/// </summary>
	public static TransitionSceneController current;
	void Awake() {
		current = this;
	}

	void Start() {
		switch (startType) {
		case StartType.OPEN:
			open (_callback);
			break;
		case StartType.CLOSE:
			close (_callback);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Animates from half-filled images and a 179° container to empty images at 0° over 0.5 s. It
	/// then unloads the transition scene and runs the callback.
	/// </summary>
	public void open(System.Action callback = null) {
		container.transform.localRotation = Quaternion.Euler (0, 0, 179f);
		foreach (var image in images) {
			image.fillAmount = 0.5f;
		}

		float time = 0.5f;
		Ease ease = Ease.OutQuad;
		var sequence = DOTween.Sequence ();
		foreach (var image in images) {
			sequence.Join (image.DOFillAmount (0, time).SetEase(ease));
		}
		sequence.Join (container.transform.DOLocalRotate (new Vector3(0f, 0f, 0f), time).SetEase(ease));
		sequence.AppendCallback (() => {
			SceneManager.UnloadScene("transition");
			if (callback != null) {
				callback();
			}
		});
	}

	/// <summary>
	/// Fills the images from 0 to 0.5 while the container turns to 180° over 0.5 s. It does not
	/// unload its scene, so the screen stays covered until the callback loads a single-mode scene,
	/// which replaces every loaded scene.
	/// </summary>
	public void close(System.Action callback = null) {
		foreach (var image in images) {
			image.fillAmount = 0f;
		}

		float time = 0.5f;
		Ease ease = Ease.OutQuad;
		var sequence = DOTween.Sequence ();
		foreach (var image in images) {
			sequence.Join (image.DOFillAmount (0.5f, time).SetEase(ease));
		}
		sequence.Join (container.transform.DOLocalRotate (new Vector3(0, 0, 180f), time).SetEase(ease));
		if (callback != null) {
			sequence.AppendCallback (() => {
				callback ();
			});
		}
	}
	#endregion
}
