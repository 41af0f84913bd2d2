/*
 * Replays a power-up pickup by reading an index and the hero's recorded position, then moving
 * TroopsManager's current hero to that position. If a read throws, the failure is logged and the
 * move still runs with the defaults.
 */
using UnityEngine;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.COLLECT_POWER_UP )]
public class RBAHCollectPowerUp : ReplayBattleActionHandler
{
	public RBAHCollectPowerUp() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		
		int index = -1;
		Vector3 vHeroPos = Vector3.one * -99999;
		try{
			index = GetIntParam( 0 );
			vHeroPos = GetVector3Param( 1 );
		}catch( Exception e )
		{
			Debug.LogException(e);
		}
		CollectPowerUp( index, vHeroPos );
	}

	
	protected void CollectPowerUp( int iPowerUpIndex, Vector3 vHeroPos )
	{
		BaseHero pHero = TroopsManager.GetInstance().GetHero();
		
		pHero.transform.position = vHeroPos;
	}
}
