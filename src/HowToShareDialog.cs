/*
 * Shows a dialog through the shared GameDialogCanvas; tapping OK fades it out, then opens
 * Everyplay's sharing modal.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HowToShareDialog : MonoBehaviour {
	public Button ok_btn;
	public GameDialogCanvas canvas;

	#region IBView
	void Start() {
		ok_btn.onClick.AddListener (onOKButtonTap);
	}
	#endregion

	#region Public
	public void show() {
		gameObject.SetActive (true);
		canvas.show ();
	}
	#endregion

	#region IBAction
	void onOKButtonTap() {
		// The modal opens only after the fade-out completes and this object is deactivated.
		canvas.hide (() => {
			gameObject.SetActive (false);
			print("Everyplayのモーダルを開きます");
			Everyplay.ShowSharingModal ();
		});
	}
	#endregion
}
