/*
 * Holds resources for a warehouse or main hall. Loaded attributes set its resource type and one
 * capacity shared by two clamped storage slots, and every getter and setter reaches a slot through
 * GetResourceIndex. Each hit recomputes how much would be stolen at the current health and shows a
 * stealing effect when that amount changes. When the model is a main hall carrying a queen, attack
 * values, height, animation and buffs go through the queen. Completion, despawn and attribute
 * loading schedule Player.UpdateMaxCapacity, and a full slot drives the balloon, state text and
 * progress display.
 */
using System.Collections;
using UnityEngine;
using Enums.Extensions;

public class StoreBuilding : BaseBuilding, IStealableBuilding, ICapacityBuilding
{
    
    /// <summary>
    /// Two slots, created once in LoadAttributes: index 0 holds Thorium and index 1 holds Nano.
    /// GetStorage reads this array, so it must not run before attributes are loaded.
    /// </summary>
    protected Storage[] m_vStorage;
    /// <summary>
    /// Set in LoadAttributes: Cash for a main hall, Nano or Thorium for the matching warehouse,
    /// otherwise Undefined. An Undefined type passed to the resource methods resolves to this
    /// value.
    /// </summary>
    protected RESOURCE_TYPE m_eResourceType;

    protected EncodedInt m_iCapacity;
    public bool m_bHasLights = false;

    public BuildingModelStore m_pBuildingModelStore;

    /// <summary>
    /// One resource slot: a count kept between 0 and its capacity, plus the last steal amount that
    /// was shown.
    /// </summary>
    protected class Storage
    {
        protected EncodedInt m_iCapacity;
        protected EncodedInt m_iCount;
        public int m_iLatestStealMark;

        public Storage(int iCapacity)
        {
            m_iCapacity = iCapacity;
        }
        
        public void SetCapacity(int iCapacity)
        {
            m_iCapacity = iCapacity;
        }

        public int GetCapacity()
        {
            return (int)m_iCapacity;
        }

        public void SetCount(int iCount)
        {
            // Clamps to the range 0 to capacity. With capacity 500 and count 450, AddCount(100)
            // stores 500 and AddCount(-600) stores 0. SetCapacity does not re-clamp a count that
            // is already stored.
            m_iCount = Mathf.Clamp(iCount, 0, (int)m_iCapacity);
        }

        public void AddCount(int iCount)
        {
            SetCount((int)m_iCount + iCount);
        }

        public int GetCount()
        {
            return (int)m_iCount;
        }

        /// <summary>
        /// Returns true only when the amount differs from the recorded one, and records it. A
        /// repeated amount therefore reports no change.
        /// </summary>
        public bool HasChangedStealMark(int iNewStealMark)
        {
            if (iNewStealMark != m_iLatestStealMark) {
                m_iLatestStealMark = iNewStealMark;
                return true;
            }
            return false;
        }
    }


    protected override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// The queen receives the same damage value, so her attacks use what the hall is given.
    /// </summary>
    public override void SetAttackDamage(float fAttackDamage)
    {
        base.SetAttackDamage(fAttackDamage);
        AntHillQueen pQueen = GetQueen();
        if (pQueen != null)
        {
            pQueen.SetAttackDamage(fAttackDamage);
        }
    }

    /// <summary>
    /// A hall with a queen reports the queen's range instead of its own.
    /// </summary>
    public override float GetAttackRange()
    {
        AntHillQueen pQueen = GetQueen();
        if (pQueen != null)
        {
            return pQueen.GetAttackRange();
        }
        return base.GetAttackRange();
    }

    /// <summary>
    /// With a queen, the height is taken from the full vertical size of the building collider's
    /// bounds.
    /// </summary>
    public override Vector3 GetHeightAsVector3()
    {
        AntHillQueen pQueen = GetQueen();
        if (pQueen != null && GetCollider() != null)
        {
            return new Vector3(0f, GetCollider().bounds.size.y, 0f);
        }
        return base.GetHeightAsVector3();
    }

    protected override void OnCreate()
    {
        base.OnCreate();
    }

    public override void Initialize(bool bSkipAnimation)
    {
        base.Initialize(bSkipAnimation);

        // A main hall keeps its collider when it is killed.
        if (IsMainHall())
        {
            m_RemoveColliderWhenKill = false;
        }
        CreateFXPools();
    }

    public void CreateFXPools()
    {
    }

    public override void SetLevel(int iLevel)
    {
        base.SetLevel(iLevel);
        UpdatePlayerLevel();
    }

    public override void LoadAttributes(UnitData pData)
    {
        base.LoadAttributes(pData);
        // The single capacity from the unit data is applied to both slots below.
        m_iCapacity = pData.GetCapacity();

        if(IsMainHall()) {
            m_eResourceType = RESOURCE_TYPE.Cash;
        } else {
            switch(m_pBuildingSettings.m_eBuildingType) {
            case BUILDING_TYPE.WarehouseNano:
                m_eResourceType = RESOURCE_TYPE.Nano;
                break;
            case BUILDING_TYPE.WarehouseThorium:
                m_eResourceType = RESOURCE_TYPE.Thorium;
                break;
            default:
                m_eResourceType = RESOURCE_TYPE.Undefined;
                // Any other building type falls back to Undefined, which GetResourceIndex maps to
                // slot 0.
                Debug.LogWarning("Class ResourceColletor has INVALID Building type \"" + m_pBuildingSettings.m_eBuildingType + "\"", this.gameObject);
                break;
            }
        }

        if (m_vStorage == null)
        {
            // Built only on the first load, so counts survive later reloads such as level changes.
            m_vStorage = new Storage[] {
                new Storage((int)m_iCapacity),
                new Storage((int)m_iCapacity)
            };
        }

        for (int i = 0; i < m_vStorage.Length; ++i)
        {
            m_vStorage[i].SetCapacity((int)m_iCapacity);
            // Resetting the steal mark to 0 makes the next non-zero steal amount count as a change
            // in TakeDamage.
            m_vStorage[i].m_iLatestStealMark = 0;
        }
        Scheduler.ManagedExecute("Player.UpdateMaxCapacity", new CommonDefs.SimpleCommand(Player.UpdateMaxCapacity));

        if (Application.isPlaying)
        {

            if (m_pBuildingSettings.m_eBuildingType == BUILDING_TYPE.WarehouseNano ||
               m_pBuildingSettings.m_eBuildingType == BUILDING_TYPE.WarehouseThorium)
            {
                // Warehouses in play mode need a CapacityChangeBehaviour. An existing behaviour is
                // replaced whenever its exact runtime type is different.
                if (m_pViewBehaviour == null || m_pViewBehaviour.GetType() != typeof(CapacityChangeBehaviour))
                {
                    m_pViewBehaviour = new CapacityChangeBehaviour();
                    m_pViewBehaviour.SetOwner(this);    
                }
            }
        }
    }

    protected override void UpdateModelAnimation()
    {
        AntHillQueen pQueen = GetQueen();
        // With a queen present, only the queen's idle animation is set and the building's own
        // animation is left alone.
        if (pQueen != null)
        {
            pQueen.SetAnimation(pQueen.GetIdleAnim());
        }
        else
        {
            base.UpdateModelAnimation();
        }
    }

    public override Hashtable ToJsonHashtable()
    {
        Hashtable htData = base.ToJsonHashtable();
        if (htData != null)
        {
        }
        
        return htData;
    }

    public override void FromJsonObject(JsonObjectHelper data, int iVersion)
    {
        base.FromJsonObject(data, iVersion);

        // Settings are reloaded only when the saved data was initialized. The player level is
        // synced in either case.
        if (data.IsInitialized())
        {
            LoadSettings(m_pBuildingSettings);
        }
        UpdatePlayerLevel();
    }

    public override void StartUpgrade(bool bIsFirstLevel)
    {
        base.StartUpgrade(bIsFirstLevel);
        // The view is refreshed only at the first upgrade level.
        if (bIsFirstLevel)
        {
            UpdateViewBehaviour();
        }
    }

    protected override void OnCompleteBuilding()
    {
        base.OnCompleteBuilding();
        // A finished building now counts toward capacity; GetResourceCapacity returns 0 while it
        // is being built.
        Scheduler.ManagedExecute("Player.UpdateMaxCapacity", new CommonDefs.SimpleCommand(Player.UpdateMaxCapacity));
        UpdateViewBehaviour();
    }

    public override float TakeDamage(float fDamage, Vector3 pHitPoint, DamageType eDamageType, ATTACK_TYPE pAttackType, BaseUnity pDamageCauser)
    {
        base.TakeDamage(fDamage, pHitPoint, eDamageType, pAttackType, pDamageCauser);

        // Steal effects are checked only while the building survives the hit. For each held
        // resource, the amount that would be stolen at the new health is compared with the slot's
        // steal mark, so repeated hits that leave the rounded amount unchanged show no new effect.
        if (!IsDead())
        {
            if (HasNano())
            {
                int iStealNano = CalcStealResource(GetHealthPercentage(), RESOURCE_TYPE.Nano);
                Storage pStorage = GetStorage(RESOURCE_TYPE.Nano);
                if (pStorage != null )
                {
                    if (pStorage.HasChangedStealMark(iStealNano))
                    {
                        BuildingStolenResource.GetInstance().ShowStealingResourceEffect(this, RESOURCE_TYPE.Nano);
                    }
                }
            }

            if (HasThorium())
            {
                int iStealThorium = CalcStealResource(GetHealthPercentage(), RESOURCE_TYPE.Thorium);
                Storage pStorage = GetStorage(RESOURCE_TYPE.Thorium);
                if (pStorage != null )
                {
                    if (pStorage.HasChangedStealMark(iStealThorium))
                    {
                        BuildingStolenResource.GetInstance().ShowStealingResourceEffect(this, RESOURCE_TYPE.Thorium);
                    }
                }
            }
        }

        // The caller gets the damage it passed in, not the value returned by the base call.
        return fDamage;
    }

    public override BuildingInformation GetInfo()
    {
        BuildingInformation pInfo = base.GetInfo();

        // Adds one line per held resource, showing its name, its stored count and its capacity,
        // each count formatted with thousand separators.
        if (HasThorium())
        {
            pInfo.m_sInfo += string.Format("\n{0}: {1}/{2}",
                DorvenexUtility.ResourceTypeToString(RESOURCE_TYPE.Thorium),
                UtilityScript.ThousandFormat(GetResourceCount(RESOURCE_TYPE.Thorium), false),
                UtilityScript.ThousandFormat(GetCapacityThorium(), false));
        }

        if (HasNano())
        {
            pInfo.m_sInfo += string.Format("\n{0}: {1}/{2}",
                DorvenexUtility.ResourceTypeToString(RESOURCE_TYPE.Nano),
                UtilityScript.ThousandFormat(GetResourceCount(RESOURCE_TYPE.Nano), false),
                UtilityScript.ThousandFormat(GetCapacityNano(), false));
        }

        return pInfo;
    }

    protected override void SetBuildingModel(BuildingModel pModel)
    {
        base.SetBuildingModel(pModel);

        // Only a store model is cached and triggers a view refresh. Any other model clears the
        // cache.
        if (pModel is BuildingModelStore)
        {
            m_pBuildingModelStore = (BuildingModelStore)pModel;
            UpdateViewBehaviour();
        }
        else
        {
            m_pBuildingModelStore = null;
        }

        // Init queen
        AntHillQueen pQueen = GetQueen();

        if (pQueen != null)
        {
            // The queen is initialized every time a model is set.
            pQueen.Initialize();
        }
    }

    protected override bool AnimateDestroy()
    {
        if (IsMainHall())
        {
            // A main hall returns true here without running the base destroy handling.
            return true;
        }

        return base.AnimateDestroy();
    }

    public override void OnTasksLoaded()
    {
        base.OnTasksLoaded();
        UpdateModelAnimation();
    }

    public override void OnDespawn()
    {
        base.OnDespawn();
        Scheduler.ManagedExecute("Player.UpdateMaxCapacity", new CommonDefs.SimpleCommand(Player.UpdateMaxCapacity));
    }

    public virtual void AddResource(int iAmount, RESOURCE_TYPE eType = RESOURCE_TYPE.Undefined)
    {
        // Cash is never kept in these slots, so adding or setting Cash does nothing.
        if (eType == RESOURCE_TYPE.Cash)
        {
            return;
        }
        Storage pStorage = GetStorage(eType);
        if (pStorage != null) {
            pStorage.AddCount(iAmount);
        }
    }

    public virtual void SetResource(int iAmount, RESOURCE_TYPE eType = RESOURCE_TYPE.Undefined)
    {
        if (eType == RESOURCE_TYPE.Cash)
        {
            return;
        }
        Storage pStorage = GetStorage(eType);
        if (pStorage != null)
        {
            pStorage.SetCount(iAmount);
        }
        
        // The view is refreshed even when no slot matched the type.
        UpdateViewBehaviour();
        if (GameModeChanger.IsManaging())
        {
            // In management mode the progress balloon update is scheduled rather than run at once.
            Scheduler.Execute(new CommonDefs.SimpleCommand(UpdateProgressBalloon), null);
        }
    }

    public virtual int GetResourceCount(RESOURCE_TYPE eType = RESOURCE_TYPE.Undefined)
    {
        if (eType == RESOURCE_TYPE.Cash)
        {
            return 0;
        }

        Storage pStorage = GetStorage(eType);
        if (pStorage != null)
        {
            return pStorage.GetCount();
        }
        return 0;
    }

    public virtual int GetResourceCapacity(RESOURCE_TYPE eType = RESOURCE_TYPE.Undefined)
    {
        // The && binds tighter than ||, so capacity is 0 during a first-level upgrade or while the
        // state is BUILDING. That in turn makes GetFilledAmount return 0.
        if (IsUpgrading() && IsFirstUpgrade() || m_eBuildingState == BuildingState.BUILDING )
        {
            return 0;
        }
        // A type the building does not hold has no capacity, even though a slot exists for it.
        if (m_eResourceType.Has(eType))
        {
            Storage pStorage = GetStorage(eType);
            if (pStorage != null)
            {
                return pStorage.GetCapacity();
            }
        }
        return 0;
    }

    protected int GetResourceIndex(RESOURCE_TYPE eType)
    {
        switch (eType)
        {
            // Undefined resolves to the building's own type. A main hall's Cash type therefore
            // gives -1, and its Undefined lookups find no slot.
            case RESOURCE_TYPE.Undefined:
                if (m_eResourceType != RESOURCE_TYPE.Undefined)
                {
                    return GetResourceIndex(m_eResourceType);
                }
                return 0;
            case RESOURCE_TYPE.Thorium:
                return 0;
            case RESOURCE_TYPE.Nano:
                return 1;
            case RESOURCE_TYPE.Cash:
            case RESOURCE_TYPE.FreeCash:
            case RESOURCE_TYPE.AdCash:
                return -1; // Cash not supported
        }
        // Any other type falls through to slot 0.
        return 0;
    }

    protected Storage GetStorage(RESOURCE_TYPE eType)
    {
        if (eType == RESOURCE_TYPE.Cash)
        {
            return null;
        }

        int iIndex = GetResourceIndex(eType);
        // Guards against the -1 cash index and against indexes past the two slots.
        if (iIndex >= 0 && iIndex < m_vStorage.Length)
        {
            return m_vStorage[iIndex];
        }
        return null;
    }

    /// <summary>
    /// Fraction of the combined capacity that is filled. For example, a Nano warehouse holding 250
    /// of 1000, with no Thorium capacity or count, gives 0.25.
    /// </summary>
    public float GetFilledAmount()
    {
        int iCapacity = 0;
        int iStored = 0;

        iCapacity = GetCapacityNano() + GetCapacityThorium();
        iStored = GetResourceCount(RESOURCE_TYPE.Thorium) + GetResourceCount(RESOURCE_TYPE.Nano);

        // Returns 0 when there is no capacity, which also avoids a division by zero.
        if (iCapacity <= 0)
        {
            return 0f;
        }

        return (float)iStored/(float)iCapacity;
    }

    public bool IsFilllEnabled()
    {
        // Filling is off for destroyed buildings and during a first-level upgrade.
        if (m_eBuildingState == BuildingState.DESTROYED ||
            (IsUpgrading() && IsFirstUpgrade()))
        {
            return false;
        }
        return true;
    }

    public RESOURCE_TYPE GetResourcesType()
    {
        return m_eResourceType;
    }

    protected int StealResources(bool bApply, RESOURCE_TYPE eType)
    {
        // Reports the amount for the current health only; this method changes no counts.
        int iStealResource = CalcStealResource(GetHealthPercentage(), eType);
        return iStealResource;
    }

    /// <summary>
    /// Stolen amount = round(percent × lost health fraction × stored count). With percent P, 60%
    /// health and 1000 stored, the result is round(P × 0.4 × 1000). The percent constant is chosen
    /// by the building's own type, not by eType.
    /// </summary>
    protected int CalcStealResource(float fHpPercentage, RESOURCE_TYPE eType)
    {
        int iStealResource;

        if (m_eResourceType == RESOURCE_TYPE.Thorium)
        {
            iStealResource = Mathf.RoundToInt(Defs.BUILDINGS_CURRENT_STEAL_PERCENT_THORIUM * (1-fHpPercentage) * GetResourceCount(eType));
        }
        else
        {
            iStealResource = Mathf.RoundToInt(Defs.BUILDINGS_CURRENT_STEAL_PERCENT_OIL * (1 - fHpPercentage) * GetResourceCount( eType ));
        }
        return iStealResource;
    }

    public bool HasThorium()
    {
        return m_eResourceType.Has(RESOURCE_TYPE.Thorium);
    }

    public bool HasNano()
    {
        return m_eResourceType.Has( RESOURCE_TYPE.Nano );
    }

    public int StealThorium(bool bApply)
    {
        if (!HasThorium())
        {
            return 0;
        }
        return StealResources(bApply, RESOURCE_TYPE.Thorium);
    }

    public int StealNano(bool bApply)
    {
        if (!HasNano())
        {
            return 0;
        }
        return StealResources(bApply, RESOURCE_TYPE.Nano);
    }

    public int CalcMaxStealThorium()
    {
        if (!HasThorium())
        {
            return 0;
        }
        // Passing health 0 gives the largest possible steal, round(percent × stored count).
        return CalcStealResource(0,RESOURCE_TYPE.Thorium);
    }

    public int CalcMaxStealNano()
    {
        if (!HasNano())
        {
            return 0;
        }
        return CalcStealResource(0, RESOURCE_TYPE.Nano);
    }

    public void SetResourceCount(int iAmount, RESOURCE_TYPE pType)
    {
        SetResource(iAmount, pType);
    }

    protected void UpdatePlayerLevel()
    {
        // Only a main hall in management mode, with an existing Player, copies its level to the
        // player data and saves the player.
        if (GetBuildingType() == BUILDING_TYPE.MainHall &&
            Player.HasInstance() && GameModeChanger.IsManaging())
        {
            Player.GetInstance().GetData().SetLevel(GetLevel());
            Player.SerializePlayer();
        }
    }

    public int GetCapacityThorium()
    {
        return GetResourceCapacity(RESOURCE_TYPE.Thorium);
    }

    public int GetCapacityNano()
    {
        return GetResourceCapacity(RESOURCE_TYPE.Nano);
    }

    public AntHillQueen GetQueen()
    {
        // Returns a queen only when the model is a main hall model that has one.
        if (GetBuildingModel() is BuildingModelMainHall)
        {
            AntHillQueen pQueen = ((BuildingModelMainHall)GetBuildingModel()).GetQueen();
            if (pQueen != null)
            {
                return pQueen;
            }
        }
        return null;
    }

    public void EnableLights()
    {
    }

    public BuildingModelStore GetBuildingModelStore()
    {
        return m_pBuildingModelStore;
    }

    protected override void OnBuffAdded(AttackEffect pEffect)
    {
        base.OnBuffAdded(pEffect);

        // On a main hall, buffs are sent on to the queen so they act on her; a hall without a queen
        // keeps them.
        if (GetBuildingType() == BUILDING_TYPE.MainHallBoss ||
            GetBuildingType() == BUILDING_TYPE.MainHall)
        {
            AntHillQueen pQueen = GetQueen();
            if (pQueen != null)
            {
                pEffect.m_pTarget = pQueen;
                pEffect.Initialize();
            }
        }
    }

    protected override void OnBuffRemoved(AttackEffect pEffect)
    {
        base.OnBuffRemoved(pEffect);

        if (GetBuildingType() == BUILDING_TYPE.MainHallBoss ||
            GetBuildingType() == BUILDING_TYPE.MainHall)
        {
            // The main hall model may have no queen; GetQueen returns null in that case.
            AntHillQueen pQueen = GetQueen();
            if (pQueen != null)
            {
                // The base removal runs on the hall; the queen also drops the effect that was
                // handed to her.
                pQueen.RemoveAttackEffect(pEffect);
            }
        }
    }

    public bool IsFull(RESOURCE_TYPE eResource)
    {
        bool bFull = false;

        // A type the building does not hold is never reported full.
        if(m_eResourceType.Has(eResource)) {
            Storage pStorage = GetStorage(eResource);
            if(pStorage != null && pStorage.GetCount() >= pStorage.GetCapacity()) {
                bFull = true;
            }
        }

        return bFull;
    }

    public bool IsFull()
    {
        bool bFull = false;
        // Main halls are never reported full. Other buildings are full when either slot has
        // reached its capacity.
        if(!IsMainHall()) {
            if(IsFull(RESOURCE_TYPE.Nano) || IsFull(RESOURCE_TYPE.Thorium)) {
                bFull = true;
            }
        }
        return bFull;
    }

    protected override bool MayShowProgressBalloon()
    {
        if(base.MayShowProgressBalloon()) {
            return true;
        }
        if(IsFull()) {
            return true;
        }

        return false;
    }

    public override long GetProgressRemainingTick()
    {
        long lTimeLeft = base.GetProgressRemainingTick();
        // When the base call reports -1 and a slot is full, 1 is returned instead, so a full store
        // reports remaining progress.
        if(lTimeLeft == -1 && IsFull())
        {
            return 1;
        }
        return lTimeLeft;
    }

    public override string GetStateText()
    {
        string sText = base.GetStateText();
        // The full-storage text is shown only when the base gives no text and no upgrade is
        // running.
        if(!IsUpgrading() && string.IsNullOrEmpty(sText) && IsFull()) {
            sText = Defs.GUI_LIGHT_RED_COLOR + Lokaki.GetText(416);
        }

        return sText;
    }

    public override bool ShowProgress()
    {
        // Checks run in order: outside management mode an upgrade hides progress, otherwise an
        // upgrade shows it. Repairs and full storage hide it, and any other state shows it.
        if(!GameModeChanger.IsManaging() && IsUpgrading()) {
            return false;
        }
        if(IsUpgrading()) {
            return true;
        } else if(IsRepairing()) {
            return false;
        } else if(IsFull()) {
            return false;
        }

        return true;
    }
}
