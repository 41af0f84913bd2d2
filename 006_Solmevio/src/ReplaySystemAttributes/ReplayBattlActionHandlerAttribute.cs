/*
 * Tags a replay handler class with the ReplayBattleActionType it handles, kept in m_eActionType.
 */
using UnityEngine;
using System;


namespace ReplaySystemAttributes
{
		public class ReplayBattlActionHandlerAttribute : System.Attribute
		{
			public ReplayBattleActionType m_eActionType;

			public ReplayBattlActionHandlerAttribute( ReplayBattleActionType pCanHandleType )
			{
				m_eActionType = pCanHandleType;
			}
		}	
}
