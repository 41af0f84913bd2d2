/*
 * A list row that shows a message body in its sprite text.
 */
using UnityEngine;

public class InboxReaderBodyMessageItem : UIListItemContainer
{
	public void SetMessage( string sMessage )
	{
		this.spriteText.Text = sMessage;
	}
}
