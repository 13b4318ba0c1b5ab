/*
 * A scene component that exposes an inspector-set effect type and keeps the battle state handed to
 * Initialize.
 */
using UnityEngine;

public sealed class AreaEffect : MonoBehaviour
{
	public BattleState	BattleState { get; private set; }
	
	[SerializeField]
	private AreaEffectType type;
	public AreaEffectType Type
	{
		get
		{
			return type;
		}
	}

	public void Initialize(BattleState battleState)
	{
		this.BattleState = battleState;
	}
}
