/*
 * Tests of clans, clan wars, chat, inbox, veterans and leaderboards that boot the game to its base
 * and drive its screens by invoking button handlers and stepping frames. OtherPlayer objects act
 * as further accounts on the same server through direct calls, and OtherChatClient connects a
 * SmartFox client to the chat server to send and read room messages. The helpers share one flow:
 * OpenFromMenu and WaitForPopup close whatever popup is in front, and Frames advances the engine
 * so that server answers arrive. Some tests move the server clock forward or start a server of
 * their own to reach war and event states.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Solmevio.Tests
{
	/// <summary>
	/// Clans, clan wars, chat, inbox and leaderboards, driven through the game's screens against the
	/// server stand-in; other players are other devices on the same server, played by direct calls.
	/// </summary>
	public class SocialTests : GameTest
	{
		#region Other players
		/// <summary>The player's record as the server has it.</summary>
		static JsonObject ServerPlayer(int iPlayerId)
		{
			// Each call makes a fresh OtherPlayer for the id. The cast throws if the answer is not
			// a JSON object.
			return (JsonObject)new OtherPlayer(iPlayerId).CallJson("requestPlayerSaveData");
		}

		/// <summary>The clan as the server has it (its "clan" and "members").</summary>
		static JsonObject ServerClan(int iClanId)
		{
			// A separate account named Reader asks for clanInfo. Its clan and members fields
			// arrive as JSON text and are parsed here.
			JsonObject pInfo = (JsonObject)new OtherPlayer("Reader").CallJson("clanInfo", "clan_id", iClanId.ToString());
			JsonObject pClan = (JsonObject)JsonNode.Parse((string)pInfo["clan"]);
			// The parsed member array is put into the clan object, so tests read pClan["members"]
			// next to the clan's other fields.
			pClan["members"] = JsonNode.Parse((string)pInfo["members"]);
			return pClan;
		}
		#endregion

		#region Taps
		static void Frames(int iFrames)
		{
			// Real time passes between engine steps, so answers from the server and the chat
			// socket can arrive while frames run.
			for (int i = 0; i < iFrames; i++)
			{
				EnginePlayer.Step();
				System.Threading.Thread.Sleep(2);
			}
		}

		/// <summary>A tap on the button, then frames for what it starts (and the server's answer).</summary>
		static void Tap(UIButton pButton, int iFrames = 30)
		{
			pButton.InvokeAction();
			// The default is 30 frames. Calls that wait on a server answer pass 60.
			Frames(iFrames);
		}

		static void Tap(object pScreen, string sButton, int iFrames = 30)
		{
			Tap(Field<UIButton>(pScreen, sButton), iFrames);
		}

		static bool IsOpen<T>() where T : UIPopup
		{
			// The null check lets callers ask before a popup of that type has been made.
			T pPopup = UIPopupManager.GetPopup<T>(true);
			return pPopup != null && pPopup.IsOpen();
		}

		/// <summary>Closes what the base shows over the menu (notices), as a player does.</summary>
		static void CloseNotices()
		{
			// At most ten popups are closed, 20 frames apart, so a popup that keeps reopening
			// cannot hold the loop forever.
			for (int i = 0; i < 10 && UIPopupManager.GetInstance().GetCurrentPopup() != null; i++)
			{
				UIPopupManager.GetInstance().GetCurrentPopup().Close();
				Frames(20);
			}
		}

		/// <summary>Taps the menu's clan button once the notices shown before are closed.</summary>
		static ClanMenuPopup OpenClanMenu()
		{
			// The extra frames after OpenFromMenu give the menu's first views time to show before
			// callers read them.
			ClanMenuPopup pMenu = OpenFromMenu<ClanMenuPopup>("OnClickClan");
			Frames(20);
			return pMenu;
		}

		/// <summary>
		/// Runs until the popup T shows, closing what the game shows before it (the notices and
		/// rewards queued at the start), as a player taps them away.
		/// </summary>
		static T WaitForPopup<T>(float fSeconds = 10f) where T : UIPopup
		{
			// Each poll closes one foreign popup and reports whether T is open, so notices in
			// front are removed one per poll. Tutorial popups are left for PassClanTutorial to tap
			// through.
			RunUntilReal(() =>
			{
				UIPopup pCurrent = UIPopupManager.GetInstance().GetCurrentPopup();
				// A popup that is still animating is not closed yet; the next poll tries again.
				if (pCurrent != null && !(pCurrent is T) && !(pCurrent is TutorialPopup) && !pCurrent.IsAnimating())
					pCurrent.Close();
				return IsOpen<T>();
			}, fSeconds);
			Frames(5);
			return UIPopupManager.GetPopup<T>(true);
		}

		/// <summary>Taps the yes of the confirmation the game shows (a GenericPopup of its pool).</summary>
		static void Confirm()
		{
			// The == type check excludes subclasses, so only a plain GenericPopup counts as the
			// confirmation, not a derived popup that happens to be current.
			RunUntilReal(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup && UIPopupManager.GetInstance().GetCurrentPopup().GetType() == typeof(GenericPopup), 10f);
			Frames(5);
			// The longer 60-frame wait leaves time for the request that the confirmation sends.
			Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "m_btnConfirm", 60);
		}

		/// <summary>Taps through the clan war tutorial shown on entering a clan, back to the clan menu.</summary>
		static void PassClanTutorial()
		{
			WaitForPopup<ClanTutorialScreen>();
			// There are up to 40 presses on the tutorial's shadow, each followed by 40 frames. The
			// loop stops early once the tutorial screen has closed.
			for (int i = 0; i < 40 && IsOpen<ClanTutorialScreen>(); i++)
			{
				// The shadow takes a pointer event rather than a button action, so a PRESS is
				// built by hand and passed to OnInputShadow.
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
				GameTest.Tap(UIPopupManager.GetPopup<TutorialPopup>(true), "OnInputShadow", ptr);
				Frames(40);
			}
			// Waiting for the clan menu afterwards checks that the tutorial handed control back to
			// it.
			WaitForPopup<ClanMenuPopup>();
		}
		#endregion

		/// <summary>
		/// A base that may found a clan: the main hall at the level the server asks for (RAFC) and
		/// the fee in thorium, gained as a collection is (pending for the server).
		/// </summary>
		static void GrowBaseForAClan()
		{
			// The main hall level comes from the server's defs rather than a constant, so the test
			// follows whatever level the server asks for.
			BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall).SetLevel(WebServiceHandler.GetInstance().m_ServerDefs.GetRequiredAnthillLevelForClanCreation());
			Player.UpdateMaxCapacity();
			// The player earns 1000 above the fee, so the fee can be paid with a margin left. For
			// example, a fee of 5000 means 6000 thorium is earned.
			int iThorium = WebServiceHandler.GetInstance().m_ServerDefs.GetCreateClanFee() + 1000;
			Player.EarnThorium(iThorium);
			// The same amount is recorded as pending and synced, so the server's balance matches
			// what the game added locally.
			WebServiceHandler.GetInstance().AddPendingResource(RESOURCE_TYPE.Thorium, iThorium);
			WebServiceHandler.GetInstance().SyncServer();
			Frames(30);
		}

		/// <summary>
		/// The player's trophies (won in battles elsewhere, which the server keeps), on the server and
		/// in the game.
		/// </summary>
		static void SetTrophies(int iTrophies)
		{
			// The server copy is written through a save call made as the player's own account. The
			// local data is set too, so both agree without a reload.
			new OtherPlayer(Player.ID).Call("savePlayerProgress", "player_save", new JsonObject { ["throphies"] = iTrophies }.ToJsonString());
			Player.GetInstance().GetData().SetTrophies(iTrophies);
		}

		/// <summary>A clan founded from the clan menu; join type 1 lets anyone in, 2 by request.</summary>
		static ClanMenuPopup CreateClan(string sName, string sDescription, int iJoinType = 1)
		{
			ClanMenuPopup pMenu = OpenClanMenu();
			Tap(pMenu.GetNotInClanScreenItem(), "m_btnCreateClan");
			// Tapping create must switch the menu to its management view, so a refused create
			// fails here, before any fields are filled.
			Assert.Equal(ClanMenuPopup.ClanMenuView.Management, pMenu.CurrentView);
			ClanManagement pManagement = pMenu.GetManagementScreenItem();
			// The check items are zero-based while join types start at 1, so join type 2 taps the
			// second item.
			Tap(Field<UIButton>(Field<ClanCheckBoxItem[]>(pManagement, "m_CheckItems")[iJoinType - 1], "m_CheckInputProxy"));
			Field<UITextField>(pManagement, "m_txtfieldClanName").Text = sName;
			Field<UITextField>(pManagement, "m_txtfieldClanDescription").Text = sDescription;
			// Saving founds the clan. The clan war tutorial then opens and is passed before the
			// clan data is awaited.
			Tap(pManagement, "m_btnSave");
			PassClanTutorial();
			// IsInitialized alone is not enough; a member count above zero shows that the clan's
			// members have arrived.
			RunUntilReal(() => ClanInfoController.Instance.IsInitialized && ClanInfoController.Instance.MembersAmount > 0, 10f);
			return pMenu;
		}

		static string UniqueName(string sName)
		{
			// Six hex characters of a new GUID keep names distinct between runs, so name searches
			// on a shared server find only this test's clan.
			return sName + System.Guid.NewGuid().ToString("N").Substring(0, 6);
		}

		/// <summary>
		/// Joins the clan from the clan menu: the join list, searched by the clan's name, and the
		/// clan's join button; then the clan war tutorial, back to the clan menu.
		/// </summary>
		static ClanMenuPopup JoinClan(int iClan, string sName)
		{
			// TapJoin only taps the join button. The tutorial and the member wait follow here
			// because an open clan takes the player at once.
			ClanMenuPopup pMenu = TapJoin(iClan, sName);
			PassClanTutorial();
			RunUntilReal(() => ClanInfoController.Instance.IsInitialized && ClanInfoController.Instance.MembersAmount > 0, 10f);
			return pMenu;
		}

		/// <summary>The clan's join button in the join list searched by the clan's name.</summary>
		static ClanMenuPopup TapJoin(int iClan, string sName)
		{
			ClanMenuPopup pMenu = OpenClanMenu();
			// m_btnAction is the join button of the clan's row. The 60 frames leave time for the
			// join request's answer.
			Tap(SearchJoinList(pMenu, iClan, sName), "m_btnAction", 60);
			return pMenu;
		}

		/// <summary>The join list, opened from the clan menu, once its first clans are listed.</summary>
		static ClanJoinListPopup OpenJoinList(ClanMenuPopup pMenu)
		{
			Tap(pMenu.GetNotInClanScreenItem(), "m_btnJoinClan");
			ClanJoinListPopup pList = WaitForPopup<ClanJoinListPopup>();
			// The wait for a first page of rows means the search below replaces a filled list
			// rather than racing its first load.
			RunUntilReal(() => Field<UIScrollList>(pList, "m_scrollClanList").Count > 0, 10f);
			return pList;
		}

		/// <summary>The clan's row, alone in the join list searched by the clan's name.</summary>
		static ClanSearchInfoItem SearchJoinList(ClanMenuPopup pMenu, int iClan, string sName)
		{
			ClanJoinListPopup pList = OpenJoinList(pMenu);
			UIScrollList pClans = Field<UIScrollList>(pList, "m_scrollClanList");
			// The search text is set directly on the field, then the search handler is called as
			// its button would call it.
			Field<UITextField>(pList, "m_txtFieldSearch").Text = sName;
			pList.OnClickSearch();
			// The wait is for exactly one row carrying the expected clan id, so a stale first page
			// is not taken for the search result.
			RunUntilReal(() => pClans.Count == 1 && pClans.GetItem(0).gameObject.GetComponent<ClanSearchInfoItem>().GetClanId() == iClan, 10f);
			return pClans.GetItem(0).gameObject.GetComponent<ClanSearchInfoItem>();
		}

		[Fact]
		public void APlayerFoundsAClanFromTheClanMenuPayingItsFee()
		{
			BootToBase();
			GrowBaseForAClan();
			int iThorium = Player.GetInstance().GetData().GetThorium();

			ClanMenuPopup pMenu = CreateClan("Alpha", "Our clan");

			int iClanId = Player.GetInstance().GetData().GetClanId();
			// The clan id must be above zero; these tests read -1 as no clan.
			Assert.True(iClanId > 0);
			Assert.Equal(iClanId, ClanInfoController.Instance.ClanId);
			Assert.Equal("Alpha", ClanInfoController.Instance.ClanName);
			Assert.True(ClanInfoController.Instance.IsClanLeader(Player.ID));
			// The thorium drop must equal the fee exactly. For example, 6000 before with a fee of
			// 5000 must leave 1000.
			Assert.Equal(iThorium - WebServiceHandler.GetInstance().m_ServerDefs.GetCreateClanFee(), Player.GetInstance().GetData().GetThorium());
			Assert.Equal(ClanMenuPopup.ClanMenuView.Clan, pMenu.CurrentView);

			JsonObject pClan = ServerClan(iClanId);
			Assert.Equal("Alpha", (string)pClan["name"]);
			Assert.Equal("Our clan", (string)pClan["description"]);
			// The server's clan JSON names the founder as leader.id.
			Assert.Equal(Player.ID, (int)pClan["leader"]["id"]);
			Assert.Single(pClan["members"].AsArray());

			// In the same session the founder is in the clan's room: his message reaches it, a member's shows,
			// and so does the line of his joining, with his name.
			OtherChatClient pMember = new OtherChatClient("Member" + iClanId, iClanId.ToString());
			// The wait for the game to join the clan room comes before sending, so the message has
			// a room to go to.
			RunUntilReal(() => InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan) != null, 10f);
			Field<UITextField>(pMenu.GetClanScreenItem(), "m_txtFieldChat").Text = "Hello clan";
			Tap(pMenu.GetClanScreenItem(), "m_btnSendMessage");
			// Received processes pending SmartFox events first, so a message sent during the Tap's
			// frames is counted.
			Assert.Contains("Hello clan", pMember.Received());
			pMember.Say("Welcome");
			Frames(10);
			Assert.Contains("Welcome", ChatMessages(CHAT_ITEM_TYPE.Clan));
			// The clan room must also hold the join line: the player's name followed by " joined
			// the clan.".
			Assert.Contains(Player.GetInstance().GetData().GetName() + " joined the clan.", ChatMessages(CHAT_ITEM_TYPE.Clan));
			pMember.Leave();

			// A badge picked for a sprite that shows none yet is shown on it, and the badges close.
			SimpleSprite pBadge = new GameObject("Badge").AddComponent<SimpleSprite>();
			// The icon menu is opened on a sprite with no texture yet. Setting an icon path must
			// then put a texture on the sprite and close the menu.
			pMenu.m_FloatIconSelectMenu.Open(pBadge);
			pMenu.m_FloatIconSelectMenu.SetIcon("Textures/GUI/ClanBadge/tex128/clan_icon02");
			Assert.NotNull(pBadge.GetTexture());
			Assert.False(pMenu.m_FloatIconSelectMenu.IsOpen());
		}

		[Fact]
		public void FoundingAClanNeedsTheMainHallLevelAndTheFeeInThorium()
		{
			BootToBase();
			ClanMenuPopup pMenu = OpenClanMenu();
			UIButton pCreate = Field<UIButton>(pMenu.GetNotInClanScreenItem(), "m_btnCreateClan");
			// On a fresh base the create button is disabled, and tapping it anyway must leave the
			// menu in its clan view.
			Assert.False(pCreate.controlIsEnabled);
			Tap(pCreate);
			Assert.Equal(ClanMenuPopup.ClanMenuView.Clan, pMenu.CurrentView);

			// At the main hall level asked, the fee short: the resource shop opens instead.
			BuildingsInfoManager.GetInstance().GetFirstBuilding(BUILDING_TYPE.MainHall).SetLevel(WebServiceHandler.GetInstance().m_ServerDefs.GetRequiredAnthillLevelForClanCreation());
			// The precondition is that the fresh base holds less thorium than the fee.
			Assert.True(Player.GetInstance().GetData().GetThorium() < WebServiceHandler.GetInstance().m_ServerDefs.GetCreateClanFee());
			// All popups are closed and the menu reopened; pCreate is the same button object, so
			// its enabled flag is read again for the new main hall level.
			UIPopupManager.GetInstance().CloseAllPopups();
			pMenu = OpenClanMenu();
			Assert.True(pCreate.controlIsEnabled);
			Tap(pCreate);
			// With the fee short, the tap opens the resource purchase popup instead of the
			// management view.
			Assert.True(IsOpen<ResourcePurchasePopup>());
			Assert.NotEqual(ClanMenuPopup.ClanMenuView.Management, pMenu.CurrentView);
			// The server still holds -1 as the player's clan id, so nothing was founded.
			Assert.Equal(-1, (int)ServerPlayer(Player.ID)["clan_id"]);
		}

		[Fact]
		public void AClanByRequestTakesThePlayerOnceAcceptedAndLeavingItStartsACooldown()
		{
			// The leader's clan uses join type 2, so asking does not join at once. A second, open
			// clan is made for the cooldown check at the end.
			OtherPlayer pLeader = new OtherPlayer("Leader");
			string sClan = UniqueName("Closed");
			int iClan = pLeader.CreateClan(sClan, 2);
			string sOpen = UniqueName("Open");
			int iOpen = new OtherPlayer("OpenLeader").CreateClan(sOpen);
			BootToBase();

			// Asking: the request waits, the player is in no clan yet.
			TapJoin(iClan, sClan);
			// After asking, the local clan id stays -1 until the leader accepts.
			Assert.Equal(-1, Player.GetInstance().GetData().GetClanId());
			JsonArray pRequests = pLeader.CallJson("joinRequestList", "clan_id", iClan.ToString()).AsArray();
			// There must be exactly one request, and it must be the player's.
			Assert.Equal(Player.ID, (int)Assert.Single(pRequests)["player"]["id"]);
			// The leader's account accepts the request directly on the server, by the request's
			// id.
			pLeader.Call("acceptJoinRequest", "request_id", ((int)pRequests[0]["id"]).ToString(), "accepted", "1");
			// The clan menu is reopened, and the test waits until the controller shows this clan
			// with its two members.
			UIPopupManager.GetInstance().CloseAllPopups();
			ClanMenuPopup pMenu = OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.ClanId == iClan && ClanInfoController.Instance.MembersAmount == 2, 10f);
			Assert.Equal(ClanMenuPopup.ClanMenuView.Clan, pMenu.CurrentView);

			// Leaving: the clan menu shows the cooldown, and no clan takes the player meanwhile.
			Tap(pMenu.GetClanScreenItem(), "m_btnLeaveClan");
			// Confirm taps the yes of the leave confirmation.
			Confirm();
			// The test waits for both the cleared clan id and the cooldown before it checks the
			// join rules.
			RunUntilReal(() => Player.GetInstance().GetData().GetClanId() == -1 && ClanInfoController.Instance.HasCooldown(), 10f);
			Assert.False(ClanInfoController.Instance.CanJoinClan());
			Assert.False(Field<UIButton>(pMenu.GetNotInClanScreenItem(), "m_btnJoinClan").controlIsEnabled);
			Assert.DoesNotContain(ServerClan(iClan)["members"].AsArray(), m => (int)m["player"]["id"] == Player.ID);
			// A direct join call for the open clan must answer passed 0, so the server refuses it
			// as well as the UI.
			Assert.Equal(0, (int)new OtherPlayer(Player.ID).Send("joinClan", "clan_id", iOpen.ToString())["passed"]);
		}

		[Fact]
		public void TheJoinListRanksTheClansFoundByASearchFromOne()
		{
			string sClan = UniqueName("Ranked");
			int iClan = new OtherPlayer("RankedLeader").CreateClan(sClan);
			BootToBase();

			ClanSearchInfoItem pRow = SearchJoinList(OpenClanMenu(), iClan, sClan);
			// The single row the search finds is ranked "1", counting from one.
			Assert.Equal("1", Field<SpriteText>(pRow, "m_lblClanRanking").Text);
		}

		[Fact]
		public void TheJoinListsNextPageGoesOnFromTheLastClanShown()
		{
			// Sixteen clans are made, one more than the first page of 15, so a second page must
			// exist.
			for (int i = 0; i < 16; i++)
				new OtherPlayer("Pager" + i).CreateClan(UniqueName("Page"));
			BootToBase();

			ClanJoinListPopup pList = OpenJoinList(OpenClanMenu());
			UIScrollList pClans = Field<UIScrollList>(pList, "m_scrollClanList");
			RunUntilReal(() => pClans.Count == 15, 10f);
			// The last row coming into view asks for the next page.
			GameObject pLast = pClans.GetItem(14).gameObject;
			// Turning the last row off and on acts as its coming into view, which asks for the
			// next page.
			pLast.SetActive(false);
			pLast.SetActive(true);
			// The server's own order of its first 30 clans is the order the whole list must match,
			// row for row.
			List<int> lServer = new OtherPlayer("Reader").CallJson("clanJoinList", "offset", "0", "limit", "30").AsArray().Select(c => (int)c["id"]).ToList();
			// The list counts as loaded once it has more than 15 rows and its last row is no
			// longer the loading row.
			RunUntilReal(() => pClans.Count > 15 && pClans.GetItem(pClans.Count - 1).gameObject.GetComponent<ClanSearchInfoItem>() != Field<ClanSearchInfoItem>(pList, "m_pLoadingItem"), 10f);
			Assert.Equal(lServer, Enumerable.Range(0, pClans.Count).Select(i => pClans.GetItem(i).gameObject.GetComponent<ClanSearchInfoItem>().GetClanId()));
		}

		[Fact]
		public void TheLeaderLetsInAPlayerWhoAskedFromTheRequestsOfTheManagementScreen()
		{
			BootToBase();
			GrowBaseForAClan();
			// With join type 2, a player who joins must wait for the leader.
			ClanMenuPopup pMenu = CreateClan(UniqueName("Askers"), string.Empty, 2);
			int iClan = Player.GetInstance().GetData().GetClanId();
			OtherPlayer pAsker = new OtherPlayer("Asker");
			// The asker's join to this clan answers "0", and the request waits for the leader.
			Assert.Equal("0", (string)pAsker.Call("joinClan", "clan_id", iClan.ToString()));

			// The management screen lists the pending requests; the test waits until the asker's
			// row is there.
			Tap(pMenu.GetClanScreenItem(), "m_btnManageClan");
			UIScrollList pRequests = Field<UIScrollList>(pMenu.GetManagementScreenItem(), "m_scrollRequests");
			RunUntilReal(() => pRequests.Count == 1, 10f);
			ClanRequestInfoItem pRow = pRequests.GetItem(0).gameObject.GetComponent<ClanRequestInfoItem>();
			Assert.Equal("Asker", Field<SpriteText>(pRow, "m_lblPlayerName").Text);
			Tap(pRow, "m_btnAccept", 60);
			// Accepting puts the asker into the clan on the server, so the clan has two members.
			Assert.Equal(iClan, (int)ServerPlayer(pAsker.m_iId)["clan_id"]);
			Assert.Equal(2, ServerClan(iClan)["members"].AsArray().Count);
		}

		static MemberInfoItem MemberRow(ClanMenuPopup pMenu, int iPlayerId)
		{
			// Scans the members list for the row with the player id and returns null when no row
			// has it. The kick test uses the null to see the row gone.
			UIScrollList pList = Field<UIScrollList>(pMenu.GetClanScreenItem(), "m_scrollMembersInfo");
			for (int i = 0; i < pList.Count; i++)
			{
				MemberInfoItem pRow = pList.GetItem(i).gameObject.GetComponent<MemberInfoItem>();
				if (pRow.GetPlayerId() == iPlayerId)
					return pRow;
			}
			return null;
		}

		/// <summary>Taps the member's row, then the action (its text id) of the menu it opens.</summary>
		static void MemberAction(ClanMenuPopup pMenu, int iPlayerId, int iActionText)
		{
			Tap(MemberRow(pMenu, iPlayerId), "m_btnSelectItem");
			GenericPlayerActionPopup pActions = WaitForPopup<GenericPlayerActionPopup>();
			// The action is picked by the text id in its PlayerAction data, not by its position in
			// the popup.
			UIButton pAction = pActions.GetComponentsInChildren<UIButton>(true).First(b => b.Data is GenericPlayerActionPopup.PlayerAction && ((GenericPlayerActionPopup.PlayerAction)b.Data).m_iLokakiId == iActionText);
			Tap(pAction, 60);
		}

		[Fact]
		public void TheLeaderPromotesAMemberAndKicksOutAnotherFromTheMembersList()
		{
			BootToBase();
			GrowBaseForAClan();
			ClanMenuPopup pMenu = CreateClan(UniqueName("Leaders"), string.Empty);
			int iClan = Player.GetInstance().GetData().GetClanId();
			OtherPlayer pAnn = new OtherPlayer("Ann");
			OtherPlayer pBob = new OtherPlayer("Bob");
			pAnn.Call("joinClan", "clan_id", iClan.ToString());
			pBob.Call("joinClan", "clan_id", iClan.ToString());
			// The menu is closed and reopened so the two members who joined on the server show.
			// The wait on Bob's row comes before any action is taken.
			pMenu.Close();
			RunUntilReal(() => !IsOpen<ClanMenuPopup>(), 10f);
			pMenu = OpenClanMenu();
			RunUntilReal(() => MemberRow(pMenu, pBob.m_iId) != null, 10f);

			// Each action waits on its own effect: Ann's rank turning to SERGEANT, then Bob's row
			// vanishing, which also needs the kick's confirmation.
			MemberAction(pMenu, pAnn.m_iId, 250);
			RunUntilReal(() => MemberRow(pMenu, pAnn.m_iId).ClanPatent == Defs.CLAN_PATENTS.SERGEANT, 10f);
			MemberAction(pMenu, pBob.m_iId, 252);
			Confirm();
			RunUntilReal(() => MemberRow(pMenu, pBob.m_iId) == null, 10f);

			JsonArray pMembers = ServerClan(iClan)["members"].AsArray();
			// Both id lists are sorted, so the server's member order does not matter.
			Assert.Equal(new[] { Player.ID, pAnn.m_iId }.OrderBy(i => i), pMembers.Select(m => (int)m["player"]["id"]).OrderBy(i => i));
			Assert.Equal((int)Defs.CLAN_PATENTS.SERGEANT, (int)pMembers.First(m => (int)m["player"]["id"] == pAnn.m_iId)["role"]);
			// The kicked member's server clan id is back to -1.
			Assert.Equal(-1, (int)ServerPlayer(pBob.m_iId)["clan_id"]);
		}

		/// <summary>Taps a tab of the clan menu (0 clan, 1 bank, 2 war, 3 war scores).</summary>
		static void ClanTab(ClanMenuPopup pMenu, int iTab)
		{
			// The tab sprite gets a PRESS pointer event; 30 frames then let the tab's view load.
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			Field<UITiledSprite[]>(pMenu, "m_Tabs")[iTab].OnInput(ref ptr);
			Frames(30);
		}

		[Fact]
		public void AMemberGivesTrophiesToTheClanBank()
		{
			OtherPlayer pLeader = new OtherPlayer("Leader");
			string sClan = UniqueName("Bankers");
			int iClan = pLeader.CreateClan(sClan);
			BootToBase();
			// The player has 500 trophies before joining, so there is something to donate.
			SetTrophies(500);
			ClanMenuPopup pMenu = JoinClan(iClan, sClan);

			ClanTab(pMenu, 1);
			ClanBank pBank = pMenu.GetComponentInChildren<ClanBank>();
			// The test waits for the donate button to become enabled before tapping it.
			RunUntilReal(() => Field<UIButton>(pBank, "m_btnDonate").controlIsEnabled, 10f);
			Tap(pBank, "m_btnDonate");
			RunUntilReal(() => Player.GetInstance().GetData().GetTrophies() < 500, 10f);

			// One donation moves 100 trophies: the player's 500 become 400, the clan balance
			// becomes 100, and the bank label reads 100 of 3000.
			Assert.Equal(400, Player.GetInstance().GetData().GetTrophies());
			Assert.Equal(100, (int)ServerClan(iClan)["current_balance"]);
			Assert.Equal(400, (int)ServerPlayer(Player.ID)["throphies"]);
			Assert.Equal("100/3000", Field<SpriteText>(pBank, "m_lblProgressValue").Text);
		}

		/// <summary>Opens the popup with the menu's button (its handler), once the notices are closed.</summary>
		static T OpenFromMenu<T>(string sHandler) where T : UIPopup
		{
			// Each poll taps the menu handler only when no popup is up, and otherwise closes a
			// settled popup that is not T. Notices in front are cleared one per poll, then the tap
			// is made.
			RunUntilReal(() =>
			{
				UIPopup pCurrent = UIPopupManager.GetInstance().GetCurrentPopup();
				if (pCurrent == null)
					GameTest.Tap(PanelControllerBase.GetPanel<ManagementMenu>(), sHandler);
				else if (!(pCurrent is T) && !pCurrent.IsAnimating())
					pCurrent.Close();
				return IsOpen<T>();
			}, 10f);
			Frames(10);
			return UIPopupManager.GetPopup<T>(true);
		}

		[Fact]
		public void AMessageOfAnotherPlayerIsListedInTheInboxReadAndAnswered()
		{
			BootToBase();
			OtherPlayer pWriter = new OtherPlayer("Writer");
			// The recipient list is passed as JSON array text holding the player's id.
			pWriter.Call("sendMessage", "msg_type", "1", "title", "Hello", "message", "Come to our clan", "recipient_list", "[" + Player.ID + "]");

			SocialReportPopup pReport = OpenFromMenu<SocialReportPopup>("OnClickReport");
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			// The inbox tab is chosen with a PRESS on its sprite.
			pReport.m_spriteInboxTab.OnInput(ref ptr);
			UIScrollList pList = Field<UIScrollList>(pReport, "m_pScrollList");
			RunUntilReal(() => pList.Count == 1, 10f);
			Frames(10);
			InboxMessageItem pItem = pList.GetItem(0).gameObject.GetComponent<InboxMessageItem>();
			Assert.Equal("Writer", Field<SpriteText>(pItem, "m_labelSenderName").Text);
			Assert.Equal("Hello", Field<SpriteText>(pItem, "m_labelSubject").Text);

			// The same pointer info is reused with a TAP event to open the message row.
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			pItem.OnInput(ref ptr);
			InboxManager pInbox = Field<InboxManager>(pReport, "m_pInboxTab");
			RunUntilReal(() => pInbox.GetCurrentScreen() == InboxManager.InboxScreen.READER, 10f);
			Assert.Equal("Come to our clan", Field<VelsaniaSpriteText>(pInbox.GetReader(), "m_labelMessage").Text);
			// Reading the message marks it opened on the server.
			Assert.True((bool)new OtherPlayer(Player.ID).CallJson("listMessages")[0]["opened"]);

			GameTest.Tap(pInbox.GetReader(), "OnClickReplyButton");
			InboxCompose pCompose = (InboxCompose)pInbox.GetInboxCompose();
			Field<UITextField>(pCompose, "m_textfieldBodyMessage").Text = "On my way";
			GameTest.Tap(pCompose, "OnClickSend");
			// The reply is awaited in the writer's server inbox. Its sender id must be the
			// player's, and its content the text typed.
			RunUntilReal(() => pWriter.CallJson("listMessages").AsArray().Count == 1, 10f);
			JsonNode pAnswer = pWriter.CallJson("listMessages")[0];
			Assert.Equal(Player.ID, (int)pAnswer["player_id"]);
			Assert.Equal("On my way", (string)pWriter.Call("requestMessageContent", "message_id", ((int)pAnswer["id"]).ToString())["message"]);
		}

		/// <summary>The one row of the report popup's social tab, once it is listed.</summary>
		static ReportSocialItem SocialRow()
		{
			SocialReportPopup pReport = OpenFromMenu<SocialReportPopup>("OnClickReport");
			// A PRESS on the visitor tab shows the social tab, where the pending invites and
			// requests are listed.
			Press(pReport.m_spriteVisitorTab);
			UIScrollList pList = Field<UIScrollList>(pReport, "m_pScrollList");
			RunUntilReal(() => pList.Count == 1, 10f);
			Frames(10);
			return pList.GetItem(0).gameObject.GetComponent<ReportSocialItem>();
		}

		[Fact]
		public void AClanInviteIsListedInTheSocialReportAndTakingItJoinsTheClan()
		{
			OtherPlayer pLeader = new OtherPlayer("Inviter");
			int iClan = pLeader.CreateClan(UniqueName("Inviters"));
			BootToBase();
			// The invite is sent after the boot, so the social report loads it when opened.
			pLeader.Call("inviteClanMember", "member_id", Player.ID.ToString());

			ReportSocialItem pRow = SocialRow();
			Assert.Equal("Inviter", pRow.m_lblPlayerName.Text);
			GameTest.Tap(pRow, "OnClickAccept");
			RunUntilReal(() => Player.GetInstance().GetData().GetClanId() == iClan, 10f);
			Assert.Equal(iClan, (int)ServerPlayer(Player.ID)["clan_id"]);
			// Taking the invite leaves no pending social requests for the player on the server.
			Assert.Empty(new OtherPlayer(Player.ID).Call("socialPendingRequestsList").AsArray());
		}

		[Fact]
		public void AFriendRequestIsListedInTheSocialReportAndTakingItMakesThemFriends()
		{
			BootToBase();
			OtherPlayer pBuddy = new OtherPlayer("Buddy");
			pBuddy.Call("addFriend", "friend_id", Player.ID.ToString());
			// Before acceptance the sender's friend list is empty, so the request alone makes no
			// friends.
			Assert.Empty(pBuddy.Call("loadFriendList").AsArray());

			ReportSocialItem pRow = SocialRow();
			Assert.Equal("Buddy", pRow.m_lblPlayerName.Text);
			GameTest.Tap(pRow, "OnClickAccept");
			RunUntilReal(() => FriendsManager.Instance.IsFriend(pBuddy.m_iId), 10f);
			// After acceptance the sender's list holds the player alone.
			Assert.Equal(Player.ID, (int)Assert.Single(pBuddy.Call("loadFriendList").AsArray())["id"]);
		}

		[Fact]
		public void TheSocialReportsLoadingTextGoesOnceItsSocialTabIsListedAndOnItsInbox()
		{
			BootToBase();
			OtherPlayer pBuddy = new OtherPlayer("Caller");
			pBuddy.Call("addFriend", "friend_id", Player.ID.ToString());
			// SocialRow waits for the one row, so the loading text must already be hidden, and
			// pressing the inbox tab must not show it again.
			SocialRow();
			SocialReportPopup pReport = UIPopupManager.GetPopup<SocialReportPopup>(true);
			SpriteText pLoading = Field<SpriteText>(pReport, "m_labelLoadingText");
			Assert.False(pLoading.gameObject.activeSelf);
			Press(pReport.m_spriteInboxTab);
			Assert.False(pLoading.gameObject.activeSelf);
		}

		/// <summary>A base that does every recruit quest of VeteranSystemConfigs.</summary>
		const string QUESTS_BASE = "{\"a\":{\"eBuildingType\":\"ResearchCenter\",\"iLevel\":0},\"b\":{\"eBuildingType\":\"NanoBotsFactory\",\"iLevel\":2},\"c\":{\"eBuildingType\":\"HeroesHall\",\"iLevel\":1}}";

		[Fact]
		public void AVeteransOfferTakenFromTheSocialReportMakesTheNewcomerHisRecruitUntilHeGraduates()
		{
			BootToBase();
			OtherPlayer pMentor = new OtherPlayer("Mentor");
			pMentor.Call("savePlayerProgress", "building_save", QUESTS_BASE);
			// A new account starts with the RECRUIT chat role.
			Assert.Equal("RECRUIT", Player.GetInstance().GetData().GetChatRoleInfo().GetName());
			// The mentor sends the player a veteran recruit request; the type is sent as its enum
			// value in text.
			pMentor.Call("ProcessVSRequest", "recipient_id", Player.ID.ToString(), "type", ((int)ServerMessageType.VSYSTEM_VETERAN_RECRUIT).ToString());

			// Taken: the veteran popup shows the recruit his veteran.
			ReportSocialItem pRow = SocialRow();
			Assert.Equal("Mentor", pRow.m_lblPlayerName.Text);
			GameTest.Tap(pRow, "OnClickAccept");
			VeteranPopup pPopup = WaitForPopup<VeteranPopup>();
			Assert.Equal(VeteranPopup.SECTION.Recruit, pPopup.GetCurrentSection());
			// The section array is indexed by the SECTION enum value.
			VeteranPopupSectionBase pSection = Field<VeteranPopupSectionBase[]>(pPopup, "m_vSection")[(int)VeteranPopup.SECTION.Recruit];
			VeteranPlayerDataView pMentorView = Field<VeteranPlayerDataView>(pSection, "m_pVeteranPlayerDataView");
			RunUntilReal(() => pMentorView.GetVeteranPlayerData() != null, 10f);
			Assert.Equal("Mentor", pMentorView.GetVeteranPlayerData().GetName());

			// Graduated once his base does the quests, he collects his graduation and is a veteran.
			OtherPlayer pMe = new OtherPlayer(Player.ID);
			// Graduation fails while the recruit's base lacks the quests. It succeeds once the
			// same building save is written for him.
			Assert.False((bool)pMentor.Call("ProcessRecruitGraduation", "recruit_id", Player.ID.ToString()));
			pMe.Call("savePlayerProgress", "building_save", QUESTS_BASE);
			Assert.True((bool)pMentor.Call("ProcessRecruitGraduation", "recruit_id", Player.ID.ToString()));
			// The crystals on the server are read before collecting, as the base of the 50 checked
			// below.
			int iCrystals = Json(ServerPlayer(Player.ID), "preemium_coins");
			GameTest.Tap(pSection, "OnClickCollect");
			RunUntilReal(() => (string)ServerPlayer(Player.ID)["chat_role"] == "VETERAN", 10f);
			// Collecting adds 50 crystals on the server, and the game's cash then reaches the same
			// value.
			Assert.Equal(iCrystals + 50, Json(ServerPlayer(Player.ID), "preemium_coins"));
			RunUntilReal(() => Player.GetInstance().GetData().GetCash() == iCrystals + 50, 10f);
			// The mentor's profile now counts one trained recruit.
			Assert.Equal(1, (int)pMentor.Call("RequestVeteranProfile")["player_data"]["recruits_trained"]);
		}

		[Fact]
		public void ANewcomerSearchesAVeteranByNameAndTheVeteranTakesTheRequestSentFromItsRow()
		{
			string sName = UniqueName("Vet");
			OtherPlayer pVeteran = new OtherPlayer(sName);
			// A second veteran with the same name prefix gives the search something it must leave
			// out.
			OtherPlayer pOther = new OtherPlayer(UniqueName("Vet"));
			pVeteran.Call("savePlayerProgress", "building_save", QUESTS_BASE);
			pOther.Call("savePlayerProgress", "building_save", QUESTS_BASE);
			BootToBase();
			VeteranPopup pPopup = OpenFromMenu<VeteranPopup>("OnClickVeteran");
			UIScrollList pList = Field<UIScrollList>(pPopup, "m_scrollPlayers");
			// At least two veteran rows must be listed before searching, so a search that narrows
			// the list is seen.
			RunUntilReal(() => Rows<VeteranPlayerDataView>(pList, "m_labelName").Length >= 2, 10f);

			// The name typed in the popup's field, then its search button: his row alone.
			Field<UITextField>(pPopup, "m_fieldSearch").Text = sName;
			GameTest.Tap(pPopup, "OnClickSearch");
			// The search result must be that one name, with no other row.
			RunUntilReal(() => Rows<VeteranPlayerDataView>(pList, "m_labelName").SequenceEqual(new[] { sName }), 10f);
			// The row's view is handed to the popup's action handler, which sends the request to
			// that veteran.
			GameTest.Tap(pPopup, "OnClickAction", pList.GetItem(0).gameObject.GetComponent<VeteranPlayerDataView>());
			RunUntilReal(() => pVeteran.Call("socialPendingRequestsList").AsArray().Count == 1, 10f);

			JsonNode pRequest = pVeteran.Call("socialPendingRequestsList")[0];
			// The request id is sent as its JSON text, and accept 1 takes the request.
			pVeteran.Call("ProcessAcceptVSRequest", "request_id", (string)pRequest["id"].ToString(), "accept", "1");
			// Taking it makes the player a TRAINEE on the server.
			Assert.Equal("TRAINEE", (string)ServerPlayer(Player.ID)["chat_role"]);
		}

		static void Press(AutoSpriteControlBase pControl, int iFrames = 30)
		{
			// Sends a PRESS pointer event to a control and steps frames, for controls such as tabs
			// that take pointer input instead of a button action.
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
			pControl.OnInput(ref ptr);
			Frames(iFrames);
		}

		/// <summary>The label of each row of the list that is a T (badges and headers left out).</summary>
		static string[] Rows<T>(UIScrollList pList, string sLabel) where T : Component
		{
			List<string> lRows = new List<string>();
			for (int i = 0; i < pList.Count; i++)
			{
				// Rows without a T component are skipped, so the labels returned line up with the
				// T rows only.
				T pRow = pList.GetItem(i).gameObject.GetComponent<T>();
				if (pRow != null)
					lRows.Add(Field<SpriteText>(pRow, sLabel).Text);
			}
			return lRows.ToArray();
		}

		/// <summary>Touches the league's icon in the list of leagues.</summary>
		static void PickLeague(UIScrollList pLeagues, int iLevel, POINTER_INFO.INPUT_EVENT eEvent)
		{
			// Walks the league icons for the one at iLevel and sends it the given event; the
			// callers use RELEASE for the clans board and TAP for the tournament. A missing level
			// fails the test.
			for (int i = 0; i < pLeagues.Count; i++)
			{
				TopClansLeagueIconItem pIcon = pLeagues.GetItem(i).gameObject.GetComponent<TopClansLeagueIconItem>();
				if (pIcon.LeagueLevel != iLevel)
					continue;
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.evt = eEvent;
				pIcon.OnInput(ref ptr);
				Frames(30);
				return;
			}
			Assert.Fail("no league " + iLevel);
		}

		[Fact]
		public void TheLeaderboardsRankPlayersFriendsAndClansByTrophiesAndTheTournamentShowsTheLeaders()
		{
			// A server of its own: the ranking holds the players the test made, whatever others left.
			Scenes.ServerList = new string[] { TestServer.Start() };
			// The ranking checks below expect Topper first and Buddy ahead of the player.
			OtherPlayer pTop = new OtherPlayer("Topper", 90000);
			OtherPlayer pFriend = new OtherPlayer("Buddy", 700);
			string sClan = UniqueName("Topclan");
			pTop.CreateClan(sClan);
			BootToBase();
			// The friendship is added from both sides, so the friends board lists Buddy and the
			// player.
			pFriend.Call("addFriend", "friend_id", Player.ID.ToString());
			new OtherPlayer(Player.ID).Call("addFriend", "friend_id", pFriend.m_iId.ToString());

			LeaderboardPopup pBoard = OpenFromMenu<LeaderboardPopup>("OnClickLeaderBoard");
			UITiledSprite[] vTabs = Field<UITiledSprite[]>(pBoard, "m_Tabs");
			// Tab 2 shows the top players, tab 3 the friends, tab 1 the clans and tab 0 the
			// tournament, as the screens read after each press show.
			Press(vTabs[2]);
			UIScrollList pPlayers = Field<UIScrollList>(Field<TopPlayersScreen>(pBoard, "m_TopPlayers"), "m_scrollList");
			RunUntilReal(() => pPlayers.Count > 2, 10f);
			string[] vPlayers = Rows<TopPlayersListItem>(pPlayers, "m_lblName");
			Assert.Equal("Topper", vPlayers[0]);
			// Only the order matters here: Buddy's index must be below the player's.
			Assert.True(System.Array.IndexOf(vPlayers, "Buddy") < System.Array.IndexOf(vPlayers, Player.GetInstance().GetData().GetName()));

			Press(vTabs[3]);
			UIScrollList pFriends = Field<UIScrollList>(Field<TopPlayersScreen>(pBoard, "m_TopFriends"), "m_scrollList");
			RunUntilReal(() => pFriends.Count == 2, 10f);
			Assert.Equal(new[] { "Buddy", Player.GetInstance().GetData().GetName() }, Rows<TopPlayersListItem>(pFriends, "m_lblName"));
			// An empty search reloads the friends; a search by name then keeps the friend's rank
			// among the friends.
			TopPlayersScreen pFriendsScreen = Field<TopPlayersScreen>(pBoard, "m_TopFriends");
			// An empty search reloads the list, and waiting for two rows shows the friends are
			// back.
			Field<UITextField>(pFriendsScreen, "m_txtFieldSearch").Text = "";
			TapControl(Field<UIButton>(pFriendsScreen, "m_btnSearch"));
			RunUntilReal(() => pFriends.Count == 2, 10f);
			Field<UITextField>(pFriendsScreen, "m_txtFieldSearch").Text = "Buddy";
			TapControl(Field<UIButton>(pFriendsScreen, "m_btnSearch"));
			RunUntilReal(() => pFriends.Count == 1, 10f);
			Assert.Equal(new[] { "1" }, Rows<TopPlayersListItem>(pFriends, "m_lblRanking"));
			// A failed request on a friends screen that has no search button leaves the list as it is.
			typeof(TopPlayersScreen).GetField("m_btnSearch", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(pFriendsScreen, null);
			// The response handler is called with an empty answer after the search button was
			// nulled. The list must keep its one row.
			GameTest.Tap(pFriendsScreen, "OnRequestFriendsResponse", 0, "requestFriendLeaderboard", "", null);
			Assert.Equal(1, pFriends.Count);

			// New clans start in the lowest league: its icon is tapped.
			Press(vTabs[1]);
			// The clans tab's league icon takes a RELEASE, the tournament's below a TAP.
			TopClansLeaderboard pTopClans = Field<TopClansLeaderboard>(pBoard, "m_TopClans");
			PickLeague(Field<UIScrollList>(pTopClans, "m_scrollLeagueList"), 10, POINTER_INFO.INPUT_EVENT.RELEASE);
			UIScrollList pClans = Field<UIScrollList>(pTopClans, "m_scrollTopClansList");
			RunUntilReal(() => pClans.Count > 0, 10f);
			// The test's clan must be the first row of league 10.
			Assert.Equal(sClan, Rows<TopClansItem>(pClans, "m_lblClanName")[0]);

			// The tournament tab is pressed last, after the clan exists in league 10.
			Press(vTabs[0]);
			TournamentScreen pTournament = Field<TournamentScreen>(pBoard, "m_pTournamentScreen");
			PickLeague(Field<UIScrollList>(pTournament, "m_scrollAvaiableLeagues"), 10, POINTER_INFO.INPUT_EVENT.TAP);
			TournamentWinnerItem[] vWinners = Field<TournamentWinnerItem[]>(pTournament, "m_vWinners");
			RunUntilReal(() => vWinners[0].gameObject.activeSelf, 10f);
			// The first winner slot names the test's clan once it is shown.
			Assert.Equal(sClan, Field<SpriteText>(vWinners[0], "m_lblClanName").Text);
		}

		[Fact]
		public void TheWelcomeScreenOnArrivalShowsWhatIsHotTheClansLeagueAndTheFriendsRanking()
		{
			OtherPlayer pHerald = new OtherPlayer("Herald");
			string sClan = UniqueName("Newsclan");
			int iClan = pHerald.CreateClan(sClan);
			BootToBase();
			new OtherPlayer(Player.ID).Call("joinClan", "clan_id", iClan.ToString());
			pHerald.Call("addFriend", "friend_id", Player.ID.ToString());
			new OtherPlayer(Player.ID).Call("addFriend", "friend_id", pHerald.m_iId.ToString());
			pHerald.Call("sendMessage", "msg_type", "1", "title", "News", "message", "Read me", "recipient_list", "[" + Player.ID + "]");

			// The same device comes back: a new session opens with the welcome screen.
			ClearGame();
			// ClearGame followed by BootToBase makes a new session on the same device, which is
			// when the welcome screen opens.
			BootToBase();
			RunUntilReal(() =>
			{
				// What opens before it (the privacy notice) is closed, as a player does.
				UIPopup pCurrent = UIPopupManager.GetInstance().GetCurrentPopup();
				// Each poll closes a settled popup in front that is not the welcome screen, for up
				// to 20 seconds.
				if (pCurrent != null && !(pCurrent is WelcomeScreenPopup) && pCurrent.IsOpen() && !pCurrent.IsAnimating())
					pCurrent.Close();
				return IsOpen<WelcomeScreenPopup>();
			}, 20f);
			WelcomeScreenPopup pWelcome = UIPopupManager.GetPopup<WelcomeScreenPopup>(true);
			UIScrollList pRanking = Field<UIScrollList>(pWelcome, "m_scrollRanking");
			RunUntilReal(() => pRanking.Count > 0, 10f);
			// The pattern allows markup around the count, so any text tags on the number still
			// match one unread message.
			Assert.Matches("You have .*1.* unread messages.", Field<SpriteTextBase>(pWelcome, "m_labelWhatsHotDescription").Text);
			// The message waiting also puts the badge on the management menu's reports button.
			RunUntilReal(() => PanelControllerBase.GetPanel<ManagementMenu>().GetDialogReports().transform.Find(".tNotification") != null, 10f);
			// The ranking the welcome screen opens with lists the clan the player joined.
			Assert.Contains(sClan, Rows<WelcomeScreenRankingItemView>(pRanking, "m_labelName"));

			// Switching to the friends ranking must list Herald, the friend added from both sides.
			GameTest.Tap(pWelcome, "OnClickRankingFriends");
			RunUntilReal(() => System.Array.IndexOf(Rows<WelcomeScreenRankingItemView>(pRanking, "m_labelName"), "Herald") >= 0, 10f);
		}

		/// <summary>
		/// As many other players as a war needs members join the clan, each giving the day's most
		/// trophies (or iDonation) to its bank: then the bank of the lowest league is full.
		/// </summary>
		static void ReadyForWar(int iClan, int iDonation = 300)
		{
			// The number of members to add is read from the MIN_CWM server def.
			int iMinMembers = Json(GameServerDefs(), "MIN_CWM");
			for (int i = 0; i < iMinMembers; i++)
			{
				// Each soldier is a new account named Soldier plus its index.
				OtherPlayer pMember = new OtherPlayer("Soldier" + i);
				pMember.Call("joinClan", "clan_id", iClan.ToString());
				// Each soldier donates iDonation, 300 unless the caller gives another amount.
				pMember.Call("donateToClan", "donation", iDonation.ToString());
			}
		}

		/// <summary>
		/// The enemy leader (with a base to attack) declares war on the clan, whose leader takes it.
		/// </summary>
		static void WarDeclaredAndTaken(OtherPlayer pEnemyLeader, OtherPlayer pLeader, int iClan)
		{
			// The enemy leader gets the starting base saved, so his side has a base to attack.
			pEnemyLeader.Call("savePlayerProgress", "building_save", GameServer.ServerState.STARTING_BASE);
			pEnemyLeader.Call("declareWar", "clan_enemy_id", iClan.ToString());
			// The first request in the clan's war list is taken, as only one war was declared.
			JsonNode pRequest = pLeader.CallJson("warRequestList", "clan_id", iClan.ToString()).AsArray()[0];
			pLeader.Call("acceptWarRequest", "request_id", ((int)pRequest["id"]).ToString(), "accepted", "1");
		}

		/// <summary>
		/// The player, at the base, joins a new clan of the captain's, on which the warlord's new clan
		/// has declared a war that it has taken, with no popup open; the warlord is handed back.
		/// </summary>
		OtherPlayer InAClanAtWar()
		{
			OtherPlayer pLeader = new OtherPlayer("Captain");
			string sClan = UniqueName("Fallen");
			int iClan = pLeader.CreateClan(sClan);
			BootToBase();
			JoinClan(iClan, sClan);
			ReadyForWar(iClan);
			OtherPlayer pEnemyLeader = new OtherPlayer("Warlord");
			// The enemy clan is made war-ready with the same donations.
			ReadyForWar(pEnemyLeader.CreateClan(UniqueName("Keepers")));
			WarDeclaredAndTaken(pEnemyLeader, pLeader, iClan);
			// All popups are closed, so callers start with no popup open.
			UIPopupManager.GetInstance().CloseAllPopups();
			return pEnemyLeader;
		}

		static JsonObject GameServerDefs()
		{
			// Account id -1 asks for the server defs. The result field is JSON text, parsed here
			// into an object.
			return (JsonObject)JsonNode.Parse((string)new OtherPlayer(-1).Send("requestServerDefs")["result"]);
		}

		static int Json(JsonObject pObject, string sKey)
		{
			// Reads the key's value through its text and int.Parse; a value that is not an integer
			// throws.
			return int.Parse(pObject[sKey].ToString());
		}

		[Fact]
		public void AClanReadyForWarDeclaresWarOnAnotherAndItsAcceptanceStartsTheWar()
		{
			BootToBase();
			GrowBaseForAClan();
			ClanMenuPopup pMenu = CreateClan(UniqueName("Raiders"), string.Empty);
			int iClan = Player.GetInstance().GetData().GetClanId();
			ReadyForWar(iClan);
			OtherPlayer pEnemyLeader = new OtherPlayer("Warlord");
			string sEnemy = UniqueName("Defenders");
			int iEnemy = pEnemyLeader.CreateClan(sEnemy);
			ReadyForWar(iEnemy);

			UIPopupManager.GetInstance().CloseAllPopups();
			pMenu = OpenClanMenu();
			// The test waits for WarReady before opening the war tab.
			RunUntilReal(() => ClanInfoController.Instance.WarReady, 10f);
			ClanTab(pMenu, 2);
			ClanWarLeagueSearch pSearch = pMenu.GetComponentInChildren<ClanWarLeagueSearch>();
			UIScrollList pClans = Field<UIScrollList>(pSearch, "m_scrollList");
			RunUntilReal(() => pClans.Count > 0, 10f);
			Frames(10);
			// The enemy's row is found by clan id among the rows that carry a search item.
			// pEnemyRow stays null if none matches, which fails at the tap below.
			ClanWarLeagueSearchItem pEnemyRow = null;
			for (int i = 0; i < pClans.Count; i++)
			{
				ClanWarLeagueSearchItem pRow = pClans.GetItem(i).gameObject.GetComponent<ClanWarLeagueSearchItem>();
				if (pRow != null && pRow.ClanID == iEnemy)
					pEnemyRow = pRow;
			}
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			// A TAP on the row's background selects the enemy. The menu's m_btn02 is then tapped,
			// with 60 frames for the declaration's answer.
			Field<AutoSpriteControlBase>(pEnemyRow, "m_imgBackground").OnInput(ref ptr);
			Frames(10);
			Tap(Field<SimpleFloatMenu>(pSearch, "m_pFloatMenu"), "m_btn02", 60);

			JsonArray pRequests = pEnemyLeader.CallJson("warRequestList", "clan_id", iEnemy.ToString()).AsArray();
			// The one request the enemy received names this clan as clan1_id.
			Assert.Equal(iClan, (int)Assert.Single(pRequests)["clan1_id"]);
			pEnemyLeader.Call("acceptWarRequest", "request_id", ((int)pRequests[0]["id"]).ToString(), "accepted", "1");

			UIPopupManager.GetInstance().CloseAllPopups();
			pMenu = OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE, 10f);
			Assert.Equal(iEnemy, ClanInfoController.Instance.ClanWarTargetId);
			Assert.True(ClanInfoController.Instance.WarParticipant);
			Assert.True(Field<UIButton>(PanelControllerBase.GetPanel<ManagementMenu>(), "m_btnClanWar").gameObject.activeSelf);
			JsonObject pWar = (JsonObject)new OtherPlayer(Player.ID).Call("requestWarTabInfo");
			Assert.Equal(sEnemy, (string)pWar["enemy_clan_name"]);
			// The war starts with 6000 sugar, and taking it empties the clan's bank on the server.
			Assert.Equal(6000, (int)pWar["start_sugar"]);
			Assert.Equal(0, (int)ServerClan(iClan)["current_balance"]);
		}

		[Fact]
		public void AWarDeclaredOnTheClanIsTakenFoughtAndItsWinnersCollectTheirPrizeOnce()
		{
			BootToBase();
			GrowBaseForAClan();
			ClanMenuPopup pMenu = CreateClan(UniqueName("Victors"), string.Empty);
			int iClan = Player.GetInstance().GetData().GetClanId();
			ReadyForWar(iClan);
			OtherPlayer pEnemyLeader = new OtherPlayer("Warlord");
			int iEnemy = pEnemyLeader.CreateClan(UniqueName("Losers"));
			ReadyForWar(iEnemy);
			pEnemyLeader.Call("savePlayerProgress", "building_save", GameServer.ServerState.STARTING_BASE);
			pEnemyLeader.Call("declareWar", "clan_enemy_id", iClan.ToString());

			// The war requests: the declaration's row, picked and accepted.
			UIPopupManager.GetInstance().CloseAllPopups();
			pMenu = OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.WarReady, 10f);
			Tap(pMenu.GetClanScreenItem(), "m_btnWarRequests");
			ClanWarRequestsPopup pRequests = WaitForPopup<ClanWarRequestsPopup>();
			UIScrollList pRows = Field<UIScrollList>(pRequests, "m_pScrollList");
			RunUntilReal(() => pRows.Count == 1, 10f);
			// The request row is selected with a RELEASE on its background before the accept
			// handler runs.
			POINTER_INFO ptr = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.RELEASE };
			Field<UITiledSprite>(pRows.GetItem(0).gameObject.GetComponent<WarRequestItem>(), "m_imgBackground").OnInput(ref ptr);
			GameTest.Tap(pRequests, "OnClickAccept");
			UIPopupManager.GetInstance().CloseAllPopups();
			OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.WarParticipant, 10f);

			// A war battle from the war list: the enemy leader's base, taken.
			AttackWarEnemy(pEnemyLeader.m_iId);
			Assert.True(BattleInspector.GetInstance().IsWarBattle());
			RunUntil(() => UIPopupManager.GetPopup<ClanWarVictoryPopup>(true) != null && UIPopupManager.GetPopup<ClanWarVictoryPopup>(true).IsOpen(), 6000);
			// The battle's trophy amount is the sugar the war counts.
			int iSugar = BattleInspector.GetInstance().GetThrophyAmount();
			BattleTests.WaitInput();
			GameTest.Tap(UIPopupManager.GetPopup<ClanWarVictoryPopup>(true), "OnClickContinue");
			BattleTests.WaitBase();
			OtherPlayer pMe = new OtherPlayer(Player.ID);
			JsonObject pWar = (JsonObject)pMe.Call("requestWarTabInfo");
			Assert.True(iSugar > 1);
			// Points start at 3000 a side, and the sugar moves from the enemy to the clan. For
			// example, 12 sugar gives 3012 against 2988.
			Assert.Equal(3000 + iSugar, (int)pWar["clan_points"]);
			Assert.Equal(3000 - iSugar, (int)pWar["enemy_clan_points"]);

			// The war tab lists the attack; the scores tab ranks its sugar first, with the titles it won.
			pMenu = OpenClanMenu();
			ClanTab(pMenu, 2);
			// m_AtWar is read as object, since only its scroll list is used.
			UIScrollList pReports = Field<UIScrollList>(Field<object>(pMenu.GetComponentInChildren<ClanWarScreen>(), "m_AtWar"), "m_ScrollList");
			RunUntilReal(() => pReports.Count == 1, 10f);
			ClanWarReportInfoItem pReport = pReports.GetItem(0).gameObject.GetComponent<ClanWarReportInfoItem>();
			Assert.Equal(Player.GetInstance().GetData().GetName(), Field<SpriteText>(pReport, "m_lblAllyName").Text);
			Assert.Equal("+" + iSugar, Field<SpriteText>(pReport, "m_lblAllySugarWonAmount").Text);
			ClanTab(pMenu, 3);
			ClanWarScores pScores = pMenu.GetComponentInChildren<ClanWarScores>();
			UIScrollList pScoreRows = Field<UIScrollList>(pScores, "m_scrollList");
			// The scores list holds the MIN_CWM soldiers plus the player.
			int iMembers = Json(GameServerDefs(), "MIN_CWM") + 1;
			RunUntilReal(() => pScoreRows.Count == iMembers, 10f);
			ClanWarScoresItem pFirst = pScoreRows.GetItem(0).gameObject.GetComponent<ClanWarScoresItem>();
			Assert.Equal(Player.GetInstance().GetData().GetName(), Field<SpriteText>(pFirst, "m_lblPlayerName").Text);
			// Bits 1, 2 and 5 are set, that is 2 + 4 + 32 = 38.
			Assert.Equal((1 << 1) | (1 << 2) | (1 << 5), pFirst.BonusFlag);

			// A member of the other side wins one sugar back with beetles; then the war's day is over.
			int iMember = ServerClan(iClan)["members"].AsArray().Select(m => (int)m["player"]["id"]).First(i => i != Player.ID);
			// The attack log is built as the client saves one, with bAttackerWon as text and the
			// army as JSON text.
			JsonObject pLog = new JsonObject { ["iDefenderPlayerId"] = iMember, ["iTrophy"] = 1, ["iStars"] = 1, ["bAttackerWon"] = "True", ["sArmy"] = "{\"ENEMY_BEETLE\":[{\"iLevel\":0,\"iCount\":4}]}" };
			pEnemyLeader.Call("saveAttackLog", "attack_log", pLog.ToJsonString(), "battle_finished", "True");
			// The old clock is kept and wrapped so the server runs 86400 seconds, one day, ahead,
			// which ends the war's day.
			System.Func<long> delClock = GameServer.ServerState.Clock;
			GameServer.ServerState.Clock = () => delClock() + 86400;

			// The winners: the result shows, its continue offers the player's prize, collected once.
			UIPopupManager.GetInstance().CloseAllPopups();
			pMenu = OpenClanMenu();
			ClanTab(pMenu, 2);
			// The prize list is itself JSON text; the player's entry in it gives the normal and
			// bonus prize.
			JsonObject pMine = (JsonObject)JsonNode.Parse((string)pMe.Call("requestWarTabInfo")["prize_list"]).AsArray().First(m => (int)m["id"] == Player.ID);
			int iPrize = (int)pMine["normal_prize"] + (int)pMine["bonus_prize"];
			// An equal share of both banks, and the bonuses of aggressive, scorer and recordist.
			int iShare = 6000 / iMembers;
			// For example, if MIN_CWM were 11, iMembers is 12 and the share is 500, so the prize
			// is 500 + 100 + 75 + 50 = 725.
			Assert.Equal(iShare + (int)(iShare * 0.2f) + (int)(iShare * 0.15f) + (int)(iShare * 0.1f), iPrize);
			WarWinPopup pWin = WaitForPopup<WarWinPopup>();
			int iThorium = Player.GetInstance().GetData().GetThorium();
			Tap(pWin, "m_btnContinue");
			ClanWarResultRewardPopup pReward = WaitForPopup<ClanWarResultRewardPopup>();
			Assert.Equal(UtilityScript.ThousandFormat(iPrize), Field<SpriteText>(pReward, "m_lblRewardValue").Text);
			Tap(pReward, "m_btnCollect", 60);
			// Thorium rises by the prize, up to the storage maximum.
			Assert.Equal(System.Math.Min(iThorium + iPrize, Player.GetInstance().GetData().GetMaximumThorium()), Player.GetInstance().GetData().GetThorium());
			// A second collect answers passed 0.
			Assert.Equal(0, (int)pMe.Send("collectWarReward", "data", "{}")["passed"]);
			UIPopupManager.GetInstance().CloseAllPopups();
			ClanTab(OpenClanMenu(), 3);
			// pScores is the component found before; its prize list is read after the scores tab
			// is shown again.
			UIScrollList pPrizeRows = Field<UIScrollList>(pScores, "m_scrollPrizeList");
			RunUntilReal(() => pPrizeRows.Count == iMembers, 10f);
			Assert.Equal(iPrize.ToString(), Field<SpriteText>(pPrizeRows.GetItem(0).gameObject.GetComponent<ClanWarResultInfoItem>(), "m_lblRewardValue").Text);

			// The losers: the one who won sugar back has the top, attacks, sugar and victories rewards
			// and the beetles' mastery, each collected once.
			JsonNode pLoser = pEnemyLeader.CallJson("requestLoserPrizeList", "war_id", ((int)pWar["war_id"]).ToString(), "clan_id", iEnemy.ToString())["prize_list"].AsArray().First(m => (int)m["id"] == pEnemyLeader.m_iId);
			// The loser's rewards are themselves JSON text inside the prize entry.
			JsonObject pRewards = (JsonObject)JsonNode.Parse((string)pLoser["rewards_json"]);
			Assert.Equal(5000, (int)pRewards["gold"]);
			Assert.Equal(4, (int)pRewards["ENEMY_BEETLE_useCount"]);
			// Up to his storage: the starting base's main hall holds 2000.
			pEnemyLeader.Call("savePlayerProgress", "player_save", "{\"gold\":500}");
			// The 500 gold saved first makes the collect answer 2000 rather than 500 + 5000 =
			// 5500. The same call then answers passed 0.
			string[] vCollect = { "war_id", ((int)pWar["war_id"]).ToString(), "clan_id", iEnemy.ToString(), "type", "resources" };
			Assert.Equal(2000, (int)pEnemyLeader.CallJson("requestCollectWarReward", vCollect)["thorium"]);
			Assert.Equal(0, (int)pEnemyLeader.Send("requestCollectWarReward", vCollect)["passed"]);
			// The beetle reward answers a troop_amount of 5 for the 4 beetle uses logged.
			Assert.Equal(5, (int)pEnemyLeader.CallJson("requestCollectWarReward", "war_id", ((int)pWar["war_id"]).ToString(), "clan_id", iEnemy.ToString(), "type", "ENEMY_BEETLE")["troop_amount"]);
		}

		/// <summary>
		/// From the find match's war list, an attack on the enemy iPlayerId, the hero dropped north-west
		/// of his base; the battle's HUD.
		/// </summary>
		static BattleHudController AttackWarEnemy(int iPlayerId)
		{
			// All popups close first, so the find match opens from the base.
			UIPopupManager.GetInstance().CloseAllPopups();
			Frames(30);
			FindMatchPopup pFind = BattleTests.OpenFindMatch();
			GameTest.Tap(pFind, "OnClickWarEnemies");
			UIScrollList pEnemies = Field<UIScrollList>(pFind, "m_pEnemyScrollList");
			// The row lookup is a delegate because the list fills over time. It is called again
			// after the wait to get the current row.
			System.Func<FindMatchEnemyViewItem> delRow = () => Enumerable.Range(0, pEnemies.Count).Select(i => pEnemies.GetItem(i).gameObject.GetComponent<FindMatchEnemyViewItem>()).FirstOrDefault(v => v.GetData().GetPlayerId() == iPlayerId);
			RunUntilReal(() => delRow() != null, 10f);
			Frames(30);
			TapControl(delRow());
			GameTest.Tap(pFind, "OnClickAttackSelected");
			BattleTests.WaitBattleScene();
			BattleHudController pHud = GameWorld.GetInstance().GetCombatHud();
			// The hero button is triggered, then the ground is tapped at (-30, 0, 30) to drop the
			// hero.
			pHud.GetBattleTroopSelectionHelper().GetHeroButtonData().GetButton().InvokeAction();
			BattleTests.TapGround(new Vector3(-30f, 0f, 30f));
			return pHud;
		}

		[Fact]
		public void AWarBattleLostUnderTheTrophiesFloorGivesItsSugarToTheDefendersSide()
		{
			OtherPlayer pEnemyLeader = InAClanAtWar();

			// The player, with no trophies, attacks the enemy leader from the war list and retreats.
			OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.WarParticipant, 10f);
			BattleTests.Retreat(AttackWarEnemy(pEnemyLeader.m_iId));
			// The retreat ends the battle as a loss, so the defeat popup must be the current
			// popup.
			Assert.IsType<ClanWarDefeatPopup>(UIPopupManager.GetInstance().GetCurrentPopup());
			// The trophies' floor makes the loss a gain of trophies, which the war tab shows lost.
			int iSugar = BattleInspector.GetInstance().GetThrophyAmount();
			Assert.True(iSugar > 0);
			GameTest.Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickContinue");
			BattleTests.WaitBase();
			JsonObject pWar = (JsonObject)new OtherPlayer(Player.ID).Call("requestWarTabInfo");
			// This is the opposite of a win: the clan loses the sugar and the enemy gains it. For
			// example, 5 sugar gives 2995 against 3005.
			Assert.Equal(3000 - iSugar, (int)pWar["clan_points"]);
			Assert.Equal(3000 + iSugar, (int)pWar["enemy_clan_points"]);
		}

		[Fact]
		public void AWarlordEventsWarsHaveTheBlitzRulesAndTheirBattlesPointsRankTheClansWhoseMembersShareTheRewardOnce()
		{
			// This server runs with the WARLORD event.
			Scenes.ServerList = new string[] { TestServer.Start("--event=WARLORD") };
			OtherPlayer pLeader = new OtherPlayer("Captain");
			string sClan = UniqueName("Blitzers");
			int iClan = pLeader.CreateClan(sClan);
			BootToBase();
			Assert.Equal(GameEventsManager.EVENT_TYPE.WARLORD, GameEventsManager.GetInstance().GetCurrentEventType());
			// A find match meets a player, not a boss.
			Assert.True((int)pLeader.Call("requestOpponent")["player_id"] > 0);
			// The player joins the captain's open clan before it is made ready.
			JoinClan(iClan, sClan);

			// The blitz rules (EVTWMULT 2): half the lowest league's pool (3000) makes a clan ready for
			// war, a member gives up to twice the day's cap (300).
			ReadyForWar(iClan, 150);
			// After 150 from each member, the clan menu is reopened until it reports WarReady.
			UIPopupManager.GetInstance().CloseAllPopups();
			OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.WarReady, 10f);
			OtherPlayer pEnemyLeader = new OtherPlayer("Warlord");
			int iEnemy = pEnemyLeader.CreateClan(UniqueName("Stormers"));
			ReadyForWar(iEnemy, 150);
			// The answer's donation field shows the whole 600 was taken in one call.
			Assert.Equal(600, (int)pEnemyLeader.CallJson("donateToClan", "donation", "600")["donation"]);
			WarDeclaredAndTaken(pEnemyLeader, pLeader, iClan);

			// The war starts after the blitz pre-war time.
			UIPopupManager.GetInstance().CloseAllPopups();
			OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.PRE_WAR, 10f);
			// The clock moves forward by the EVTWPW def, so the war leaves PRE_WAR.
			System.Func<long> delClock = GameServer.ServerState.Clock;
			int iPreWar = Json(GameServerDefs(), "EVTWPW");
			GameServer.ServerState.Clock = () => delClock() + iPreWar;
			UIPopupManager.GetInstance().CloseAllPopups();
			OpenClanMenu();
			RunUntilReal(() => ClanInfoController.Instance.WarState == ClanInfoController.WarState_e.WAR_ACTIVE, 10f);

			// The player's war battle: its summary shows the clan's event points.
			BattleHudController pHud = AttackWarEnemy(pEnemyLeader.m_iId);
			// The retreat comes only after more than 10% damage, so the battle earns points.
			RunUntil(() => BattleInspector.GetInstance().GetDamagePercentage() > 0.1f, 3000);
			BattleTests.Retreat(pHud);
			// The points label text is kept to compare with the event leaderboard later.
			string sPoints = Field<SpriteText>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_labelEarnedEventPoints").Text;
			GameTest.Tap(UIPopupManager.GetInstance().GetCurrentPopup(), "OnClickContinue");
			BattleTests.WaitBase();
			// The enemy leader's on the player's leader (level 1): 2 × (1 + 1) × 1% gives 4 points.
			JsonObject pLog = new JsonObject { ["iDefenderPlayerId"] = pLeader.m_iId, ["iTrophy"] = 1, ["iStars"] = 1, ["bAttackerWon"] = "True", ["fDamagedPercentage"] = 0.01f };
			// The enemy's attack log gives the other clan its points on the leaderboard.
			pEnemyLeader.Call("saveAttackLog", "attack_log", pLog.ToJsonString(), "battle_finished", "True");

			// The event's leaderboard ranks the clans, the player's first with its reward.
			UIPopupManager.GetInstance().CloseAllPopups();
			// Frames pass after closing the popups, so the leaderboard opens from a free base.
			Frames(30);
			UIScrollList pRows = OpenEventLeaderboard();
			RunUntilReal(() => pRows.Count == 2, 10f);
			// The rows are cast to ScoreEventTopPlayerItem to read their clan, points, player and
			// reward.
			ScoreEventTopPlayerItem pMine = (ScoreEventTopPlayerItem)pRows.GetItem(0), pTheirs = (ScoreEventTopPlayerItem)pRows.GetItem(1);
			Assert.Equal(sClan, pMine.ClanName);
			// The leaderboard points, formatted the way the summary formats them, must equal the
			// label text.
			Assert.Equal(sPoints, UtilityScript.ThousandFormat(pMine.EventPoints));
			Assert.Equal(Player.ID, pMine.PlayerID);
			Assert.Equal(1000, pMine.Rewards);
			Assert.Equal(4, pTheirs.EventPoints);

			// Once the event is over, each of the clan's 12 members has his part of its reward, collected once.
			BootAfterTheEvent();
			EventRewardPopup pReward = WaitForPopup<EventRewardPopup>();
			Assert.Equal(UtilityScript.ThousandFormat(1000), Field<SpriteText>(pReward, "m_lblClanRewardAmount").Text);
			int iCash = Player.GetInstance().GetData().GetCash();
			GameTest.Tap(pReward, "OnClickOk");
			// 1000 / 12 in integer math is 83, the player's part of the clan reward.
			RunUntilReal(() => Player.GetInstance().GetData().GetCash() == iCash + 1000 / 12, 10f);
			// A second collect answers passed 0.
			Assert.Equal(0, (int)new OtherPlayer(Player.ID).Send("collectEventReward", "event_id", "6")["passed"]);
		}

		/// <summary>A client of the chat server in the zone the game's defs name, in the room given.</summary>
		class OtherChatClient
		{
			/// <summary>
			/// Each instance owns its SmartFox connection, and Leave disconnects it.
			/// </summary>
			public Sfs2X.SmartFox m_pClient = new Sfs2X.SmartFox();
			public List<string> m_lReceived = new List<string>();
			/// <summary>The messages as the chat server carried them.</summary>
			public List<string> m_lRaw = new List<string>();
			string m_sRoom;

			public OtherChatClient(string sName, string sRoom)
			{
				m_sRoom = sRoom;
				// Each public message is kept raw and also decoded through InGameChatMessage, so
				// tests can read either the text or the donation data.
				m_pClient.AddEventListener(Sfs2X.Core.SFSEvent.PUBLIC_MESSAGE, e =>
				{
					m_lRaw.Add((string)e.Params["message"]);
					m_lReceived.Add(new InGameChatMessage((string)e.Params["message"]).GetMessage());
				});
				// The client connects to local port 9339 and logs in to the zone given by the
				// CZ-NAME server def.
				m_pClient.Connect("127.0.0.1", 9339);
				m_pClient.Send(new Sfs2X.Requests.LoginRequest(sName, "", (string)GameServerDefs()["CZ-NAME"]));
				// An empty clan user variable is set before the room is joined.
				m_pClient.Send(new Sfs2X.Requests.SetUserVariablesRequest(new List<Sfs2X.Entities.Variables.UserVariable> { new Sfs2X.Entities.Variables.SFSUserVariable("clan", "") }));
				m_pClient.Send(new Sfs2X.Requests.JoinRoomRequest(sRoom));
				// Events the client has queued are handled when ProcessEvents runs, so it is
				// called here and again in Received.
				m_pClient.ProcessEvents();
			}

			public List<string> Received()
			{
				m_pClient.ProcessEvents();
				return m_lReceived;
			}

			public void Say(string sMessage)
			{
				// Messages are encoded through InGameChatMessage under the sender name Other.
				m_pClient.Send(new Sfs2X.Requests.PublicMessageRequest(new InGameChatMessage(sMessage, "Other").ToRaw(), null, m_pClient.GetRoomByName(m_sRoom)));
			}

			public void Leave()
			{
				m_pClient.Disconnect();
			}
		}

		static string[] ChatMessages(CHAT_ITEM_TYPE eType)
		{
			// Returns the message texts of the type's chat items, in the controller's order.
			return ChatController.GetInstance().GetChatItems(eType).Select(i => i.GetContent().GetMessage()).ToArray();
		}

		[Fact]
		public void AChatMessageReachesTheOtherClientsOfItsRoomGlobalAndClanAndTheirAnswersShow()
		{
			OtherPlayer pLeader = new OtherPlayer("Leader");
			string sClan = UniqueName("Chatters");
			int iClan = pLeader.CreateClan(sClan);
			BootToBase();
			// The test waits for the game's public room before the other client joins global.
			RunUntilReal(() => InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Public) != null, 10f);
			OtherChatClient pGlobal = new OtherChatClient("Other" + iClan, "global");

			// The global room, in the chat the mini chat opens.
			CloseNotices();
			POINTER_INFO ptr = new POINTER_INFO();
			ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
			// A TAP on the mini chat input opens the chat popup.
			Field<AutoSpriteControlBase>(PanelControllerBase.GetPanel<ManagementMenu>(), "m_spriteMiniChatInput").OnInput(ref ptr);
			ChatPopup pChat = WaitForPopup<ChatPopup>();
			Tap(pChat, "m_btnPublic");
			Field<UITextField>(pChat, "m_txtMessage").Text = "Hello all";
			Tap(pChat, "m_btnSend");
			Assert.Contains("Hello all", pGlobal.Received());
			pGlobal.Say("Hi there");
			Frames(10);
			Assert.Contains("Hi there", ChatMessages(CHAT_ITEM_TYPE.Public));
			// The chat popup shows one row per public message.
			Assert.Equal(ChatMessages(CHAT_ITEM_TYPE.Public).Length, Field<UIScrollList>(pChat, "m_scrollChat").Count);
			pChat.Close();

			// The clan's room, in the clan menu of the clan just joined; the global room's client
			// does not hear it.
			ClanMenuPopup pMenu = JoinClan(iClan, sClan);
			// The clan's client joins after the game is in the clan, then the game's clan room is
			// awaited.
			OtherChatClient pClan = new OtherChatClient("Leader" + iClan, iClan.ToString());
			RunUntilReal(() => InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan) != null, 10f);
			Frames(40);
			Field<UITextField>(pMenu.GetClanScreenItem(), "m_txtFieldChat").Text = "Hello clan";
			Tap(pMenu.GetClanScreenItem(), "m_btnSendMessage");
			Assert.Contains("Hello clan", pClan.Received());
			// The global client must not receive the clan message.
			Assert.DoesNotContain("Hello clan", pGlobal.Received());
			pClan.Say("Welcome");
			Frames(10);
			Assert.Contains("Welcome", ChatMessages(CHAT_ITEM_TYPE.Clan));
			pGlobal.Leave();
			pClan.Leave();
		}

		[Fact]
		public void AChatClearedOfItsTypeKeepsTheMessagesSaidAfter()
		{
			BootToBase();
			ChatController pChat = ChatController.GetInstance();
			// After 51 items only 50 remain, so the controller keeps at most 50 of a type.
			for (int i = 0; i < 51; i++)
				pChat.AddChatItem(new ChatController.ChatItem(CHAT_ITEM_TYPE.Clan, "", new InGameChatMessage("m" + i, "Other")));
			Assert.Equal(50, ChatMessages(CHAT_ITEM_TYPE.Clan).Length);

			pChat.ClearChat(CHAT_ITEM_TYPE.Clan);
			for (int i = 0; i < 3; i++)
				pChat.AddChatItem(new ChatController.ChatItem(CHAT_ITEM_TYPE.Clan, "", new InGameChatMessage("n" + i, "Other")));
			// After the clear only the three later messages remain, in order.
			Assert.Equal(new[] { "n0", "n1", "n2" }, ChatMessages(CHAT_ITEM_TYPE.Clan));
		}

		[Fact]
		public void APlayerWhoJoinsTheChatLaterGetsWhatWasSaidBefore()
		{
			// The early client says a unique line and leaves before the game boots. The game's
			// public chat must still show that line.
			OtherChatClient pEarly = new OtherChatClient(UniqueName("Early"), "global");
			string sSaid = UniqueName("Said before");
			pEarly.Say(sSaid);
			pEarly.Leave();
			BootToBase();
			RunUntilReal(() => ChatMessages(CHAT_ITEM_TYPE.Public).Contains(sSaid), 10f);
		}

		[Fact]
		public void AMemberAsksTheClanForTroopsAndTheTroopsAnotherSendsJoinHisClanArmy()
		{
			OtherPlayer pLeader = new OtherPlayer("Leader");
			string sClan = UniqueName("Givers");
			int iClan = pLeader.CreateClan(sClan);
			BootToBase();
			JoinClan(iClan, sClan);
			OtherChatClient pLeaderChat = new OtherChatClient("Leader" + iClan, iClan.ToString());
			RunUntilReal(() => InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan) != null, 10f);
			Frames(40);

			// The camp's request button (TrainPopupItemClan.OnClickRequest) asks for its free space.
			int iSpace = DorvenexUtility.GetAvailableSpaceDonation(BUILDING_TYPE.NanoBotsCamp);
			// The camp must have free space, since the request asks for it.
			Assert.True(iSpace > 0);
			Assert.True(ClanTroopDonationsController.GetInstance().CreateNewDonationRequest(TroopDonationType.UNIT, null));
			Frames(30);
			pLeaderChat.m_pClient.ProcessEvents();
			// A second request while one is open is refused.
			Assert.False(ClanTroopDonationsController.GetInstance().CreateNewDonationRequest(TroopDonationType.UNIT, null));

			// The request reached the clan's room with its id and space; the leader fills it.
			InGameChatMessage pRequest = pLeaderChat.m_lRaw.Select(m => new InGameChatMessage(m)).Last(m => m.IsDonationMessage());
			// The last donation message in the raw feed is the request, carrying the free space.
			Assert.Equal(iSpace, pRequest.GetDonationAvailableSpaces());
			EnemyType eUnit = DorvenexUtility.GetEnemyTypesList()[0];
			ArmyData pTroops = new ArmyData();
			pTroops.AddTroop(eUnit, 0, 2, AvailableSkin.Default, HeroType.NOT_DEFINED);
			// The space used is the unit's size times 2. For example, a size of 3 uses 6.
			int iUsed = DorvenexUtility.GetEnemySize(eUnit) * 2;
			JsonObject pSent = (JsonObject)pLeader.CallJson("makeClanTroopDonation", "donation_id", pRequest.GetDonationID().ToString(), "amount", iUsed.ToString(), "troop_json", pTroops.ToJson());
			Assert.Equal(iSpace - iUsed, (int)pSent["space_remaining"]);
			// A tagged system message naming the leader and the player, with the player's id, is
			// what makes the game take in the donated troops.
			pLeaderChat.Say(ClanChatSystemMessagesController.CLAN_SYSTEM_MESSAGE_TAG + "<msglkk>1340<msglkk><tg_PlayerName>Leader<tg_PlayerName><tg_Value>2<tg_Value><tg_TargetPlayer>"
				+ Player.GetInstance().GetData().GetName() + "<tg_TargetPlayer><tg_DonateTgtId>" + Player.ID + "<tg_DonateTgtId>");

			// The clan army must hold the two donated troops.
			RunUntilReal(() => Player.GetInstance().GetArmyDataClan() != null && Player.GetInstance().GetArmyDataClan().GetTotalArmyCount() == 2, 10f);
			Assert.True(Player.GetInstance().GetArmyDataClan().HasTroop(eUnit));
			// The free space drops by the troops' size.
			Assert.Equal(iSpace - iUsed, DorvenexUtility.GetAvailableSpaceDonation(BUILDING_TYPE.NanoBotsCamp));
			pLeaderChat.Leave();
		}

		[Fact]
		public void TheLeaderGivesTroopsFromTheDonationPopupOfAMembersRequestRow()
		{
			// The player leads a clan (its chat room is joined at the start), his army trained.
			BootToBase();
			// The player's own account founds the clan on the server, and the game restarts so it
			// loads the clan at boot.
			int iClan = new OtherPlayer(Player.ID).CreateClan(UniqueName("Givers"));
			ClearGame();
			BootToBase();
			RunUntilReal(() => InGameChat.GetInstance().GetRoom(CHAT_ITEM_TYPE.Clan) != null, 10f);
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_BEETLE, 0, 3);
			Player.GetInstance().GetArmyData().AddTroop(EnemyType.ENEMY_MOSQUITO, 0, 2);

			// A member asks for troops (his camp's request button): the request, then its message
			// in the clan's room.
			OtherPlayer pMember = new OtherPlayer("Member");
			pMember.Call("joinClan", "clan_id", iClan.ToString());
			// The requested space fits exactly two beetles.
			int iSpace = DorvenexUtility.GetEnemySize(EnemyType.ENEMY_BEETLE) * 2;
			int iRequest = (int)pMember.CallJson("createClanTroopDonationRequest", "available_space", iSpace.ToString())["id"];
			OtherChatClient pMemberChat = new OtherChatClient("Member" + iClan, iClan.ToString());
			// The message carries the request id and the space, with the type DonateTroop.
			pMemberChat.m_pClient.Send(new Sfs2X.Requests.PublicMessageRequest(new InGameChatMessage("I need troops!", "Member", pMember.m_iId, HeroType.NOT_DEFINED, AvailableSkin.Default, iClan,
				Lokaki.LANGUAGES.English, 0, 0, iRequest, iSpace, 0, null, CHAT_ITEM_TYPE.DonateTroop).ToRaw(), null, pMemberChat.m_pClient.GetRoomByName(iClan.ToString())));
			RunUntilReal(() => ChatMessages(CHAT_ITEM_TYPE.Clan).Contains("I need troops!"), 10f);
			CloseNotices();
			GameTest.Tap(PanelControllerBase.GetPanel<ManagementMenu>(), "OnClickClan");
			PassClanTutorial();
			ClanMenuPopup pMenu = UIPopupManager.GetPopup<ClanMenuPopup>(true);

			// The leader gives two beetles from the popup of the request's row.
			UIScrollList pChat = Field<UIScrollList>(pMenu.GetClanScreenItem(), "m_scrollClanChat");
			ClanChatItemView pRow = null;
			// The assignment inside the lambda keeps the row once it has the donation button
			// enabled.
			RunUntilReal(() => (pRow = Enumerable.Range(0, pChat.Count).Select(i => pChat.GetItem(i) as ClanChatItemView).FirstOrDefault(v => v != null)) != null && pRow.IsDonationButtonEnabled(), 10f);
			Tap(pRow, "m_btnClanDonation");
			TroopDonationFloatMenu pPopup = WaitForPopup<TroopDonationFloatMenu>();
			DonationFloatMenuItem pBeetles = pPopup.GetComponentsInChildren<DonationFloatMenuItem>().First(b => b.TroopType == EnemyType.ENEMY_BEETLE);
			Assert.Equal(3, pBeetles.TroopCount);
			// Two taps on the beetle button fill the space exactly; for example, a space of 4
			// reads 4/4.
			TapControl(Field<AutoSpriteControlBase>(pBeetles, "m_btnInput"));
			TapControl(Field<AutoSpriteControlBase>(pBeetles, "m_btnInput"));
			Assert.Equal(iSpace + "/" + iSpace, Field<SpriteText>(pPopup, "m_lblDonationInfo").Text);
			Tap(pPopup, "m_btnConfirm", 60);

			// Three beetles minus the two given leave one.
			RunUntilReal(() => Player.GetInstance().GetArmyData().GetAmountByType(EnemyType.ENEMY_BEETLE) == 1, 10f);
			ArmyData pGiven = new ArmyData();
			pGiven.FromJson((string)pMember.Call("getPlayerDonationsSave")["clan_army_save"]);
			Assert.Equal(2, pGiven.GetAmountByType(EnemyType.ENEMY_BEETLE));
			pMemberChat.Leave();
		}

		[Fact]
		public void AVeteranWhoGoesBackBeforeTheGraduationsAnswerStillGetsItsMessage()
		{
			// The player's base makes him a veteran; a newcomer takes his offer.
			BootToBase();
			// The player's account gets QUESTS_BASE and sends the offer, and the recruit takes his
			// first pending request.
			new OtherPlayer(Player.ID).Call("savePlayerProgress", "building_save", QUESTS_BASE);
			string sName = UniqueName("Rec");
			OtherPlayer pRecruit = new OtherPlayer(sName);
			new OtherPlayer(Player.ID).Call("ProcessVSRequest", "recipient_id", pRecruit.m_iId.ToString(), "type", ((int)ServerMessageType.VSYSTEM_VETERAN_RECRUIT).ToString());
			pRecruit.Call("ProcessAcceptVSRequest", "request_id", pRecruit.Call("socialPendingRequestsList")[0]["id"].ToString(), "accept", "1");
			ClearGame();
			BootToBase();

			// His recruits' tab, the recruit's progress, then graduate and back before the answer.
			VeteranPopup pPopup = OpenFromMenu<VeteranPopup>("OnClickVeteran");
			Assert.Equal(VeteranPopup.SECTION.Veteran, pPopup.GetCurrentSection());
			VeteranPopupSectionBase pSection = Field<VeteranPopupSectionBase[]>(pPopup, "m_vSection")[(int)VeteranPopup.SECTION.Veteran];
			// Tab 1 of the veteran section lists the recruits.
			GameTest.Tap(pSection, "OnClickTab", 1);
			UIScrollList pList = Field<UIScrollList>(pPopup, "m_scrollPlayers");
			RunUntilReal(() => Rows<VeteranPlayerDataView>(pList, "m_labelName").SequenceEqual(new[] { sName }), 10f);
			GameTest.Tap(pPopup, "OnClickPlayer", pList.GetItem(0).gameObject.GetComponent<VeteranPlayerDataView>());
			Frames(30);
			// Graduate and then Back are tapped at once, before the answer comes.
			GameTest.Tap(pSection, "OnClickGraduate");
			GameTest.Tap(pSection, "OnClickBack");

			// The answer names the recruit.
			RunUntilReal(() => UIPopupManager.GetInstance().GetCurrentPopup() is GenericPopup, 10f);
			Assert.Equal(Lokaki.GetText("sorry_not_enough_stats_to_graduat_message").Replace("<PlayerName>", sName),
				Field<SpriteTextBase>(UIPopupManager.GetInstance().GetCurrentPopup(), "m_labelDescription").Text);
		}

		[Fact]
		public void ATournamentLeagueTappedBeforeTheFormerLeaguesWinnersArriveShowsOnlyItsOwn()
		{
			// Every clan is in the lowest league (10); league 9 has none.
			new OtherPlayer("Woodman").CreateClan(UniqueName("Woodclan"));
			// The clan made first is the only one and sits in league 10.
			BootToBase();
			LeaderboardPopup pBoard = OpenFromMenu<LeaderboardPopup>("OnClickLeaderBoard");
			Press(Field<UITiledSprite[]>(pBoard, "m_Tabs")[0]);
			TournamentScreen pTournament = Field<TournamentScreen>(pBoard, "m_pTournamentScreen");
			UIScrollList pLeagues = Field<UIScrollList>(pTournament, "m_scrollAvaiableLeagues");
			// League 10, then league 9 at once, before the first answer comes.
			foreach (int iLevel in new[] { 10, 9 })
			{
				// Both leagues are tapped in the same frame, league 10 first.
				POINTER_INFO ptr = new POINTER_INFO();
				ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
				Enumerable.Range(0, pLeagues.Count).Select(i => pLeagues.GetItem(i).gameObject.GetComponent<TopClansLeagueIconItem>()).First(c => c.LeagueLevel == iLevel).OnInput(ref ptr);
			}
			// Three seconds of real time let both answers arrive.
			System.Diagnostics.Stopwatch pClock = System.Diagnostics.Stopwatch.StartNew();
			RunUntilReal(() => pClock.Elapsed.TotalSeconds > 3, 10f);
			// The first winner slot stays hidden, because league 9 has no clans.
			Assert.False(Field<TournamentWinnerItem[]>(pTournament, "m_vWinners")[0].gameObject.activeSelf);
		}

		[Fact]
		public void TheClanScreenOfAClanAtWarShowsTheEnemyClansBadge()
		{
			InAClanAtWar();
			ClanMenuPopup pMenu = OpenClanMenu();
			// The enemy's badge field on the clan screen is filled once the war is known.
			RunUntilReal(() => Field<ClanIcon>(pMenu.GetClanScreenItem(), "m_pEnemyWarIcon") != null, 10f);
		}
	}
}
