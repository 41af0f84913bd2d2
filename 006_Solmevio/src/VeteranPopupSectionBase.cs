/*
 * Shared behaviour for the tabs of the veteran popup: optional name search, column header
 * placement, player-row clicks, and forwarding of visibility and label changes to the owning
 * VeteranPopup. OnFocus and OnUnfocus are the entry and exit points that subclasses extend, with
 * the search commit delegate added in one and removed in the other. A committed search first goes
 * through the length check in the IKeyFocusable overload and then reaches the virtual string
 * overload that subclasses override. Rows are cloned from the popup's sample view by
 * CreateVeteranPlayerDataView.
 */
using UnityEngine;

public class VeteranPopupSectionBase : AutoReferenceMonoBehaviour
{

	[SerializeField][Header("Text Field")] protected UITextField m_fieldSearch = null;
	[SerializeField] protected GameObject m_pSearchContent = null;

	[SerializeField][Header("Column name")] protected Transform m_tColumnNames = null;
	[IgnoreAutoReference][SerializeField] protected Transform m_tColumnNamesPosition = null;

	protected Transform m_tTitle = null;


	/// <summary>
	/// Data of the row whose action button was last clicked, set by OnClickPlayerActtion and read
	/// by subclasses after they call the base.
	/// </summary>
	protected VeteranPlayerData m_pLatestPlayerAction = null;

	protected void OnDestroy() {
		// Passes this section to the trigger manager on destroy, the same call OnUnfocus makes,
		// pairing with the AddEvent calls subclasses make in OnFocus.
		RenrenorTriggerManager.RemoveEvent( this );
	}

	public void SetTextFieldVisible( bool bVisible )
	{
		if( m_pSearchContent != null )
		{
			m_pSearchContent.SetActive( bVisible );
		}
	}

	/// <summary>
	/// Empty input passes as a reset; input under the minimum name length shows the name-length
	/// message instead of searching; anything else passes.
	/// </summary>
	protected void OnCommitTextField (IKeyFocusable control) {
		string s = control.Content;

		bool bReset = false;
		if (string.IsNullOrEmpty (s)) {
			bReset = true;
		} 
		else if (s.Length < NameValidator.GetCharactersMin ()) {
			bReset = false;
		}
		else {
			bReset = true;
		}
		
		if (bReset) {
			// Example with a minimum of 3: "" and "abc" reach the string overload, while "ab" only
			// raises the popup.
			OnCommitTextField (control.Content);
		}
		else {
			//Spawn illegal string warning message.
			GenericPopup pGenericPopup = GenericPopup.Spawn();
			if( pGenericPopup != null )
			{
				string sMessageOut = Lokaki.GetText( "Profile_NameRequirement" )
					.Replace( "<MinSize>" , UtilityScript.ThousandFormat(NameValidator.GetCharactersMin()) )
						.Replace( "<MaxSize>" , UtilityScript.ThousandFormat(NameValidator.GetCharactersMax()) );
				pGenericPopup.ShowConfirm ( sMessageOut );
			}
		}
	}

	public virtual void OnCommitTextField (string sText) {
		Debug.Log ("commit: " + sText);
	}

	public void SetColumnNamesPosition(Transform tPosition) 
	{
		if (tPosition != null && m_tColumnNames != null) 
		{	
			// Copies the target's world x and y but keeps the header's own z, so moving the header
			// doesn't change its depth.
			Vector3 pPos = tPosition.position;
			pPos.z = m_tColumnNames.position.z;
			m_tColumnNames.position = pPos;
		}
	}

	public virtual void OnFocus() 
	{
		if( m_fieldSearch != null )
		{
			// Added on each focus and removed in OnUnfocus; a subclass overriding these must call
			// the base to keep that pairing.
			m_fieldSearch.AddCommitDelegate( this.OnCommitTextField ); 
			DorvenexUtility.SetupTextFieldForName(m_fieldSearch);
			m_fieldSearch.maxLength = NameValidator.GetCharactersMax();
		}

		if( m_tColumnNames != null )
		{
			// Without a position anchor the header is hidden rather than left where it was.
			if( m_tColumnNamesPosition == null )
			{
				m_tColumnNames.gameObject.SetActive(false);
			}
			else
			{
				m_tColumnNames.gameObject.SetActive(true);

				SetColumnNamesPosition( m_tColumnNamesPosition );
			}

		}
	}

	public virtual void OnUnfocus() 
	{
		if( m_fieldSearch != null )
		{
			m_fieldSearch.RemoveCommitDelegate( this.OnCommitTextField ); 
		}

		SetTextFieldVisible( false );

		RenrenorTriggerManager.RemoveEvent( this );
	}

	public virtual void OnClickPlayerItem( VeteranPlayerDataView pDataView )
	{
		if( pDataView != null )
		{
			if( pDataView.GetVeteranPlayerData() != null )
			{
				PlayerInfo pPlayerInfo = pDataView.GetVeteranPlayerData().GetPlayerInfo();

				// The popup gets the player and the row's GameObject as its UI target before
				// opening; nothing happens if the row has no data or the popup isn't found.
				GenericPlayerActionPopup pPopup = UIPopupManager.GetPopup<GenericPlayerActionPopup>();

				if( pPopup != null )
				{
					pPopup.SetPlayerTarget( pPlayerInfo );

					pPopup.SetUITarget( pDataView.gameObject );

					// Every action (the popup has no profile editing).
					pPopup.SetActions( GenericPlayerActionPopup.ACTION.All );

					pPopup.Open();
				}

			}
		}
	}

	public virtual void OnClickPlayerActtion(VeteranPlayerDataView pDataView) 
	{
		if( pDataView != null )
		{
			m_pLatestPlayerAction = pDataView.GetVeteranPlayerData();
		}
	}

	public virtual void OnClickPlayerActtionCancel(VeteranPlayerDataView pDataView) 
	{
		
	}

	public virtual void OnClickPlayerActtionRemove(VeteranPlayerDataView pDataView) 
	{
		
	}


	/// <summary>
	/// These forwarders look up the VeteranPopup on each call and do nothing when it isn't found.
	/// </summary>
	public void SetActionLabel( string sText )
	{

		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null )
		{
			pPopup.SetActionLabel( sText );
		}
	}

	public void SetActionCancelLabel( string sText )
	{

		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null )
		{
			pPopup.SetActionCancelLabel( sText );
		}
	}


	public void SetRemoveVisible( bool bVisible )
	{
		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null )
		{
			pPopup.SetRemoveVisible( bVisible );
		}
	}

	public VeteranPlayerDataView GetSampleVeteranPlayerDataView() {
		VeteranPlayerDataView pVeteranPlayerDataView = null;

		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null )
		{
			pVeteranPlayerDataView = pPopup.GetSampleVeteranPlayerDataView();
		}

		return pVeteranPlayerDataView;
	}

	public void SetRecruitVisible( bool bVisible )
	{
		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null )
		{
			pPopup.SetRecruitVisible( bVisible );
		}
	}

	public void SetRequestVisible( bool bVisible )
	{
		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null )
		{
			pPopup.SetRequestVisible( bVisible );
		}
	}

	public void SetProgressVisible( bool bVisible ){
		
		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null ){
			pPopup.SetLabelProgressVisible (bVisible);
		}
	}

	public void SetScrollListVisible( bool bVisible ){
		VeteranPopup pPopup = UIPopupManager.GetPopup<VeteranPopup>(true);

		if( pPopup != null ){
			pPopup.SetScrollListVisible (bVisible);
		}
	}

	/// <summary>
	/// Returns null when no parent is given or the popup has no sample view. The clone is
	/// reparented with zero local position and unit local scale, then activated, so it shows even
	/// if the sample object is inactive.
	/// </summary>
	public VeteranPlayerDataView CreateVeteranPlayerDataView( Transform tParent )
	{
		if( tParent == null )
		{
			return null;
		}

		VeteranPlayerDataView pVeteranPlayerDataView = null;

		VeteranPlayerDataView pTemplate = GetSampleVeteranPlayerDataView();

		if( pTemplate != null )
		{
			GameObject pGameObject = (GameObject)Instantiate( pTemplate.gameObject );

			Transform tTransform = pGameObject.transform;

			pVeteranPlayerDataView = pGameObject.GetComponent<VeteranPlayerDataView>();

			tTransform.parent = tParent;
			tTransform.localPosition = Vector3.zero;
			tTransform.localScale = Vector3.one;

			pGameObject.SetActive(true);
		}

		return pVeteranPlayerDataView;
	}
}
