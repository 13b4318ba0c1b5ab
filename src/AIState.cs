/*
 * Holds one combatant's AI status: its battle state and defensive flag, fixed at construction,
 * plus a target, a blocking protector and aiming and movement flags that callers change directly.
 */
using UnityEngine;

public sealed class AIState
{
	public AIState(BattleState battleState, bool isDefensive)
	{
		BattleState = battleState;
		IsDefensive = isDefensive;
	}
	
	public BattleState	BattleState { get; private set; }
	public bool			IsDefensive { get; private set; }
	
	public BattleState	BlockingProtector = null;
	public BattleState	Target = null;
	
	public bool			IsAiming = false;
	public bool			IsAimReady = false;
	public bool			IsMoving = false;
	public bool			HasArrived = true;

}
