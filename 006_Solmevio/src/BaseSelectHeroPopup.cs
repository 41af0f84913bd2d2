/*
 * Abstract full-screen popup that shows one hero at a time from an ordered hero list, with a 3D
 * model from a pool, name, level, experience, attribute bars, boost effect, unlock and level-pack
 * buttons. Arrow clicks pick the neighbouring hero, and AnimateHeroChange spins the current model
 * out; its completion callback OnHideModel calls SetHero, which refreshes the labels and respawns
 * the model through InstantiateHero, then spins it back in. OnWake clears m_eCurrentHero so the
 * first SetHero is never skipped. OnSleep saves the shown hero as the player's current hero when
 * it is unlocked, returns the model to its pool and syncs with the server. Subclasses supply the
 * model scale and start position and may override skill loading and the selected hero.
 */
using System;
using UnityEngine;

public abstract class BaseSelectHeroPopup : BeltaroFullPopup
{
	#region Variables.	

	/// <summary>
	/// Seconds for each half of the change spin and for the change sprite's fade.
	/// </summary>
	protected const float CHANGE_HERO_DURATION			        = 0.4f;

	//INFO CONTROL	
	[SerializeField]
	protected SpriteText m_labelHeroName;
	[SerializeField]
	protected SpriteText m_labelHeroLevel;
	[SerializeField]
	protected UIProgressBar m_barHeroexperience;
	[SerializeField]
	protected SpriteText m_labelHeroLocked;

	[SerializeField]
	protected GameObject m_pSelectHeroNext;
	[SerializeField]
	protected GameObject m_pSelectHeroPrev;

	[SerializeField]
	protected BarInfoItem[] m_vAttributeInfo;

	//3D CONTROL	
	[SerializeField]
	protected AutoSpriteControlBase m_HeroRotateInput;
	[SerializeField]
	protected FindMatchBoostedEffect m_pBoostEffect;
	[SerializeField]
	protected HeroBoosterButton m_pHeroBoostButton;
	[SerializeField]
	protected HeroBuyLevelButton[] m_vHeroBuyLevelButtons;
	[SerializeField]
	protected UIContainer m_pAlignHeroBuyLevel;
	[SerializeField]
	protected HeroUnlockButton m_pHeroUnlockButton;
	[SerializeField]
	protected SpriteText m_labelHeroEventRemaining;

	/// <summary>
	/// Hero whose data and model are shown; SetHero ignores requests for this same value.
	/// </summary>
	protected HeroType m_eCurrentHero						    = HeroType.NOT_DEFINED;
	/// <summary>
	/// Hero picked by the arrows, kept until the spin-out finishes and OnHideModel applies it.
	/// </summary>
	protected HeroType m_eQueueHero					            = HeroType.NOT_DEFINED;
	/// <summary>
	/// Heroes the player owns; a hero is locked when it is not in this list, so a null list locks
	/// every hero.
	/// </summary>
	protected HeroType[] m_vAvailableHero;
	/// <summary>
	/// Fixed order used to cycle heroes with the arrows; index 0 and the last index wrap to each
	/// other.
	/// </summary>
	protected HeroType[] m_vGameHeroes;

	protected VelsaniaTimingChecker m_pUpdateTimer                   = null;

	#region setup hero

	[SerializeField]
	protected Transform m_HeroSpawnPoint;
	protected GameObject m_pHeroInstance;
	protected Renderer m_pHeroRenderer;
	protected Color? m_cOriginalRim;
	protected Color? m_cOriginalTexture;
	/// <summary>
	/// True while a change spin runs; it blocks new changes and drag rotation until the spin-in
	/// completes.
	/// </summary>
	protected bool m_bIsRotatingHero;
	[SerializeField]
	protected SpriteRoot m_spriteHeroChange;

	protected HeroType m_eSelectedHero;
	/// <summary>
	/// Lock state of the hero chosen with the arrows, used for the fake lock where the model is
	/// shown in colour but cannot be rotated.
	/// </summary>
	protected bool m_bIsHeroLocked;
	#endregion

	#endregion

	#region Propiedades

	#endregion

	#region Temporal (Borrar al actualizar)

	protected abstract Vector3 GetHeroModelScale();

	protected abstract Vector3 GetHeroModelInitPos();
	#endregion

	#region Metodos

	protected override void Awake()
	{
		base.Awake();

		// Without hero data the available list stays null, so IsHeroLocked reports every hero
		// locked.
		if (Player.GetInstance().GetHeroData() != null)
		{
			HeroData pHero = Player.GetInstance().GetHeroData();
			m_vGameHeroes = pHero.GetHeroListOrder();
			m_vAvailableHero = pHero.GetAllHeroesAvailable();
		}
		else
		{
			m_vGameHeroes = DorvenexUtility.GameHeroesList();
		}

		if (m_HeroRotateInput != null)
		{
			m_HeroRotateInput.SetInputDelegate(OnHeroInput);
		}
	}

	protected override void Start()
	{
		base.Start();
		// Throttles Update so the event countdown text is refreshed by the timer rather than each
		// frame.
		m_pUpdateTimer = new VelsaniaTimingChecker(10);
		m_pUpdateTimer.SetDelayRate(1f);
		if (m_pHeroBoostButton != null)
		{
			m_pHeroBoostButton.SetBoostChangeDelegate(OnBoostChange);
		}
	}

	protected virtual void Update()
	{
		if (m_pUpdateTimer != null && m_pUpdateTimer.MayEndFrame())
		{
			UpdateTimers();
		}
	}

	void OnEnable()
	{
		//hero fix bug refresh boost
		if (m_pHeroBoostButton != null)
		{
			// Re-reads the boost state each time the popup is enabled.
			OnBoostChange();
		}
	}
    
	protected override void OnDestroy()
	{
		SetHeroInstance(null);
		base.OnDestroy();
	}

	protected override void OnWake()
	{
		base.OnWake();
		if (Player.GetInstance().GetHeroData() != null)
		{
			m_vAvailableHero = Player.GetInstance().GetHeroData().GetAllHeroesAvailable();
		}

		// Reset so SetHero's same-hero guard cannot skip the first hero shown after waking.
		m_eCurrentHero = HeroType.NOT_DEFINED;

		m_bIsHeroLocked = false;
		if (m_spriteHeroChange != null)
		{
			m_spriteHeroChange.gameObject.SetActive(false);
		}

		SetBoosted(false, false);
		UpdateHeroSkin();

		// Paired with RemoveEvent in OnClose.
		RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnHeroRestSpeedupFinish, OnHeroRestSpeedupFinish);
	}

	protected override void AfterWake()
	{
		base.AfterWake();
		// A change spin cut off by closing leaves this flag set, because OnHideModel returns
		// early; clearing it here unblocks changes.
		m_bIsRotatingHero = false;
	}

	protected override void OnClose()
	{
		base.OnClose();
		RenrenorTriggerManager.RemoveEvent(this);
	}

	protected override void OnSleep()
	{
		base.OnSleep();
		StopAllCoroutines();

		// Only an unlocked hero is stored as the player's current hero.
		HeroType eHero = GetHeroTypeSelected();
		if (IsHeroLocked(eHero) == false)
		{
			Player.GetInstance().GetData().SetCurrentHeroType(eHero);
			Player.SerializePlayer();
		}

		// Runs before the model is despawned so the hall building is updated from the selection
		// being left.
		ResetHeroSkin();

		// Despawns from the pool of the hero currently shown, which is the pool it was spawned
		// from in InstantiateHero.
		DorvenexUtility.GetHeroesGUIModelPool(m_eCurrentHero).Despawn(m_pHeroInstance);
		SetHeroInstance(null);

		WebServiceHandler.GetInstance().SyncServer();
	}

	#region Hero Changing Behaviour.

	//	Cambio de heroe
	protected virtual void OnClickHeroPrev()
	{
		VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
		// FindHero with step -1 moves one place back in m_vGameHeroes, wrapping from the first
		// hero to the last.
		HeroType eHero = FindHero(GetHeroType(), -1);
		m_bIsHeroLocked = IsHeroLocked(eHero);
		AnimateHeroChange(eHero);
	}

	protected virtual void OnClickHeroNext()
	{
		VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
		HeroType eHero = FindHero(GetHeroType(), 1);
		m_bIsHeroLocked = IsHeroLocked(eHero);
		AnimateHeroChange(eHero);
	}
	
	protected void OnHeroInput(ref POINTER_INFO ptr)
	{
		if (!MayRotateHero())
		{
			return;
		}

		if (m_pHeroInstance == null)
		{
			return;
		}
		// Drag rotation in degrees per unit of horizontal drag per second; e.g. a drag delta of 10
		// at 0.02 s deltaTime turns the model by 10*30*0.02 = 6 degrees about y, in the opposite
		// sign of the drag.
		float RotationRate     = 30;
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			AnimateHeroOnTap();
		}

		if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			float fDeltaY       = ptr.inputDelta.x;
			Vector3 eulerAngles = m_pHeroInstance.transform.eulerAngles;
			eulerAngles.y      -= fDeltaY * RotationRate * Time.deltaTime;
			m_pHeroInstance.transform.eulerAngles = eulerAngles;
		}
	}

	#endregion

	//Bloquea/Desbloquea al heroe
	public bool IsHeroLocked(HeroType eHero)
	{
		// Set when the hero is found among the owned heroes; the method returns its negation.
		bool bLocked = false;

		//Posición del heroe en el arreglo de Heroes de este jugador, no está bloqueado
		for (int i  = 0, f = (m_vAvailableHero != null) ? m_vAvailableHero.Length : 0; i < f; ++i)
		{
			if (eHero == m_vAvailableHero[i])
			{
				bLocked = true;
				break;
			}
		}

		return bLocked == false;
	}

	//sets hero locked level requirement text
	public void SetHeroLocked(int iRequiredLevel)
	{
		string sLock = null;
		// Zero or negative levels leave the text null, which hides the label; SetHeroLocked(-1) is
		// how callers hide it.
		if (iRequiredLevel > 0)
		{
			sLock	= Lokaki.GetText(829).Replace("<Value>",DorvenexUtility.ToLevelFormat(iRequiredLevel));
		}

		SetHeroLockedText(sLock);
	}

	//Actualiza el texto de bloqueado del heroe a mostrar
	protected void SetHeroLockedText(string sText)
	{
		SpriteText pLabel = GetHeroLockedLabel();
		if (pLabel == null)
		{
			return;
		}

		if (string.IsNullOrEmpty(sText))
		{
			pLabel.gameObject.SetActive(false);
		}
		else
		{
			pLabel.Text = sText;
			pLabel.gameObject.SetActive(true);
		}
	}

	//Etiqueta de bloqueado del heroe
	protected virtual SpriteText GetHeroLockedLabel()
	{
		return m_labelHeroLocked;
	}

	//Actualiza la barra de Exp del heroe
	public void SetHeroExperience(HeroType eHero)
	{
		if (eHero == HeroType.NOT_DEFINED)
		{
			m_barHeroexperience.Value = 0.0f;
			return;
		}

		if (m_barHeroexperience != null)
		{
			float fVal = DorvenexUtility.GetHeroExpProgress(eHero);
			m_barHeroexperience.Value = fVal;
		}
	}

	//flags if hero can be rotated.
	protected bool MayRotateHero()
	{
		if (m_bIsHeroLocked || m_bIsRotatingHero)
		{
			return false;
		}
		return true;
	}

	protected void AnimateHeroChange(HeroType eNewHero)
	{
		// Ignores clicks while a spin is running, so m_eSelectedHero cannot be replaced
		// mid-change.
		if (m_bIsRotatingHero)
		{
			return;
		}

		m_eSelectedHero = eNewHero;
		SetBoosted(false, true);

		// Both arrows stay hidden until the spin-in callback calls CheckChangeButtons.
		m_pSelectHeroPrev.SetActive(false);
		m_pSelectHeroNext.SetActive(false);

		if (m_spriteHeroChange != null)
		{
			m_spriteHeroChange.gameObject.SetActive(true);
			m_spriteHeroChange.SetColor(new Color(1, 1, 1, 0));

			// Fades the change sprite and hides it on completion through OnHideChanger.
			VelsaniaFade.DoAlpha(m_spriteHeroChange, EZAnimation.ANIM_MODE.By,1.0f,0.0f,EZAnimation.circIn, CHANGE_HERO_DURATION,0.2f, null,OnHideChanger);

			Vector3 vInitScale	= (Vector3)m_spriteHeroChange.GetStartSizeScale();
			Vector3 vFinalScale	= vInitScale;
			// The sprite's height is animated to double its start scale while it slides 70 units
			// down from the model start position.
			vFinalScale.y      *= 2;
			m_spriteHeroChange.SetSizeScale(vInitScale);
			AnimateSpriteSizeScale.Do(m_spriteHeroChange,EZAnimation.ANIM_MODE.By,vInitScale,vFinalScale,EZAnimation.expOut, 0.2f,0.1f);
			m_spriteHeroChange.GetTransform().localPosition = GetHeroModelInitPos();
			AnimatePosition.Do(m_spriteHeroChange.gameObject, EZAnimation.ANIM_MODE.To, GetHeroModelInitPos() - new Vector3(0, 70, 0), EZAnimation.linear,
				0.3f,0.1f);
		}

		if (m_pHeroInstance != null)
		{
			// The swap to the new hero happens in OnHideModel, after this spin-out to 360 degrees
			// ends.
			m_bIsRotatingHero = true;

			AnimateRotationEuler.Do(m_pHeroInstance, EZAnimation.ANIM_MODE.To, new Vector3(0, 360, 0),
				EZAnimation.expIn, CHANGE_HERO_DURATION,0, null, OnHideModel);
		}
	}

	//caso que termine la animacion de hero ejecutar lo siguiente
	protected void OnHideChanger(EZAnimation pAnim)
	{
		if (m_spriteHeroChange != null)
		{
			m_spriteHeroChange.gameObject.SetActive(false);
		}
	}

	protected void OnHideModel(EZAnimation pAnim)
	{
		if (m_pHeroInstance != null)
		{
			m_pHeroInstance.gameObject.SetActive(false);
		}

		// When the popup closed during the spin, the new hero is not applied.
		if (IsOpen() == false)
		{
			return;
		}

		SetHero(m_eSelectedHero, m_bIsHeroLocked);	

		if (m_pHeroInstance != null)
		{
			// Spins the new model in by 180 degrees; only its completion clears the rotating flag
			// and shows the arrows again.
			AnimateRotationEuler.Do(m_pHeroInstance, EZAnimation.ANIM_MODE.By,new Vector3(0,0,0), new Vector3(0,180,0),
				EZAnimation.expOut, CHANGE_HERO_DURATION,0, null, delegate(EZAnimation anim)
			                        {
										m_bIsRotatingHero = false;
										CheckChangeButtons();
			                        });
		}
	}
		
	protected void CheckChangeButtons()
	{
		bool bShowPrev  = false;
		bool bShowNext  = false;
		// Both arrows are activated regardless of whether the current hero is first or last, since
		// FindHero wraps.
		bShowPrev       = m_eCurrentHero == m_vGameHeroes[0];
		bShowNext       = m_eCurrentHero == m_vGameHeroes[ m_vGameHeroes.Length - 1];
		m_pSelectHeroPrev.SetActive(true);
		m_pSelectHeroNext.SetActive(true);
	}

	//  instanciando 3d del heroe
	protected void InstantiateHero(bool bLocked=false)
	{
		// Uses m_eCurrentHero, so SetHero must update it before calling this.
		SpawnPool pHeroesPool = DorvenexUtility.GetHeroesGUIModelPool(m_eCurrentHero);

		if ( m_pHeroInstance != null )
		{
			if (pHeroesPool != null)
			{
				// Clears every spawned model of this pool before spawning, so only one copy is
				// active.
				pHeroesPool.DespawnAll();	// Fix for megaspawn bug.
			}
			SetHeroInstance(null);
		}

		if ( pHeroesPool != null )
		{
			SetHeroInstance(pHeroesPool.Spawn( Vector3.zero));
		}


		Transform spinTransform = m_pHeroInstance != null ? m_pHeroInstance.transform : null;
		if ( m_pHeroInstance != null )
		{
			//Antes de instanciar, cambiar la escala y la posicion.
			spinTransform.parent = m_HeroSpawnPoint;
			// Final scale is the subclass's base scale multiplied by the per-hero GUI scale.
			Vector3 vHeroScale      = GetHeroModelScale() * DorvenexUtility.GetHeroesGUIScale(GetHeroType());
			spinTransform.localScale = vHeroScale;
			spinTransform.localPosition = Vector3.zero;
			Animation pAnimation = m_pHeroInstance.GetComponentInChildren<Animation>();
			if (pAnimation != null)
			{
				pAnimation.Play("Find_Match");
			}
		}

		if ( m_pHeroInstance != null )
		{
			spinTransform.localEulerAngles = new Vector3(0f,0f,0f);
			OnAdd3DModelRoot(m_pHeroInstance.gameObject);
		}

		// A fake-locked hero is drawn with its normal colours; rotation is still blocked through
		// MayRotateHero.
		if (IsFakeLock())
		{
			bLocked = false;
		}

		UpdateHeroSkin();


		//Si el heroe requerido esta bloqueado cambiar la textura y color de los efectos RIM.	
		if (bLocked)
		{
			// A locked model gets no rotation input and is painted black through its shared
			// material.
			m_HeroRotateInput.RemoveInputDelegate(OnHeroInput);
			if (m_pHeroRenderer != null)
			{
				// Changing sharedMaterial affects every renderer using that material, which is why
				// RollBackColor writes the saved colours back.
				m_pHeroRenderer.sharedMaterial.SetColor("_Color",Color.black);
				m_pHeroRenderer.sharedMaterial.SetColor("_RimColor",Color.black);
			}
		}
		else
		{
			m_HeroRotateInput.SetInputDelegate(OnHeroInput);

			if (m_pHeroInstance != null)
			{
				// Restores colours only when original values were saved in m_cOriginalRim and
				// m_cOriginalTexture.
				RollBackColor();
			}
		}
	}

	protected void UpdateHeroSkin()
	{
		if (m_pHeroInstance != null)
		{
			SingletonClass<UnitsSkinManager>.GetInstance().UpdateHeroSkin(m_eCurrentHero, m_pHeroInstance);
		}
	}

	protected bool IsFakeLock()
	{
		if (m_bIsHeroLocked)
		{
			return true;
		}
		return false;
	}

	protected bool IsHeroNotUnlockable(HeroType eHeroType)
	{
		// True when the unlock mode from the server definitions is Cash or IAP.
		RESOURCE_TYPE unlockResourceType= WebServiceHandler.GetInstance().m_ServerDefs.GetHeroUnlockMode(eHeroType);
		if (unlockResourceType == RESOURCE_TYPE.Cash || unlockResourceType == RESOURCE_TYPE.IAP)
		{
			return true;
		}
		return false;
	}

	protected void SetHeroInstance(GameObject pHero)
	{
		m_pHeroInstance = pHero;
	}

	protected void RollBackColor()
	{
		if (m_pHeroInstance == null || m_pHeroRenderer == null)
		{
			return;
		}

		if (m_pHeroRenderer.sharedMaterial == null)
		{
			return;
		}
		//RollBack the colors.
		if (m_cOriginalRim != null)
		{
			m_pHeroRenderer.sharedMaterial.SetColor("_RimColor", m_cOriginalRim.Value);
		}
		
		if (m_cOriginalTexture != null)
		{
			m_pHeroRenderer.sharedMaterial.SetColor("_Color",m_cOriginalTexture.Value);
		}
	}

	protected void ResetHeroSkin()
	{
		// Only acts when the first HeroesHall building is of type HeroesHall.
		BaseBuilding pHeroesHall = BuildingsInfoManager.GetInstance().GetFirstBuilding( BUILDING_TYPE.HeroesHall );
		if (pHeroesHall is HeroesHall)
		{
			HeroType eHero              = GetHeroTypeSelected();
			HeroesHall pHallBuilding    = (HeroesHall)pHeroesHall;
			// An unlocked selection becomes the hall's spawned hero; a fake-locked one only
			// refreshes the hall's hero.
			if (!IsHeroLocked(eHero))
			{
				pHallBuilding.SetSpawnedHero(eHero);
			}
			else if (IsFakeLock())
			{
				pHallBuilding.UpdateHero();
			}
			pHallBuilding.CheckIfPlayerHasPoints();
		}
	}

	//Copiado de LevelUpPopup
	//---------------------Aca viene el cambio grande.(PORTAHEROE)
	public HeroType GetHeroType()
	{
		return m_eCurrentHero;
	}

	//Retorna el heroe Actualmente seleccionado.
	public virtual HeroType GetHeroTypeSelected()
	{
		return GetHeroType();
	}

	//iStep = (-1,+1) next or prev
	protected HeroType FindHero( HeroType eHero, int iStep)
	{
		// A hero not found in the list is treated as index 0.
		int index = 0;
		for (int i = 0; i < m_vGameHeroes.Length; ++i)
		{
			if (m_vGameHeroes[i] == eHero)
			{
				index = i;
				break;
			}
		}

		// Wraps both ways; with 5 heroes, index 4 with step +1 gives 5 % 5 = 0, and index 0 with
		// step -1 gives (5 - 1) % 5 = 4.
		if (index + iStep >= 0)
		{
			index = (index + iStep) % m_vGameHeroes.Length;
		}
		else
		{
			index = (m_vGameHeroes.Length + iStep) % m_vGameHeroes.Length;
		}

		return m_vGameHeroes[index];
	}

	//Actualiza el heroe que es seleccionado en el popup
	public virtual void SetHero(HeroType eHero, bool bHeroLocked)
	{
		// NOT_DEFINED and the already shown hero are ignored; callers that must reload the same
		// hero first change m_eCurrentHero.
		if ( eHero == HeroType.NOT_DEFINED || m_eCurrentHero == eHero)
		{
			return;
		}

		m_eCurrentHero = eHero;

		// Labels and attribute bars read m_eCurrentHero, so it is assigned first.
		UpdateHeroInfo();

		//Si no esta bloqueado cargamos sus habilidades
		// LLamar a PlayerData GetHeroInfo(typehero.heroe.tipo).
		HeroInfo pHeroInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
		if (pHeroInfo != null)
		{
			LoadHeroSkills(pHeroInfo, bHeroLocked);
		}
		else if (IsFakeLock())
		{
			// With no saved info and a fake lock, a default hero whose first skill level is -1 is
			// loaded so skills still display.
			HeroInfo pFakeLockedHero = HeroInfo.CreateDefaultHero(eHero);
			pFakeLockedHero.GetAllSkillInfo()[0].SetLevel(-1);
			LoadHeroSkills(pFakeLockedHero, false);
		}
			
		if (m_pHeroBoostButton != null)
		{
			m_pHeroBoostButton.SetHeroInfo(pHeroInfo);
		}

		CheckHeroBoosted();

		//Comprar con dinero.
		if (m_pHeroUnlockButton != null)
		{	//Sólo mostrar este boton si el heroe es comprable con dinero
			// Hidden by default and shown only below when the hero is locked or an event hero and
			// unlocked with Cash or IAP.
			m_pHeroUnlockButton.gameObject.SetActive(false);
		}
		//fix: ref + tool hero event text + event lock shows hero ref progress
		if (bHeroLocked || pHeroInfo.IsEventHero())
		{
			RESOURCE_TYPE unlockResourceType= WebServiceHandler.GetInstance().m_ServerDefs.GetHeroUnlockMode(eHero);
			if (unlockResourceType == RESOURCE_TYPE.Cash || unlockResourceType == RESOURCE_TYPE.IAP)
			{
				if (m_pHeroUnlockButton != null)
				{	//Sólo mostrar este boton si el heroe es comprable con dinero
					m_pHeroUnlockButton.gameObject.SetActive(true);
					m_pHeroUnlockButton.SetHero(eHero);
					m_pHeroUnlockButton.SetDelegateOnBuy(OnHeroLevelBought);
					SetHeroLocked(-1);
				}
			}
			else
			{
				// Other unlock modes show the required Heroes Hall level instead.
				int iReqLevel = Player.GetInstance().GetHeroData().GetHeroesHallRequirement(eHero);
				SetHeroLocked(iReqLevel);
			}
		}
		else
		{
			SetHeroLocked(-1);
		}

		// Spawns the model after m_eCurrentHero is set, because InstantiateHero picks the pool
		// from it.
		InstantiateHero(bHeroLocked);

		UpdateHeroLevelUpButton();

		RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnSelectedHeroChanged, pHeroInfo);
	}

	public virtual void SetHero( HeroType eHero )
	{
		SetHero(eHero, IsHeroLocked(eHero));
	}

	//Carga las habilidades del heroe
	protected virtual void LoadHeroSkills(HeroInfo pHeroInfo, bool bHeroLocked)
	{
	}

	//setea valores de ataque, hp cacc,
	protected void SetHeroAttributesValue(UnitData pData)
	{
		BarInfoItem pBar;
		// Level 0 data of HeroType.MaximumValue gives the caps each bar is divided by; fixed
		// fallbacks apply when it is missing.
		UnitData? pMaxData = GameDataReader.GetHeroData(HeroType.MaximumValue, 0);	// Obtenemos los CGD de los valores máximos que usáremos para determintar el porcentaje de las barras.

		// Hit Point
		pBar = GetBarInfo(0);
		if (pBar != null)
		{
			float fDataAttrib				= pData.GetHealth();
			float fAttriMax					= (pMaxData != null) ? pMaxData.Value.GetHealth() : 750.0f;
			string sName					= Lokaki.GetText(204);
			string sValue					= UtilityScript.ThousandFormat((long)fDataAttrib);
			string sResult					= Lokaki.GetText(346).Replace("<Attribute>",sName)
															.Replace("<Value>",sValue);
			pBar.SetLabelInfo(sResult);
			// Fill is the value over the cap, clamped to 0..1; e.g. 375 health against the 750
			// fallback fills half the bar.
			pBar.SetProgressBarValue(Mathf.Clamp01(fDataAttrib/fAttriMax));
		}

		// Range
		pBar = GetBarInfo(1);
		if (pBar != null)
		{
			float fDataAttrib				= pData.GetRange();
			float fAttriMax					= (pMaxData != null) ? pMaxData.Value.GetRange() : 50.0f;
			string sName					= Lokaki.GetText(206);
			string sValue					= DorvenexUtility.ToRangeFormat(fDataAttrib);
			string sResult					= Lokaki.GetText(346).Replace("<Attribute>",sName)
															.Replace("<Value>",sValue);
			pBar.SetLabelInfo(sResult);
			pBar.SetProgressBarValue(Mathf.Clamp01(fDataAttrib/fAttriMax));
		}

		// Speed
		pBar = GetBarInfo(2);
		if (pBar != null)
		{
			float fDataAttrib				= pData.GetSpeed();
			float fAttriMax					= (pMaxData != null) ? pMaxData.Value.GetSpeed() : TRANSITION_ANIM_OUT_POSITION_X;
			string sName					= Lokaki.GetText(205);
			string sValue					= UtilityScript.ThousandFormatFloat(fDataAttrib);
			string sResult					= Lokaki.GetText(346).Replace("<Attribute>",sName)
															.Replace("<Value>",sValue);
			pBar.SetLabelInfo(sResult);
			pBar.SetProgressBarValue(Mathf.Clamp01(fDataAttrib/fAttriMax));
		}

		// Attack
		pBar = GetBarInfo(3);
		if (pBar != null)
		{
			float fDataAttrib				= pData.GetAttack();
			float fAttriMax					= (pMaxData != null) ? pMaxData.Value.GetAttack() : 120.0f;
			string sName					= Lokaki.GetText(218);
			string sValue					= UtilityScript.ThousandFormat((long)fDataAttrib);
			string sResult					= Lokaki.GetText(346).Replace("<Attribute>",sName)
															.Replace("<Value>",sValue);
			pBar.SetLabelInfo(sResult);
			pBar.SetProgressBarValue(Mathf.Clamp01(fDataAttrib/fAttriMax));
		}

		// Attack Speed
		pBar = GetBarInfo(4);
		if (pBar != null)
		{
			float fDataAttrib				= pData.GetAttackSpeed();
			float fAttriMax					= (pMaxData != null) ? pMaxData.Value.GetAttackSpeed() : 2.0f;	// AttackSpeed es mas rapido mientras mas bajo, pero para el sistema es mejor mientras mas alto. Por esto ponemos el valor mínimo como máximo.
			string sName					= Lokaki.GetText(253);
			string sValue					= UtilityScript.ThousandFormatFloat(fDataAttrib);
			string sResult					= Lokaki.GetText(346).Replace("<Attribute>",sName)
															.Replace("<Value>",sValue);
			pBar.SetLabelInfo(sResult);
			pBar.SetProgressBarValue(Mathf.Clamp01(fDataAttrib/fAttriMax));
		}

		// Damage PSecond
		pBar = GetBarInfo(5);
		if (pBar != null)
		{
			float fDataAttrib				= pData.GetDamagePerSecond();
			float fAttriMax					= (pMaxData != null) ? pMaxData.Value.GetDamagePerSecond() : 60.0f;
			string sName					= Lokaki.GetText(213);
			string sValue					= UtilityScript.ThousandFormatFloat(fDataAttrib);
			string sResult					= Lokaki.GetText(346).Replace("<Attribute>",sName)
															.Replace("<Value>",sValue);
			pBar.SetLabelInfo(sResult);
			pBar.SetProgressBarValue(Mathf.Clamp01(fDataAttrib/fAttriMax));
		}
	}

	//hero fix: atributes with no text
	protected BarInfoItem GetBarInfo(int iIndex)
	{
		if (m_vAttributeInfo == null ||
			iIndex < 0 || iIndex >= m_vAttributeInfo.Length)
		{
			return null;
		}
		return m_vAttributeInfo[iIndex];
	}

	protected void CheckHeroBoosted()
	{
		if (Player.GetInstance().GetHeroData() != null)
		{
			HeroInfo pHero = Player.GetInstance().GetHeroData().GetHeroInfo(m_eCurrentHero);
			// Boost on shows without animation; boost off hides with animation; without hero data
			// it hides without animation.
			if (pHero != null && pHero.HasBoost())
			{
				SetBoosted(true, false);
			}
			else
			{
				SetBoosted(false, true);
			}
		}
		else
		{
			SetBoosted(false, false);
		}
	}

	protected void SetBoosted(bool bVisible, bool bAnim = false)
	{
		if (m_pBoostEffect != null)
		{
			m_pBoostEffect.SetBoosted(GetHeroType(), bVisible, bAnim);
		}
	}

	protected void OnBoostChange()
	{
		CheckHeroBoosted();
	}

	public void AnimateHeroOnTap()
	{
		if (m_pHeroInstance != null)
		{
			Animation pAnimation = m_pHeroInstance.GetComponentInChildren<Animation>();
			if (pAnimation != null)
			{
				// Plays the tap clip and then queues the Find_Match clip to follow it.
				pAnimation.Play("FindMatchAnimation");
				pAnimation.PlayQueued("Find_Match");
			}
		}
	}

	protected virtual void UpdateHeroLevelUpButton()
	{
		if ( m_vHeroBuyLevelButtons == null )
			return;

		// With no server definitions or level packs disabled, every level-pack button is hidden.
		if ( WebServiceHandler.GetInstance().m_ServerDefs == null ||
			 WebServiceHandler.GetInstance().m_ServerDefs.IsLevelUpPackEnabled() == false )
		{
			// Ocultamos los botones
			for ( int i = 0; i < m_vHeroBuyLevelButtons.Length; ++i )
			{
				if ( m_vHeroBuyLevelButtons[i] != null )
					m_vHeroBuyLevelButtons[i].SetVisible(false, false);
			}
		}
		else
		{
			// Actualizamos los botones
			for ( int iIndex = 0; iIndex < m_vHeroBuyLevelButtons.Length; ++iIndex )
			{
				HeroBuyLevelButton pButton = m_vHeroBuyLevelButtons[iIndex];
				if ( pButton != null )
				{
					// Each button gets its array index as pack id; only buttons visible afterwards
					// get the bought callback.
					pButton.SetPackId(iIndex, m_eCurrentHero);

					if ( pButton.IsVisible() )
					{
						pButton.SetChangeDelegate(OnHeroLevelBought);
					}
				}
			}

			if ( m_pAlignHeroBuyLevel != null )
			{
				// Realigns the container after visibility changes.
				m_pAlignHeroBuyLevel.UpdatePosition();
			}
		}
	}

	//Notificacion de que habia comprado el heroe con un level.
	protected virtual void OnHeroLevelBought(HeroType eHero, int iOldLevel, int iNewLevel)
	{
		// An old level of -1 means the hero was just unlocked, so the owned list, lock flag and
		// whole display are rebuilt.
		if (iOldLevel == -1)
		{
			//Guardar posicion del toon
			Vector3 eulerAngles = m_pHeroInstance.transform.localEulerAngles;
			
			//Actualizar los datos
			m_vAvailableHero = Player.GetInstance().GetHeroData().GetAllHeroesAvailable();
			m_bIsHeroLocked = false;
			
			//Forzar el refresho
			m_eCurrentHero = HeroType.NotUsed1;
			SetHero(eHero);
			
			//Restaurar posicion
			m_pHeroInstance.transform.localEulerAngles = eulerAngles;
		}
		else
		{
			// A level-up of an owned hero only refreshes the info, plays the tap animation and
			// rebuilds the pack buttons.
			UpdateHeroInfo();
			AnimateHeroOnTap();
			UpdateHeroLevelUpButton();
		}
	}

	protected void UpdateHeroInfo()
	{
		if (Player.GetInstance().GetHeroData() == null)
		{
			return;
		}

		HeroType eHero = m_eCurrentHero;

		//Cambiar el Nombre del Heroe.
		if (m_labelHeroName != null)
		{		
			m_labelHeroName.Text = DorvenexUtility.HeroTypeToString(eHero);
		}
		
		HeroInfo pHeroInfo = Player.GetInstance().GetHeroData().GetHeroInfo(eHero);
		int iHeroLevel;
		if (pHeroInfo != null)
		{
			iHeroLevel = pHeroInfo.GetLevel();
		}
		else
		{
			// Heroes without saved info are shown at level 0 and their level 0 unit data fills the
			// bars.
			iHeroLevel = 0;
		}

		//Cambiar el Level y la experiencia.
		m_labelHeroLevel.Text = Lokaki.GetText(16).Replace("<Level>",DorvenexUtility.ToLevelFormat(
				iHeroLevel, GameDataReader.GetHeroMaxLevel(eHero)));
		SetHeroExperience(eHero);
		if (m_labelHeroEventRemaining != null)
		{
			// The countdown is shown only during a TRY_HERO event that includes this hero, and
			// only for event heroes.
			if (MayShowEventRemaining() && pHeroInfo != null && pHeroInfo.IsEventHero())
			{
				m_labelHeroEventRemaining.gameObject.SetActive(true);
				UpdateEventRemaining();
			}
			else
			{
				m_labelHeroEventRemaining.gameObject.SetActive(false);
			}
		}
		
		//Cambiar los datos.
		UnitData? pHeroUnitData	= GameDataReader.GetHeroData(eHero, iHeroLevel);
		if (pHeroUnitData != null)
		{
			SetHeroAttributesValue(pHeroUnitData.Value);
		}
	}

	protected void OnHeroRestSpeedupFinish(RenrenorTriggerEvent pEvent)
	{
		// The first event parameter tells whether the rest ended by its timer; only then is the
		// tap animation played.
		bool bFinishByTimer = pEvent.GetParam<bool>(0);
		if (bFinishByTimer)
		{
			AnimateHeroOnTap();
		}
	}

	protected virtual void UpdateTimers()
	{
		UpdateEventRemaining();
	}

	protected bool MayShowEventRemaining()
	{
		bool bShow = false;
		if (SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() == GameEventsManager.EVENT_TYPE.TRY_HERO && 
			SingletonClass<GameEventsManager>.GetInstance().IsHeroInEvent(m_eCurrentHero))
		{
			bShow = true;
		}
		return bShow;
	}
    
	protected void UpdateEventRemaining()
	{
		if (m_labelHeroEventRemaining != null)
		{
			// Remaining seconds of the current event go into the localized countdown text.
			long iSeconds = SingletonClass<GameEventsManager>.GetInstance().CurrentEventRemainingTime();
			string sTimeFormat = Lokaki.GetText(1930).Replace("<Time>", DorvenexUtility.ToDateFormat(
						iSeconds,false, 2, true));
			m_labelHeroEventRemaining.Text = sTimeFormat;
		}
	}
	#endregion
}
