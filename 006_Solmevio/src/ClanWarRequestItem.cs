/*
 * Shows one row of a clan war request list. The owner fills in the clan name, resource values and
 * icon through setters, then wires the remove, accept and row-select buttons with
 * SetInputDelegates. That method sets each button's Data to this item, so one shared handler can
 * tell rows apart. SetClanId resets the row to its unselected, accept-ready look, and SetWaiting
 * swaps the accept button for the waiting label. IsWaiting reads that state back from the accept
 * button. A callback passed to SetOnEnable runs once, at the next enable.
 */
using UnityEngine;

public class ClanWarRequestItem : UIListItemContainer
{
	[SerializeField] private SpriteText 		m_lblClanName;
	[SerializeField] private SpriteText 		m_lblSugarValue;
	[SerializeField] private SpriteText 		m_lblThoriumValue;
	[SerializeField] private SpriteText 		m_lblWaitingInfo;

	[SerializeField] private SimpleSprite 	m_spriteClanIcon;		

	[SerializeField] private UIButton 		m_btnRemove;			
	[SerializeField] private UIButton 		m_btnAccept;

	[SerializeField] private UIButton		m_btnItemSelect;

	[SerializeField] private UISimpleSprite 	m_spriteSelector;
	[SerializeField] private UISimpleSprite	m_spriteBackground;


	private int 						m_iClanId;
	private int 						m_iRequestId;

	private CommonDefs.SimpleCommand	m_delOnEnable;
	
	
	private ClanIcon					m_pClanIcon;

	/// <summary>
	/// Runs the stored callback and then clears it, so it fires only on the first enable after
	/// SetOnEnable. Later enables do nothing until a new callback is set.
	/// </summary>
	private void OnEnable()
	{
		if( m_delOnEnable != null )
		{
			m_delOnEnable();
			m_delOnEnable = null;
		}
	}

	public void SetOnEnable( CommonDefs.SimpleCommand delOnEnable )
	{
		m_delOnEnable = delOnEnable;
	}

	public void SetClanId(int iId, int iRequestId)
	{
		m_iClanId = iId;
		m_iRequestId = iRequestId;

		// These three lines undo SetSelected and SetWaiting, so a row that is given a new id
		// starts unselected and shows the accept button again.
		m_spriteSelector.gameObject.SetActive( false );
		m_lblWaitingInfo.gameObject.SetActive( false );
		m_btnAccept.gameObject.SetActive( true );
	}
	public int GetClanId()
	{
		return m_iClanId;
	}

	public int GetRequestId()
	{
		return m_iRequestId;
	}

	public string GetClanName()
	{
		return m_lblClanName.Text;
	}

	public void SetFrameColor( Color pColor )
	{
		m_spriteBackground.SetColor( pColor );
	}

	public void SetSelected( bool bSelected )
	{
		m_spriteSelector.gameObject.SetActive( bSelected );
	}

	public void SetClanName( string sName )
	{
		m_lblClanName.Text = sName;
	}
	
	public void SetClanSugar(int iValue)
	{
		m_lblSugarValue.Text = UtilityScript.ThousandFormat( (long)iValue, false );
	}

	public void SetClanThorium(int iValue)
	{
		m_lblThoriumValue.Text = UtilityScript.ThousandFormat( (long)iValue, false );
	}

	public void SetInputDelegates(EZInputDelegate delOnRemove, EZInputDelegate delOnAccept, EZInputDelegate delOnClanWarRequestSelect)
	{
		m_btnAccept.Data = this;
		m_btnAccept.SetInputDelegate( delOnAccept );

		m_btnRemove.Data = this;
		m_btnRemove.SetInputDelegate( delOnRemove );

		m_btnItemSelect.Data = this;
		m_btnItemSelect.SetInputDelegate( delOnClanWarRequestSelect );
	}

	public void SetWaiting()
	{
		m_btnAccept.gameObject.SetActive( false );
		m_lblWaitingInfo.gameObject.SetActive( true );
	}

	public bool IsWaiting()
	{
		// Uses activeInHierarchy, so this also returns true when the accept button itself is
		// active but the row or one of its parents is inactive.
		return !m_btnAccept.gameObject.activeInHierarchy;
	}

	public void SetClanIcon( string sLogoPath )
	{
		// Despawns the icon from an earlier call before spawning a new one, so repeated calls
		// leave only one icon under the row.
		if( m_pClanIcon != null )
		{
			m_pClanIcon.Despawn();
		}

		m_pClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon( 1, sLogoPath);
		if( m_pClanIcon != null )
		{
			m_pClanIcon.Start();
			// The spawned icon takes the placeholder sprite's parent, position and size, and the
			// placeholder is then hidden so only the icon shows.
			m_pClanIcon.transform.parent = m_spriteClanIcon.transform.parent;
			m_pClanIcon.transform.localScale = Vector3.one;
			m_pClanIcon.transform.localPosition = m_spriteClanIcon.transform.localPosition;
			m_pClanIcon.SetSize(m_spriteClanIcon.GetSize());
			m_spriteClanIcon.gameObject.SetActive(false);
			MakeChild(m_pClanIcon.gameObject);
		}
	}
}
