/*
 * Tutorial step of type Custom: StartStep runs the start delegates and then Do, which is empty,
 * and this class never fires its end delegate.
 */
using UnityEngine;

/// <summary>
/// TutorialSettingsCustom.
/// Implement your own steps here
/// </summary>
public class TutorialSettingsCustom : TutorialSettings, ITutorialStep
{
	private MonoBehaviour m_pManager;
	
	public TutorialSettingsCustom( string sName ) : base( sName )
	{
		m_eActionType = ActionType.Custom;
	}
	
	public void Do()
	{
		
	}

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
}
