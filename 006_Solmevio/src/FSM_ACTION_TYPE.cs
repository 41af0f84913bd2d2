/// <summary>
/// The kind of the action a unit's state machine runs. DONOTHING is 0, the value of an action that
/// did not set its type.
/// </summary>
public enum FSM_ACTION_TYPE
{
	DONOTHING,
	SEARCH,
	GOTO,
	ATTACK,
	USESKILL,
	HIT,
	JUMP,
	EXPLODE,
	ANIMATE,
	BURN,
	WALK_DESTROY,
	WORK,
}
