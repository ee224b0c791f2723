using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps the beat of the stage's music. The clock is the music's AudioSource time, so a pause
/// of the music stops the beats too.
/// </summary>
public class MusicController : MonoBehaviour {
	/// <summary>
	/// 端末の音声出力の遅延(ms)。拍はこの分だけ遅れて刻まれる
	/// </summary>
	public static uint deviceLatency;

	public AudioSource music;
	// 1分あたりの拍数
	public float bpm = 120;

	public readonly UnityEvent onBeatChangedEvent = new UnityEvent();
	public readonly UnityEvent onMiddleOfBeatEvent = new UnityEvent();

	public int beatCount {
		get { return _beatCount; }
	}

	int _beatCount;
	float positionInBeats;
	int lastMiddleBeat = -1;

	public float getDurationOf1BeatInSeconds() {
		return 60f / bpm;
	}

	/// <summary>
	/// 0 just after a beat, near 1 just before the next.
	/// </summary>
	public float getCurrentPositionAtBeat() {
		return positionInBeats - Mathf.FloorToInt(positionInBeats);
	}

	public bool checkIfNearBeat(float t) {
		float position = getCurrentPositionAtBeat();
		return position < t || position > 1 - t;
	}

	public bool checkIfNearEndOfBeat(float t) {
		return getCurrentPositionAtBeat() > 1 - t;
	}

	/// <summary>
	/// The first beat comes one beat after the music starts, later by the device latency.
	/// </summary>
	public void playAfter1BeatByLatency() {
		_beatCount = 0;
		positionInBeats = 0;
		lastMiddleBeat = -1;
		music.Play();
	}

	public void pause() {
		music.Pause();
	}

	public void resume() {
		music.UnPause();
	}

	public void stop() {
		music.Stop();
	}

	void Update() {
		if (!music.isPlaying) {
			return;
		}
		positionInBeats = Mathf.Max(0, (music.time - deviceLatency / 1000f) / getDurationOf1BeatInSeconds());
		while (_beatCount < Mathf.FloorToInt(positionInBeats)) {
			_beatCount++;
			onBeatChangedEvent.Invoke();
		}
		if (getCurrentPositionAtBeat() >= 0.5f && lastMiddleBeat != _beatCount) {
			lastMiddleBeat = _beatCount;
			onMiddleOfBeatEvent.Invoke();
		}
	}
}
