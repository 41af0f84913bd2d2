/*
 * A row naming one message receiver, with a delete button whose click passes this row to the
 * callback set through SetCallbackOnClickDelete. Setting the receiver fills the name label and
 * then widens the background to the container's width plus a small margin.
 */
using UnityEngine;

public class InboxReceiverItem : UIListItemContainer
{
	/// <summary>
	/// Added to the container width, e.g. a container 60 wide gives a background 64 wide; the
	/// background height is kept.
	/// </summary>
	private const int BG_EXTRA_WIDTH = 4;

    [SerializeField] private SpriteText m_labelPlayerName = null;
    [SerializeField] private UIButton m_btnDelete = null;
    [SerializeField] private UITiledSprite m_imgBackground = null;
    [SerializeField] private UIContainer m_pContainer = null;

    [SerializeField] private MessageReceiver m_pMessageReceiver = null;

    private CommonDefs.ParameterCommand m_callbackOnClickDelete = null;

    public MessageReceiver GetMessageReceiver()
    {
        return m_pMessageReceiver;
    }

    public void SetReceiverDatas( MessageReceiver pMessageReceiver )
    {
        m_pMessageReceiver = pMessageReceiver;
        m_labelPlayerName.Text = m_pMessageReceiver.PlayerName;

		UpdateSize();
    }

	public void SetCallbackOnClickDelete( CommonDefs.ParameterCommand callback )
	{
		m_callbackOnClickDelete = callback;
	}

	private void UpdateSize()
	{
		// The container is updated before its size is read for the background.
		m_pContainer.UpdatePosition();

		Vector3 vSize = m_imgBackground.GetSize();
		vSize.x = m_pContainer.GetSize().x + BG_EXTRA_WIDTH;

		m_imgBackground.SetSize( vSize );
	}

    public void EnableDeleteButton()
    {
        m_btnDelete.gameObject.SetActive( true );
    }

    public void DisableDeleteButton()
    {
        m_btnDelete.gameObject.SetActive( false );
    }

    private void OnClickDelete()
    {
		Debug.Log( "[InboxReceiverItem] Delete button clicked!" );

		m_callbackOnClickDelete( this );
    }
}
