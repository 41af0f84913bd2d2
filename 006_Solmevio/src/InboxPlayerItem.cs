/*
 * A checkbox row for one player in a result list: it stores the player ID and name, shows an
 * optional clan name and icon, and a tap on the checkbox sprite toggles a checked flag that the
 * owning screen reads through IsChecked. Every Check or Uncheck, from a tap or from code, first
 * calls the delegate set with SetOnCheckBoxDelegate. OnEnable clears the check and the clan name,
 * so a row reused from a pool starts blank.
 */
using UnityEngine;

public class InboxPlayerItem : UIListItemContainer
{
	[SerializeField] private SpriteText m_labelPlayerName = null;
	[SerializeField] private SpriteText m_labelClanName = null;
	[SerializeField] private GameObject m_gClanIconSpot = null;
	
	[SerializeField] private UITiledSprite m_imgCheckbox = null;
	[SerializeField] private UISimpleSprite m_imgCheck = null;

	private bool m_bChecked = false;
	private int m_iPlayerID;

	private CommonDefs.SimpleCommand m_dOnCheckBox;

	void Awake()
	{
		// Only taps on the checkbox sprite, not on the whole row, toggle the check.
		m_imgCheckbox.SetInputDelegate( OnClickCheck );
	}

	void OnEnable()
	{
		m_bChecked = false;
		m_imgCheck.gameObject.SetActive( false );
		m_labelClanName.Text = string.Empty;
	}

	public bool IsChecked()
	{
		return m_bChecked;
	}

	public int GetPlayerID()
	{
		return m_iPlayerID;
	}

	public void SetPlayerID( int iID )
	{
		m_iPlayerID = iID;
	}

	public string GetPlayerName()
	{
		return m_labelPlayerName.Text;
	}

	public void SetPlayerName( string sPlayerName )
	{
		m_labelPlayerName.Text = sPlayerName;
	}

	public void SetClanName( string sClanName )
	{
		m_labelClanName.Text = sClanName;
	}

	public void SetClanIcon( string sPath )
	{
		// The icon takes the placeholder's local position under the placeholder's parent, is sized
		// 23 by 23, and the placeholder is then hidden; MakeChild attaches the icon to this row. A
		// null from the factory leaves the placeholder as it was.
		ClanIcon clanIcon = ClanIconFactory.GetInstance().SpawnClanIcon( 1, sPath );
		if( clanIcon != null )
		{
			clanIcon.Start();
			m_gClanIconSpot.gameObject.SetActive( true );
			clanIcon.transform.parent = m_gClanIconSpot.transform.parent;
			clanIcon.transform.localScale = Vector3.one;
			clanIcon.transform.localPosition = m_gClanIconSpot.transform.localPosition;
			clanIcon.SetSize( 23, 23 );
			m_gClanIconSpot.gameObject.SetActive( false );
			MakeChild( clanIcon.gameObject );
		}
	}

	public void Check()
	{
		// The delegate fires before the flag changes, so a listener that reads IsChecked still
		// sees the old value.
		if( m_dOnCheckBox != null )
			m_dOnCheckBox();
		
		m_bChecked = true;
		m_imgCheck.gameObject.SetActive( true );
	}

	public void Uncheck()
	{
		if( m_dOnCheckBox != null )
			m_dOnCheckBox();

		m_bChecked = false;
		m_imgCheck.gameObject.SetActive( false );
	}

	protected void OnClickCheck( ref POINTER_INFO ptr )
	{
		if( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )
			return;

		// The same sound plays whether the tap checks or unchecks.
		VelsaniaAudioList.GetInstance().Play( "Click_Positive" );

		if( m_bChecked == true )
			Uncheck();
		else
			Check();
	}

	public void SetOnCheckBoxDelegate( CommonDefs.SimpleCommand dOnCheckBox )
	{
		m_dOnCheckBox = dOnCheckBox;
	}
}
