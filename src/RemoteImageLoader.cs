/*
 * Downloads an image from a URL in a coroutine and shows it in the RawImage on the same
 * GameObject; on an error it logs a warning and leaves the texture unchanged.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class RemoteImageLoader : MonoBehaviour {

	RawImage rawImage;

	void Start() {
		rawImage = GetComponent < RawImage > ();
	}

	public void loadImage ( string url ) {
		StartCoroutine ( loadImageCoroutine ( url ));
	}

	IEnumerator loadImageCoroutine( string url ) {
		var www = new WWW( url );
		yield return www; 
		if ( www.error != null ) {
			Debug.LogWarning ( www.error );
			yield break;
		} 
		rawImage.texture = www.textureNonReadable;
	}
}
