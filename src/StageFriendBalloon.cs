/*
 * Shows a friend's avatar for a brick. If a user was assigned before Start, it downloads that
 * user's 100×100 profile picture by id and turns it into friendIcon's sprite. A failed request
 * only logs a warning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StageFriendBalloon : MonoBehaviour {
	public SpriteRenderer friendIcon;
	[HideInInspector]
	public RemoteUser user;
	[HideInInspector]
	public bool shouldUseRandomNameForDebug;
	[HideInInspector]
	public bool shouldShowName = true;
	
	void Start() {

		if (user != null) {
			StartCoroutine(loadFacebookUserIcon());
		}
	}
	
	IEnumerator loadFacebookUserIcon() {
		string url = string.Format("https://graph.facebook.com/{0}/picture?width=100&height=100", user.facebookId);
		WWW www = new WWW(url);
		yield return www;
		
		if (www.error != null) {
			Debug.LogWarning(www.error);
			yield break;
		}
		
		// The rect covers the whole 100×100 image, with the pivot at the bottom-left corner.
		friendIcon.sprite = Sprite.Create(
			www.textureNonReadable,
			new Rect(0, 0, 100, 100),
			new Vector2()
		);
	}
}
