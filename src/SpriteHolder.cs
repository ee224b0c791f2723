using UnityEngine;

public class SpriteHolder : MonoBehaviour {
	public Sprite[] medals;
	
	/// <summary>
	/// Medal.NONE returns null; any other medal must have a sprite at position value - 1 in medals.
	/// </summary>
	public Sprite getSpriteForMedal(Medal medal) {
		if (medal == Medal.NONE) {
			return null;
		}
		
		int index = (int)medal; // index 0 means no medal. "Bronze" is 1, "Silver" is 2, "Gold" is 3
		return medals[index - 1]; // so we should decrement to access to array
	}
}
