/*
 * Has the player pick a troop or hero in the battle HUD and drop the given amount onto the map. Do
 * enables troop input, focuses the HUD on that troop or hero with an arrow over its icon, and
 * subscribes to the HUD's selection event. A matching selection starts a coroutine that polls the
 * field each frame until the amount, or the living hero, is present. OnFinish then hides the hand,
 * sets the HUD's troop bar and ends the step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// TutorialSettingsDropUnit.
/// Deploy units on the map
/// </summary>
public class TutorialSettingsDropUnit : TutorialSettings, ITutorialStep
{
	private EnemyType m_eUnit;
	private HeroType m_eHero;
	private int m_iAmount;

	protected TutorialHand m_pTutorialHand;
	private BattleHudController m_pBattleHud;
	private bool m_bTakeDamage;
	private bool m_bDisableAfter;
	private bool m_bTroopsInputEnabled;
	private MonoBehaviour m_pManager;

	public TutorialSettingsDropUnit( string sName ) : base( sName )
	{
		m_eActionType = ActionType.DropUnit;
	}

	public TutorialSettings SetDropUnit( EnemyType eUnit, HeroType eHero, int iAmount, bool bTakeDamage, bool bDisableAfter = true )
	{
		m_eUnit = eUnit;
		m_eHero = eHero;
		m_iAmount = iAmount;
		m_bTakeDamage = bTakeDamage;
		m_bDisableAfter = bDisableAfter;
		return this;
	}

	/// <summary>
	/// Looks up a hand already in the scene once, creates one at the origin if none exists, and
	/// caches it.
	/// </summary>
	public TutorialHand GetHand()
	{
		if( m_pTutorialHand == null )
		{
			m_pTutorialHand = GameObject.FindObjectOfType<TutorialHand>();
			if( m_pTutorialHand == null )
			{
				m_pTutorialHand = TutorialHand.Create();
				m_pTutorialHand.transform.position = Vector3.zero;
			}
		}
		return m_pTutorialHand;
	}

	private void Do()
	{
		if( TroopsManager.GetInstance() )
		{
			// The prior troop input state is saved for CheckDropUnit to restore.
			m_bTroopsInputEnabled = TroopsManager.GetInstance().IsEnabled();
			TroopsManager.GetInstance().SetEnabled( true );
		}

		m_pBattleHud = PanelControllerBase.GetPanel<BattleHudController>();
		m_pBattleHud.gameObject.SetActive( true );
		m_pBattleHud.ShowTroopsPart( true );

		GameObject pTutorialArrowTarget = null;
		// ENEMY_HERO selects the hero path, which is driven by m_eHero instead of m_eUnit.
		if( m_eUnit != EnemyType.ENEMY_HERO )
		{
			m_pBattleHud.FocusOnUnit( m_eUnit, m_iAmount );
			TroopsItemData pData = m_pBattleHud.GetTroopIconData( m_eUnit );
			if( pData )
			{
				pTutorialArrowTarget = pData.GetImage().gameObject;
			}
		}
		else
		{
			m_pBattleHud.FocusOnHero( m_eHero );
			pTutorialArrowTarget = m_pBattleHud.GetHeroDropButton().gameObject;
		}
		if( pTutorialArrowTarget != null )
		{
			TutorialArrowSetting pSetting = new TutorialArrowSetting( pTutorialArrowTarget.transform, TutorialArrow.ARROW_POSITION.TOP, null );
			SetArrowTargets( new TutorialArrowSetting[]{ pSetting } );
			SetArrowsVisible( true );
		}

		m_pBattleHud.GetBattleTroopSelectionHelper().m_pOnSelectUnitDelegate += OnSelectUnit;
	}

	public void OnSelectUnit( TroopsItemData pData )
	{
		if( pData.EnemyType == m_eUnit )
		{
			OnSelectUnit();
		}
	}

	public void OnSelectUnit()
	{
		Manager.StartCoroutine( CheckDrop() );
		// Unsubscribing here means the drop check starts once, on the first accepted selection.
		m_pBattleHud.GetBattleTroopSelectionHelper().m_pOnSelectUnitDelegate -= OnSelectUnit;
		SetArrowsVisible( false );
		GetHand().SetTarget( new Vector3( 30f, -25f, 900f ) );
		GetHand().SetVisible( true, true );
		TroopsManager.GetInstance().SetCanSpawn( true );
	}

	private IEnumerator CheckDrop()
	{
		if( m_eUnit == EnemyType.ENEMY_HERO )
		{
			yield return Manager.StartCoroutine( CheckDropHero());
		}
		else
		{
			yield return Manager.StartCoroutine( CheckDropUnit());
		}
	}

	private IEnumerator CheckDropUnit()
	{
		List<BaseUnity> pUnits = GameWorld.GetUnitsManager().GetEnemies();
		TroopsItemData pTroopData = m_pBattleHud.GetTroopIconData( m_eUnit );
		while( true )
		{
			int iCounter = 0;
			// Counts every unit of the type on the field each frame, including any that were there
			// before the step, and passes the inverse of m_bTakeDamage to each.
			foreach( BaseEnemy unit  in pUnits )
			{
				if( unit.m_EnemyType == m_eUnit )
				{
					unit.SetAttackWithDamage( !m_bTakeDamage );
					++iCounter;
				}
			}
			// The icon shows the remainder: amount 5 with 3 on the field shows 2.
			pTroopData.UpdateInfo( m_iAmount - iCounter );
			if( iCounter >= m_iAmount )
			{
				break;
			}
			yield return null;
		}
		if( TroopsManager.GetInstance() )
		{
			TroopsManager.GetInstance().SetEnabled( m_bTroopsInputEnabled );
		}
		OnFinish();
	}

	private IEnumerator CheckDropHero()
	{
		List<BaseUnity> pUnits = GameWorld.GetUnitsManager().GetPlayer();
		bool bFound = false;
		// One more frame passes after the hero is found, and then OnFinish runs.
		while( !bFound )
		{
			foreach( BaseHero pHero in pUnits )
			{
				if( pHero.GetHeroType() == m_eHero &&
				    pHero.IsAlive() )
				{
					pHero.SetAttackWithDamage( !m_bTakeDamage );
					bFound = true;
					break;
				}
			}
			yield return null;
		}
		OnFinish();
	}

	private void OnFinish()
	{
		// With m_bDisableAfter, spawning is set to ENEMY_NAE and the troop bar is hidden;
		// otherwise the bar stays shown.
		if( m_bDisableAfter )
		{
			TroopsManager.GetInstance().SetEnemySpawn( EnemyType.ENEMY_NAE );
			m_pBattleHud.ShowTroopsPart( false );
		}
		else
		{
			m_pBattleHud.ShowTroopsPart( true, true );
		}
		GetHand().SetVisible( false, false );
		GetHand().Clear();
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
		Do();
	}
	
	public void SetManager( MonoBehaviour pManager )
	{
		m_pManager = pManager;
	}
	#endregion
}
