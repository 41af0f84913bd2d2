/*
 * A battle HUD button that lets the player choose a hero and select it for dropping into the
 * fight. Before the battle starts, drag input on the button cycles through the available heroes
 * and wraps at either end. Each switch updates the icons, stores the choice on the player data,
 * and registers handlers so the choice is serialized and synced once the battle starts or a
 * scene-changing popup wakes. After the battle starts, a press toggles hero selection in
 * TroopsManager. While the button is not ready, Update polls a timer to fill the icon by respawn
 * progress and show the seconds left, and the Activate/Deactivate methods switch the price display
 * between its states.
 */
using UnityEngine;

/// <summary>
/// Script for hero dropping button
/// </summary>
public class BattleHeroButtonItemData : TroopsItemData
{
	/// <summary>
	/// The tiled background is shown by the free, oil and deactivated states, and the HC background
	/// only by the crystal state.
	/// </summary>
	[SerializeField] private UITiledSprite m_imgPriceBackground;		// Price background image
	[SerializeField] private UISimpleSprite m_imgPriceBackgroundHC;		// Price background image
	[SerializeField] private UISimpleSprite m_imgHeroDropResource;		// Resource image
	[SerializeField] private SpriteText m_labelHeroDropPrice;			// Price for dropping hero with resource
	[SerializeField] private SpriteText m_labelHeroDropCooldown;		// Cooldown count to display when hero is not ready yet to be dropped
	[SerializeField] private UIContainer m_pHeroDropPriceContainer;		// Container of hero drop price
	[SerializeField] private SimpleSprite m_imgHeroIconFill;
	[SerializeField] private SimpleSprite m_imgHeroIconEmpty;
	[SerializeField] protected GameObject m_imgHeroIconParent;

	/// <summary>
	/// Created in Awake; Update does its cooldown work only on frames where MayEndFrame allows it.
	/// </summary>
	private VelsaniaTimingChecker m_pTimer;
	/// <summary>
	/// Holds the fill and empty sprites captured in Awake, so OnDestroy can still unload their
	/// textures after nulling the fields.
	/// </summary>
	protected SimpleSprite[] m_vHeroIcons;
	/// <summary>
	/// Starts true in Awake, so Update shows no cooldown until SetNotReady is called.
	/// </summary>
	private bool m_bReady = false;
	protected UIDragInputPage m_pHeroInput;

	protected HeroType m_eCurrentHero;
	/// <summary>
	/// Filled in Start only when hero data exists; the cycling methods index it directly and need
	/// it set.
	/// </summary>
	protected HeroType[] m_vAvailableHeroes;

	/// <summary>
	/// While true, a tap before the battle does not select the hero.
	/// </summary>
	protected bool m_bTired = false;

	//Use either this function as initialization
	protected override void Awake()
	{
		base.Awake();

		m_vHeroIcons = new SimpleSprite[] { m_imgHeroIconFill, m_imgHeroIconEmpty };

		m_pTimer = new VelsaniaTimingChecker( 10 );
		m_pTimer.SetDelayRate( 0.1f );

		m_bReady = true;

		if( m_labelHeroDropCooldown != null )
			m_labelHeroDropCooldown.gameObject.SetActive( false );

		// Set up input.
		if( m_btnTroop != null )
		{
			// Clearing the method name and target leaves OnInputHeroIcon, added below, as the
			// handler wired here.
			m_btnTroop.methodToInvoke = string.Empty;
			m_btnTroop.scriptWithMethodToInvoke = null;

			// Do normal input
			m_btnTroop.AddInputDelegate( OnInputHeroIcon );

			// Created only in this branch, the same one that registers OnInputHeroIcon, which uses
			// it without a null check.
			m_pHeroInput = new UIDragInputPage( 30.0f, 0.5f );
		}
	}

	//Use either this function as initialization
	public override void Start()
	{
		base.Start();
		// Set after base.Start so that OnClickTroop compares the selected enemy against
		// ENEMY_HERO.
		m_eType = EnemyType.ENEMY_HERO;

		HeroData pHeroData = Player.GetInstance().GetHeroData();
		if( pHeroData != null )
		{
			m_vAvailableHeroes = pHeroData.GetAllHeroesAvailable( true );
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Drops any pending battle-start or popup handlers so they cannot run on this destroyed
		// button.
		RenrenorTriggerManager.RemoveEvent( this );

		m_imgPriceBackground = null;
		m_imgPriceBackgroundHC = null;
		m_imgHeroDropResource = null;
		m_labelHeroDropPrice = null;
		m_pHeroDropPriceContainer = null;
		m_imgHeroIconFill = null;
		m_imgHeroIconEmpty = null;

		// The array was built in Awake, so its entries survive the field nulling above and their
		// textures still get unloaded.
		for( int i = 0; i < m_vHeroIcons.Length; i++ )
		{
			if( m_vHeroIcons[i] != null )
			{
				m_vHeroIcons[i].UnloadAssetTexture();
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if( m_pTimer != null )
		{
			if( m_pTimer.MayEndFrame() )
			{
				if( !m_bReady )
				{
					float fTime = TroopsManager.GetInstance().GetCurrentRespawnTime();
					float fCooldown = TroopsManager.GetInstance().GetHeroRespawnCooldown();
					// Example: 3 seconds elapsed of a 10 second cooldown fills the icon to 0.3.
					if( fTime < fCooldown )
					{
						float fRate = fTime / fCooldown;
						SetProgressHeroIcon( fRate );
					}
					else
					{
						// Once elapsed time reaches the cooldown, SetReady sets m_bReady and stops
						// these updates.
						SetReady();
					}

					if( m_labelHeroDropCooldown != null )
					{
						float fTimeLeft = fCooldown - fTime;
						if( fTimeLeft <= 0.0f )
						{
							m_labelHeroDropCooldown.gameObject.SetActive( false );
						}
						else
						{
							// Example: 2.3 seconds left rounds up to 3 and shows "3"; at zero or
							// below the label is hidden instead.
							fTimeLeft = Mathf.Ceil( fTimeLeft );
							string szTime = fTimeLeft.ToString( "0" );
							m_labelHeroDropCooldown.gameObject.SetActive( true );
							m_labelHeroDropCooldown.Text = szTime;
						}
					}
				}
			}
		}
	}

	public void SetReady( bool bScale = true )
	{
		SetProgressHeroIcon( 1.0f );

		m_bReady = true;
		// Scales to 1.1 over 0.1 s, then plays two bounce tweens at delays of 0.11 and 0.21 s;
		// with bScale false every target is Vector3.one.
		AnimateScale.Do( m_imgHeroIconParent.gameObject, EZAnimation.ANIM_MODE.To, ( bScale == true ) ? ( Vector3.one * 1.1f ) : ( Vector3.one ), EZAnimation.linear, 0.1f, 0.0f, null, null );
		AnimateScale.Do( m_imgHeroIconParent.gameObject, EZAnimation.ANIM_MODE.By, ( bScale == true ) ? ( Vector3.one * 1.15f ) : ( Vector3.one ), Vector3.one, EZAnimation.bounceInOut, 0.1f, 0.11f, null, null );
		AnimateScale.Do( m_imgHeroIconParent.gameObject, EZAnimation.ANIM_MODE.By, ( bScale == true ) ? ( Vector3.one * 1.15f ) : ( Vector3.one ), Vector3.one, EZAnimation.bounceInOut, 0.1f, 0.21f, null, null );
	}

	public void SetNotReady()
	{
		// The cooldown display restarts on the next timer frame that Update handles.
		m_bReady = false;
	}

	protected void SetProgressHeroIcon( float fPercentage )
	{
		if( m_imgHeroIconFill == null )
			return;

		// The fraction of the fill sprite to show, from 0 to 1.
		m_imgHeroIconFill.TruncateTop( fPercentage );
	}

	/// <summary>
	/// Hides the resource icon and leaves the price text unchanged.
	/// </summary>
	public void ActivateFreeHeroDrop()
	{
		if( m_labelHeroDropPrice == null )
			return;

		m_labelHeroDropPrice.SetColor( Color.white );

		if( m_imgHeroDropResource != null && m_imgHeroDropResource.gameObject != null )
		{
			m_imgHeroDropResource.gameObject.SetActive( false );
		}

		m_imgPriceBackgroundHC.gameObject.SetActive( false );
		m_imgPriceBackground.gameObject.SetActive( true );

		m_pHeroDropPriceContainer.UpdatePosition();
	}

	public void ActivateOilHeroDrop( int iPrice )
	{
		if( m_labelHeroDropPrice == null )
			return;

		m_labelHeroDropPrice.SetColor( Color.white );
		m_imgHeroDropResource.gameObject.SetActive( true );
		m_imgPriceBackgroundHC.gameObject.SetActive( false );
		m_imgPriceBackground.gameObject.SetActive( true );
		m_labelHeroDropPrice.Text = UtilityScript.ThousandFormat( iPrice, false );
		// Oil uses sprite state 1 at width 7.5, while the crystal and deactivated states use state
		// 0 at width 9.
		m_imgHeroDropResource.SetState( 1 );
		m_imgHeroDropResource.width = 7.5f;
		m_imgHeroDropResource.UpdateCamera();
		m_pHeroDropPriceContainer.UpdatePosition();
	}

	public void ActivateCrystalHeroDrop( int iPrice )
	{
		m_labelHeroDropPrice.SetColor( Color.white );
		m_imgHeroDropResource.gameObject.SetActive( true );
		m_imgPriceBackgroundHC.gameObject.SetActive( true );
		m_imgPriceBackground.gameObject.SetActive( false );
		m_labelHeroDropPrice.Text = UtilityScript.ThousandFormat( iPrice, false );
		m_imgHeroDropResource.SetState( 0 );
		m_imgHeroDropResource.width = 9.0f;
		m_imgHeroDropResource.UpdateCamera();
		m_pHeroDropPriceContainer.UpdatePosition();
	}

	public void DeactivateHeroDrop( int iPrice )
	{
		// Shows the price in light red on the tiled background.
		m_labelHeroDropPrice.SetColor( Defs.GUI_LIGHT_RED_COLOR );
		m_imgHeroDropResource.gameObject.SetActive( true );
		m_imgPriceBackgroundHC.gameObject.SetActive( false );
		m_imgPriceBackground.gameObject.SetActive( true );
		m_labelHeroDropPrice.Text = UtilityScript.ThousandFormat( iPrice, false );
		m_imgHeroDropResource.SetState( 0 );
		m_imgHeroDropResource.width = 9.0f;
		m_imgHeroDropResource.UpdateCamera();
		m_pHeroDropPriceContainer.UpdatePosition();
	}

	public void SetHero( HeroType eHero, AvailableSkin eSkin )
	{
		if( m_imgHeroIconFill != null )
		{
			// The true flag requests the fill texture and the false flag below requests the empty
			// one; a null texture hides that sprite.
			Texture2D pTex = DorvenexUtility.GetGUISkinTexture( eHero, eSkin, true );
			if( pTex != null )
			{
				m_imgHeroIconFill.gameObject.SetActive( true );
				m_imgHeroIconFill.SetTexture( pTex );
			}
			else
			{
				m_imgHeroIconFill.gameObject.SetActive( false );
			}
		}

		if( m_imgHeroIconEmpty != null )
		{
			Texture2D pTex = DorvenexUtility.GetGUISkinTexture( eHero, eSkin, false );
			if( pTex != null )
			{
				m_imgHeroIconEmpty.gameObject.SetActive( true );
				m_imgHeroIconEmpty.SetTexture( pTex );
			}
			else
			{
				m_imgHeroIconEmpty.gameObject.SetActive( false );
			}
		}

		// Stored before the stamina check so that GetHeroIndex and SetHeroIndex see the new hero.
		m_eCurrentHero = eHero;
		
		// A newly set hero starts with a full icon.
		SetHeroProgression( 1.0f );

		// Without stamina, m_bTired keeps whatever value it had before.
		if( DorvenexUtility.UsesHeroStamina() )
		{
			HeroData pHeroData = Player.GetInstance().GetHeroData();
			if( pHeroData != null )
			{
				HeroInfo pHero = pHeroData.GetHeroInfo( eHero );
				if( pHero != null )
				{
					SetHeroTired( pHero.IsTired() );
				}
			}
		}
	}

	public void SetHeroProgression( float fValue )
	{
		if( m_imgHeroIconFill == null )
			return;

		m_imgHeroIconFill.TruncateTop( fValue );
	}
	
	public override void OnClickTroop()
	{
		if( TroopsManager.GetInstance() != null )
		{
			VelsaniaAudioList.GetInstance().Play( "Click_Positive" );

			// Pressing while the hero is already selected clears the choice to ENEMY_NAE;
			// otherwise it selects the hero.
			EnemyType eEnemy = ( TroopsManager.GetInstance().GetSelectedEnemy() == m_eType ) ? ( EnemyType.ENEMY_NAE ) : ( m_eType );
			TroopsManager.GetInstance().SetEnemySpawn( eEnemy );

			if( m_delOnSelectTroop != null )
				m_delOnSelectTroop( this, m_imgHeroIconFill );

            TutorialMisc.Finish( "SecondBattle_Hint1" );
		}
	}

	protected void OnInputHeroIcon( ref POINTER_INFO ptr )
	{
		// After the battle starts, only press events count. Before it, the drag pager decides
		// between paging and a tap.
		if( BattleInspector.GetInstance().IsBattleStarted() )
		{
			if( ptr.evt == Defs.GUI_PRESS_EVENT )
			{
				OnClickTroop();
			}
		}
		else
		{
			switch( m_pHeroInput.OnInput( ref ptr ) )
			{
			case UIDragInputPage.RESULT.PAGE_UP:
				{
                    VelsaniaAudioList.GetInstance().Play( "OnNextHeroHUD" );
					// Resets the pager before switching so the next drag is measured from scratch.
					m_pHeroInput.Reset();
					SelectHeroNext();
				}
				break;

			case UIDragInputPage.RESULT.PAGE_DOWN:
				{
                    VelsaniaAudioList.GetInstance().Play( "OnNextHeroHUD" );
					m_pHeroInput.Reset();
					SelectHeroPrev();
				}
				break;

			case UIDragInputPage.RESULT.INPUT_VALID:
				{
					// A tap selects the hero only when GetRevengeLogId is negative and the hero is
					// not tired.
					if( GameModeChanger.GetRevengeLogId() < 0 && !m_bTired )
					{
						OnClickTroop();
					}
				}
				break;
			}
		}
	}

	public int GetHeroIndex() 
	{
		// Falls back to 0 when the current hero is not in the list, so the next hero then becomes
		// index 1.
		int iIndex = 0;
		for( int i = 0; i < m_vAvailableHeroes.Length; i++ )
		{
			if( m_eCurrentHero.Equals( m_vAvailableHeroes[i] ) )
			{
				iIndex = i;
				break;
			}
		}
		return iIndex;
	}

	protected bool SetHeroIndex( int iIndex )
	{
		// An out-of-range index changes nothing and reports no switch.
		if( iIndex < 0 || iIndex >= m_vAvailableHeroes.Length )
			return false;

		HeroType eHero = m_vAvailableHeroes[iIndex];
		AvailableSkin eSkin = AvailableSkin.Default;

		HeroData pHeroData = Player.GetInstance().GetHeroData();
		if( pHeroData != null )
		{
			eSkin = pHeroData.GetHeroSkin( eHero );
		}

		// Compared before SetHero overwrites m_eCurrentHero.
		bool bSwitched = ( ( eHero == m_eCurrentHero ) == false );
		SetHero( eHero, eSkin );
		// The choice is saved to disk and the server later, through SaveHero.
		Player.GetInstance().GetData().SetCurrentHeroType( eHero );

		return bSwitched;
	}

	protected void SelectHeroNext()
	{
		int iIndex = GetHeroIndex();
		// Example: with 4 heroes, index 3 wraps to 0.
		iIndex = ( iIndex + 1 ) % m_vAvailableHeroes.Length;

		bool bSwitched = SetHeroIndex( iIndex );
		if( bSwitched )
		{
			// Removing first keeps repeated switches from stacking duplicate handlers.
			RenrenorTriggerManager.RemoveEvent( this );
			RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnBattleStart, OnBattleStart );
			RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnPopupOnWake, OnPopupOnWake );
		}
	}

	protected void SelectHeroPrev()
	{
		int iIndex = GetHeroIndex();
		// Adding the length avoids a negative index: with 4 heroes, index 0 goes to (0 - 1 + 4) %
		// 4 = 3.
		iIndex = ( iIndex - 1 + m_vAvailableHeroes.Length ) % m_vAvailableHeroes.Length;

		bool bSwitched = SetHeroIndex( iIndex );
		if( bSwitched )
		{
			RenrenorTriggerManager.RemoveEvent( this );
			RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnBattleStart, OnBattleStart );
			RenrenorTriggerManager.AddEvent( RenrenorTriggerManager.EVENT.OnPopupOnWake, OnPopupOnWake );
		}
	}

	protected void OnPopupOnWake( RenrenorTriggerEvent pEvent )
	{
		UIPopup pPopup = pEvent.GetParam<UIPopup>();
		// Only scene-changing popups trigger the save.
		if( pPopup is SceneChangingPopup )
		{
			StartSerializeHero();
		}
	}

	protected void OnBattleStart( RenrenorTriggerEvent pEvent )
	{
		StartSerializeHero();
	}

	protected void StartSerializeHero()
	{
		// Unregisters both handlers so one switch leads to a single save, whichever event fires
		// first.
		RenrenorTriggerManager.RemoveEvent( this );

		SaveHero();
	}

	protected void SaveHero()
	{
		// Serialize
		Player.SerializePlayer();

		// Sync server
		WebServiceHandler.GetInstance().SyncServer(
			-1,
			( passed, act, result, resultJson ) =>
			{
				if( passed == 0 )
				{
					// When passed is 0, SaveHero runs again after 1 second, serializing again
					// before syncing.
					Scheduler.Execute( new CommonDefs.SimpleCommand( SaveHero ), 1.0f );
				}
			}
		);
	}

	public void SetHeroTired( bool bTired )
	{
		m_bTired = bTired;

		if( TroopsManager.GetInstance() != null )
		{
			// Clears the lock first and sets it again below only for a tired hero, so picking a
			// rested hero releases it.
			TroopsManager.GetInstance().SetSpawnLocked( "TiredHeroSelected", false );
		}

		if( m_labelHeroDropPrice != null )
		{
			if( bTired )
			{
				// Replaces the price text with a localized string in light red and locks spawning.
				m_labelHeroDropPrice.Text = Lokaki.GetText( 1862 );
				m_labelHeroDropPrice.Color = Defs.GUI_LIGHT_RED_COLOR;
				
				if( TroopsManager.GetInstance() != null )
				{
					TroopsManager.GetInstance().SetSpawnLocked( "TiredHeroSelected", true );
				}
			}
			else
			{
				m_labelHeroDropPrice.SetColor( Color.white );
				m_labelHeroDropPrice.Text = Lokaki.GetText( 24 );
			}
		}

		if( m_imgHeroIconFill != null )
		{
			// Hides the fill icon while the hero is tired.
			m_imgHeroIconFill.gameObject.SetActive( !bTired );
		}
	}
}
