// Stand-in for the EZ GUI asset (Above & Beyond Software): UIPanelBase, a screen of the UI that
// the UIPanelManager brings in and dismisses. The game's PanelControllerBase on the same object
// is told of each transition (start and end, show mode, open state).
using UnityEngine;

public class UIPanelBase : MonoBehaviour
{
	/// <summary>
	/// When set, the panel's object is switched off once it is dismissed.
	/// </summary>
	public bool deactivateAllOnDismiss = false;

	protected PanelControllerBase m_pController;

	/// <summary>
	/// Links the panel to its controller.
	/// </summary>
	public virtual void Awake()
	{
		GetPanelController();
	}

	/// <summary>
	/// The game's controller of this panel, or null.
	/// </summary>
	public PanelControllerBase GetPanelController()
	{
		if ( m_pController == null )
		{
			m_pController = GetComponent<PanelControllerBase>();
			if ( m_pController != null )
			{
				m_pController.m_panel = this;
			}
		}
		return m_pController;
	}

	/// <summary>
	/// Shows the panel: the controller is told the transition starts and ends.
	/// </summary>
	public virtual void BringIn( UIPanelManager.SHOW_MODE mode )
	{
		gameObject.SetActive( true );
		PanelControllerBase pController = GetPanelController();
		if ( pController != null )
		{
			pController.SetShowMode( mode );
			pController.SetAnimating( true );
			pController.OnBringInStart();
		}
		if ( pController != null )
		{
			pController.m_bIsOpen = true;
			pController.SetAnimating( false );
			pController.OnBringInEnd();
		}
	}

	/// <summary>
	/// Hides the panel: the controller is told the transition starts and ends.
	/// </summary>
	public virtual void Dismiss( UIPanelManager.SHOW_MODE mode )
	{
		PanelControllerBase pController = GetPanelController();
		if ( pController != null )
		{
			pController.SetShowMode( mode );
			pController.SetAnimating( true );
			pController.OnDismissStart();
		}
		if ( pController != null )
		{
			pController.m_bIsOpen = false;
			pController.SetAnimating( false );
			pController.OnDismissEnd();
		}
		else if ( deactivateAllOnDismiss )
		{
			gameObject.SetActive( false );
		}
	}
}
