/*
 * Shows a medal popup, loaded additively. show stores the stage, medal, time and close callback
 * statically. Start fills in the texts, fades and scales the window in, and runs the medal flash.
 * Closing by button or Escape runs the callback first, then animates out and unloads the scene.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using Fabric.Answers;
using System.Reflection;
using Fabric.Crashlytics;

public class MedalAchievedSceneController : MonoBehaviour {

	static int _stageId = 1;
	/// <summary>
	/// These defaults apply only if the scene loads without show. show always overwrites the time,
	/// with zero when the argument is omitted.
	/// </summary>
	static TimeSpan _time = new TimeSpan(0,0,0,10,0);
	static Medal _medal;
	static Action _onCloseAction;

	public GameObject window;
	public CanvasGroup canvasGroup;
	public Text stageId_txt;
	public Text time_txt;

	public Image medal_iv;
	public SpriteHolder sprites;

	public AudioSource audioSource;
	public Button share_btn;
	public Button close_btn;

	public static void show(int stageId,Medal medal, TimeSpan time = default(TimeSpan), Action onCloseAction = null){
		_stageId = stageId;
		_time = time;
		_medal = medal;
		_onCloseAction = onCloseAction;
		SceneManager.LoadSceneAsync ("medalAchieved",LoadSceneMode.Additive);
	}

	// Use this for initialization
	void Start () {

		Crashlytics.Log(GetType().FullName + "." + MethodBase.GetCurrentMethod().Name);

		share_btn.onClick.AddListener(onShareButtonTap);
		close_btn.onClick.AddListener(onCloseButtonTap);

		stageId_txt.text = string.Format ("Stage {0}", _stageId);

		// The platinum medal shows a localized label in place of the time.
		if (_medal == Medal.PLATINA) {
			time_txt.text = LocalizedString.getString ("ALL_PERFECT");

		} else {
			time_txt.text = Zalnerio.Utils.createTimeString (_time, Zalnerio.Utils.Format.GAME);
		}
		medal_iv.sprite = sprites.getSpriteForMedal (_medal);

		//アニメーション関連
		canvasGroup.alpha = 0;
		canvasGroup.DOFade (1.0f, 0.25f);

		window.transform.localScale = new Vector3 (0.8f, 0.8f, 0.8f);
		window.transform.DOScale (new Vector3 (1f, 1f, 1f), 0.25f);

		medalAnimation ();

	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetKeyUp (KeyCode.Escape)) {
			close ();
		}
	}

	void medalAnimation(){
	
		// The medal starts fully transparent at 3x scale. It shrinks to 1x while fading in, then
		// the sound plays and _SelfIllum jumps to 2 and eases back to 1 over 0.33 s.
		medal_iv.material.SetFloat ("_SelfIllum", 1);
		medal_iv.setAlpha (0);
		medal_iv.transform.localScale = new Vector3 (3f, 3f);

		var s = DOTween.Sequence ();
		s.Join (medal_iv.transform.DOScale (new Vector3 (1f, 1f), 0.25f));
		s.Join (medal_iv.DOFade (1.0f, 0.25f));
		s.AppendCallback (() => {
			audioSource.Play ();
			medal_iv.material.SetFloat ("_SelfIllum", 2);
			medal_iv.material.DOFloat (1, "_SelfIllum", 0.33f).SetEase(Ease.InSine);
		});
		// The whole medal sequence waits one second, so it plays after the window's 0.25 s
		// entrance.
		s.SetDelay(1f);
		s.SetEase(Ease.InQuad);
		s.Play ();
	
	}

	void onShareButtonTap(){
		
		// The localized format receives the stage id and the medal's display name, and the
		// download text is appended before the screenshot is shared.
		var text = string.Format (LocalizedString.getString ("MEDAL_ACHIEVED"),  _stageId, _medal.displayName ());
		text += "\n\nDOWNLOAD HERE!\nhttps://app-download.example/get";
		Zalnerio.Utils.shareScreenShot (text, null);
	}

	void onCloseButtonTap(){

		close ();

	}

	void close(){

		// The callback runs immediately, before the 0.25 s fade-out; the scene unloads only when
		// the fade completes.
		if (_onCloseAction != null) {
			_onCloseAction ();
		}

		window.transform.DOScale (new Vector3 (0.8f, 0.8f, 0.8f), 0.25f);
		canvasGroup.DOFade (0.0f, 0.25f).OnComplete (()=>{
			SceneManager.UnloadScene ("medalAchieved");
		});

	}

}
