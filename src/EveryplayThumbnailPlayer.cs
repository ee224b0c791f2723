/*
 * Cycles a RawImage through the textures held by a thumbnail pool, crossfading between them with
 * the material's "_Blend" float and a second texture slot, "_MainTex2". Update waits until the
 * pool has textures and shows the first one directly. After that, on every 50th frame it loads the
 * next texture into the second slot and starts a coroutine that raises the blend in steps. When
 * the fade ends, that texture is copied into the main slot and the blend is reset.
 * transitionInProgress keeps Update from starting another fade meanwhile, and disabling or
 * destroying the component stops any running fade.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class EveryplayThumbnailPlayer:MonoBehaviour
{
	public EveryplayThumbnailPool thumbnailPool;
	
	public RawImage image;
	
	public Texture defaultTexture;
	
	private int currentIndex;
	
	private bool transitionInProgress;
	
	private float blend;

	void Start ()
	{
		if(thumbnailPool)
		{
			ResetThumbnail ();
		}
		else
		{
			Debug.Log ("Everyplay thumbnail pool not found or no material was defined!");
		}
	}

	void OnDestroy ()
	{
		StopTransitions ();
	}
	
	void OnDisable ()
	{
		StopTransitions ();
	}

	void ResetThumbnail ()
	{
		// -1 means nothing from the pool is shown yet, so Update shows index 0 straight away with
		// no crossfade.
		currentIndex = -1;
		StopTransitions ();

		blend = 0.0f;
		image.material.SetFloat ("_Blend", blend);

		// Everyplay サムネイル指定用
		if(image.material.mainTexture != defaultTexture)
		{
			image.material.mainTextureScale = Vector2.one;
			image.material.mainTexture = defaultTexture;
		}
	}

	IEnumerator CrossfadeTransition()
	{
		// Steps of 0.1 every 0.025 s, so the fade takes about ten steps, roughly a quarter second.
		while (blend < 1.0f && transitionInProgress)
		{
			blend += 0.1f;
			image.material.SetFloat ("_Blend", blend);

			yield return new WaitForSeconds (0.025f);
		}
	
		// The fade has finished, so the texture and scale waiting in "_MainTex2" become the main
		// ones, and the blend can go back to 0 with no visible change.
		image.material.mainTexture = image.material.GetTexture ("_MainTex2");
		image.material.mainTextureScale = image.material.GetTextureScale ("_MainTex2");
	
		blend = 0.0f;
		image.material.SetFloat ("_Blend", blend);
	
		transitionInProgress = false;
	}

	void StopTransitions ()
	{
		transitionInProgress = false;
		StopAllCoroutines ();
	}

	void Update ()
	{
		if(thumbnailPool)
		{
			print (thumbnailPool.availableThumbnailCount);
		}

		// Everyplay プール有効判定
		if(thumbnailPool && !transitionInProgress)
		{
			if(thumbnailPool.availableThumbnailCount > 0)
			{
				if(currentIndex < 0)
				{
					currentIndex = 0;
					image.material.mainTextureScale = thumbnailPool.thumbnailScale;
					image.material.mainTexture = thumbnailPool.thumbnailTextures [currentIndex];
				}
				else if(thumbnailPool.availableThumbnailCount > 1 && Time.frameCount%50 == 0)
				{
					currentIndex++;
	
					// Wraps around the pool, e.g. with 3 thumbnails, index 2 becomes 3 and then 0.
					if(currentIndex >= thumbnailPool.availableThumbnailCount)
					{
						currentIndex = 0;
					}
	
					image.material.SetTextureScale ("_MainTex2", thumbnailPool.thumbnailScale);
					image.material.SetTexture ("_MainTex2", thumbnailPool.thumbnailTextures [currentIndex]);
	
					transitionInProgress = true;
					StartCoroutine ("CrossfadeTransition");
				}
			}
			else if(currentIndex >= 0)
			{
				// The pool emptied after something was shown, so the image goes back to the
				// default texture and index -1.
				ResetThumbnail ();
			}
		}
	}
}
