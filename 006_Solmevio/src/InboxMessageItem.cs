/*
 * A list row for one inbox message: the caller fills it through the setters with IDs, sender,
 * subject, date and an open mode. A tap on the row either opens the message's page in a web-view
 * popup or requests the message body from the web service. When the body arrives, the row packs
 * its own label texts plus the body into an InboxMessageData, fires the OnOpenInboxMessage trigger
 * and hands the data to the callback from SetOnClickOpenCallback. SetOrderNumber and SetOpened
 * choose the background toggle state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Globalization;

public class InboxMessageItem : UIListItemContainer
{
	/// <summary>
	/// Exact layout SetDate tries first, parsed with the invariant culture; any other string falls
	/// through to the integer timestamp path.
	/// </summary>
	private const string datePattern = "yyyy-MM-dd HH:mm:ss";

	[SerializeField] private SpriteText m_labelSenderName = null;
	[SerializeField] private SpriteText m_labelSubject = null;
	[SerializeField] private SpriteText m_labelDate = null;
	[SerializeField] private UIButton m_btnDeleteButton = null;
	[SerializeField] private UISimpleSprite m_imgBackground = null;

	/// <summary>
	/// Receives the InboxMessageData built in OnMessageContentLoadComplete, so it is reached only
	/// on the non-web-view open path.
	/// </summary>
	protected CommonDefs.ParameterCommand m_pOnClickOpenCallback = null;
	
	protected int m_iSenderID;
	protected int m_iMessageID;
	/// <summary>
	/// Compared against "webview" by IsOpenWebView; any other value, null included, makes a tap
	/// request the message content instead.
	/// </summary>
	protected string m_sOpenMode;

	private InboxMessageData m_pData;

	void Start()
	{
		// Every pointer event on the row goes to OnClickOpen, which itself keeps only taps.
		SetInputDelegate( OnClickOpen );
	}

	public void SetSenderID( int iID )
	{
		m_iSenderID = iID;
	}

	public void SetMessageID( int iID )
	{
		m_iMessageID = iID;
	}

	public void SetOpenMode( string sOpenMode )
	{
		m_sOpenMode = sOpenMode;
	}

	public void SetSenderName( string sName )
	{
		m_labelSenderName.Text = sName;
	}

	public void SetSubject( string sSubject )
	{
		if( m_labelSubject != null )
		{
			// Trimmed before tag replacement, so the label, and the data later read back from it,
			// carry no surrounding whitespace.
			sSubject = sSubject.Trim();
			m_labelSubject.Text = Lokaki.ReplaceDynamicTags( sSubject );
		}
	}

	public void SetDate( string sDate )
	{
		if( m_labelDate == null )
			return;
		
		DateTime date;
		if( DateTime.TryParseExact( sDate, datePattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out date ) == false )
		{
			// not format (yyyy-MM-dd HH:mm:ss), try from unix timestamp...
			int timestamp = RenrenorStringExtensions.ToInt( sDate, -1 );
			
			if ( timestamp > 0 ) {
				date = UtilityScript.GetUnixDate( timestamp );
			}
			else
			{
				Debug.LogError( "[InboxMessageItem] Date format is wrong! received \"" + sDate + "\", but couldnt convert from Unix (int) nor from Date (yyyy-MM-dd HH:mm:ss)" );
			}
		}
		
		// The date becomes a past-time value that ToDateFormat renders, and that text replaces the
		// <TimePast> tag in localized text 55.
		long timestampUTC = DorvenexUtility.GetServerDatePast( date );
		string timeString = Lokaki.GetText( 55 ).Replace( "<TimePast>", DorvenexUtility.ToDateFormat( timestampUTC, false, 2, true ) );
		m_labelDate.Text = timeString;
	}

	public void SetOnClickOpenCallback( CommonDefs.ParameterCommand callback )
	{
		m_pOnClickOpenCallback = callback;
	}

	protected void OnClickDelete()
	{
		// The row leaves the SocialReportPopup's scroll list at once, without waiting for the
		// server reply to the delete request.
		UIPopupManager.GetPopup<SocialReportPopup>( false ).GetScrollList().RemoveItem( this, true, true );
		WebServiceHandler.GetInstance().DeleteMessage( m_iMessageID, OnDeleteMessageComplete );
	}

	protected void OnClickOpen( ref POINTER_INFO ptr )
	{
		// Presses, drags and other events return here; only a tap opens the message.
		if( ptr.evt != POINTER_INFO.INPUT_EVENT.TAP )
			return;
		
		if( IsOpenWebView() )
		{
			ShowMessageInWebview();
		}
		else
		{
			// Content is fetched only on this path; the web-view path builds its data with an
			// empty body.
			WebServiceHandler.GetInstance().RequestMessageContent( m_iMessageID, OnMessageContentLoadComplete );	
		}
	}

	protected void OnMessageContentLoadComplete( int passed, string act, string result, JsonObjectHelper resultJson )
	{
		// A zero passed flag marks a failed request, and the row then does nothing more.
		if( passed == 0 )
			return;
		
		// The reply's "result" table is read for player_id and an optional message; a missing
		// message leaves the body empty.
		Hashtable data = resultJson.GetHastable( "result" );

		string message = string.Empty;
		if( data.ContainsKey( "message" ) )
		{
			message = data[ "message" ].ToString();
		}
		// The sender ID from the reply replaces the one set through SetSenderID.
		m_iSenderID = System.Convert.ToInt32( data[ "player_id" ] );
		// Name, subject and date are read from the labels, so the subject is already trimmed and
		// tag-replaced and the date is the formatted relative text, not the raw server value.
		InboxMessageData pData = new InboxMessageData( m_iMessageID, m_iSenderID, m_labelSenderName.Text, m_labelSubject.Text, message, m_labelDate.Text );
		RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnOpenInboxMessage, pData );
		
		// Called after the trigger event, so trigger listeners see the data first.
		m_pOnClickOpenCallback( pData );
	}

	protected void ShowMessageInWebview()
	{
		string url = WebServiceHandler.GetInstance().GetWebInboxUrl( m_iMessageID );

		string title = string.Empty;
		if( m_labelSubject != null )
		{
			title = m_labelSubject.Text;
		}

		WebViewPopup.OpenUrl( url, title, new Vector2( .85f, .85f ) );
		// Re-applies the alternating background for this row's Index, which replaces the
		// last-state background that SetOpened(false) may have set.
		SetOrderNumber( Index );

		// Web-view opens carry an empty message body.
		InboxMessageData data = new InboxMessageData( m_iMessageID, m_iSenderID, m_labelSenderName.Text, m_labelSubject.Text, string.Empty, m_labelDate.Text );
		RenrenorTriggerManager.TriggerEvent( RenrenorTriggerManager.EVENT.OnOpenInboxMessage, data );
	}

	protected void OnDeleteMessageComplete( int passed, string act, string result, JsonObjectHelper resultJson )
	{
		if( passed == 0 )
			return;
		
		Debug.Log( "[InboxMessageItem] Message has been deleted!" );
	}

	public void SetOrderNumber( int iNumber )
	{
		if( m_imgBackground != null )
		{
			// Even indices get toggle state 0 and odd ones state 1, e.g. Index 3 gives 3 % 2 = 1.
			int iState = iNumber % 2;
			m_imgBackground.SetToggleState( iState, false );
		}
	}

	public void SetOpened( bool bOpened )
	{
		// Only unopened messages change here: they get the last toggle state, e.g. state 2 of a
		// three-state sprite; opened ones keep what SetOrderNumber set.
		if( bOpened == true )
			return;

		if( m_imgBackground != null )
		{
			int iState = m_imgBackground.States.Length - 1;
			m_imgBackground.SetToggleState( iState, false );
		}
	}

	public bool IsOpenWebView()
	{
		// Exact, case-sensitive match.
		return m_sOpenMode == "webview";
	}
}
