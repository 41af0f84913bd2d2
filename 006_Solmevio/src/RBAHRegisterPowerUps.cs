/*
 * Replays power-up registration by gathering hashtable parameters from the current action into an
 * ArrayList and handing that list to PowerUpDrop.Ruller.Receive.
 */
using UnityEngine;
using System.Collections;
using System;

using ReplaySystemAttributes;


[ReplayBattlActionHandler( ReplayBattleActionType.REGISTER_POWER_UPS )]
public class RBAHRegisterPowerUps : ReplayBattleActionHandler
{
	public RBAHRegisterPowerUps() : base()
	{
	}


	protected override void OnHandleAction()
	{
		base.OnHandleAction();
 		
		ReplayBattleAction pCurrAction = m_pCurrentAction;
		
		ArrayList powerUps = new ArrayList();
		
		int index = 0;
		try{
			Hashtable powerUpHashTable = null;
			// Parameters are read at indices 0, 1, 2 and up until a read returns null. If a read
			// throws, the entries gathered so far are still passed on.
			do
			{
				powerUpHashTable = GetHashtableParam( index++ );
				powerUps.Add( powerUpHashTable );

			}while( powerUpHashTable != null );
		}catch( Exception e )
		{
			Debug.LogException(e);
			Debug.Log( "Failed to read the battle Id for the unit. Check that the recording is correct at BaseUnity:Kill()." );
		}

		RegisterPowerUps( powerUps );
	}

	
	protected void RegisterPowerUps( ArrayList lPowerUpList )
	{
		PowerUpDrop.Ruller.Receive( lPowerUpList );
	}
}
