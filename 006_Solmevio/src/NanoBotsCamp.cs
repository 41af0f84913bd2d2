using UnityEngine;

public class NanoBotsCamp : BaseBuilding, IDonationCamp {

	#region Members
	// Protected
	protected VelsaniaTimingChecker m_pTimerUpdateBalloon;
	protected EncodedInt m_iCapacity;
	protected EncodedInt m_iCapacityDonation;
	#endregion

	#region Core
	protected override void Awake() {
		base.Awake();
		
		// We will use the timer only on view mode
		if (GameModeChanger.IsManaging()) {
			m_pTimerUpdateBalloon = new VelsaniaTimingChecker(10);
			m_pTimerUpdateBalloon.SetDelayRate(1f);
		}
	}
	
	protected override void Update() {
		base.Update();

		// The timer exists only in managing mode, so the balloon refreshes periodically only
		// there.
		if (m_pTimerUpdateBalloon != null && m_pTimerUpdateBalloon.MayEndFrame()) {
			UpdateProgressBalloon();
		}
	}
	#endregion


	#region Load/save from XML
	
	public override void LoadAttributes(UnitData pData) {
		base.LoadAttributes(pData);
		
		// Load Capacity
		m_iCapacity = pData.GetCapacity();

		// Load Donation Capacity
		m_iCapacityDonation = pData.GetDonationSlot();

		// Update the fill of the progress indicator
		Scheduler.Execute(UpdateProgressBalloon);
	}
	#endregion

	#region Life
	protected override void OnCreate()
	{
		base.OnCreate();
	}
	#endregion
	
	public override void OnCompleteBuildingTask() {
		base.OnCompleteBuildingTask();
		
		// Force update of the army data, to know the maximum possible capacity
		ArmyProductionController.GetInstance().UpdateCamps();
	}
	
	public override void OnPlaceBuilding() {
		base.OnPlaceBuilding();
		
		// Update factories! to update fx...
		EncodedList<BaseBuilding> pFactories = BuildingsInfoManager.GetInstance().GetBuildingList(BUILDING_TYPE.NanoBotsFactory);
		if (pFactories != null) {
			for (int i=0; i<pFactories.Count; i++)
			{
				NanoBotsFactory pFact = pFactories[i] as NanoBotsFactory;
				if (pFact != null)
					pFact.UpdateFX();
			}
		}
	}

	public void SetCapacity(int iCapacity) {
		m_iCapacity = iCapacity;
	}
	public int GetCapacity() {
		return m_iCapacity;
	}

	public int GetCapacityDonation() {
		return m_iCapacityDonation;
	}

	public bool IsFull() {
		
		// No army data means the camp is never reported full.
		if (SceneBuildingInfo.GetArmyData() == null)
			return false;
		
		// Check troops space
		int iMaxTroopsCapacity		= BuildingsInfoManager.GetInstance().GetMaxBotsCapacity();
		int iCurrentTroopsSpace		= SceneBuildingInfo.GetArmyData().GetTotalSpace();
		
		if (iCurrentTroopsSpace >= iMaxTroopsCapacity) 
			return true;
		
		return false;
	}

	protected override bool MayShowProgressBalloon () {
		// Prior to the icons that describes state, show the balloon.
		if (base.MayShowProgressBalloon())
			return true;
		
		// Don't show the balloon on replays.
		if (GameModeChanger.IsReplay())
			return false;
		
		// Show balloon if full.
		if (IsFull())
			return true;
		
		// Don't show the balloon
		return false;
	}

	public override long GetProgressRemainingTick ()
	{
		long iRemainingTicks = base.GetProgressRemainingTick ();
		
		// Show full on progress bar if everythting has been build.
		if (iRemainingTicks == -1 && IsFull())
			return 1;
		else 
			return iRemainingTicks;
	}

	public override string GetStateText() {
		
		string strReturn = base.GetStateText();

		// The full text is shown only when the base gave no state text and no upgrade is running.
		if (!IsUpgrading () && string.IsNullOrEmpty(strReturn) && IsFull()) {
			strReturn = Defs.GUI_LIGHT_RED_COLOR + Lokaki.GetText(416);
		}

		return strReturn;
	}

	public override bool ShowProgress () {
		
		// If we are viewing and upgrading, fill instead of count
		if (!GameModeChanger.IsManaging() && IsUpgrading())
			return false;
		
		// Update progress bars and times
		if (IsUpgrading())
			return true;
		// While repairing, or when full, the count is hidden and the bar is shown as filled.
		if (IsRepairing())
			return false;
		if (IsFull())
			return false;
		
		return true;
	}
}
