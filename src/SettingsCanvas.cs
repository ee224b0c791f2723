/*
 * Drives a settings panel. At start it loads the saved jump-sound, replay-recording and
 * music-latency values into its controls, and while open it flashes an indicator on each beat
 * event from the music controller. Moving the latency slider updates the label and the static
 * latency at once. OK or the Escape key saves all three values and fades the panel out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SettingsCanvas : MonoBehaviour {
	public MusicController musicController;
	public Slider latency_slider;
	public Text latency_txt;
	public Toggle jumpSound_toggle;
	public Toggle recordReplay_toggle;
	public Button ok_btn;
	public Image timingIndicator;
	public CanvasGroup canvasGroup;

	void Start() {
		musicController.onBeatChangedEvent.AddListener(onBeatChanged);

		latency_slider.onValueChanged.AddListener(onSliderChanged);
		ok_btn.onClick.AddListener(onOKButtonTap);

		jumpSound_toggle.isOn = UserDefaults.getJumpSoundEnabled();
		recordReplay_toggle.isOn = UserDefaults.getEveryplayRecordEnabled();
		latency_slider.value = UserDefaults.getMusicLatency();
		// Called directly so the label and static latency match the loaded value even when the
		// assignment left the slider unchanged and raised no event.
		onSliderChanged(latency_slider.value);

		if (!Everyplay.IsRecordingSupported()) {
			// Where recording is unsupported, the toggle is forced off and locked, so OK always
			// saves false.
			recordReplay_toggle.interactable = false;
			recordReplay_toggle.isOn = false;
		}
	}

	void Update() {
		if (Input.GetKeyUp(KeyCode.Escape)) {
			onOKButtonTap();
		}
	}

	void onBeatChanged() {
		// Snaps to full opacity and then fades out over 0.25 s, giving a short flash per beat.
		timingIndicator.setAlpha(1);
		timingIndicator.DOFade(0, 0.25f);
	}

	void onOKButtonTap() {
		// Floors the same way as onSliderChanged, so 37.8 is saved as 37 ms, matching the label.
		int latency = Mathf.FloorToInt(latency_slider.value);
		MusicController.deviceLatency = (uint)latency;

		UserDefaults.setJumpSoundEnabled(jumpSound_toggle.isOn);
		UserDefaults.setEveryplayRecordEnabled(recordReplay_toggle.isOn);
		UserDefaults.setMusicLatency(latency);
		
		// The panel is deactivated only after the 0.25 s fade completes.
		canvasGroup.DOFade(0, 0.25f).OnComplete(delegate(){
			this.gameObject.SetActive(false);
		});
	}
	
	void onSliderChanged(float value)
	{
		int latency = Mathf.FloorToInt(value);
		latency_txt.text = latency + "ms";
		MusicController.deviceLatency = (uint)latency;
	}
}
