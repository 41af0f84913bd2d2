using UnityEngine;

/// <summary>
/// The parts of the clan and veteran screens' prefabs that a blank template leaves empty and the
/// code spawns, indexes or reads: the rows of the join requests, of the war requests and of the war
/// reports; the war scores' sides, titles, medals and prize rows; the veteran popup's sections,
/// its search field and its sample row.
/// </summary>
public static partial class Scenes
{
	/// <summary>
	/// The number of war titles (ClanWarScores.WarTitles_e) the medals and names are indexed by
	/// (0 to 4).
	/// </summary>
	private const int WAR_TITLES = 5;

	private static void SocialParts()
	{
		ClanMenuPopup pClanMenu = UIPopupManager.GetPopupPrefab(typeof(ClanMenuPopup)).GetComponent<ClanMenuPopup>();
		PrefabPool<SpawnPool, ClanRequestInfoItem>((ClanManagement)GetField(pClanMenu, "m_ClanManagement"), "m_pRequestItemsPool", "ClanRequestItemPool");
		PrefabPool<SpawnPool, WarRequestItem>(UIPopupManager.GetPopupPrefab(typeof(ClanWarRequestsPopup)).GetComponent<ClanWarRequestsPopup>(), "m_pClanWarRequestItemPool", "ClanWarRequestItemPool");

		// The troop donation popup, which a request row of the clan chat opens with its donate button:
		// its troop buttons, their rows, and a config a type (four columns).
		ClanChatItemView pRequestRow = Part<ClanChatItemView>(null, "ClanChatItemView");
		UIButton pDonate = (UIButton)GetField(pRequestRow, "m_btnClanDonation");
		pDonate.scriptWithMethodToInvoke = pRequestRow;
		pDonate.methodToInvoke = "OnClickDonation";
		TroopDonationFloatMenu pDonation = UIPopupManager.GetPopupPrefab(typeof(TroopDonationFloatMenu)).GetComponent<TroopDonationFloatMenu>();
		PrefabPool<SpawnPool, DonationFloatMenuItem>(pDonation, "m_poolDonationBt", "DonationButtonPool");
		PrefabPool<SpawnPool, DonationListItemContainer>(pDonation, "m_poolDonationContainer", "DonationContainerPool");
		foreach (string sConfig in new[] { "m_DonationTroopsConfig", "m_DonationDefenderConfig" })
		{
			SetField(GetField(pDonation, sConfig), "m_eType", sConfig == "m_DonationTroopsConfig" ? TroopDonationType.UNIT : TroopDonationType.DEFENDER);
			SetField(GetField(pDonation, sConfig), "m_iColumns", 4);
		}

		// The war tab's report rows.
		ClanWarScreen pWar = Resources.Load<ClanWarScreen>("Prefabs/Popup/ClanWarTab");
		object pAtWar = GetField(pWar, "m_AtWar");
		if (((GameObject)GetField(pAtWar, "m_ScrollItem")).GetComponent<ClanWarReportInfoItem>() == null)
			SetField(pAtWar, "m_ScrollItem", Part<ClanWarReportInfoItem>(pWar, "ClanWarTab/ReportItem").gameObject);

		// The war scores: the two sides at war, a name and a medal a title, the prize rows; its
		// loser screen's prize and troop mastery rows and medals.
		ClanWarScores pScores = Resources.Load<ClanWarScores>("Prefabs/Popup/ClanWarScores");
		if (((GameObject)GetField(pScores, "m_PrizeListItem")).GetComponent<ClanWarResultInfoItem>() == null)
		{
			PrefabParts<SpriteText>(pScores, "m_lblPlayerNameValues", WAR_TITLES);
			PrefabParts<SpriteText>((Component)GetField(pScores, "m_HelpWindow"), "m_Labels", WAR_TITLES);
			SetField(pScores, "m_BonusMedals", Medals(pScores));
			SetField(pScores, "m_PrizeListItem", Part<ClanWarResultInfoItem>(pScores, "ClanWarScores/PrizeItem").gameObject);
			SetField(pScores, "m_AtWarClanData", new ClanData[] { WarSide(pScores, 0), WarSide(pScores, 1) });
			ClanWarResultLoserScreen pLoser = (ClanWarResultLoserScreen)GetField(pScores, "m_NotAtWarLoserResultOjbs");
			SetField(pLoser, "m_BonusMedals", Medals(pLoser));
			SetField(pLoser, "m_pPrizeListItem", Part<ClanWarResultLoserItem>(pLoser, "ClanWarScores/LoserPrizeItem").gameObject);
			SetField(pLoser, "m_pUnitMasterItem", Part<ClanWarUnitMasterItem>(pLoser, "ClanWarScores/UnitMasterItem").gameObject);
		}

		// The veteran popup's sections, in the order of VeteranPopup.SECTION.
		VeteranPopup pVeteran = UIPopupManager.GetPopupPrefab(typeof(VeteranPopup)).GetComponent<VeteranPopup>();
		VeteranPopupSectionBase[] vSections = (VeteranPopupSectionBase[])GetField(pVeteran, "m_vSection");
		if (vSections.Length == 0 || !(vSections[0] is VeteranPopupSectionNewComer))
		{
			foreach (VeteranPopupSectionBase pBlank in vSections)
				pBlank.gameObject.SetActive(false);
			SetField(pVeteran, "m_vSection", new VeteranPopupSectionBase[]
			{
				Part<VeteranPopupSectionNewComer>(pVeteran, "VeteranPopup/NewComer"),
				Part<VeteranPopupSectionRecruit>(pVeteran, "VeteranPopup/Recruit"),
				Part<VeteranPopupSectionPreVeteran>(pVeteran, "VeteranPopup/PreVeteran"),
				Part<VeteranPopupSectionVeteran>(pVeteran, "VeteranPopup/Veteran"),
			});
			// The sections search with the popup's one field; its sample row is a list item.
			foreach (VeteranPopupSectionBase pSection in (VeteranPopupSectionBase[])GetField(pVeteran, "m_vSection"))
			{
				Wire(pSection, "m_fieldSearch", (UITextField)GetField(pVeteran, "m_fieldSearch"));
				SetField(pSection, "m_pSearchContent", GetField(pVeteran, "m_pSearchContent"));
			}
			((Component)GetField(pVeteran, "m_pSampleVeteranPlayerDataView")).gameObject.AddComponent<UIListItemContainer>();
		}
	}

	/// <summary>A medal a war title, under the screen's object, hidden until a row takes it.</summary>
	private static GameObject[] Medals(Component pOwner)
	{
		GameObject[] vMedals = new GameObject[WAR_TITLES];
		for (int i = 0; i < WAR_TITLES; i++)
			vMedals[i] = EnginePlayer.AddPrefabChild(pOwner.gameObject, "Medal" + i);
		return vMedals;
	}

	/// <summary>One side of the war scores: its name and sugar labels and its icon's place.</summary>
	private static ClanData WarSide(Component pOwner, int iSide)
	{
		GameObject pSide = EnginePlayer.AddPrefabChild(pOwner.gameObject, "Side" + iSide);
		ClanData pData = new ClanData();
		SetField(pData, "m_lblClanName", EnginePlayer.AddPrefabChild(pSide, "Name").AddComponent<SpriteText>());
		SetField(pData, "m_lblSugarValue", EnginePlayer.AddPrefabChild(pSide, "Sugar").AddComponent<SpriteText>());
		SetField(pData, "m_ClanIconPosition", EnginePlayer.AddPrefabChild(pSide, "Icon").transform);
		return pData;
	}
}
