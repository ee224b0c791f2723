/*
 * Animates the ball's hop between brick heights in time with the music, keeping only one jump
 * tween sequence alive and killing it on a miss.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class Ball : MonoBehaviour
{
	public MusicController musicController;

	private Sequence lastSequence;

	/// <summary>
	/// A late jump still lands on the beat boundary, since the current position is taken as the
	/// elapsed fraction of the beat: with a 0.5 s beat at position 0.4, 0.2 s have passed, so the
	/// move lasts 0.3 s.
	/// </summary>
	public void jump(int fromHeight, int toHeight, bool lateJump = false, float forceMultiplier=1f) {
	
		var moveDuration = this.musicController.getDurationOf1BeatInSeconds();
		if (lateJump) {
			var pastSecondsOfBeat = this.musicController.getDurationOf1BeatInSeconds() * this.musicController.getCurrentPositionAtBeat();
			moveDuration = this.musicController.getDurationOf1BeatInSeconds() - pastSecondsOfBeat;

		}

		var jumpEnd = toHeight * Stage.baseSpacing;
		// Killing the previous sequence stops two jumps from fighting over the same transform.
		if (this.lastSequence != null) {
			this.lastSequence.Kill();
		}
		float jumpPower = 2f;

		// 落下する
		if (toHeight < fromHeight) {
			// Drops get a higher arc: falling from 3 to 1 gives 2 + 2 × 1.5 = 5 before
			// forceMultiplier is applied.
			jumpPower = 2f + (fromHeight - toHeight) * 1.5f;
		}
		jumpPower *= forceMultiplier;

		// Squashes the ball, then the joined scale tween springs it back to 1 while it tilts to a
		// random angle from -10 to 9 degrees.
		this.transform.localScale = new Vector3(1.2f, 0.8f);
		this.lastSequence = this.transform.DOLocalJump(new Vector3(0, jumpEnd), jumpPower, 1, moveDuration, false).SetEase(Ease.Linear).Join(this.transform.DOScale(new Vector3(1f, 1f), moveDuration).SetEase(Ease.OutBack)).Join(this.transform.DORotate(new Vector3(0, 0, UnityEngine.Random.Range(-10, 10)), moveDuration).SetEase(Ease.OutSine));

	
	}

	public void onMiss() {
		if (this.lastSequence != null) {
			this.lastSequence.Kill();
		}
	}
	
}
