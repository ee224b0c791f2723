/*
 * Runs the pause overlay, which is loaded additively. show stores a resume callback statically,
 * and resume freezes Time.timeScale and runs a three-step countdown ring. When the countdown ends,
 * the overlay unloads itself and then calls the stored callback.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class GamePauseSceneController : MonoBehaviour {
	/// <summary>
	/// Set by Awake, so it points at the most recently loaded pause scene.
	/// </summary>
	static GamePauseSceneController _instance;
	public static Action _resumeAction;

	public Button resume_btn;
	public Image ring_iv;
	/// <summary>
	/// Never reset in this class. Each load of the scene creates a new instance that starts from 3.
	/// </summary>
	int count = 3;
	public Text number_txt;
	bool resuming;

	public static GamePauseSceneController Instance{
		get{
			return _instance;
		}
	}
	void Awake(){
		_instance = this;
	}

	public static void show(Action resumeAction = null){
		_resumeAction = resumeAction;
		SceneManager.LoadSceneAsync ("gamePause", LoadSceneMode.Additive);
	}

	// Use this for initialization
	void Start () {

		resume_btn.onClick.AddListener (onResumeButtonTap);

		resume_btn.gameObject.SetActive (true);
		number_txt.gameObject.SetActive (false);
		ring_iv.fillAmount = 0;
	}

	public void resume(){

		// Prevents a second countdown from starting while one is already running.
		if (resuming) {
			print ("resume中です");
			return;
		}

		resuming = true;

		Time.timeScale = 0f;

		resume_btn.gameObject.SetActive (false);
		number_txt.gameObject.SetActive (true);
		number_txt.text = count.ToString ();

		var s = DOTween.Sequence ();
		// Each step fills the ring from 0 to 1 over one second. onSec resets the fill and counts
		// down 3 → 2 → 1, and the third fill has no callback.
		s.Append (ring_iv.DOFillAmount (1f, 1f).OnComplete(onSec));
		s.Append (ring_iv.DOFillAmount (1f, 1f).OnComplete(onSec));
		s.Append (ring_iv.DOFillAmount (1f, 1f));
		// Uses unscaled time so the countdown still advances with timeScale at 0.
		s.SetUpdate (true);
		// The flag is cleared and the scene is unloaded before the resume callback runs.
		s.OnComplete (() => {
			resuming = false;
			SceneManager.UnloadScene("gamePause");
			if (_resumeAction != null) {
				_resumeAction ();
			}
		});
	}

	void onResumeButtonTap(){
		resume ();
	}

	void onSec(){
		ring_iv.fillAmount = 0;
		count--;
		number_txt.text = count.ToString ();
	}

}
