/*
 * A popup that announces the start of a clan war, showing both clan names with a clan icon placed
 * above each name. Open shows it at once and fires the war-start event. Queue sets the same labels
 * and icons after queuing the popup, but fires no event. Continue closes it and then opens the
 * clan menu popup.
 */
using UnityEngine;
using System.Collections;

public class ClanWarStartInfoPopup : DorvenexPopupBase 
{
	#region Data Members
	[SerializeField] private SpriteText m_lblMyClanName;
	[SerializeField] private SpriteText m_lblEnemyClanName;
	
	[SerializeField] private UIButton m_btnContinue;
	
	/// <summary>
	/// The icons on display; SetClanIcons despawns both before spawning new ones, so opening again
	/// does not stack them.
	/// </summary>
	private ClanIcon m_pMyClan=null;
	private ClanIcon m_pEnemyClan=null;
	
	private Vector3 CLAN_ICON_OFFSET=new Vector3(0,20,0);
	#endregion
	
	#region Public Methods
	
	public void Open(string sMyClanName,string sEnemyClanName,string sMyClanPath,string sEnemyClanPath)
	{
		Open();
		
		if(m_lblMyClanName!=null)
		{
			m_lblMyClanName.Text=sMyClanName;
		}
		if(m_lblEnemyClanName!=null)
		{
			m_lblEnemyClanName.Text=sEnemyClanName;
		}
		
		SetClanIcons(sMyClanPath,sEnemyClanPath);
		EventsHelper.OnWarStart();
	}
	
	public void Queue(string sMyClanName,string sEnemyClanName,string sMyClanPath,string sEnemyClanPath)
	{
		Queue(null,0);
		
		if(m_lblMyClanName!=null)
		{
			m_lblMyClanName.Text=sMyClanName;
		}
		if(m_lblEnemyClanName!=null)
		{
			m_lblEnemyClanName.Text=sEnemyClanName;
		}
		
		SetClanIcons(sMyClanPath,sEnemyClanPath);
	}
	
	#endregion
	
	#region Private Methods
	
	protected override void Awake()
	{
		base.Awake();
		// The continue handler is wired in Awake, so it is in place before the first Open or
		// Queue.
		m_btnContinue.SetInputDelegate(OnClickContinue);
	}
	
	protected override void OnWake()
	{
		base.OnWake();
		VelsaniaAudioList.GetInstance().Play("Prepare_Battle");
	}
	
	/// <summary>
	/// Spawns type-0 icons from both paths. Each one is parented beside its name label, raised by
	/// half its own height, and scaled to 0.8; an icon 64 units tall sits 32 above its label. A
	/// null spawn leaves that side without an icon.
	/// </summary>
	private void SetClanIcons(string sPathMyClan,string sPathEnemyClan)
	{
		if(m_pMyClan!=null)
		{
			m_pMyClan.Despawn();
			m_pMyClan=null;
		}
		
		if(m_pEnemyClan!=null)
		{
			m_pEnemyClan.Despawn();
			m_pEnemyClan=null;
		}
		
		m_pMyClan=ClanIconFactory.GetInstance().SpawnClanIcon(0,sPathMyClan);
		m_pEnemyClan=ClanIconFactory.GetInstance().SpawnClanIcon(0,sPathEnemyClan);
		
		if(m_pMyClan!=null)
		{
			m_pMyClan.transform.parent=m_lblMyClanName.transform.parent;
			m_pMyClan.transform.localPosition=m_lblMyClanName.transform.localPosition+new Vector3(0,m_pMyClan.height/2);
            m_pMyClan.transform.localScale = Vector3.one;
            m_pMyClan.SetSizeScale(new Vector2(0.8f, 0.8f));
		}
		
		if(m_pEnemyClan!=null)
		{
			m_pEnemyClan.transform.parent=m_lblEnemyClanName.transform.parent;
			m_pEnemyClan.transform.localPosition=m_lblEnemyClanName.transform.localPosition+new Vector3(0,m_pEnemyClan.height/2);
            m_pEnemyClan.transform.localScale=Vector3.one;
            m_pEnemyClan.SetSizeScale(new Vector2(0.8f, 0.8f));
		}
		
	}
	
	private void OnClickContinue(ref POINTER_INFO ptr)
	{
		if(ptr.evt==Defs.GUI_PRESS_EVENT)
		{
			// The popup closes first, then the clan menu opens if the popup manager returns one.
			Close();
			ClanMenuPopup pClanMenuPopup= UIPopupManager.GetPopup<ClanMenuPopup>(false);
			if(pClanMenuPopup!=null)
			{
				pClanMenuPopup.Open(2);
			}
		}
	}
	
	#endregion
}
