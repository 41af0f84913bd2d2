/*
 * Runs the tutorial as an ordered list of chapter types, one chapter at a time. Initialize picks
 * the list: either the full sequence, or one trimmed to the saved progress through GetLastPass and
 * GetTutorialSteps. It then finds or creates the manager object and calls Load. LoadNewChapter
 * creates the chapter at m_iTutorialIndex, hands it this manager and passes OnFinishChapter as its
 * finish callback, so each chapter's Finish advances the index and loads the next. Once past the
 * last chapter, the instance is cleared and the player's tutorial data is set to the cleared value
 * and saved.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[DefineInFile("BattleTutorial")]
public class TutorialBattle : SingletonComponent<TutorialBattle>
{
	public bool m_bRunFirstChapter = true;
	public bool m_bRunSecondChapter = true;
	public bool m_bRunFullScaleChapter = true;

	protected void Start()
	{
		// Turning the first chapter on forces the second on too; turning the second on does not
		// affect the first.
		if (m_bRunFirstChapter)
			m_bRunSecondChapter = true;
	}

	/// <summary>
	/// -1 means no action has been registered yet, so the first RegisterAction records no elapsed
	/// time.
	/// </summary>
	private float m_fLastTime = -1;

	private GameObject m_pTutorialBattleManager;
	private TutorialBattleBase m_pCurrentTutorial;
	private string m_sPartRecorder;


	// References	
	public PanelControllerBase m_EndScreen;
	public UISimpleSprite m_imgFadeImage;
	[HideInInspector]
	public bool m_bHadStartedFromStart;

	/// <summary>
	/// Chapter order. LoadNewChapter creates these types with their parameterless constructors and
	/// casts them to TutorialBattleBase.
	/// </summary>
	private static	List<Type>	m_pFullTutorialSequence = new List<Type>() 
	{ 
		typeof(TutorialBattleChooseName),
		typeof(TutorialBattlePrepareScene),
		typeof(TutorialBattleIntro),
		typeof(TutorialBattleHeroes),
		typeof(TutorialBattleFullScale),
		typeof(TutorialManagementReconstruction),
	};

	private static List<Type> m_pManagementTutorialSequence = new List<Type>()
	{ 
		typeof(TutorialManagementReconstruction),
	};

	private	List<Type>	m_pTutorialSequence;
	private	int			m_iTutorialIndex;

	public static void Initialize(bool bCompleteCicle = true, bool bFromBegin = false)
	{
		TutorialBattle	pManager = GetTutorialPrefab();

		// Starting from the beginning uses the static list itself rather than a copy.
		if (bFromBegin)
			pManager.m_pTutorialSequence = m_pFullTutorialSequence;
		else
			pManager.m_pTutorialSequence = GetTutorialSteps();

		pManager.m_bHadStartedFromStart = bCompleteCicle;

		pManager.Load();
	}

	/// <summary>
	/// Maps saved progress to a chapter list. ManagementReconstruction gives only the management
	/// chapter and ChangeName gives the full list. Any other value gives a copy without the first
	/// entry, so a player who got past naming resumes at TutorialBattlePrepareScene.
	/// </summary>
	public static List<Type> GetTutorialSteps()
	{
		TUTORIAL_TYPE	eLastPass = GetLastPass();

		switch (eLastPass)
		{
		case TUTORIAL_TYPE.ManagementReconstruction:
			{ return m_pManagementTutorialSequence; }

		case TUTORIAL_TYPE.ChangeName:
			{ return m_pFullTutorialSequence; }

		default:{
				// A new list is built so that RemoveAt does not shrink the shared static sequence.
				List<Type>	pNewList = new List<Type>();

				pNewList.AddRange(m_pFullTutorialSequence);
				pNewList.RemoveAt(0);

				return pNewList;
			}
		}
	}

	/// <summary>
	/// Reuses a manager already in the scene. Otherwise it loads the prefab, or builds a bare
	/// object when the prefab is missing; a bare object has no end screen assigned, which Load
	/// then skips.
	/// </summary>
	private static TutorialBattle GetTutorialPrefab()
	{
		TutorialBattle pManager = FindObjectOfType(typeof(TutorialBattle)) as TutorialBattle;

		if (pManager)
			return pManager;

		GameObject	pPrefab = Resources.Load("Tutorial/TutorialBattleManager") as GameObject;
		if (pPrefab != null)
		{
			pPrefab = Instantiate(pPrefab) as GameObject;
			pManager = pPrefab.GetComponent<TutorialBattle>();
		}
		else
		{
			pPrefab = new GameObject("TutorialBattleManager");

			pManager = pPrefab.AddComponent<TutorialBattle>();
		}
		
		pManager.m_pTutorialBattleManager = pPrefab;

		GameRestarter.AddDontDestroy(pPrefab, false);

		return pManager;
	}

	/// <summary>
	/// Calls to this method are kept only where the DEBUG symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public static void Log(string sLog)
	{
		Debug.Log("Tut>> " + sLog);
	}

	private void Load()
	{
		// The end screen is hidden here and shown again by the full-scale chapter's fade step;
		// Load restarts at index 0 of the chosen list.
		if (m_EndScreen != null)
			m_EndScreen.gameObject.SetActive(false);

		m_iTutorialIndex = 0;

		LoadNewChapter();
	}

	private void LoadNewChapter()
	{
		// Also the end case reached from OnFinishChapter: once the index passes the last chapter
		// the tutorial ends, and an empty list ends it at once.
		if (m_iTutorialIndex >= m_pTutorialSequence.Count)
		{
			OnFinishTutorial();
			return;
		}
		
		// Load next 
		m_pCurrentTutorial = Activator.CreateInstance(m_pTutorialSequence[m_iTutorialIndex]) as TutorialBattleBase;
		// Manager is set before Init because chapters start coroutines on it during Init.
		m_pCurrentTutorial.Manager = this;
		// Marks the chapter's type with true before Init, which marks the same type again with
		// false.
		Player.GetInstance().GetData().SetTutorialData(m_pCurrentTutorial.GetTutorialType(), true);
		// If a chapter finishes inside its own Init, OnFinishChapter runs nested within this call.
		m_pCurrentTutorial.Init(OnFinishChapter);
	}

	private void OnFinishChapter()
	{
		m_iTutorialIndex++;
		LoadNewChapter();
	}

	private void OnFinishTutorial()
	{
		ClearInstance();

		// After this, ShouldStart returns false and the tutorial is not started again.
		Player.GetInstance().GetData().TutoData = Defs.TUTORIAL_CLEAR;
		Player.SerializePlayer();
	}

	/// <summary>
	/// Ends only the current chapter: base Skip calls Finish, which invokes OnFinishChapter and
	/// loads the next chapter.
	/// </summary>
	public void Skip()
	{
		if (m_pCurrentTutorial != null)
			m_pCurrentTutorial.Skip();
	}

	public PanelControllerBase GetEndScreen()
	{
		return m_EndScreen;
	}
	public UISimpleSprite GetEndScreenBG()
	{
		return m_imgFadeImage;
	}

	public void RegisterAction(string sActionName)
	{
		string sTimeSince = string.Empty;
		
		// Example: actions registered at 10.0s and 12.5s record the second one as "==> [2.5s] "
		// followed by its name.
		if (m_fLastTime != -1)
			sTimeSince = "[" + (Time.time - m_fLastTime) + "s] ";

		m_sPartRecorder = "==> " + sTimeSince + sActionName;

		m_fLastTime = Time.time;
	}

	public static bool IsRunning()
	{
		return SingletonComponent<TutorialBattle>.GetInstance() != null;
	}

	public static bool IsRunningOnFight()
	{
		if (SingletonComponent<TutorialBattle>.GetInstance() == null)
			return false;

		TUTORIAL_TYPE tutoType = SingletonComponent<TutorialBattle>.GetInstance().m_pCurrentTutorial.GetTutorialType();

		// True only while the current chapter reports one of these five battle types.
		if (tutoType == TUTORIAL_TYPE.BattleSceneLoader ||
			tutoType == TUTORIAL_TYPE.BattleIntro ||
			tutoType == TUTORIAL_TYPE.BattleHeroes ||
			tutoType == TUTORIAL_TYPE.BattleFullScale ||
			tutoType == TUTORIAL_TYPE.BAttleFinish)
		{
			return true;
		}

		return false;
	}

	public static bool IsRunningOnFindMatch()
	{
		return false;
	}

	public static bool ShouldStart()
	{
		string	sTutoData = Player.GetInstance().GetData().TutoData;

		// empty 
		if (string.IsNullOrEmpty(sTutoData))
			return true;

		// cleared already
		if (sTutoData == Defs.TUTORIAL_CLEAR)
			return false;

		// was on some tutorial, so retry
		return true;
	}

	public void SkipFight()
	{

	}

	/// <summary>
	/// Reduces the saved string to three cases. Empty or ChangeName gives ChangeName, and
	/// ManagementReconstruction gives itself. Any other parsed value, such as BattleIntro, gives
	/// BattleSceneLoader, which GetTutorialSteps handles by resuming after the naming chapter.
	/// </summary>
	public static TUTORIAL_TYPE GetLastPass()
	{
		string sTutoData = Player.GetInstance().GetData().TutoData;

		// never started, 
		if (string.IsNullOrEmpty(sTutoData))
			return TUTORIAL_TYPE.ChangeName;

		TUTORIAL_TYPE eLastState = (TUTORIAL_TYPE)UnitsSkinManager.ParseEnum<TUTORIAL_TYPE>(sTutoData);

		switch(eLastState)
		{
			case TUTORIAL_TYPE.ManagementReconstruction:
				{ return TUTORIAL_TYPE.ManagementReconstruction; }

			case TUTORIAL_TYPE.ChangeName:
				{ return TUTORIAL_TYPE.ChangeName; }

			default: { return TUTORIAL_TYPE.BattleSceneLoader; }
		}
	}
}
