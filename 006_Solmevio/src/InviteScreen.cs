/*
 * Base for player-list screens that share a float menu whose third button invites the selected
 * player to the local player's clan. CheckInviteButton shows and wires that button only when
 * CanInviteToClan allows it. A press sends the invite for the item stored as the menu's data, and
 * OnJoinToMyClanRequestResponse then shows an error or a success popup. The success popup names
 * m_pLastSelectedItem, so subclasses set it, and it must still be set when the response arrives;
 * the click handler deselects it but does not clear it.
 */
using UnityEngine;

public abstract class InviteScreen : MonoBehaviour
{
	//=====================================
	// Serialized
	//=====================================
	[SerializeField] protected SimpleFloatMenu m_FloatMenu;
	//=====================================
	// Protected vars
	//=====================================
	protected TopPlayersListItem m_pLastSelectedItem;

	//=====================================
	// Public methods
	//=====================================
	public abstract void OnFlurryEventClick(string sButtonType);
	//=====================================
	// Protected methods
	//=====================================
	protected	void	CheckInviteButton(TopPlayersListItem pItem)
	{
		if(CanInviteToClan(pItem))
		{
			// Slot 3 is the third menu button; its label, colour and handler are reapplied each
			// time it is shown.
			m_FloatMenu.SetButtonVisible(3, true);
			m_FloatMenu.SetButtonLabel(3, Lokaki.GetText(312));
			m_FloatMenu.SetButtonColor(3, Defs.GUI_BUTTON_GREEN_BOT);
			m_FloatMenu.SetButtonDelegate(3, OnClickInviteToClan);
		}
		else
		{
			m_FloatMenu.SetButtonVisible(3, false);
		}
	}
	protected	void	OnClickInviteToClan(ref POINTER_INFO ptr)
	{
		if(ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			CloseFloatMenu();
			VelsaniaAudioList.GetInstance().Play("Click_Positive");
			// The target comes from the menu data, not from m_pLastSelectedItem; the type check
			// skips the request when the menu holds any other kind of object.
			if(m_FloatMenu != null && m_FloatMenu.GetData() is TopPlayersListItem)
			{
				TopPlayersListItem pItem = (m_FloatMenu.GetData() as TopPlayersListItem);
				WebServiceHandler.GetInstance().InviteClanMember(pItem.m_iId, OnJoinToMyClanRequestResponse);
			}
			if(m_pLastSelectedItem != null)
			{
				m_pLastSelectedItem.SetSelected(false);
			}
			OnFlurryEventClick("Invite to Clan");
		}
	}
	protected	void	OnJoinToMyClanRequestResponse(int passed, string act, string result, JsonObjectHelper resultJson)
	{
		// A passed value of 0 is the failure case, and the pending timeout for the action name act
		// is stopped before the popup.
		if (passed == 0)
		{
			WebServiceHandler.GetInstance().StopTimeOut(act);
			GenericPopup pErrorPopup = GenericPopup.Spawn();
			if(result == "ERROR_CLAN_IS_FULL")
			{
				pErrorPopup.ShowConfirm(Lokaki.GetText( 409 ), null, string.Empty);
			}
			else
			{
				pErrorPopup.ShowConfirm(Lokaki.GetText( 456 ), null, string.Empty);
			}
		}
		else
		{
			GenericPopup pInvitationPopup = GenericPopup.Spawn();
			if(m_pLastSelectedItem != null)
			{
				// The "<Player>" placeholder in the localized text is replaced with the invited
				// player's name, after which the item reference is cleared.
				pInvitationPopup.ShowConfirm(Lokaki.GetText(850), Lokaki.GetText(878).Replace("<Player>", m_pLastSelectedItem.GetName()), null, string.Empty);
				m_pLastSelectedItem = null;
			}
			else
			{
				if(m_pLastSelectedItem != null)
				{
					FriendsManager.Instance.RemoveFriend(m_pLastSelectedItem.GetPlayerId());
				}
				m_pLastSelectedItem = null;
			}
		}
	}
	protected	bool 	CanInviteToClan(TopPlayersListItem pItem)
	{
		// The local player must have a clan and the target's clan name must be empty. Clan join
		// type 1 alone then allows the invite, while join type 2 also needs invite permission. Any
		// other join type, or a target already in a clan, returns false.
		if(Player.GetInstance().GetData().HasClan() && pItem.GetClanName() == string.Empty)
		{
			if(ClanInfoController.Instance.ClanName != pItem.GetClanName())
			{
				if((ClanInfoController.Instance.ClanJoinType == 2 && ClanPermissionsController.Instance.CanInviteToClan) || ClanInfoController.Instance.ClanJoinType == 1)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}

	//=========================================================================
	// Protected Functions
	//=========================================================================
	protected	void	CloseFloatMenu()
	{
		if(m_FloatMenu.IsOpen())
		{
			m_FloatMenu.Close();
		}
	}
}
