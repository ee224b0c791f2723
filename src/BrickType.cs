/// <summary>
/// Kinds of brick: a normal one, two jump kinds and the goal.
/// </summary>
public enum BrickType {
	NORMAL,
	REAR_JUMP,
	FRONT_JUMP,
	GOAL
}
