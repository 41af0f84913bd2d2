/*
 * Replays a trap hold being triggered. It reads the ids of the clinged units and a strength,
 * resolves the ids through the units manager, and constructs a TrapHoldEffect over those units
 * with that strength.
 */
using UnityEngine;
using System;
using System.Linq;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.TRAP_HOLD_TRIGGERED )]
public class RBAHTrapHoldTriggered : ReplayBattleActionHandler
{
	public RBAHTrapHoldTriggered() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		ReplayRecording pCurrRecording = m_pCurrentlyPlayingRecording;
		
		// If the strength read throws, fStrength keeps 1.0 and the unit array is not built.
		float fStrength = 1.0f;
		BaseUnity[] mClingedUnits = null;
		try
		{
			var npiClingedUnitIds = GetListParam<int>(0).ToArray();
			fStrength = GetFloatParam(1);
			
			mClingedUnits = new BaseUnity[npiClingedUnitIds.Length];
			for (int i=0; i < npiClingedUnitIds.Length; i++)
			{
				mClingedUnits[i] = GameWorld.GetUnitsManager().GetFightingUnit(npiClingedUnitIds[i]);
			}
		}
		catch( Exception e )
		{
			Debug.LogException(e);
		}

		ApplyHold( mClingedUnits, fStrength );
	}



	private void ApplyHold( BaseUnity[] vTargets, float fStrength )
	{
		new TrapHoldEffect( vTargets, fStrength );
	}

}
