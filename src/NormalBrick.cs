/*
 * Declares a Brick subclass with no members of its own, so it keeps all of Brick's behaviour.
 */
using UnityEngine;

public class NormalBrick : Brick {
		
}
