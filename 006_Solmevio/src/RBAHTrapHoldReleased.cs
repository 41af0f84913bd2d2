/*
 * Replays trap holds being released. It reads the ids of the clinged units and a parallel list of
 * trap effect indices, and resolves the ids to units. For each unit, it asks the unit's
 * TrapHoldEffect at the matching index to attempt a release with that effect's initial strength.
 */
using UnityEngine;
using System;
using System.Linq;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.TRAP_HOLD_RELEASED )]
public class RBAHTrapHoldReleased : ReplayBattleActionHandler
{
	public RBAHTrapHoldReleased() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		ReplayRecording pCurrRecording = m_pCurrentlyPlayingRecording;

		BaseUnity[] mClingedUnits = null;
		int[] mTrapEffectIndices = null;
		try
		{
			var npiClingedUnitIds = GetListParam<int>(0).ToArray();
			mTrapEffectIndices = GetListParam<int>(1).ToArray();
			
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

		ReleaseHold( mClingedUnits, mTrapEffectIndices );
	}



	private void ReleaseHold( BaseUnity[] vTargets, int[] vTrapIndices )
	{
		for ( int i = 0; i < vTargets.Length; i++ )
		{
			BaseUnity pTarget = vTargets[i];
			if ( pTarget != null )
			{
				// Index entry i belongs to unit i. Null units, units past the end of the index
				// list and units with no effect at that index are skipped.
				if ( i < 0 || i >= vTrapIndices.Length )
				{
					continue;
				}
				int iTrapIndex = vTrapIndices[ i ];
				TrapHoldEffect pState = pTarget.GetTrapEffect( iTrapIndex );
				if ( pState != null )
				{
					pState.DoReleaseAttempt( pTarget, pState.GetInitialStrength() );
				}
			}
		}
	}

}
