/*
 * Holds one slot's link to the stage button placed inside it.
 */
using UnityEngine;

public class TitleStageButtonContainer : MonoBehaviour {
	public TitleStageButton button;
}
