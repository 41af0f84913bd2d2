/*
 * Shows one clan join request as a list row, with the player's name, a sugar value, accept and
 * reject buttons and a selection highlight. Callers fill it with SetId, SetPlayerName and
 * SetSugarValue, then wire it with SetDelegates and SetData, and the handlers read the ids back
 * through the getters.
 */
using UnityEngine;

public class ClanRequestInfoItem : UIListItemContainer
{
	// unity references

	[SerializeField]
	private	UIButton		m_btnAccept					= null;
	[SerializeField]
	private UIButton		m_btnReject					= null;
	[SerializeField]
	private	SpriteText		m_lblPlayerName				= null;
	[SerializeField]
	private	SpriteText		m_lblSugarValue				= null;
	[SerializeField]
	private	UISimpleSprite	m_spriteSelector			= null;
	[SerializeField]
	private	UIButton		m_btnItemSelect				= null;

	// privates
	int		m_iRequestId	= 0;
	int		m_iPlayerId		= 0;
	protected	string		m_sPlayerName	= null;

	// ---------------------------------------------------------
	// Unity callbacks
	// ---------------------------------------------------------

	void Start()
	{
		// The highlight starts hidden, so a SetSelected(true) made before Start runs is undone
		// here.
		m_spriteSelector.gameObject.SetActive(false);
	}

	/// <summary>
	/// The player id comes first, then the request id.
	/// </summary>
	public void	SetId(int iPlayerId, int iRequestId)
	{
		m_iRequestId = iRequestId;
		m_iPlayerId = iPlayerId;
	}

	public	int	GetPlayerId()
	{
		return m_iPlayerId;
	}

	public	int	GetRequestId()
	{
		return m_iRequestId;
	}

	public	void	SetPlayerName(string sName)
	{
		m_lblPlayerName.Text = sName;
		m_sPlayerName = sName;
	}

	public	string	GetPlayerName()
	{
		return	m_sPlayerName;
	}

	public void	SetSugarValue(string sValue)
	{
		m_lblSugarValue.Text = sValue;
	}

	public	void	SetDelegates(EZInputDelegate delAccept,EZInputDelegate delReject,EZInputDelegate delOnItemSelect)
	{
		m_btnAccept.SetInputDelegate(delAccept);
		m_btnReject.SetInputDelegate(delReject);
		// The select button carries this row as its data, while accept and reject carry whatever
		// SetData supplies.
		m_btnItemSelect.Data = this;
		m_btnItemSelect.SetInputDelegate(delOnItemSelect);
	}

	public	void	SetData(object pData)
	{
		m_btnAccept.Data = pData;
		m_btnReject.Data = pData;
	}

	public	void	SetSelected(bool bSelect)
	{
		m_spriteSelector.gameObject.SetActive(bSelect);
	}
}
