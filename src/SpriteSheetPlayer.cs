using UnityEngine;

/// <summary>
/// The step particle of a brick; only its GameObject is switched on and off.
/// </summary>
public class SpriteSheetPlayer : MonoBehaviour {
}
