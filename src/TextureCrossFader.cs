/*
 * Cycles through textures every interval frames. The current front image moves to the back image,
 * and the next texture fades in on the front over fadeDuration. The counter wraps to the first
 * texture after the last.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TextureCrossFader : MonoBehaviour {
	public Texture[] textures;
	public RawImage front_img;
	public RawImage back_img;
	
	public float fadeDuration = 0.33f;
	public int interval = 60;
	int counter;
	
	void Start() {
	
	}
	
	void Update() {
		if (Time.frameCount % interval != 0) {
			return;
		}
		
		if (textures == null || textures.Length == 0) {
			return;
		}
		
		back_img.texture = front_img.texture;
		front_img.setAlpha(0);
		front_img.texture = textures[counter];
		front_img.DOFade(1, fadeDuration);
		counter += 1;
		
		if (counter >= textures.Length) {
			counter = 0;
		}
	}
}
