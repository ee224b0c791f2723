/*
 * Shows an additive loading overlay with an optional message, and turns the cube 6 degrees per
 * frame, so the spin speed follows the frame rate.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingSceneController : MonoBehaviour {

	/// <summary>
	/// A null message leaves the label with the text it already has in the scene.
	/// </summary>
	static string message; 

	public GameObject cube;
	public Text label;

	public static void show(string _message = null){
		message = _message;
		SceneManager.LoadSceneAsync ("loading",LoadSceneMode.Additive);

	}

	public static void dismiss(){
		SceneManager.UnloadScene ("loading");
	}

	// Use this for initialization
	void Start () {
		if (message != null) {
			label.text = message;
		}
	}

	// Update is called once per frame
	void Update () {
		cube.transform.Rotate (new Vector3 (0, 0, 6));
	}
}
