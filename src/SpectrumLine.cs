/*
 * Shows the playing audio as a row of bars. initializeWithLength builds the bricks and must run
 * before the first Update, because updateBars reads _bricks. Each frame, updateBars samples 64
 * spectrum bins from this object's AudioSource and folds them into 32 bands. It then sets each
 * brick's bar height from its band. A bar jumps up at once to a higher value but otherwise sinks
 * by one unit per frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpectrumLine : MonoBehaviour {
	[HideInInspector]
	public Stage stage;
	List<Brick> _bricks;
	AudioSource audioSource;
	float[] spectrum = new float[64];

	void Start() {
		audioSource = GetComponent<AudioSource>();
	}
	
	public void initializeWithLength(int length, GameObject brick_prefab) {
		_bricks = new List<Brick>();
		
		// Creates length - 1 bricks, e.g. length 10 gives positions 0 to 8, spaced
		// Stage.baseSpacing apart on local x.
		for (int i = 0; i < length - 1; i++) {
			NormalBrick brick = NNExtensions.createInstance<NormalBrick>(this, brick_prefab);
			brick.height = 1; 
			brick.type = BrickType.NORMAL;
			brick.posX = i;
			brick.transform.parent = transform;
			brick.transform.localPosition = new Vector3(i * Stage.baseSpacing, 0, 0);

			_bricks.Add(brick);
		}
	}
	
	void Update() {
		updateBars();
	}
	
	void updateExample() {
		audioSource.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);

		float[] array = createNormalizeSpectrum(spectrum);
		
		for (int i=1; i < array.Length - 1; i++) {
			Debug.DrawLine(
				new Vector3(i - 1, array[i] * 1000, 0),
				new Vector3(i, array[i + 1] * 1000, 0),
				Color.red);
		}
	}
	
	void updateBars() {
		audioSource.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);
		float[] array = createNormalizeSpectrum(spectrum);

		int length = array.Length;
		int brickCount = _bricks.Count;

		for (int i = 0; i < brickCount; i++) {
			// Bricks past the band count reuse bands cyclically, e.g. with 32 bands brick 35 reads
			// band 3.
			int index = i % length;
			float value = array[index];

			// Scaled by 100 and capped at 20, e.g. a band value of 0.15 gives 15 and 0.3 gives 20.
			float newHeight = value * 100;
			if (newHeight > 20) newHeight = 20;

			Brick b = _bricks[i];
			if (newHeight > b.getBarHeight()) {
				b.setBarHeight(newHeight);
			} else {
				b.setBarHeight(b.getBarHeight() - 1);
			}
		}
	}
	
	// 64 から 32 にします
	private float[] createNormalizeSpectrum(float[] source) {
		// Bins 0-3 are quartered and bins 4-23 copied as they are. Bins 24-63 are summed into
		// bands 24-31 in groups widening from 2 to 8 bins, so higher frequencies share fewer
		// bands.
		float[] destination = new float[32];
		
		int length = source.Length;
		for (int i=0; i < length; i++) {
			if (i < 4) {
				destination[i] = source[i] / 4;
			}
			else if (i < 24) {
				destination[i] = source[i];
			}
			else if (i < 26) {
				destination[24] += source[i];
			}
			else if (i < 28) {
				destination[25] += source[i];
			}
			else if (i < 32) {
				destination[26] += source[i];
			}
			else if (i < 36) {
				destination[27] += source[i];
			}
			else if (i < 42) {
				destination[28] += source[i];
			}
			else if (i < 48) {
				destination[29] += source[i];
			}
			else if (i < 56) {
				destination[30] += source[i];
			}
			else {
				destination[31] += source[i];
			}
		}

		return destination;
	}
}
