using System.Collections;
using UnityEngine;

/// <summary>
/// Guides the player through opening the shop, buying the building, placing it and speeding up its
/// construction.
/// </summary>
public class TutorialSettingsPurchaseBuilding : TutorialSettings, ITutorialStep
{
	private BUILDING_TYPE m_eBuildingToPlace;
	private MonoBehaviour m_pManager;

	public TutorialSettingsPurchaseBuilding(string sName) : base(sName)
	{
		m_eActionType = ActionType.PurchaseBuilding;
	}

	public TutorialSettingsPurchaseBuilding SetBuilding(BUILDING_TYPE eBuildingToPlace)
	{
		m_eBuildingToPlace = eBuildingToPlace;
		return this;
	}

	private void Do()
	{
		Manager.StartCoroutine(Process());
	}

	private IEnumerator Process()
	{
		ManagementMenu pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
		// Polls every frame until the management menu panel exists.
		while (!pManagementMenu)
		{
			pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
			yield return null;
		}

		pManagementMenu.SetShoppingItemToOpen(m_eBuildingToPlace);

		// Highlight Shopping Button
		UIButton pButton = null;
		// Waits until the menu is open before the shopping button can be restyled and pointed at.
		while (true)
		{
			yield return null;
			if (pManagementMenu.IsOpen())
			{
				// Change Visual State
				pButton = pManagementMenu.GetDialogShopping().GetComponent<UIButton>();
				pButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				// Add Arrow
				ArrowTo(pButton.transform, TutorialArrow.ARROW_POSITION.TOP);
				break;
			}
		}

		// Place command to move building to next shopping step
		ShoppingPopup popup = UIPopupManager.GetPopup<ShoppingPopup>(false);
		// The popup is fetched again each frame until it exists and has an item selected.
		while (!popup || !popup.GetSelectedItem())
		{
			yield return null;
			popup = UIPopupManager.GetPopup<ShoppingPopup>(false);
		}

		ShoppingBuyButton pBuyButton = popup.GetSelectedItem().GetBuyButton();
		if (pBuyButton != null)
		{
			ArrowTo(pBuyButton.transform, TutorialArrow.ARROW_POSITION.TOP);
			pBuyButton.AddInputDelegate(OnClickBuy);
		}
		// Place command in shop..
		EventsHelper.OnFinishBattleTutorialStep("Step 21: Tap Shop");

		// Restore Shopping button
		if (pButton != null)
		{
			pButton.SetControlState(UIButton.CONTROL_STATE.DISABLE);
			ManagementInputReceiver.GetInstance().SetLockSelection(false);
		}

		// Wait building being placed
		BaseBuilding pBuild = null;
		// The building only exists once it is picked in the shop, so poll until it appears.
		while (!pBuild)
		{
			pBuild = BuildingsInfoManager.GetInstance().GetFirstBuilding(m_eBuildingToPlace);
			yield return null;
		}
		// Disable cancel button and enable confirm button while the building is being placed
		pButton = null;
		pButton = pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Cancel);
		// During placement only Confirm stays usable; Cancel is disabled so the player cannot back
		// out.
		pButton.SetControlState(UIButton.CONTROL_STATE.DISABLE);
		pButton = pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Confirm);
		pButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		// Wait for building to be placed
		while(pBuild.IsTryingToPlace())
		{
			yield return null;
		}

		// Tap Alter and Upgrade Alter
		EventsHelper.OnFinishBattleTutorialStep("Step 22: Tap Altar");

		// Enable Speedup button, disable Info
		pButton = pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Speedup);
		pButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);

		ArrowTo(pButton.transform, TutorialArrow.ARROW_POSITION.TOP);

		pButton = pManagementMenu.GetOptionButton(ManagementMenu.BUILDING_OPTION.Info);
		pButton.SetControlState(UIButton.CONTROL_STATE.DISABLE);

		// Wait Building complete
		while (true)
		{
		// Exits as soon as construction finishes; at least one frame has passed since placement.
		if (!pBuild.IsUpgrading())
			break;
			yield return null;
		}

		EventsHelper.OnFinishBattleTutorialStep("Step 23: Build Altar");

		EventsHelper.OnFinishBattleTutorialStep("Step 24: Complete Altar");

		SetArrowsVisible(false);
		DoEndDelegate();
	}

	/// <summary>
	/// Hides the arrows on press rather than release.
	/// </summary>
	private void OnClickBuy(ref POINTER_INFO ptr)
	{
		if (ptr.evt == Defs.GUI_PRESS_EVENT)
		{
			SetArrowsVisible(false);
		}
	}

	#region ITutorialStep
	public MonoBehaviour Manager
	{
		get { return m_pManager; }
		set { m_pManager = value; }
	}

	public void StartStep(TutorialSettings pSetting)
	{
		pSetting.DoStartDelegate();
		Do();
	}

	public void SetManager(MonoBehaviour pManager)
	{
		m_pManager = pManager;
	}
	#endregion
}
