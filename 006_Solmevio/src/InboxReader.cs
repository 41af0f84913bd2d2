/*
 * Shows one opened message and lets the player reply to it or delete it. Show or SetMessageData
 * copies an InboxMessageData into the labels and registers it as the manager's current message.
 * When the message label is paged with more than one page, a page counter appears and drags on an
 * input sprite turn pages. Reply, successful delete and back all clear the manager's list and move
 * to another screen through InboxManager.
 */
using UnityEngine;
using System;

public class InboxReader : InboxContentBase
{
	[SerializeField] private UIButton m_btnReply = null;
	[SerializeField] private UIButton m_btnDelete = null;
	[SerializeField] private SpriteText m_labelSenderName = null;
	[SerializeField] private SpriteText m_labelSubject = null;
	[SerializeField] private VelsaniaSpriteText m_labelMessage = null;
	[SerializeField] private SpriteText m_labelDate = null;
	[SerializeField] private InboxManager m_pInboxManager = null;
	
	[SerializeField] private GameObject m_pPagesView = null;
	[SerializeField] private UISimpleSprite m_pPagesInput = null;
	[SerializeField] private SpriteText m_labelPagesView = null;

	/// <summary>
	/// Where the current drag began; null until the first DRAG event after a press or a page
	/// change, so each page turn needs its own drag distance.
	/// </summary>
	protected Vector3? m_vDragStartPos = null;
	/// <summary>
	/// Time.time of the last page change; drags within PAGE_ANIM_DURATION after it are ignored.
	/// </summary>
	protected float m_fPageChangeTime = 0f;

	private Vector3 DEFAULT_SCROLL_POSITION = new Vector3( 0f, -24.75149f, 0f );
	private Vector3 READER_SCROLL_POSITION = new Vector3( 0f, -49f, 0f );

	private float READER_SCROLL_HEIGHT = 119.23f;
	private float DEFAULT_SCROLL_HEIGHT = 165.9f;

	/// <summary>
	/// Distance a drag must exceed before it turns a page, and also the per-axis threshold that
	/// picks the direction.
	/// </summary>
	private float PAGE_DELTA = 20f;
	/// <summary>
	/// Passed to SetPage as the animation duration and used as the cooldown between turns.
	/// </summary>
	private float PAGE_ANIM_DURATION = 0.2f;

	private InboxMessageData m_pMessageDatas;

	public void Show( InboxMessageData pMessageDatas )
	{
		this.gameObject.SetActive( true );
		SetMessageData( pMessageDatas );
	}
	
	public void Hide()
	{
		this.gameObject.SetActive( false );
	}

	public void SetMessageData( InboxMessageData pMessageDatas )
	{
		// The manager receives the data before the labels are filled.
		m_pInboxManager.SetCurrentMessageDatas( pMessageDatas );
		
		m_pMessageDatas = pMessageDatas;
		m_labelSenderName.Text = pMessageDatas.SenderName;
		m_labelDate.Text = pMessageDatas.Date;
		m_labelSubject.Text = Lokaki.ReplaceDynamicTags( pMessageDatas.Subject );
		m_labelMessage.Text = Lokaki.ReplaceDynamicTags( pMessageDatas.Message );
		
		// For a label that is not paged, the page view is left as it was.
		if( m_labelMessage.IsPagedSprite() )
		{
			if( m_labelMessage.GetTotalPage() > 1 )
				SetPagesViewVisible( true );
			else
				SetPagesViewVisible( false );
		}
	}
	
	public override void OnClickBackButton ()
	{
		base.OnClickBackButton ();
		m_pMessageDatas = null;
		m_pInboxManager.ClearList();
		m_pInboxManager.ShowMain();
	}

	private void OnClickDeleteButton()
	{
		// Uses the held message's ID; the screen changes only on a passed reply, in
		// OnDeleteMessageComplete.
		WebServiceHandler.GetInstance().DeleteMessage( m_pMessageDatas.MessageID, OnDeleteMessageComplete );
	}

	private void OnClickReplyButton()
	{
		m_pInboxManager.ClearList();
		// The reply goes to the message's sender by ID and name, then the compose screen opens in
		// NORMAL mode.
		m_pInboxManager.AddMessageReceiver( new MessageReceiver( m_pMessageDatas.SenderID, m_pMessageDatas.SenderName ) );
		m_pInboxManager.ShowCompose( InboxCompose.ComposeMode.NORMAL );
	}

	private void OnDeleteMessageComplete( int passed, string act, string result, JsonObjectHelper resultJson )
	{
		if( passed == 0 )
			return;
		
		Debug.Log( "[InboxReader] Message has been deleted!" );
		
		m_pMessageDatas = null;
		m_pInboxManager.ClearList();
		m_pInboxManager.ShowMain();
	}

	/// <summary>
	/// The drag delegate is set only while the view is shown and set to null when hidden, so drags
	/// turn pages only for messages with several pages.
	/// </summary>
	protected void SetPagesViewVisible( bool bVisible )
	{
		if( m_pPagesView != null )
		{
			m_pPagesView.SetActive( bVisible );
			
			if( m_pPagesInput != null )
			{
				if( bVisible )
				{
					m_pPagesInput.SetInputDelegate( OnInputSubjectPage );
					UpdatePageView();
				}
				else
					m_pPagesInput.SetInputDelegate( null );
			}
		}
	}
	
	/// <summary>
	/// Pages are zero-based, as UpdatePageView shows them plus one.
	/// </summary>
	protected void SubjectPageNext()
	{
		if( m_labelMessage != null )
			SetSubjectPage( m_labelMessage.GetPage() + 1, true );
	}

	protected void SubjectPagePrevious()
	{
		if( m_labelMessage != null )
			SetSubjectPage( m_labelMessage.GetPage() - 1, true );
	}

	/// <summary>
	/// After each change the drag origin is cleared and the time recorded, so the next turn needs a
	/// new drag that starts once the animation window is over.
	/// </summary>
	protected void SetSubjectPage( int iPage, bool bAnimate )
	{
		if( m_labelMessage != null )
		{
			m_labelMessage.SetPage( iPage, PAGE_ANIM_DURATION, null);
			UpdatePageView();
			
			m_vDragStartPos = null;
			m_fPageChangeTime = Time.time;
		}
	}
	
	protected void UpdatePageView()
	{
		if( m_labelPagesView != null
		   && m_labelMessage != null )
		{
			// Fills localized text 1090 with the one-based current page and the total, e.g. page
			// index 1 of 3 shows 2 and 3.
			string sPageView = Lokaki.GetText( 1090 ).Replace( "<CharAmount>", ( m_labelMessage.GetPage() + 1 ).ToString() ).Replace( "<MaxAmount>", m_labelMessage.GetTotalPage().ToString() );
			m_labelPagesView.Text = sPageView;
		}
	}
	
	protected void OnInputSubjectPage( ref POINTER_INFO ptr )
	{
		// A press forgets any old origin, so the next DRAG event sets a new one.
		if( ptr.evt == Defs.GUI_PRESS_EVENT )
		{
			m_vDragStartPos = null;
		}
		else if( ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG )
		{
			if( ( Time.time - m_fPageChangeTime ) < PAGE_ANIM_DURATION )
				return;
			
			if( !m_vDragStartPos.HasValue )
				m_vDragStartPos = ptr.devicePos;
			
			float fDistance = Vector3.Distance( m_vDragStartPos.Value, ptr.devicePos );
			
			if( fDistance > PAGE_DELTA )
			{
				// Start minus current: e.g. start (100, 50) and current (70, 50) give distance 30
				// and x 30, both above 20, so the next page. A y below -20 also means next; x
				// below -20 or y above 20 means previous.
				Vector3 vDragWay = m_vDragStartPos.Value - ptr.devicePos;
				
				if( vDragWay.x > PAGE_DELTA || vDragWay.y < -PAGE_DELTA )
				{
					VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
					SubjectPageNext();
				}
				else if( vDragWay.x < -PAGE_DELTA || vDragWay.y > PAGE_DELTA )
				{
					VelsaniaAudioList.GetInstance().Play("OnNextHeroHUD");
					SubjectPagePrevious();
				}
			}
		}
	}
}
