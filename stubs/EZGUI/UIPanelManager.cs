// Stand-in for the EZ GUI asset (Above & Beyond Software): UIPanelManager, shows one panel at a
// time among its panels and keeps the history of panels brought in, so MoveBack returns to the
// previous one.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPanelManager : MonoBehaviour
{
	/// <summary>
	/// How a panel comes in or goes: forward when moving on, back when returning.
	/// </summary>
	public enum SHOW_MODE
	{
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack
	}

	protected static UIPanelManager s_pInstance = null;

	/// <summary>
	/// Panel shown at start when no initial panel is set.
	/// </summary>
	public UIPanelBase defaultPanel;

	/// <summary>
	/// Panel shown at start.
	/// </summary>
	public UIPanelBase initialPanel;

	/// <summary>
	/// When set, the panels under the manager are collected at start.
	/// </summary>
	public bool m_scanChildOnStart = true;

	protected bool m_started = false;
	protected List<UIPanelBase> m_vPanels = new List<UIPanelBase>();
	protected List<UIPanelBase> m_vHistory = new List<UIPanelBase>();
	protected UIPanelBase m_pCurrentPanel;

	public static UIPanelManager instance
	{
		get
		{
			if ( s_pInstance == null )
			{
				s_pInstance = (UIPanelManager)FindObjectOfType( typeof( UIPanelManager ) );
			}
			return s_pInstance;
		}
	}

	protected virtual void Awake()
	{
		if ( s_pInstance == null )
		{
			s_pInstance = this;
		}
	}

	protected virtual void OnDestroy()
	{
		if ( s_pInstance == this )
		{
			s_pInstance = null;
		}
	}

	protected virtual IEnumerator Start()
	{
		if ( m_started )
		{
			yield break;
		}
		m_started = true;
		if ( m_scanChildOnStart )
		{
			ScanChildren();
		}
		// The panels start in the same frame; the first one comes in on the next.
		yield return null;
		if ( initialPanel != null )
		{
			BringInImmediate( initialPanel );
		}
		else if ( defaultPanel != null )
		{
			BringInImmediate( defaultPanel );
		}
	}

	protected void ScanChildren()
	{
		foreach ( UIPanelBase pPanel in GetComponentsInChildren<UIPanelBase>( true ) )
		{
			if ( !m_vPanels.Contains( pPanel ) )
			{
				m_vPanels.Add( pPanel );
			}
		}
	}

	/// <summary>
	/// The panel of that name among the manager's panels, or null.
	/// </summary>
	protected virtual UIPanelBase FindPanelByName( string sName )
	{
		foreach ( UIPanelBase pPanel in m_vPanels )
		{
			if ( pPanel != null && pPanel.name == sName )
			{
				return pPanel;
			}
		}
		return null;
	}

	public UIPanelBase CurrentPanel
	{
		get { return m_pCurrentPanel; }
	}

	/// <summary>
	/// Dismisses the current panel and shows this one, which goes on the history.
	/// </summary>
	public void BringIn( UIPanelBase pPanel )
	{
		if ( pPanel == null || pPanel == m_pCurrentPanel )
		{
			return;
		}
		if ( !m_vPanels.Contains( pPanel ) )
		{
			m_vPanels.Add( pPanel );
		}
		UIPanelBase pPrevious = m_pCurrentPanel;
		m_pCurrentPanel = pPanel;
		m_vHistory.Remove( pPanel );
		m_vHistory.Add( pPanel );
		if ( pPrevious != null )
		{
			pPrevious.Dismiss( SHOW_MODE.DismissForward );
		}
		pPanel.BringIn( SHOW_MODE.BringInForward );
	}

	public void BringIn( string sName )
	{
		BringIn( FindPanelByName( sName ) );
	}

	/// <summary>
	/// BringIn without transition time; the stand-in's transitions take none anyway.
	/// </summary>
	public void BringInImmediate( UIPanelBase pPanel )
	{
		BringIn( pPanel );
	}

	/// <summary>
	/// Dismisses the current panel and shows the one before it in the history. False when there
	/// was no panel to dismiss.
	/// </summary>
	public bool MoveBack()
	{
		if ( m_pCurrentPanel == null )
		{
			return false;
		}
		UIPanelBase pLeaving = m_pCurrentPanel;
		m_vHistory.Remove( pLeaving );
		m_pCurrentPanel = m_vHistory.Count > 0 ? m_vHistory[m_vHistory.Count - 1] : null;
		pLeaving.Dismiss( SHOW_MODE.DismissBack );
		if ( m_pCurrentPanel != null )
		{
			m_pCurrentPanel.BringIn( SHOW_MODE.BringInBack );
		}
		return true;
	}

	/// <summary>
	/// Forgets the history; the current panel stays.
	/// </summary>
	public void ClearHistory()
	{
		m_vHistory.Clear();
		if ( m_pCurrentPanel != null )
		{
			m_vHistory.Add( m_pCurrentPanel );
		}
	}
}
