/*
 * Holds the setup for one tutorial step. Most setters return this, so a step can be built in one
 * chained expression that records what to show (message, dialogue, arrows), what to lock, and
 * which analytics and callbacks to run. Configuring a step changes nothing in the game by itself.
 * DoStartDelegate applies the recorded unit, troop, input, camera and zoom changes and fires the
 * start-side analytics and callbacks. DoEndDelegate fires the end-side ones. Buttons, objects and
 * arrows are handled by paired calls, first with false and later with true, which snapshot state
 * and then restore it.
 */
using System;
using System.Collections.Generic;
using Enums.Extensions;
using UnityEngine;

// --------------------------------------------------
// TutorialSetting
// --------------------------------------------------
public class TutorialSettings
{
	#region Enums
	
	/// <summary>
	/// Kind of step. In the code shown, only SetDialogue (Dialog) and SetCameraAnimation
	/// (CameraAnimation) change it from the Custom default.
	/// </summary>
	public enum ActionType
	{
		Dialog, CameraAnimation, Custom, Fade, Command, DoSkill, Wait, GameCamera, DropUnit,
		CollectResource, SelectStructure, DeployUnits, SeAchievements, PurchaseBuilding,
	}

	public enum LOCK_INPUT_TYPE
	{
		Free,					// zero, player can do as he want
		Locked,					// no move at all
		TapToStep,				// full screen button and wait tap to step
	}

	public enum BACK_ACTION
	{
		Default,
		Skip,
		Ignore,
	}
	public enum Character { Queen, Maximus, IronLady, Tmeplar, Gilgamesh, None, };
	/// <summary>
	/// Three-state switch for the lock and behaviour options. None means OnStart leaves that part
	/// of the game as it is, while True or False forces it either way.
	/// </summary>
	private enum Toogler { None, True, False, };
	#endregion
	#region Members
	public string m_sName;

	// --------------------------------------------------
	// OPTIONS
	// --------------------------------------------------

	// True if we should hide Border or not, usualy I want it, except on first tutorials
	public bool m_bShowBorders;
	// Locks player input
	public LOCK_INPUT_TYPE m_eLockInputType = LOCK_INPUT_TYPE.Free;
	// SetAction on Back Key on Android/WP devices
	public BACK_ACTION m_eBackAction = BACK_ACTION.Default;
	// Automatic Finisher (cutscene for example)
	public float m_fAutoFinish = 0.0f;

	// Message on the Queen board. Pass NULL to nonthing, or empty "" string to an empty message
	public string m_sMessage = string.Empty;
	/// <summary>
	/// SetMessage replaces this with Vector3.one when no offset is passed, so zero only remains if
	/// SetMessage is never called.
	/// </summary>
	public Vector3 m_vMessageOffset = UnityEngine.Vector3.zero;
	// Dialogue that self finishes with timer and show animation of the queen talking
	public string m_sDialogueTitle = string.Empty;
	public string m_sDialogueContent = string.Empty;
	public Vector3 m_vDialogueOffset = UnityEngine.Vector3.zero;

	/// <summary>
	/// Argument handed to m_delOnStart. It is cleared together with the delegate after the delegate
	/// runs.
	/// </summary>
	public object m_DataOnStart;
	public object m_DataOnEnd;

	/// <summary>
	/// Event name sent from DoEndDelegate when not empty. It is set by the string overload of
	/// AddAnalytic.
	/// </summary>
	private string m_sAnalyticsEvent = string.Empty;

	public CommonDefs.ParameterCommand m_delOnStart = null;
	public CommonDefs.ParameterCommand m_delOnEnd = null;
	/// <summary>
	/// The simple delegates can hold several targets because AddStartDelegate and AddEndDelegate
	/// combine with +=, while SetStartDelegate and SetEndDelegate overwrite them.
	/// </summary>
	public CommonDefs.SimpleCommand m_delOnStartSimple = null;
	public CommonDefs.SimpleCommand m_delOnEndSimple = null;

	//action stuff
	protected TutorialSettings.ActionType m_eActionType = TutorialSettings.ActionType.Custom;

	//somewhat temporary
	protected TutorialArrowSetting[] m_vArrowSettings;
	/// <summary>
	/// Arrows spawned by SetArrowsVisible(true), indexed like m_vArrowSettings. A slot stays null
	/// where no arrow was spawned.
	/// </summary>
	protected TutorialArrow[] m_vArrows;
	protected UIButton[] m_vButtonsToDisable;
	/// <summary>
	/// Snapshot taken by SetButtonsEnabled(false), one entry per button in m_vButtonsToDisable, so
	/// that SetButtonsEnabled(true) can restore it.
	/// </summary>
	protected UIButton.CONTROL_STATE[] m_vButtonsState;
	protected GameObject[] m_vObjectsToHide;
	/// <summary>
	/// activeSelf snapshot taken by SetObjectsVisible(false), indexed like m_vObjectsToHide.
	/// </summary>
	protected bool[] m_vObjectsState;

	//UNITY ANALYTICS -------------------------------------------------
	protected int[] m_vStep;
	/// <summary>
	/// Parallel to m_vStep: entry i pairs with m_vStep[i], and both arrays are grown together by
	/// AddAnalytic.
	/// </summary>
	protected ANALYTIC_TYPE[] m_vAnalyticType;

	// CINEMATIC -------------------------------------------------
	public PlayerTutorialCamera.CameraAnimation m_eCameraAnimation = PlayerTutorialCamera.CameraAnimation.None;

	// LOCK/UNLOCK BEHAVIORS
	private float m_fZoomPercentValue;
	/// <summary>
	/// Both zoom fields start at -1, set in the constructor. OnStart only zooms when the value is 0
	/// or more, so -1 means no zoom.
	/// </summary>
	private float m_fZoomPercentValueTime;
	private Toogler m_eCauseDamage;
	private Toogler m_eFreezeUnits;
	/// <summary>
	/// Passed to BackBehaviour when units are unfrozen. It is only meaningful together with
	/// m_eFreezeUnits set to False.
	/// </summary>
	private bool m_bSeekAgain;

	private Toogler m_eLockInput;
	private Toogler m_eLockTroopsInput;
	private Toogler m_eLockCamera;

	private Character m_eCurrentCharacter = Character.None;

	#endregion
	#region Logic
	/// <summary>
	/// The -1 sentinel disables the zoom step in OnStart until SetZoomPercent is called.
	/// </summary>
	public TutorialSettings() { m_fZoomPercentValue = m_fZoomPercentValueTime = -1; }
	public TutorialSettings(string sName) : this()
	{
		m_sName = sName;
	}

	public ActionType GetActionType()
	{
		return m_eActionType;
	}

	public Character GetCurrentCharacter()
	{
		return m_eCurrentCharacter;
	}

	public bool HasBorder() { return m_bShowBorders; }
	public bool EndsWithTap() { return m_eLockInputType == LOCK_INPUT_TYPE.TapToStep; }
	public bool IsLockInput() { return m_eLockInputType == LOCK_INPUT_TYPE.Locked; }
	public BACK_ACTION GetBackAction() { return m_eBackAction; }
	/// <summary>
	/// A zero or negative time means the step does not finish on its own.
	/// </summary>
	public bool IsAutoFinish() { return m_fAutoFinish > 0; }
	public bool HasMessage() { return !string.IsNullOrEmpty(m_sMessage); }
	/// <summary>
	/// Both the title and the content must be non-empty. Setting only one of them does not count as
	/// a dialogue.
	/// </summary>
	public bool HasDialogue() { return !(string.IsNullOrEmpty(m_sDialogueTitle) || string.IsNullOrEmpty(m_sDialogueContent)) ; }
	public bool HasArrow()
	{
		// A non-null array whose entries are all null still counts as having no arrow.
		if (m_vArrowSettings != null)
			for (int i = 0; i < m_vArrowSettings.Length; i++)
				if (m_vArrowSettings[i] != null)
					return true;

		return false;
	}
	public TutorialSettings SetBordersVisible(bool bVisible)
	{
		m_bShowBorders = bVisible;
		return this;
	}
	public TutorialSettings SetLocksInput(bool bLockInput)
	{
		// Passing false records a forced unlock for OnStart but leaves m_eLockInputType unchanged.
		// A step already set to Locked or TapToStep keeps that setting.
		m_eLockInput = bLockInput ? Toogler.True : Toogler.False;
		if (bLockInput)
			m_eLockInputType = LOCK_INPUT_TYPE.Locked;
		return this;
	}
	public TutorialSettings SetLocksTroopInput(bool bLockInput)
	{
		m_eLockTroopsInput = bLockInput ? Toogler.True : Toogler.False;
		return this;
	}
	public TutorialSettings SetLockCamera(bool bLock)
	{
		m_eLockCamera = bLock ? Toogler.True : Toogler.False;
		return this;
	}
	public TutorialSettings SetBackAction(BACK_ACTION eAction)
	{
		m_eBackAction = eAction;
		return this;
	}
	public TutorialSettings SetAutoFinish(float fTime)
	{
		m_fAutoFinish = fTime;
		return this;
	}
	public TutorialSettings SetMessage(string sText, Vector3? vOffset = null)
	{
		m_sMessage = sText;
		// A missing offset resets the offset to Vector3.one, not to zero, even if an offset was
		// set earlier.
		if (vOffset.HasValue) m_vMessageOffset = vOffset.Value; else m_vMessageOffset = Vector3.one;
		return this;
	}
	public TutorialSettings SetMessage(int iLokakiId, Vector3? vOffset = null)
	{
		return SetMessage(Lokaki.GetText(iLokakiId), vOffset);
	}
	public TutorialSettings SetDialogue(string sTitle, string sContent, bool bEndWithTap = false, Vector3? vOffset = null, Character eCharacter = Character.Maximus)
	{
		m_eActionType = TutorialSettings.ActionType.Dialog;
		m_sDialogueTitle = sTitle;
		m_sDialogueContent = sContent;
		m_eCurrentCharacter = eCharacter;
		// Passing false leaves any lock type set earlier in place, rather than resetting it to
		// Free.
		if (bEndWithTap)
			m_eLockInputType = LOCK_INPUT_TYPE.TapToStep;
		if (vOffset.HasValue) m_vDialogueOffset = vOffset.Value; else m_vDialogueOffset = Vector3.one;
		return this;
	}
	public TutorialSettings SetDialogue(string sTitle, int iLokakiId, bool bEndWithTap = false, Vector3? vOffset = null, Character eCharacter = Character.Maximus)
	{
		return SetDialogue(sTitle, Lokaki.GetText(iLokakiId), bEndWithTap, vOffset, eCharacter);
	}

	public TutorialSettings AddAnalytic(ANALYTIC_TYPE eAnalyticType, int iStep)
	{
		// The first call creates both arrays. Later calls pass each array to UtilityScript.Merge
		// with a one-element array, which keeps the two in step.
		if (m_vAnalyticType == null)
		{
			m_vAnalyticType = new ANALYTIC_TYPE[]{ eAnalyticType };
			m_vStep = new int[]{ iStep };
		}
		else
		{
			m_vAnalyticType = UtilityScript.Merge(m_vAnalyticType, new ANALYTIC_TYPE[]{ eAnalyticType });
			m_vStep = UtilityScript.Merge(m_vStep, new int[]{ iStep });
		}
		return this;
	}
	public TutorialSettings AddAnalytic(ANALYTIC_TYPE eAnalyticType, float fStep)
	{
		// The float is scaled by 100 and rounded, so 1.5 becomes 150 and 0.004 becomes 0.
		// TriggerAnalytic then ignores a step of 0.
		return AddAnalytic(eAnalyticType, Mathf.RoundToInt(fStep * 100));
	}
	/// <summary>
	/// Replaces any earlier event name. Only one such event is kept per step.
	/// </summary>
	public TutorialSettings  AddAnalytic(string sEventName)
	{
		m_sAnalyticsEvent = sEventName;
		return this;
	}
	
	public TutorialSettings SetCameraAnimation(PlayerTutorialCamera.CameraAnimation eAnimation)
	{
		m_eActionType = TutorialSettings.ActionType.CameraAnimation;
		m_eCameraAnimation = eAnimation;
		return this;
	}
	public TutorialSettings SetAttackWithDamage(bool bCauseDamage)
	{
		m_eCauseDamage = bCauseDamage ? Toogler.True : Toogler.False;
		return this;
	}

	/// <summary>
	/// fValue must be 0 or more for OnStart to apply the zoom. The time is passed on as given.
	/// </summary>
	public TutorialSettings SetZoomPercent(float fValue, float fTime)
	{
		m_fZoomPercentValue = fValue;
		m_fZoomPercentValueTime = fTime;
		return this;
	}
	
	public TutorialSettings SetFreezeUnities(bool bFreeze, bool bSeek = false)
	{
		m_eFreezeUnits = bFreeze ? Toogler.True : Toogler.False;
		m_bSeekAgain = bSeek;
		return this;
	}

	/// <summary>
	/// Applies the recorded lock and behaviour options to the live game. Each block is skipped when
	/// its option is still None or negative, so a step only changes what it set.
	/// </summary>
	private void OnStart()
	{
		// UNITIES SETUP
		if (m_eCauseDamage != Toogler.None || m_eFreezeUnits != Toogler.None)
		{
			// Units from the player, defensor and enemy lists are gathered. Only entries that cast
			// to BaseEnemy are changed, and the rest are skipped.
			List<BaseUnity> aLst = new List<BaseUnity>();
			aLst.AddRange(GameWorld.GetUnitsManager().GetPlayer());
			aLst.AddRange(GameWorld.GetUnitsManager().GetDefensors());
			aLst.AddRange(GameWorld.GetUnitsManager().GetEnemies());
			foreach (BaseUnity entry in aLst)
			{
				BaseEnemy pEnemy = entry as BaseEnemy;

				if (pEnemy == null)
					continue;

				if (m_eCauseDamage != Toogler.None)
					pEnemy.SetAttackWithDamage(m_eCauseDamage == Toogler.True);

				// True stops the enemies' behaviours. False restarts them with m_bSeekAgain. None
				// leaves them running as they are.
				if (m_eFreezeUnits == Toogler.True)
					pEnemy.StopBehaviours();
				else if (m_eFreezeUnits == Toogler.False)
					pEnemy.BackBehaviour(m_bSeekAgain);
			}
		}
		
		if (m_eLockTroopsInput != Toogler.None && TroopsManager.GetInstance())
		{
			// The troop manager is disabled when troop input is locked and enabled when it is
			// forced unlocked.
			TroopsManager.GetInstance().SetEnabled(m_eLockTroopsInput != Toogler.True);
		}
		if (m_eLockInput != Toogler.None)
		{
			CameraInputReceiver pInput = GameWorld.GetInstance().GetMainCamera().m_TargetToFollow.GetComponent<CameraInputReceiver>();
			if (pInput)
				pInput.SetLockMovement(m_eLockInput == Toogler.True);
		}
		// This runs after the input-lock block and also calls SetLockMovement, so when both
		// options are set, the camera setting decides the final movement lock.
		if (m_eLockCamera != Toogler.None)
		{
			PlayerTutorialCamera pCamera = GameWorld.GetInstance().GetMainCamera().GetComponent<PlayerTutorialCamera>();
			if (pCamera)
			{
				bool bCheck = (m_eLockCamera == Toogler.True);
				pCamera.SetLocked(bCheck);
				CameraInputReceiver pInput = GameWorld.GetInstance().GetMainCamera().m_TargetToFollow.GetComponent<CameraInputReceiver>();
				if (pInput)
					pInput.SetLockMovement(bCheck);
			}
		}
		if (m_fZoomPercentValue >= 0)
		{
			DorvenexUtility.CameraZoomPercent(m_fZoomPercentValue, m_fZoomPercentValueTime, null);
		}
	}

	private void OnFinish()
	{
	}
	
	public void SetStartDelegate(CommonDefs.ParameterCommand del, object data)
	{
		m_delOnStart = del;
		m_DataOnStart = data;
	}
	
	public void SetStartDelegate(CommonDefs.SimpleCommand del)
	{
		m_delOnStartSimple = del;
	}

	public TutorialSettings AddStartDelegate(CommonDefs.SimpleCommand del)
	{
		m_delOnStartSimple += del;
		return this;
	}
	
	public void SetEndDelegate(CommonDefs.ParameterCommand del, object data)
	{
		m_delOnEnd = del;
		m_DataOnEnd = data;
	}
	
	public void SetEndDelegate(CommonDefs.SimpleCommand del)
	{
		m_delOnEndSimple = del;
	}
	public TutorialSettings AddEndDelegate(CommonDefs.SimpleCommand del)
	{
		m_delOnEndSimple += del;
		return this;
	}

	public void SetArrowTargets(params TutorialArrowSetting[] vSettings)
	{
		m_vArrowSettings = vSettings;
	}
	public void ArrowTo(Transform pTransform, TutorialArrow.ARROW_POSITION ePos)
	{
		ArrowTo(pTransform, ePos, Vector3.zero);
	}
	public void ArrowTo(Transform pTransform, TutorialArrow.ARROW_POSITION ePos, Vector3 pOffset)
	{
		SetArrowsVisible(false);
		TutorialArrowSetting pS = new TutorialArrowSetting(pTransform, ePos, pOffset);
		SetArrowTargets(pS);
		SetArrowsVisible(true);
	}
	
	public void SetButtonsToDisable(params UIButton[] vButtons)
	{
		m_vButtonsToDisable = vButtons;
	}
	public void SetObjectsToHide(params GameObject[] vObjects)
	{
		m_vObjectsToHide = vObjects;
	}

	/// <summary>
	/// Order: game changes, then start analytics, then the simple callback, then the parameter
	/// callback. Each callback is cleared after it runs, so a second call does not fire it again.
	/// The analytics are not cleared and would fire again.
	/// </summary>
	public void DoStartDelegate()
	{
		OnStart();
		if (m_vAnalyticType != null)
			for (int i = 0; i < m_vAnalyticType.Length; i ++)
				if (m_vAnalyticType[i].Has(ANALYTIC_TYPE.OnStepStart))
					TriggerAnalytic(m_vAnalyticType[i], m_vStep[i]);
		if (m_delOnStartSimple != null)
		{
			m_delOnStartSimple();
			m_delOnStartSimple = null;
		}
		if (m_delOnStart != null)
			{ m_delOnStart(m_DataOnStart); m_delOnStart = null; m_DataOnStart = null; }
	}
	public void DoEndDelegate()
	{
		OnFinish();
		if (m_vAnalyticType != null)
			for (int i = 0; i < m_vAnalyticType.Length; i ++)
				if (m_vAnalyticType[i].Has(ANALYTIC_TYPE.OnStepEnd))
					TriggerAnalytic(m_vAnalyticType[i], m_vStep[i]);
		if (m_delOnEndSimple != null)
			{ CommonDefs.SimpleCommand del = m_delOnEndSimple; m_delOnEndSimple = null; del(); }
		if (m_delOnEnd != null)
			{ CommonDefs.ParameterCommand del = m_delOnEnd; object data = m_DataOnEnd; m_delOnEnd = null; m_DataOnEnd = null; del(data); }

		// The named event fires last, after both end callbacks.
		if (!string.IsNullOrEmpty(m_sAnalyticsEvent))
			EventsHelper.OnFinishBattleTutorialStep(m_sAnalyticsEvent);
	}

	/// <summary>
	/// Steps of 0 or less are dropped. When the flags hold both Start and Finish, only the start
	/// event is sent.
	/// </summary>
	protected void TriggerAnalytic(ANALYTIC_TYPE eAnalyticType, int iStep)
	{
		if (iStep > 0)
		{
			if (eAnalyticType.Has(ANALYTIC_TYPE.Start))
				EventsHelper.OnStartTutorialStep(iStep);
			else if (eAnalyticType.Has(ANALYTIC_TYPE.Finish))
				EventsHelper.OnFinishTutorialStep(iStep);
		}
	}

	public void SetButtonsEnabled(bool bEnabled)
	{
		if (m_vButtonsToDisable == null)
			return;

		// Restoring needs a snapshot of the same length as the button list. Otherwise every button
		// is set to ACTIVE, whatever state it had before.
		if (bEnabled)
		{
			if (m_vButtonsState != null && m_vButtonsState.Length == m_vButtonsToDisable.Length)
			{
				for (int i = 0; i < m_vButtonsToDisable.Length; i++)
					m_vButtonsToDisable[i].SetControlState(m_vButtonsState[i]);
			}
			else
			{
				Debug.LogWarning("Didn't call SetButtonsEnabled(false) before, so SetActive(UIButton.CONTROL_STATE.ACTIVE) to everyone.");
				for (int i = 0; i < m_vButtonsToDisable.Length; i++)
					m_vButtonsToDisable[i].SetControlState(UIButton.CONTROL_STATE.ACTIVE);
			}
		}
		else
		{
			// Every call with false takes a new snapshot. Null buttons are skipped and keep the
			// default value in their slot.
			m_vButtonsState = new UIButton.CONTROL_STATE[m_vButtonsToDisable.Length];
			for(int i = 0; i < m_vButtonsToDisable.Length; i ++)
			{
				if (m_vButtonsToDisable[i] != null)
				{
					m_vButtonsState[i] = m_vButtonsToDisable[i].controlState;
					m_vButtonsToDisable[i].SetControlState(UIButton.CONTROL_STATE.DISABLED);
				}
			}
		}
	}

	public void SetObjectsVisible(bool bVisible)
	{
		if (m_vObjectsToHide == null)
			return;

		// Mirrors SetButtonsEnabled: a snapshot of matching length restores each object's own
		// active flag. Otherwise every object is activated.
		if (bVisible)
		{
			if (m_vObjectsState != null && m_vObjectsState.Length == m_vObjectsToHide.Length)
			{
				for (int i = 0; i < m_vObjectsToHide.Length; i++)
					m_vObjectsToHide[i].SetActive(m_vObjectsState[i]);
			}
			else
			{
				Debug.LogWarning("Didn't call SetObjectsVisible(false) before, so SetActive(true) to everyone.");
				for (int i = 0; i < m_vObjectsToHide.Length; i++)
					m_vObjectsToHide[i].SetActive(true);
			}
		}
		else
		{
			// A new snapshot of activeSelf is taken on every hide. Calling false twice records the
			// already hidden state, so the following true keeps the objects hidden.
			m_vObjectsState = new bool[m_vObjectsToHide.Length];
			for(int i = 0; i < m_vObjectsToHide.Length; i ++)
			{
				if (m_vObjectsToHide[i] != null)
				{
					m_vObjectsState[i] = m_vObjectsToHide[i].gameObject.activeSelf;
					m_vObjectsToHide[i].gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Despawns every arrow in the shared tutorial pool, including arrows spawned by other steps.
	/// Nothing happens when the pool is missing.
	/// </summary>
	public void HideAllArrows()
	{
		SpawnPool pPool = DorvenexPools.GetTutorialArrowPool();
		if (pPool == null)
			return;
		pPool.DespawnAll();
	}
	/// <summary>
	/// Nothing happens when no targets are set or the pool is missing.
	/// </summary>
	public void SetArrowsVisible(bool bVisible)
	{
		if (m_vArrowSettings == null)
			return;

		SpawnPool pPool = DorvenexPools.GetTutorialArrowPool();
		if (pPool == null)
			return;

		if (bVisible)
		{
			// A new array is made on each show, matching m_vArrowSettings index for index.
			// Settings that are null or have no target leave their slot null.
			m_vArrows = new TutorialArrow[m_vArrowSettings.Length];
			for (int  i = 0; i < m_vArrowSettings.Length; i ++)
			{
				if (m_vArrowSettings[i] != null && m_vArrowSettings[i].m_tTarget != null)
				{
					TutorialArrow pArrow = pPool.Spawn<TutorialArrow>();
					if (pArrow != null)
					{
						pArrow.SetTarget(m_vArrowSettings[i]);
						m_vArrows[i] = pArrow;
					}
				}
			}
		}
		else
		{
			if (m_vArrows != null)
			{
				for (int  i = 0; i < m_vArrows.Length; i ++)
				{
					if (m_vArrows[i] != null)
					{
						m_vArrows[i].SetTarget(null);
						pPool.Despawn(m_vArrows[i].gameObject);
						m_vArrows[i] = null;
					}
				}
			}
			else
			{
				// With no record of spawned arrows, the whole pool is cleared, which also removes
				// arrows this step did not spawn.
				pPool.DespawnAll();
				Debug.LogWarning("Calling SetArrowsVisible(false) without calling SetArrowsVisible(true) before! Depawning ALL Arrows just in case");
			}
		}
	}

	/// <summary>
	/// Copies only the display fields, lock type, parameter delegates and their data, plus the
	/// button and object lists. Action type, character, back action, auto-finish, simple delegates,
	/// analytics, arrows and the Toogler options are not copied. A null pOther does nothing.
	/// </summary>
	public void CopyFrom(TutorialSettings pOther)
	{
		if (pOther != null)
		{
			m_bShowBorders = pOther.m_bShowBorders;
			m_eLockInputType = pOther.m_eLockInputType;
			m_sMessage = pOther.m_sMessage;
			m_vMessageOffset = pOther.m_vMessageOffset;
			m_sDialogueTitle = pOther.m_sDialogueTitle; 
			m_sDialogueContent = pOther.m_sDialogueContent;
			m_vDialogueOffset = pOther.m_vDialogueOffset;
			m_DataOnStart = pOther.m_DataOnStart;
			m_DataOnEnd = pOther.m_DataOnEnd;
			m_delOnStart = pOther.m_delOnStart;
			m_delOnEnd = pOther.m_delOnEnd;
		
			if (pOther.m_vButtonsToDisable != null)
			{
				// The existing array is reused when it is at least as long as the source. Only the
				// source's length is copied, so extra trailing entries stay. For example, with 3
				// own buttons and 2 in pOther, index 2 keeps the old button.
				if (m_vButtonsToDisable == null || m_vButtonsToDisable.Length < pOther.m_vButtonsToDisable.Length)
					m_vButtonsToDisable = new UIButton[pOther.m_vButtonsToDisable.Length];
				Array.Copy(pOther.m_vButtonsToDisable, m_vButtonsToDisable, pOther.m_vButtonsToDisable.Length);
			}
			if (pOther.m_vObjectsToHide != null)
			{
				if (m_vObjectsToHide == null || m_vObjectsToHide.Length < pOther.m_vObjectsToHide.Length)
					m_vObjectsToHide = new GameObject[pOther.m_vObjectsToHide.Length];
				Array.Copy(pOther.m_vObjectsToHide, m_vObjectsToHide, pOther.m_vObjectsToHide.Length);
			}
		}
	}
	#endregion
}
