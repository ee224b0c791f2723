/*
 * Shows a clear percentage as a fill bar and a label with a smaller decimal part. When the static
 * shouldAnimation flag is off, Start sets both at once. When it is on, Start tweens the fill, and
 * Update copies the fill into the label each frame, playing a rising tick every 4%, until the
 * tween clears the flag.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ClearRatioView : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	public Image fill_img;

	public Text ratio_txt;

	public AudioSource audioSource;

	/// <summary>
	/// Static, so the flag covers every instance and stays off once any tween completes.
	/// </summary>
	public static bool shouldAnimation = false;

	[SerializeField][Range(0, 100)]
	public float percent = 0;



	/// <summary>
	/// The next percent threshold for a tick, raised by 4 after each tick.
	/// </summary>
	private int soundTarget = 4;

	void Start() {
		var amount = this.percent / 100;

		if (!shouldAnimation) {
			this.fill_img.fillAmount = amount;

			this.updateLabel(this.percent);

		} else {

			this.fill_img.fillAmount = 0;

			// The fill tween waits 0.5 s, and pitch rises at its start and again at its end around
			// the final sound.
			this.fill_img.DOFillAmount(amount,0.5f).SetDelay(0.5f).SetEase(Ease.OutSine).OnComplete(()=> {
				// Update stops with the flag, so the label is set to the final percent here.
				shouldAnimation = false;
				this.updateLabel(this.percent);
				if (this.percent > 0) {
					this.audioSource.pitch += 0.2f;
					this.audioSource.Play();


				}
			}).OnStart(() => {
				if (this.percent > 0) {
					this.audioSource.Play();
					this.audioSource.pitch += 0.1f;
				}

			});
		}
	}


	void Update() {
		if (!shouldAnimation) {
			return;
		}

		var pct = this.fill_img.fillAmount * 100;
		this.updateLabel (pct);

		if (pct > soundTarget) {
			this.audioSource.Play();
			audioSource.pitch += 0.1f;
			this.soundTarget += 4;
		}
	}

	private void updateLabel(float pct) {
		var ret = this.createPercentStringsFromPercent (pct);

		this.ratio_txt.text = string.Format("{0}<size=50>.{1}</size>%", ret [0], ret [1]);
	}

	/// <summary>
	/// Clamps to 100, rounds to two places with invariant formatting and splits at the dot: 42.5
	/// gives 42 and 50, and 7 gives 7 and 00.
	/// </summary>
	private string[] createPercentStringsFromPercent(float pct) {
		if (pct > 100) {
			pct = 100;
		}
		var d = Math.Round (pct, 2, MidpointRounding.AwayFromZero);

		var s = d.ToString (System.Globalization.CultureInfo.InvariantCulture);

		var components = s.Split ('.');

		var before = components [0];

		var after = "00";
		if (components.Length == 2) {
			after = components[1];
			if (after.Length == 1) {
				after += "0";
			}
		}


		return new string[] {before, after};
	}
}
