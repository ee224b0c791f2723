// Stand-in for the Everyplay video-recording SDK: recording is not supported on this machine, so
// its calls only log, and the thumbnail pool has no thumbnails.
using UnityEngine;

public static class Everyplay {
	public delegate void UploadDidStartDelegate(int videoId);

	// Never raised: nothing is recorded, so nothing is uploaded.
	public static event UploadDidStartDelegate UploadDidStart;

	public static bool IsRecordingSupported() { return false; }

	public static void SetDisableSingleCoreDevices(bool disable) { log("SetDisableSingleCoreDevices(" + disable + ")"); }

	public static void StartRecording() { log("StartRecording"); }

	public static void StopRecording() { log("StopRecording"); }

	public static void TakeThumbnail() { log("TakeThumbnail"); }

	public static void SetMetadata(string key, object val) { log("SetMetadata(" + key + ", " + val + ")"); }

	public static void ShowSharingModal() { log("ShowSharingModal: no recording to share"); }

	public static void PlayLastRecording() { log("PlayLastRecording: no recording to play"); }

	public static void hide() { log("hide"); }

	static void log(string call) { Debug.Log("Everyplay: " + call + " (recording not supported)"); }
}

public class EveryplayThumbnailPool : MonoBehaviour {
	public int availableThumbnailCount { get; }
	public Texture2D[] thumbnailTextures { get; } = new Texture2D[0];
	public Vector2 thumbnailScale { get; } = Vector2.one;
}
