/*
 * Gives one unit a specific target during a tutorial step, shows a line and an arrow to that
 * target, and ends the step when the command completes. The SetCommandTo overloads choose the pair
 * of units. One stores them at once; the others add start delegates that look them up among the
 * player's heroes or the enemies when the step starts, finding the target with GetNearest.
 * StartStep runs those delegates before ShowHeroAttackLine, so both units are set before anything
 * is drawn. OnCommandDone, passed as the completion callback, undoes the visual, collider and
 * input changes and ends the step.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TutorialSettingsCommandUnit.
/// Command one unit, using the command system.
/// </summary>
public class TutorialSettingsCommandUnit : TutorialSettings, ITutorialStep
{
	/// <summary>
	/// Amount by which StoreSelectionCollider grows the target's selection collider: it is added to
	/// a sphere's radius or to a box's X and Z size.
	/// </summary>
	private const float ColliderIncreaseValue = 5f;

	protected readonly TutorialLine m_pTutorialLine = new TutorialLine ();
	
	private BaseEnemy m_pUnityFrom;
	private BaseUnity m_pUnityTo;
	private bool m_bSendAll;
	private bool m_bTroopsInputEnabled;

	/// <summary>
	/// Collider size saved before enlarging; for a sphere the radius fills all three components and
	/// only X is read back.
	/// </summary>
	private Vector3 m_vLastColliderSize;
	private Collider m_pSelectionCollider;
	private MonoBehaviour m_pManager;

	public TutorialSettingsCommandUnit( string sName ) : base( sName )
	{
		m_eActionType = ActionType.Command;
		m_pTutorialLine.Clear();
	}

	public TutorialSettings SetCommandTo( BaseEnemy pUnityFrom, BaseUnity pUnityTo )
	{
		m_pUnityFrom = pUnityFrom;
		m_pUnityTo = pUnityTo;
		return this;
	}

	public TutorialSettings SetCommandTo( HeroType eHeroFrom, HeroType eHeroTo )
	{
		// Runs at step start, so the heroes must exist by then. The Player check comes before the
		// cast, and since there is no break the last matching hero wins for each role.
		AddStartDelegate( delegate() {
			List<BaseUnity> pPlayers = GameWorld.GetUnitsManager().GetPlayer();
			foreach( BaseUnity pPlyUnity in pPlayers )
			{
				if( pPlyUnity.GetUnityType() == UnityType.Player &&
				    (pPlyUnity as BaseHero).GetHeroType() == eHeroTo )
				{
					m_pUnityTo = pPlyUnity as BaseHero;
				}
				if( pPlyUnity.GetUnityType() == UnityType.Player &&
				    (pPlyUnity as BaseHero).GetHeroType() == eHeroFrom )
				{
					m_pUnityFrom = pPlyUnity as BaseHero;
				}
			}
		});
		return this;
	}

	public TutorialSettings SetCommandTo( HeroType eHeroFrom, UnityType eUnityType )
	{
		AddStartDelegate( delegate() {
			List<BaseUnity> pPlayers = GameWorld.GetUnitsManager().GetPlayer();
			foreach( BaseUnity pPlyUnity in pPlayers )
			{
				if( pPlyUnity.GetUnityType() == UnityType.Player &&
				   (pPlyUnity as BaseHero).GetHeroType() == eHeroFrom )
				{
					m_pUnityFrom = pPlyUnity as BaseHero;
				}
			}

			m_pUnityTo = GetNearest( m_pUnityFrom, eUnityType );
		});
		return this;
	}

	public TutorialSettings SetCommandTo( EnemyType eEnemy, UnityType eUnityTypeTo, bool bSendAll )
	{
		AddStartDelegate( delegate() {
			foreach( BaseEnemy pEnemy in GameWorld.GetUnitsManager().GetEnemies() )
			{
				// Unlike the hero overloads, the first enemy of the type is used.
				if( pEnemy.m_EnemyType == eEnemy )
				{
					m_pUnityFrom = pEnemy;
					break;
				}
			}

			m_pUnityTo = GetNearest( m_pUnityFrom, eUnityTypeTo );
			m_bSendAll = bSendAll;
		});
		return this;
	}

	public static BaseUnity GetNearest( BaseUnity pFrom, UnityType eUnityType )
	{
		List<BaseUnity> pList = null;
		// Only these five types map to a list; any other type yields null, which
		// ShowHeroAttackLine treats as a missing target.
		switch( eUnityType )
		{
		case UnityType.Tower: pList = TargetSeekerList.m_pTowerList; break;
		case UnityType.Building: pList = TargetSeekerList.m_pBuidingsList; break;
		case UnityType.Barrier: pList = TargetSeekerList.m_pBarrierList; break;
		case UnityType.Resources_Storage: pList = TargetSeekerList.m_pResourcesStorage; break;
		case UnityType.Defender_Factory: pList = TargetSeekerList.m_pDefendersFactory; break;
		}
		if( pList != null )
		{
			return GetNearest( pFrom, pList );
		}
		return null;
	}

	/// <summary>
	/// Linear scan by 2D distance: the first unit seeds the minimum and ties keep the earlier unit,
	/// so distances 4, 2, 2 pick the second unit. An empty list returns null.
	/// </summary>
	public static BaseUnity GetNearest( BaseUnity pFrom, List<BaseUnity> pList )
	{
		float fShortestDistance = 0f;
		BaseUnity pShortestUnity = null;
		foreach( BaseUnity pUnity in pList )
		{
			float fDist = IAHelper.Distance2D( pFrom.GetPosition(), pUnity.GetPosition() );
			if( pShortestUnity == null || fDist < fShortestDistance )
			{
				pShortestUnity = pUnity;
				fShortestDistance = fDist;
			}
		}
		return pShortestUnity;
	}

	void StoreSelectionCollider( MonoBehaviour pObj )
	{
		// Each non-trigger collider becomes the candidate, and the scan stops at the first one on
		// a selection layer, so when no collider is on such a layer the last non-trigger one is
		// kept.
		Collider[] ppColliders = pObj.GetComponentsInChildren<Collider> ();
		foreach( Collider pCol in ppColliders )
		{
			if( pCol != null && !pCol.isTrigger )
			{
				m_pSelectionCollider = pCol;
				if( pCol.gameObject.layer == LayerMask.NameToLayer("SelectionCollider") ||
				   pCol.gameObject.layer == LayerMask.NameToLayer("SelectionColliderDefender") )
				{
					break;
				}
			}
		}
		if( m_pSelectionCollider != null )
		{
			if( m_pSelectionCollider is SphereCollider )
			{
				SphereCollider pSpCol = m_pSelectionCollider as SphereCollider;
				float fSafe = pSpCol.radius;
				// Radius 2 becomes 7, and (2,2,2) is saved.
				pSpCol.radius += ColliderIncreaseValue;
				m_vLastColliderSize = new Vector3( fSafe, fSafe, fSafe );
				return;
			}
			if( m_pSelectionCollider is BoxCollider )
			{
				BoxCollider pSpCol = m_pSelectionCollider as BoxCollider;
				Vector3 vSafe = pSpCol.size;
				// Height is unchanged: size (4,3,4) becomes (9,3,9), and (4,3,4) is saved.
				pSpCol.size = vSafe + new Vector3( ColliderIncreaseValue, 0f, ColliderIncreaseValue );
				m_vLastColliderSize = vSafe;
				return;
			}
		}
		// Reached when no collider was found or it is neither a sphere nor a box, so
		// BackSelectionCollider has nothing to restore.
		m_pSelectionCollider = null;
	}

	void BackSelectionCollider()
	{
		if( m_pSelectionCollider != null )
		{
			if( m_pSelectionCollider is SphereCollider )
			{
				SphereCollider pSpCol = m_pSelectionCollider as SphereCollider;
				pSpCol.radius = m_vLastColliderSize.x;
			}
			else if( m_pSelectionCollider is BoxCollider )
			{
				BoxCollider pSpCol = m_pSelectionCollider as BoxCollider;
				pSpCol.size = m_vLastColliderSize;
				return;
			}
			m_pSelectionCollider = null;
		}
	}

	protected void ShowHeroAttackLine()
	{
		// Troop input is forced on for the step; the prior state is kept for OnCommandDone to
		// restore.
		if( TroopsManager.GetInstance() )
		{
			m_bTroopsInputEnabled = TroopsManager.GetInstance().IsEnabled();
			TroopsManager.GetInstance().SetEnabled( true );
		}

		// With either unit missing the step ends at once, with no line, arrow or collider change.
		if( m_pUnityFrom == null || m_pUnityTo == null )
		{
			Debug.LogError( "Has no unity to use!" );
			DoEndDelegate();
			return;
		}

		Vector3 vFrom = m_pUnityFrom.GetPosition();
		
		Vector3 vTo = m_pUnityTo.GetPosition();
		
		StoreSelectionCollider( m_pUnityTo );

		m_pTutorialLine.SetLineExtents( vFrom, vTo, 0f, 0f, 1f );
		m_pTutorialLine.SetVisible( true, true );
		
		Transform pToTransform = m_pUnityTo.GetTransform();
		// The arrow follows the skinned mesh's transform when there is one, else the unit's
		// transform, and sits 3 units above the unit's Y collider radius.
		SkinnedMeshRenderer pSkinnedMesh = m_pUnityTo.GetComponentInChildren<SkinnedMeshRenderer>();
		if( pSkinnedMesh != null )
		{
			pToTransform = pSkinnedMesh.transform;
		}

		TutorialArrowSetting pSetting = new TutorialArrowSetting(
			pToTransform, TutorialArrow.ARROW_POSITION.TOP, new Vector3( 0f, m_pUnityTo.GetColliderRadiusY() + 3f, 0f ) );
		SetArrowTargets( new TutorialArrowSetting[1]{ pSetting } );
		SetArrowsVisible( true );


		m_pUnityFrom.SetSpecificTarget( m_pUnityTo, OnCommandDone );
	}

	void OnCommandDone()
	{
		m_pTutorialLine.SetVisible( false, false );

		if( m_bSendAll )
		{
			foreach( BaseEnemy pEnemy in GameWorld.GetUnitsManager().GetEnemies() )
			{
				// Every other enemy sharing the source's type gets the target as its destination.
				if( pEnemy != m_pUnityFrom && pEnemy.m_EnemyType == m_pUnityFrom.m_EnemyType )
				{
					pEnemy.SetDestination( m_pUnityTo );
				}
			}
		}

		SetArrowsVisible( false );
		if( TroopsManager.GetInstance() )
		{
			TroopsManager.GetInstance().SetEnabled( m_bTroopsInputEnabled );
		}
		// The collider is restored before DoEndDelegate, so whatever runs at step end sees its
		// original size.
		BackSelectionCollider();
		DoEndDelegate();
	}
	
	#region ITutorialStep implementation
	public MonoBehaviour Manager 
	{
		get { return m_pManager; }
		set { m_pManager = value; }
	}

	public void StartStep( TutorialSettings pSetting )
	{
		pSetting.DoStartDelegate();
		ShowHeroAttackLine();
	}
	public void SetManager( MonoBehaviour pManager )
	{
		m_pManager = pManager;
	}
	#endregion
}
