/*
 * Turns pointer input into camera pans, building selection and moves of one or many buildings, and
 * drives the placing, buying, upgrading, speeding up and cancelling of the selected buildings.
 * DoInputStart records what a press landed on and where the selection stood. OnDrag then either
 * moves the selection through SetSelectionPosition, which validates the spot and sets m_bMayPlace,
 * or pans the camera. OnInputEnd turns the release into a selection change. All of this shares
 * m_vSelectedBuildings, whose first element is the primary building, and SetSelectedBuilding alone
 * decides how it changes. Purchase, upgrade and speed-up follow the SSO mode: SERVER waits for a
 * callback, LOCAL applies at once, and PUSH does both.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Optimization;

public class ManagementInputReceiver : BaseInputReceiver
{
    /// <summary>
    /// Cached scene instance. Awake overwrites it with the newest component, and Clear empties it
    /// so GetInstance searches the scene again.
    /// </summary>
    private static ManagementInputReceiver m_instance;
    protected Transform m_tCamera;
    /// <summary>
    /// World positions of each selected building at the moment a press began, in the same order as
    /// GetSelectedBuildingAll. OnDrag adds each one's offset from the selection center back in, and
    /// OnInputEnd compares the primary against its entry to tell a tap from a move.
    /// </summary>
    protected Vector3[] m_vStartDragBuilding;
    /// <summary>
    /// Bounds of the selection, filled lazily by InitSelectionSizeAndCenter and reset to null at
    /// each press. They therefore describe the layout as it was when the drag started, not where
    /// the buildings have moved to since.
    /// </summary>
    protected Vector3? m_vStartDragCenter, m_vStartDragSize;
    /// <summary>
    /// Building the current press landed on. For a press near any selected building this is the
    /// primary building, which is what lets one drag move the whole group.
    /// </summary>
    protected BaseBuilding m_pClickedBuilding;

    /// <summary>
    /// While true, SetSelectedBuilding returns at once. _UpgradeBuildings holds it for the length
    /// of a batch upgrade.
    /// </summary>
    protected bool m_bLockSelection;
    protected BaseBuilding m_pSelectedBuilding;
    /// <summary>
    /// The selection itself, with element 0 as the primary building that GetSelectedBuilding
    /// returns. m_pSelectedBuilding is written alongside it, but the getters read only this array.
    /// </summary>
    protected BaseBuilding[] m_vSelectedBuildings;
    protected bool m_bMoveBuildingEnabled;
    /// <summary>
    /// Positions recorded when a selection is made. They are the origin of the UI-transparency
    /// deadzone in OnDrag and the rollback target when a moved selection is dropped on an invalid
    /// spot.
    /// </summary>
    protected Vector3[] m_vStartedMovePosition;
    /// <summary>
    /// Marks a freshly created, unconfirmed tower. While it is set and move mode is on, a deselect
    /// or single-building request in SetSelectedBuilding leaves the selection as it is.
    /// </summary>
    protected bool m_bIsNew;
    /// <summary>
    /// The array seen by the previous LateUpdate, kept only to detect selection changes.
    /// </summary>
    protected BaseBuilding[] m_vPreviouslySelectedBuilding;
    /// <summary>
    /// Move arrows spawned for the selected buildings, one slot per building in selection order.
    /// They are recolored after each position update.
    /// </summary>
    protected SpriteRoot[] m_vCurrentMovingArrow;
    /// <summary>
    /// Result of the latest placement check. It is true when every evaluated building fits the
    /// terrain without overlapping a building outside the selection.
    /// </summary>
    protected bool m_bMayPlace;

    /// <summary>
    /// Maps each tinted renderer to what must be restored: the original shared materials for
    /// ordinary renderers, or the single shared material for particle renderers, whose objects are
    /// reactivated instead.
    /// </summary>
    Dictionary<object, object> m_vRenderedDict;
    /// <summary>
    /// SetSelectedBuildingNinjed treats a non-null value here as its flag that the selection is
    /// currently tinted.
    /// </summary>
    List<Material[]> m_vSelectedBuildingMaterialList;
    List<Renderer> m_vSelectedBuildingRenderList;
    /// <summary>
    /// One game object per selected building, the last renderer object seen for it. Its length
    /// drives the restore loop.
    /// </summary>
    protected GameObject[] m_vChangedBuildingMaterial;
    protected Shader m_pNinjaShader;

    protected ManagementMenu m_pManagementMenu;

    RenrenorAnalyticEvent m_pFlurrySpeedupEvent;

    /// <summary>
    /// Set by CreateTower so that the automatic selection which follows skips the select sound.
    /// SetSelectedBuilding clears it on that selection.
    /// </summary>
    bool m_bIsFirstModel;

    public bool m_limitCameraBoundsOnZoom;

    /// <summary>
    /// True while the lower menu UI has been made transparent during a drag. OnInputEnd switches it
    /// back.
    /// </summary>
    protected bool m_bIsUiTransparent;

    /// <summary>
    /// While true, Update skips camera movement. It is set through SetAnimating.
    /// </summary>
    protected bool m_bIsAnimating;

    /// <summary>
    /// When true, taps add buildings to a multi-selection or remove them from it instead of
    /// replacing it.
    /// </summary>
    protected bool _sp_m_bAddSelection;

    public ManagementInputReceiver()
        : base()
    {
    }

    #region Instance

    /// <summary>
    /// Returns the cached instance and falls back to a scene search on the first call or after
    /// Clear. The result is null when no such component is in the scene.
    /// </summary>
    public static ManagementInputReceiver GetInstance()
    {
        if (!HasInstance())
        {
            m_instance = (ManagementInputReceiver)Object.FindObjectOfType(typeof(ManagementInputReceiver));
        }
        return m_instance;
    }

    public static bool HasInstance()
    {
        return m_instance != null;
    }

    /// <summary>
    /// Prevents keeping a reference to an inactive game object from a past scene.
    /// </summary>
    public static void Clear()
    {
        m_instance = null;
    }
    #endregion

    #region Unity calls

    protected virtual void Awake()
    {
        // Registers this component as the static instance, replacing any earlier one. It also
        // seeds the camera target with the current position, so movement starts from where the
        // object already is.
        m_instance = this;

        //This reference store the actual camera position.
        m_vTargetPosition = GetTransform().position;
    }

    protected void Start()
    {
        // The zoom target is set by a coroutine half a second after Start. The tutorial and the
        // regular game pass different zoom arguments to DorvenexUtility.AdjustCameraZoom.
        StartCoroutine(FindInitialPosition());
        // Subscribes to building removal so that a blocked placement can be rechecked once space
        // may have freed up. OnDestroy removes this subscription.
        RenrenorTriggerManager.AddEvent(RenrenorTriggerManager.EVENT.OnBuildingRemoved, OnBuildingRemoved);
    }

    private IEnumerator FindInitialPosition()
    {
        yield return new WaitForSeconds(0.5f);

        // Only m_vTargetPosition is assigned here; the camera reaches it through the per-frame
        // movement in Update.
        if (GameModeChanger.IsTutorial() == true)
        {
            m_vTargetPosition = DorvenexUtility.AdjustCameraZoom(-280, -280, false);
        }
        else
        {
            m_vTargetPosition = DorvenexUtility.AdjustCameraZoom(-310, -405, true);
        }
    }

    protected void Update()
    {
        // Camera movement and the boundary check both pause while snapping, or while an animation
        // flagged through SetAnimating runs.
        if (IsSnapping() == true || m_bIsAnimating)
        {
            return;
        }

        MoveToTarget();
        CheckBoundaries();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        // A change is reported whenever a different array instance comes back, even if it holds
        // the same buildings. Each single-building SetSelectedBuilding call builds a fresh params
        // array, so every such call notifies the menu once on the next LateUpdate. Going from null
        // to null reports nothing.
        BaseBuilding[] vSelectedBuildings = GetSelectedBuildingAll();
        bool bChanged = false;
        if (m_vPreviouslySelectedBuilding != vSelectedBuildings)
        {
            bChanged = true;
        }
        else if (m_vPreviouslySelectedBuilding != null && vSelectedBuildings != null)
        {
            if (m_vPreviouslySelectedBuilding.Length != vSelectedBuildings.Length)
            {
                bChanged = true;
            }
            else
            {
                for (int i = 0; i < vSelectedBuildings.Length; i++)
                {
                    if (!ReferenceEquals(vSelectedBuildings[i], m_vPreviouslySelectedBuilding[i]))
                    {
                        bChanged = true;
                    }
                }
            }
        }

        if (bChanged == true)
        {
            // The stored reference is updated even when no ManagementMenu panel is found, so the
            // change is not reported again on later frames.
            m_vPreviouslySelectedBuilding = vSelectedBuildings;
            if (GetManagementMenu() != null)
            {
                GetManagementMenu().OnBuildingSelectChange(vSelectedBuildings);
            }
        }
    }
    #endregion

    #region Gets and Sets
    /// <summary>
    /// Caches transform in m_tTransform on first use.
    /// </summary>
    protected Transform GetTransform()
    {
        if (m_tTransform == null)
        {
            m_tTransform = transform;
        }
        return m_tTransform;
    }
    #endregion

    #region Command Handle
    protected override void DoInputStart()
    {
        base.DoInputStart();

        // The press target is reset before it is decided again. A press that finds nothing leaves
        // it null, and OnDrag then pans the camera instead of moving buildings.
        m_pClickedBuilding = null;

        if (HasSelectedBuilding() == true)
        {
            Vector3 vStartDrag = m_vStartDrag;

            foreach (BaseBuilding pBuilding in GetSelectedBuildingAll())
            {
                if (pBuilding == null)
                {
                    continue;
                }

                float fSizeAdder;
                // Grab radius is 2.5 times the larger of the building's tile size and an adder. A
                // single selection uses 1.5, so a size-2 building gives 2.5 * max(1.5, 2) = 5. In
                // a group the adder is tile size + 1.5, so the same building gives 2.5 * 3.5 =
                // 8.75, making group members easier to grab.
                if (IsSingleSelection() == true)
                {
                    fSizeAdder = 1.5f;
                }
                else
                {
                    fSizeAdder = pBuilding.GetTileSize() + 1.5f;
                }

                float fMaxDistanceFloat = 2.5f * Mathf.Max(
                                          fSizeAdder,
                                          pBuilding.GetTileSize());

                float fDistance = Vector3.Distance(vStartDrag, pBuilding.GetTransform().position);
                if (fDistance <= fMaxDistanceFloat)
                {
                    // Any selected building within reach makes the primary the press target.
                    // OnDrag then finds it in the selection and moves every selected building
                    // together.
                    m_pClickedBuilding = GetSelectedBuilding();
                    break;
                }
            }

            // A press away from the selection falls back to whatever building lies under the press
            // point.
            if (m_pClickedBuilding == null)
            {
                m_pClickedBuilding = GetBuildingInArea(m_vStartDrag);
            }
        }
        else
        {
            m_pClickedBuilding = GetBuildingInArea(m_vStartDrag);
        }

        // Snapshots every selected building's position for this press. Clearing the cached bounds
        // makes GetSelectionCenter and GetSelectionSize recompute them on the first drag frame,
        // from these same positions.
        if (HasSelectedBuilding() == true)
        {
            m_vStartDragBuilding = new Vector3[GetSelectedBuildingAll().Length];
            for (int i = 0; i < m_vStartDragBuilding.Length; ++i)
            {
                m_vStartDragBuilding[i] = GetSelectedBuildingAll()[i].GetTransform().position;
            }
            m_vStartDragSize = null;
            m_vStartDragCenter = null;
        }
    }

    public override void OnDrag()
    {
        base.OnDrag();

        // A drag over UI does nothing, and m_vLatestHit is not updated for that frame.
        if (DidHitUI())
        {
            return;
        }

        Vector3 vCurrentPosition = GetCastPosition();
        // Camera panning uses the frame-to-frame delta, while building moves use the total offset
        // from the press point.
        Vector3 translateAmount = vCurrentPosition - m_vLatestHit;

        m_vLatestHit = vCurrentPosition;

        if (HasSelectedBuilding() == true)
        {
            BaseBuilding pBuilding = GetSelectedBuilding();
            bool bShallMove = false;

            BaseBuilding[] vBuildings = GetSelectedBuildingAll();

            // Buildings move only when move mode is on and the press began on a selected building.
            // Otherwise a drag over a selection pans the camera.
            if (IsMoveBuildingEnabled() == true)
            {
                for (int i = 0; i < (vBuildings.Length); ++i)
                {
                    if (m_pClickedBuilding == vBuildings[i])
                    {
                        bShallMove = true;
                        break;
                    }
                }
            }

            if (bShallMove == true)
            {
                Vector3 vOffset = vCurrentPosition - m_vStartDrag;
                Vector3[] vNewPositions = new Vector3[vBuildings.Length];

                for (int i = 0; i < vBuildings.Length; ++i)
                {
                    BaseBuilding pCurrentBuilding = vBuildings[i];

                    // Each building's target is the selection center moved by the drag offset,
                    // clamped so the whole selection box stays on the terrain, plus that
                    // building's own offset from the center at press time. Every building shares
                    // the same clamped center, so the group keeps its layout when it hits the
                    // terrain edge. Fake drop areas skip the clamp.
                    Vector3 vNewPosition = GetSelectionCenter() + vOffset;
                    if (IsBuildingLimitless(pCurrentBuilding))
                    {
                        //Nothing to do
                    }
                    else
                    {
                        vNewPosition = BuildingsTileManager.GetInstance().ClampTerrain(
                                                vNewPosition,
                                                GetSelectionSize());
                    }
                    vNewPosition += m_vStartDragBuilding[i] - GetSelectionCenter();

                    // Rounding happens after the building's own offset is added, so each building
                    // snaps on its own.
                    vNewPosition = DorvenexUtility.RoundPosition(vNewPosition);

                    // Even-sized buildings are then shifted by -2.5 in both x and z. The shift
                    // does not grow with size: a size-2 and a size-4 building get the same offset.
                    if (pCurrentBuilding.GetTileSize() % 2 == 0)
                    {
                        float fSideHalfTileOffset = -1.0f;
                        vNewPosition.x += fSideHalfTileOffset * 2.5f;
                        vNewPosition.z += fSideHalfTileOffset * 2.5f;
                    }

                    vNewPositions[i] = vNewPosition;
                }

                // The lower menu turns transparent once per drag, when the primary building's
                // target is more than 2.5 units from where the selection started. Smaller
                // movements leave the UI opaque.
                if (m_bIsUiTransparent == false)
                {
                    float fDistanceFromFirstPosition = Vector3.Distance(m_vStartedMovePosition[0], vNewPositions[0]);
                    //               deadzone
                    if (fDistanceFromFirstPosition > 2.5f)
                    {
                        ManagementMenu pMagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
                        if (pMagementMenu != null)
                        {
                            pMagementMenu.SetLowerUITransparent(true);
                            m_bIsUiTransparent = true;
                        }
                    }
                }
                // SetSelectionPosition validates the spot and actually moves the buildings; this
                // method only computes the targets.
                SetSelectionPosition(vNewPositions);
            }
            else
            {
                Translate(translateAmount);
            }
        }
        else
        {
            // With nothing selected, a locked camera ignores drags entirely.
            if (GetBaseCamera().m_bLockCameraPosition)
            {
                return;
            }

            // Clearing the press target means that a release on a building after a pan does not
            // count as a tap on it.
            m_pClickedBuilding = null;
            Translate(translateAmount);
        }
    }

    public override void OnQuickTap()
    {
        base.OnQuickTap();

        if (DidHitUI())
        {
            return;
        }

        RaycastHit pHit = GetRaycastHit();
        if (pHit.collider != null)
        {
            // A quick tap plays hit effects on every enemy unit within radius 7 of the hit point
            // on the Team1 layer. It does not change the selection.
            List<BaseUnity> vUnityTowers = IAHelper.OverlapUnities(pHit.point, 7, (1 << LayerMask.NameToLayer("Team1")), TeamType.NONE);
            foreach (BaseUnity pUnityTower in vUnityTowers)
            {
                if (pUnityTower is BaseEnemy)
                {
                    ((BaseEnemy)pUnityTower).DoHitEffectAction(null, pHit.point);
                }
            }
        }
    }

    public override void OnInputEnd()
    {
        base.OnInputEnd();

        // Transparency is restored before the UI check, so a drag that ends over UI still brings
        // the menu back.
        if (m_bIsUiTransparent)
        {
            m_bIsUiTransparent = false;
            ManagementMenu pMagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
            if (pMagementMenu != null)
            {
                pMagementMenu.SetLowerUITransparent(false);
            }
        }

        if (DidHitUI())
        {
            return;
        }

        Vector3 vCurrentPosition = GetCastPosition();
        BaseBuilding pCurrentBuilding = GetBuildingInArea(vCurrentPosition);

        // A release counts as a tap on a building when it hits the same building as the press, or
        // when press and release both hit buildings that are selected.
        if (ReferenceEquals(pCurrentBuilding, m_pClickedBuilding) ||
            (pCurrentBuilding != null && pCurrentBuilding.IsSelected() == true && m_pClickedBuilding != null && m_pClickedBuilding.IsSelected() == true))
        {
            if (HasSelectedBuilding() == true)
            {
                // DidTranslate tells drags from taps. After a drag that translated, the selection
                // is left as it is.
                if (DidTranslate() == false)
                {
                    // A tap on a building outside the selection replaces the selection, unless add
                    // mode is on, in which case the building is merged in.
                    if (GetSelectedBuildingAll().Contains(pCurrentBuilding) == false)
                    {
                        //if flag add selection == true
                        if (_sp_m_bAddSelection == true)
                        {
                            if (HasSelectedBuilding() == true)
                            {
                                // A building is added to a multi-selection only while the current
                                // placement is valid; a tap on empty ground adds nothing.
                                if (m_bMayPlace == true && pCurrentBuilding != null)
                                {
                                    BaseBuilding[] pCurSelected = GetSelectedBuildingAll();
                                    SetSelectedBuilding(UtilityScript.Merge(pCurSelected, new BaseBuilding[] { pCurrentBuilding }));
                                }
                            }
                            else
                            {
                                SetSelectedBuilding(pCurrentBuilding);
                            }
                        }
                        else
                        {
                            SetSelectedBuilding(pCurrentBuilding);
                        }
                    }
                    else
                    {
                        // A tap on an already selected building clears the selection, but only
                        // while the primary is within 0.2 of its position at press time. Releasing
                        // after a move therefore does not drop the selection.
                        float fDistanceFromFirstPosition = Vector3.Distance(m_vStartDragBuilding[0], m_vSelectedBuildings[0].GetPosition());
                        if (fDistanceFromFirstPosition < 0.2f)
                        {
                            SetSelectedBuilding(null);
                        }
                    }
                }
            }
            else
            {
                // With nothing selected, the tapped building becomes the selection; empty ground
                // passes null.
                SetSelectedBuilding(pCurrentBuilding);
            }
        }
        else if (HasSelectedBuilding() == true && m_bMayPlace == true)
        {
            if (DidTranslate() == false)
            {
                if (_sp_m_bAddSelection == true)
                {
                    BaseBuilding[] pBuildings = GetSelectedBuildingAll();
                    if (pBuildings.Contains(pCurrentBuilding) == true)
                    {
                        // Copies every entry except the tapped building, keeping their order. A
                        // selection of 3 becomes an array of 2.
                        BaseBuilding[] pNewArray = new BaseBuilding[pBuildings.Length - 1];

                        int iIndex = 0;
                        for (int i = 0; i < pBuildings.Length; i++)
                        {
                            if (pBuildings[i] != pCurrentBuilding)
                            {
                                pNewArray[iIndex++] = pBuildings[i];
                            }
                        }

                        SetSelectedBuilding(pNewArray);
                    }
                }
            }
        }
    }

    protected Vector3 GetCastPosition()
    {
        return GetRaycastHit().point;
    }

    /// <summary>
    /// Ground point on the Terrain layer hit by a ray along the camera's forward axis. It returns
    /// null when the ray misses, which CreateTower reports as not being in the base.
    /// </summary>
    protected Vector3? GetCenterScreenPosition()
    {
        Transform tCamera = GetCameraTransform();
        RaycastHit pHit;
        if (Physics.Raycast(new Ray(tCamera.position, tCamera.forward), out pHit, float.MaxValue,
                            (1 << LayerMask.NameToLayer("Terrain"))) == true)
        {
            return pHit.point;
        }

        return null;
    }

    protected Transform GetCameraTransform()
    {
        if (m_tCamera == null)
        {
            // Camera.main is looked up once and then cached.
            m_tCamera = Camera.main.transform;
        }
        return m_tCamera;
    }

    protected override bool DidHitUI()
    {
        // An open popup that is not free blocks world input, except while a tutorial runs.
        // Immediate-mode GUI activity, meaning GUI.changed or a nonzero hot control, also counts
        // as a UI hit before the base check runs.
        if (UIPopupManager.GetInstance().IsFreePopup() == false && Tutorial.IsRunning() == false)
        {
            return true;
        }

        if (GUI.changed == true || GUIUtility.hotControl != 0)
        {
            return true;
        }

        if (base.DidHitUI() == true)
        {
            return true;
        }

        return false;
    }
    #endregion

    #region Misc functions

    protected ManagementMenu GetManagementMenu()
    {
        // The panel lookup is retried on every call while it keeps returning null.
        if (m_pManagementMenu == null)
        {
            m_pManagementMenu = PanelControllerBase.GetPanel<ManagementMenu>();
        }

        return m_pManagementMenu;
    }
    public void SetTargetPosition(Vector3 vTargetPosition)
    {
        // Sets where the per-frame camera movement in Update heads.
        m_vTargetPosition = vTargetPosition;
    }

    protected BaseBuilding GetBuildingInArea(Vector3 vTargetPosition)
    {
        // The building is looked up in the tile map first. Only when that finds nothing does the
        // code fall back to an input hit against layers 22 and 25.
        BaseBuilding pBuilding = BuildingsTileManager.GetInstance().GetTileBuilding(vTargetPosition);
        if (pBuilding == null)
        {
            int dwLayerFlag = 0;
            dwLayerFlag += 1 << 22;
            dwLayerFlag += 1 << 25;

            RaycastHit pHit = m_pInputController.GetInputHit(dwLayerFlag);
            Transform pTransform = pHit.transform;
            if (pTransform != null)
            {
                pBuilding = pTransform.GetComponent<BaseBuilding>();
            }
        }

        // Auto-repair buildings that are repairing or destroyed are treated as empty ground, so
        // they cannot be pressed, grabbed or selected.
        if (pBuilding != null && pBuilding.IsAutoRepair() == true)
        {
            if (pBuilding.IsRepairing() == true || pBuilding.GetBuildingState() == BuildingState.DESTROYED)
            {
                pBuilding = null;
            }
        }

        return pBuilding;
    }

    public void SetLockSelection(bool bLock)
    {
        m_bLockSelection = bLock;
    }

    public bool IsLockedSelection()
    {
        return m_bLockSelection;
    }

    public void SetSelectedBuilding(params BaseBuilding[] vBuildings)
    {
        // Central switch for the selection. Null or an empty call deselects, and otherwise the
        // first building becomes the primary. The old selection is unmarked first and the
        // resulting selection is marked at the end, so only the final set keeps the selected
        // state.
        if (m_bLockSelection == true)
        {
            return;
        }

        BaseBuilding pNewBuilding = null;
        if (vBuildings == null || vBuildings.Length == 0)
        {
            pNewBuilding = null;
        }
        else
        {
            pNewBuilding = vBuildings[0];
        }

        BaseBuilding oldBuilding = GetSelectedBuilding();
        ApplySelectedState(GetSelectedBuildingAll(), false);

        bool bOldBuildingProcessedAndCleared = false;

        // Handles dropping a selection that is being moved. It applies while move mode is on and
        // the request is a deselect or a single building. While the selection is a new tower
        // nothing inside runs, so taps cannot drop an unconfirmed tower; CancelSelection clears
        // that flag before deselecting.
        if (HasSelectedBuilding() == true && IsMoveBuildingEnabled() == true &&
            (vBuildings == null || (vBuildings.Length == 1 || vBuildings == null)))
        {

            //Deselect actually building
            if (IsNewTower() == false)
            {
                // Re-selecting the same single building keeps the move going.
                if (pNewBuilding == null || pNewBuilding != GetSelectedBuilding())
                {
                    SetSelectedBuildingNinjed(false);
                    SetMoveBuildingAllowed(false);

                    bool processUpgrades = true;
                    // An invalid drop snaps every building back to where the selection started.
                    // bNoValidation makes that move skip the checks and leaves m_bMayPlace true.
                    // Only a valid drop saves the scene's buildings.
                    if (MayPlace() == false)
                    {
                        SetSelectionPosition(m_vStartedMovePosition, true, false);
                        processUpgrades = false;
                    }

                    for (int i = 0; i < GetSelectedBuildingAll().Length; i++)
                    {
                        BaseBuilding pBuilding = GetSelectedBuildingAll()[i];
                        if (pBuilding != null)
                        {
                            pBuilding.SetShadowStatic(true);
                        }
                    }

                    if (pNewBuilding == null)
                    {
                        FS_ShadowManager.Manager().HideShadow("Static_DropAreaMaterial");
                    }

                    if (processUpgrades == true)
                    {
                        BaseBuilding.SaveSceneBuildings();
                    }

                    PoolManager.GetInstance().GetPool<SpawnPool>("TemporaryAreaViewPool").DespawnAll();

                    // Switching to another building recurses once. SetMoveBuildingAllowed(false)
                    // has already cleared move mode, so the nested call takes the normal branch
                    // and sets up the new selection there.
                    if (pNewBuilding != oldBuilding && pNewBuilding != null)
                    {
                        SetSelectedBuilding(pNewBuilding);
                    }
                    else
                    {
                        // Otherwise the selection is cleared directly, without the range and sound
                        // handling of the normal branch.
                        m_pSelectedBuilding = null;
                        m_vSelectedBuildings = null;
                    }
                }
            }
        }
        else
        {
            //Normal behaviour
            if (GetSelectedBuilding() != pNewBuilding)
            {
                if (GetSelectedBuilding() != null)
                {
                    PoolManager.GetInstance().GetPool<SpawnPool>("TemporaryAreaViewPool").DespawnAll();
                }

                if (pNewBuilding == null)
                {
                    FS_ShadowManager.Manager().HideShadow("Static_DropAreaMaterial");
                }

                m_pSelectedBuilding = pNewBuilding;
                m_vSelectedBuildings = vBuildings;

                if (GetSelectedBuilding() != null)
                {
                    if (GetSelectedBuilding().GetBuildingType() == BUILDING_TYPE.NanoBotsFactory)
                    {
                        //Finish Tutorial situation
                        TutorialBaseManagement.Finish(
                            "TapBotFactory_WaitSelectBuilding");
                    }

                    // The first selection after CreateTower is silent. Later selections play a
                    // constructing sound for buildings being upgraded, but only when a GameWorld
                    // and a worker exist; all other buildings get a select sound chosen by type.
                    if (m_bIsFirstModel == false)
                    {
                        if (GetSelectedBuilding().IsUpgrading() == true)
                        {
                            if (GameWorld.HasInstance() == true)
                            {
                                Worker pWorker = GameWorld.GetInstance().GetAnyWorker();
                                if (pWorker != null)
                                {
                                    pWorker.PlaySound(ENEMIES_SOUND_LIST.CONSTRUCTING);
                                }
                            }
                        }
                        else
                        {
                            switch (GetSelectedBuilding().GetBuildingType())
                            {
                                case BUILDING_TYPE.HeroesHall:
                                    VelsaniaAudioList.GetInstance().Play("Select_HeroesHall");
                                    break;

                                case BUILDING_TYPE.MainHallBoss:
                                case BUILDING_TYPE.MainHall:
                                    VelsaniaAudioList.GetInstance().Play("Select_MainHall");
                                    break;
                                case BUILDING_TYPE.NanoBotsFactory:
                                    VelsaniaAudioList.GetInstance().Play("Select_Factory");
                                    break;
                                case BUILDING_TYPE.NanoBotsCamp:
                                    VelsaniaAudioList.GetInstance().Play("Select_Camp");
                                    break;
                                case BUILDING_TYPE.ResearchCenter:
                                    VelsaniaAudioList.GetInstance().Play("Select_Research");
                                    break;
                                default:
                                    VelsaniaAudioList.GetInstance().Play("StructureSelect");
                                    break;
                            }
                        }
                    }
                    else
                    {
                        m_bIsFirstModel = false;
                    }

                    // Tells the code below to record start positions for the new selection.
                    bOldBuildingProcessedAndCleared = true;

                    // A building with an attack range gets a pooled range marker, parented at its
                    // origin and scaled on x and z from zero to the range. A range of 12 ends at
                    // scale (12, 1, 12). Buildings being upgraded get no marker.
                    if (GetSelectedBuilding().IsUpgrading() == false)
                    {
                        float fRange = GetSelectedBuilding().GetAttackRange();
                        if (fRange > 0.0f)
                        {
                            Transform tRange = PoolManager.GetInstance().GetPool<SpawnPool>("TemporaryAreaViewPool").Spawn<Transform>();
                            tRange.parent = GetSelectedBuilding().GetTransform();
                            tRange.localPosition = Vector3.zero;

                            AnimateScale.Do(tRange.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(0.0f, 1.0f, 0.0f),
                                                                                           new Vector3(fRange, 1.0f, fRange),
                                                                                           EZAnimation.circInOut, 0.5f);
                        }
                    }

                    // A freshly chosen primary always starts movable and placeable.
                    SetMoveBuildingAllowed(true);
                    m_bMayPlace = true;
                }
            }
            else if (GetSelectedBuilding() != null && GetSelectedBuilding() == pNewBuilding)
            {
                SpawnPool pTemporaryRangePool = PoolManager.GetInstance().GetPool<SpawnPool>("TemporaryAreaViewPool");
                if (pTemporaryRangePool.ActiveCount > 0)
                {
                    float fRange = GetSelectedBuilding().GetAttackRange();
                    if (fRange > 0.0f)
                    {
                        Transform tRange = pTemporaryRangePool.GetAllActiveInstances<Transform>()[0];
                        tRange.parent = GetSelectedBuilding().GetTransform();

                        AnimateScale.Do(tRange.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(fRange, 1.0f, fRange),
                                                                                     EZAnimation.circInOut, 0.5f);
                    }
                }

                if (vBuildings.Length > 1)
                {
                    bOldBuildingProcessedAndCleared = true;
                    m_vSelectedBuildings = vBuildings;
                    SetMoveBuildingAllowed(true, true);
                }
            }
        }

        if (bOldBuildingProcessedAndCleared == true)
        {
            // Start positions come from the requested array, so they line up index for index with
            // the new selection.
            m_vStartedMovePosition = new Vector3[vBuildings.Length];
            for (int i = 0; i < vBuildings.Length; ++i)
            {
                m_vStartedMovePosition[i] = vBuildings[i].GetTransform().position;
            }
        }

        // Every call that gets this far pulses the resulting selection and marks it selected, even
        // when the selection is unchanged.
        AnimateBuildings(GetSelectedBuildingAll());

        ApplySelectedState(GetSelectedBuildingAll(), true);
    }

    /// <summary>
    /// Sets the selected flag on each non-null building. Deselecting a group of two or more whose
    /// first entry is a barrier also notifies the Optimizer; a single barrier is not reported here.
    /// </summary>
    protected void ApplySelectedState(BaseBuilding[] vBuildings, bool bSelected)
    {
        if (vBuildings != null)
        {
            for (int i = 0; i < vBuildings.Length; i++)
            {
                if (vBuildings[i] != null)
                {
                    vBuildings[i].SetSelected(bSelected);
                }
            }

            if (bSelected == false && vBuildings.Length > 1 && vBuildings[0] != null && vBuildings[0].IsBarrier())
            {
                Optimizer.GetInstance().A_BarrierHasBeenDeselected(vBuildings);
            }
        }
    }

    public BaseBuilding GetSelectedBuilding()
    {
        // The primary is element 0. The result is null for a null or empty array, so
        // HasSelectedBuilding treats an empty selection as no selection.
        if (m_vSelectedBuildings != null && m_vSelectedBuildings.Length > 0)
        {
            return m_vSelectedBuildings[0];
        }
        return null;
    }

    public BaseBuilding[] GetSelectedBuildingAll()
    {
        // Returns the stored array itself, which may be null.
        return m_vSelectedBuildings;
    }

    public bool HasSelectedBuilding()
    {
        return GetSelectedBuilding() != null;
    }

    public bool HasSelectedBuilding<T>() where T : BaseBuilding
    {
        // Tests only the primary building's type; other members of a group are not checked.
        BaseBuilding pBuilding = GetSelectedBuilding();
        if (pBuilding != null && pBuilding is T)
        {
            return true;
        }
        return false;
    }

    public bool IsSingleSelection()
    {
        // Returns false both for no selection and for a group.
        if (m_vSelectedBuildings != null && m_vSelectedBuildings.Length == 1)
        {
            return true;
        }
        return false;
    }

    public bool IsMoveBuildingEnabled()
    {
        return m_bMoveBuildingEnabled;
    }

    public bool MayPlace()
    {
        return m_bMayPlace;
    }

    protected void SetSelectionPosition(Vector3[] vPositions, bool bNoValidation = false, bool bIsRefresh = false)
    {
        if (HasSelectedBuilding() == false)
        {
            return;
        }

        // bCanPlace has three states. Null means no building was checked and leaves m_bMayPlace
        // unchanged, while true or false is written back. bNoValidation seeds it with false so
        // that no check below runs, then forces it to true at the end.
        bool? bCanPlace = null;
        if (bNoValidation == true)
        {
            bCanPlace = false;
        }

        float fMinimumDistance = 4.9f;
        BaseBuilding[] vBuildings = GetSelectedBuildingAll();
        bool[] vPossibleBuilding = new bool[vBuildings.Length];
        for (int i = 0; i < vBuildings.Length; i++)
        {
            BaseBuilding pBuilding = vBuildings[i];
            if (pBuilding == null || pBuilding.IsMoveEnabled() == false)
            {
                continue;
            }

            //We don't need to query again on the tilemanager if the distance have not changed, so we just go on
            Vector3 vNewPosition = vPositions[i];

            // Outside refresh mode, a building whose target is less than 4.9 from where it stands
            // is skipped: it is neither checked nor moved. The pivot building in RotateSelection,
            // whose target equals its position, is always skipped this way.
            if (bIsRefresh == false)
            {
                float fDistance = Vector3.Distance(pBuilding.GetTransform().position, vNewPosition);

                if (fDistance < fMinimumDistance)
                {
                    continue;
                }

                // Flags the buildings that will actually move. In refresh mode none are flagged,
                // so the call only re-evaluates placement at the given positions.
                vPossibleBuilding[i] = true;
            }

            if (bCanPlace == null)
            {
                bCanPlace = true;
            }

            // Once one building fails, the remaining buildings are not checked. Fake drop areas
            // skip the terrain test but still go through the overlap test.
            if (bCanPlace == true && IsBuildingLimitless(pBuilding) == false)
            {
                //Check if first is inside the terrain
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(vNewPosition, pBuilding.GetTileSize(), false) == false)
                {
                    bCanPlace = false;
                }
            }

            //Just check any non selected building
            if (bCanPlace == true)
            {
                if (BuildingsTileManager.GetInstance().AreaContainsNonSelected(vNewPosition, pBuilding.GetTileSize()) == true)
                {
                    bCanPlace = false;
                }
            }
        }

        if (bNoValidation == true)
        {
            bCanPlace = true;
        }

        if (bCanPlace != null)
        {
            m_bMayPlace = (bool)bCanPlace;
        }

        for (int i = 0; i < vPossibleBuilding.Length; ++i)
        {
            if (vPossibleBuilding[i] == true)
            {
                // Every moving building is removed from the tile map before any of them gets its
                // new position. As a result, no SetPosition call runs while another moving
                // building is still listed at its old tiles.
                BuildingsTileManager.GetInstance().RemoveBuilding(vBuildings[i]);
            }
        }

        bool bKeepShadow = false;
        for (int i = 0; i < vPossibleBuilding.Length; ++i)
        {
            if (vPossibleBuilding[i] == true)
            {
                bool bResult = vBuildings[i].SetPosition(vPositions[i]);
                if(bResult == true)
                {
                    bKeepShadow = true;
                }
            }
        }        

        // The drop-area shadow is shown when at least one SetPosition call returned true.
        if (bKeepShadow == true)
        {
            FS_ShadowManager.Manager().ShowShadow("Static_DropAreaMaterial");
        }
        // The tint follows the placement result on every call: it switches on while the placement
        // is invalid and off while it is valid.
        SetSelectedBuildingNinjed(m_bMayPlace == false);

        if (m_vCurrentMovingArrow != null)
        {
            for (int i = 0; i < m_vCurrentMovingArrow.Length; ++i)
            {
                // Arrows turn green only when the placement is valid and that building can move;
                // otherwise they turn red.
                if (m_bMayPlace == true && vBuildings[i].IsMoveEnabled() == true)
                {
                    m_vCurrentMovingArrow[i].SetColor(Color.green);
                }
                else
                {
                    m_vCurrentMovingArrow[i].SetColor(Color.red);
                }
            }
        }
    }

    public void RefreshSelectionPosition()
    {
        if (HasSelectedBuilding() != true)
        {
            return;
        }

        // Re-evaluates placement without moving anything. Current positions go in with bIsRefresh,
        // so every building is checked and none is flagged to move. Null entries keep
        // Vector3.zero, but SetSelectionPosition skips null buildings.
        BaseBuilding[] vBuildings = GetSelectedBuildingAll();
        Vector3[] vNewPositions = new Vector3[vBuildings.Length];
        for (int i = 0; i < vBuildings.Length; i++)
        {
            BaseBuilding pBuilding = vBuildings[i];
            if (pBuilding != null)
            {
                vNewPositions[i] = pBuilding.GetTransform().position;
            }
        }

        SetSelectionPosition(vNewPositions, false, true);
    }

    public void BonusSelect()
    {
        BaseBuilding pBuilding = GetSelectedBuilding();
        // Expands the selection to the buildings the tile manager reports as similar to the
        // primary, but only while the placement is valid. The Optimizer hears about a barrier
        // group after the selection has changed.
        if (pBuilding != null && m_bMayPlace == true)
        {
            BaseBuilding[] vSimilarBuildings = BuildingsTileManager.GetInstance().GetSimilarBuildings(pBuilding);
            SetSelectedBuilding(vSimilarBuildings);

            if (pBuilding.IsBarrier())
            {
                Optimizer.GetInstance().A_BarrierHasBeenSelected(vSimilarBuildings);
            }
        }
    }

    public void RotateSelection()
    {
        if (IsSingleSelection() == true)
        {
            return;
        }

        BaseBuilding[] vSelectedBuildings = GetSelectedBuildingAll();

        Vector3 vPivot = DorvenexUtility.Vector3Center(vSelectedBuildings);

        // The pivot is the selected building nearest the point returned by
        // DorvenexUtility.Vector3Center. On a tie the earlier building in the array is kept.
        BaseBuilding pFirstBase = null;
        float fMinDistance = 0f;

        for (int i = 0; i < vSelectedBuildings.Length; ++i)
        {
            if (vSelectedBuildings[i] != null)
            {
                float fDist = Vector3.Distance(vSelectedBuildings[i].GetTransform().position, vPivot);
                if (pFirstBase == null || fDist < fMinDistance)
                {
                    pFirstBase = vSelectedBuildings[i];
                    fMinDistance = fDist;
                }
            }
        }


        //Rotate over this specific building
        Vector3 vRotationOffset = pFirstBase.GetTransform().position;
        Vector3[] vNewPositions = new Vector3[vSelectedBuildings.Length];

        for (int i = 0; i < vSelectedBuildings.Length; ++i)
        {
            if (vSelectedBuildings[i] != null)
            {
                Vector3 vNewPosition;

                Vector3 vRawOffset = vSelectedBuildings[i].GetTransform().position - vRotationOffset;
                // Applies a quarter turn about the y axis around the pivot, mapping each offset
                // (x, z) to (z, -x). A building 10 along x and 5 along z from the pivot ends up 5
                // along x and -10 along z. The results are not rounded here; SetSelectionPosition
                // validates them.
                vRawOffset = new Vector3(vRawOffset.z, 0, -vRawOffset.x);
                vNewPosition = vRotationOffset + vRawOffset;


                vNewPositions[i] = vNewPosition;
            }
        }

        SetSelectionPosition(vNewPositions);
    }

    public void SetMoveBuildingAllowed(bool bEnabled, bool bForce = false)
    {
        //If force is on, always remake it, why? Just because the new solution need always restart on select different towers
        if (bForce == true || m_bMoveBuildingEnabled != bEnabled)
        {
            if (HasSelectedBuilding() == true)
            {
                BaseBuilding pBuilding = GetSelectedBuilding();
                SpawnPool pTemporaryArrowPool = null;
                bool bSmallArrow = false;
                // A primary that cannot move takes the small-arrow pool for the whole group. If
                // the small pool lookup returns null, the big pool is used and sized as big.
                if (pBuilding != null && pBuilding.IsMoveEnabled() == false)
                {
                    //We instead use the Small Arrow Pool
                    pTemporaryArrowPool = PoolManager.GetInstance().GetPool<SpawnPool>("TemporaryArrow2Pool");
                    bSmallArrow = true;
                }

                if (pTemporaryArrowPool == null)
                {
                    //Instead uses the big pool
                    pTemporaryArrowPool = PoolManager.GetInstance().GetPool<SpawnPool>("TemporaryArrowPool");
                    bSmallArrow = false;
                }

                if (pTemporaryArrowPool != null)
                {
                    if (bEnabled == true)
                    {
                        if (bForce == true)
                        {
                            pTemporaryArrowPool.DespawnAll();
                        }

                        pTemporaryArrowPool.m_LimitInstances = 0;
                        BaseBuilding[] vBuildings = GetSelectedBuildingAll();
                        m_vCurrentMovingArrow = new SpriteRoot[vBuildings.Length];
                        for (int i = 0; i < vBuildings.Length; i++)
                        {
                            pBuilding = vBuildings[i];
                            SpriteRoot pArrow = pTemporaryArrowPool.Spawn<SpriteRoot>();
                            if (pArrow != null && pBuilding != null)
                            {
                                VelsaniaFade.DoAlpha(pArrow, EZAnimation.ANIM_MODE.FromTo, 0.0f, 1.0f, EZAnimation.linear, 0.3f);
                                AnimateScale.Do(pArrow.gameObject, EZAnimation.ANIM_MODE.FromTo, Vector3.zero, Vector3.one, EZAnimation.circOut, 0.3f);

                                pArrow.transform.parent = pBuilding.GetTransform();
                                pArrow.transform.localPosition = new Vector3(0, 0.1f, 0);

                                // The arrow copies its building's local rotation with y negated.
                                Vector3 vParentRotation = pArrow.transform.parent.localEulerAngles;
                                vParentRotation.y = -vParentRotation.y;

                                pArrow.transform.localEulerAngles = vParentRotation;

                                // Arrow size is 5 times (tile size + 2), or 5 times (tile size +
                                // 1) for even sizes on the small arrow, and the small arrow then
                                // loses 2 times that factor. A size-3 building gets a 25 by 25 big
                                // arrow. A size-2 building gets a small arrow of 5 * 3 - 2 * 3 =
                                // 9.
                                int iSize = pBuilding.GetTileSize();
                                float fTileSizeOffset;
                                if (iSize % 2 == 0 && bSmallArrow == true)
                                {
                                    fTileSizeOffset = iSize + 1f;
                                }
                                else
                                {
                                    fTileSizeOffset = iSize + 2f;
                                }

                                float fSize = 5f * fTileSizeOffset;
                                if (bSmallArrow == true)
                                {
                                    fSize -= 2 * fTileSizeOffset;
                                }

                                pArrow.SetSize(fSize, fSize);
                                // The color here reflects only whether the building can move.
                                // SetSelectionPosition later also turns it red for an invalid
                                // placement.
                                if (pBuilding.IsMoveEnabled() == true)
                                {
                                    pArrow.SetColor(Color.green);
                                }
                                else
                                {
                                    pArrow.SetColor(Color.red);
                                }

                                m_vCurrentMovingArrow[i] = pArrow;
                            }
                        }
                    }
                    else
                    {
                        pTemporaryArrowPool.DespawnAll();
                        m_vCurrentMovingArrow = null;
                    }
                }
            }
        }


        // The flag is stored only after the arrows are handled, so the comparison above saw the
        // previous state.
        m_bMoveBuildingEnabled = bEnabled;
        if (GetSelectedBuilding() != null)
        {
            BaseBuilding[] pBuildings = GetSelectedBuildingAll();
            for (int i = 0; i < pBuildings.Length; i++)
            {
                BaseBuilding pBuilding = pBuildings[i];
                if (pBuilding != null)
                {
                    if (bEnabled == true)
                    {
                        pBuilding.OnMoveBuilding();
                    }
                    else
                    {
                        pBuilding.OnPlaceBuilding();
                    }
                }
            }

            // Leaving move mode with a barrier as primary reports the group to the Optimizer as
            // placed.
            if (!bEnabled && pBuildings[0].IsBarrier())
            {
                Optimizer.GetInstance().HandleOnPlaceBarrier(pBuildings);
            }
        }
    }

    protected void SetSelectedBuildingNinjed(bool bEnabled)
    {
        // Shows or clears the red tint used for invalid placement. Turning it on twice does
        // nothing more, because setup runs only while m_vSelectedBuildingMaterialList is null;
        // turning it off when nothing is tinted also does nothing.
        if (HasSelectedBuilding() == false)
        {
            return;
        }

        bool bChange = false;
        if (bEnabled == true)
        {
            BaseBuilding[] vBuildings = GetSelectedBuildingAll();

            if (m_vSelectedBuildingMaterialList == null)
            {
                m_vChangedBuildingMaterial = new GameObject[vBuildings.Length];
                m_vSelectedBuildingMaterialList = new List<Material[]>();
                m_vSelectedBuildingRenderList = new List<Renderer>();
                m_vRenderedDict = new Dictionary<object, object>();

                for (int j = 0; j < vBuildings.Length; j++)
                {
                    BaseBuilding pBuilding = vBuildings[j];
                    if (pBuilding.GetBuildingModel() != null)
                    {
                        pBuilding.GetBuildingModel().SetParticlesVisible(true);
                    }

                    // Renderers are gathered only for buildings whose m_unityModel is set; other
                    // buildings contribute nothing.
                    Renderer[] vComponents = pBuilding.m_unityModel != null ? pBuilding.gameObject.GetComponentsInChildren<Renderer>() : new Renderer[0];
                    foreach (Renderer pComponent in vComponents)
                    {
                        if (pComponent != null)
                        {
                            m_vChangedBuildingMaterial[j] = pComponent.gameObject;

                            // Particle renderers are hidden rather than recolored. Their
                            // dictionary entry holds a single material, which the restore never
                            // uses because it reactivates them instead.
                            if (pComponent is ParticleRenderer || pComponent is ParticleSystemRenderer)
                            {
                                m_vRenderedDict.Add(pComponent, pComponent.sharedMaterial);
                                pComponent.gameObject.SetActive(false);
                            }
                            else
                            {
                                List<Material> vNewMaterialList = new List<Material>();

                                for (int i = 0; i < pComponent.sharedMaterials.Length; i++)
                                {
                                    // Each material is copied before its shader and color change,
                                    // so the shared material assets used by other objects stay
                                    // untouched.
                                    Material mat = new Material(pComponent.sharedMaterials[i]);
                                    mat.shader = GetNinjaShader();
                                    mat.color = Color.red;

                                    //If there is any issue with the shader on iOS, use this debug code!
                                    if (mat.shader == null)
                                    {
                                        Debug.LogError("if(mat.shader == null)");
                                    }

                                    vNewMaterialList.Add(mat);
                                }

                                // The red copies are assigned to every non-particle renderer in
                                // the building. ContainsKey keeps the first originals recorded for
                                // each renderer, so a later pass cannot record red copies as
                                // originals.
                                Renderer[] vComponentsNew = pBuilding.gameObject.GetComponentsInChildren<Renderer>();

                                for (int i = 0; i < vComponentsNew.Length; i++)
                                {
                                    if (vComponentsNew[i] is ParticleRenderer || vComponentsNew[i] is ParticleSystemRenderer)
                                    {
                                        continue;
                                    }

                                    if (m_vRenderedDict.ContainsKey(vComponentsNew[i]) == false)
                                    {
                                        m_vRenderedDict.Add(vComponentsNew[i], vComponentsNew[i].sharedMaterials);
                                    }

                                    vComponentsNew[i].materials = vNewMaterialList.ToArray();
                                }

                                bChange = true;
                            }
                        }
                    }
                }
            }
        }
        else if (m_vSelectedBuildingMaterialList != null)
        {
            BaseBuilding[] vBuildings = GetSelectedBuildingAll();

            foreach (BaseBuilding pBuilding in vBuildings)
            {
                if (pBuilding != null && pBuilding.GetBuildingModel() != null)
                {
                    pBuilding.GetBuildingModel().SetParticlesVisible(true);
                }
            }

            // The restore runs only on the first pass of this loop, because that pass nulls
            // m_vSelectedBuildingMaterialList, which later passes test.
            for (int i = 0; i < m_vChangedBuildingMaterial.Length; i++)
            {
                GameObject pGameObject = m_vChangedBuildingMaterial[i];
                if (m_vSelectedBuildingMaterialList != null)
                {
                    foreach (object pComponent in m_vRenderedDict.Keys)
                    {
                        Material[] vMaterialList = m_vRenderedDict[pComponent] as Material[];
                        Renderer pRenderer = pComponent as Renderer;
                        if (pRenderer is ParticleRenderer || pRenderer is ParticleSystemRenderer)
                        {
                            pRenderer.gameObject.SetActive(true);
                        }
                        else if (vMaterialList != null && pRenderer != null)
                        {
                            pRenderer.sharedMaterials = vMaterialList;
                        }
                    }

                    m_vRenderedDict.Clear();

                    m_vSelectedBuildingRenderList.Clear();
                    m_vSelectedBuildingRenderList = null;
                    m_vSelectedBuildingMaterialList.Clear();
                    m_vSelectedBuildingMaterialList = null;
                    bChange = true;
                }
            }

            m_vSelectedBuildingRenderList = null;
            m_vSelectedBuildingMaterialList = null;
        }


        //Refresh!
        if (bChange == true && GetManagementMenu() != null)
        {
            GetManagementMenu().OnBuildingMoveValidate(bEnabled);
        }
    }

    protected Shader GetNinjaShader()
    {
        if (m_pNinjaShader == null)
        {
            // Shader.Find returns null when the shader is not found. A null result is not cached,
            // so the lookup is tried again on the next call.
            m_pNinjaShader = Shader.Find("MINOLIN/Effects/Misc/Mobile-XrayEffect");
        }
        return m_pNinjaShader;
    }

    public void SetSelectionAsNewTower(bool bIsNew)
    {
        m_bIsNew = bIsNew;
    }

    public bool IsNewTower()
    {
        return m_bIsNew;
    }

    public BaseBuilding CreateTower(BUILDING_TYPE eBuildingType, RenrenorPoint2? pTile = null)
    {
        // Places a new building of the given type and selects it for moving. Without a tile, it
        // starts from the terrain point under the camera's forward ray, clamps that point to the
        // terrain for the building's size and takes the first free tile from there.
        BuildingSettings pBuildingSettings = new BuildingSettings(eBuildingType);

        if (pTile == null)
        {
            Vector3? vStartPosition = GetCenterScreenPosition();

            if (vStartPosition != null)
            {
                vStartPosition = BuildingsTileManager.GetInstance().ClampTerrain(vStartPosition.Value, pBuildingSettings.GetTileSize());

                pTile = BuildingsTileManager.GetInstance().GetFirstAvailableTile(vStartPosition.Value, pBuildingSettings.GetTileSize());
                // When no free tile exists, or the ray misses the terrain, a message is shown and
                // the method returns null.
                if (pTile == null)
                {
                    GlobalTextInfo.GetInstance().AddText(Lokaki.GetText(745));
                }
            }
            else
            {
                GlobalTextInfo.GetInstance().AddText("not in base");

            }
        }

        if (pTile != null)
        {
            VelsaniaAudioList.GetInstance().Play("structureAppear");
            // Makes the select sound skip once, since the appear sound has just played.
            m_bIsFirstModel = true;

            Vector3 vStartPosition = BuildingsTileManager.TilePoint.GetPosition(pTile.Value, pBuildingSettings.GetTileSize());

            BaseBuilding pBuilding = BaseBuilding.Create<BaseBuilding>(pBuildingSettings);
            if (pBuilding != null)
            {
                pBuilding.Initialize();
                pBuilding.SetPosition(vStartPosition);

                //Autoselect it!
                SetSelectedBuilding(pBuilding);
                SetSelectionAsNewTower(true);
                // In the usual case this rebuilds no arrows: with bForce false and move mode
                // already switched on by the selection, only the OnMoveBuilding callbacks run
                // again.
                SetMoveBuildingAllowed(true, false);

                //Sync
                pBuilding.SetCurrentTeam(TeamType.TEAM_1);

                return pBuilding;
            }
        }

        return null;
    }

    protected RenrenorPoint2? GetValidPointNearBuilding(BaseBuilding pBuilding)
    {
        // Finds a tile for the next barrier beside a 1-tile building; larger buildings get null.
        // From the offsets used, neighbor 0 lies at x-1, neighbor 1 at x+1, neighbor 2 at y-1 and
        // neighbor 3 at y+1. The result is checked only against the terrain bounds.
        RenrenorPoint2 pPoint = new RenrenorPoint2();

        if (pBuilding.GetTileSize() == 1)
        {
            //Search at Left
            BaseBuilding[] vNeighbors = BuildingsTileManager.GetInstance().GetBuildingNeighbors(pBuilding.GetTile(), BUILDING_TYPE.Undefined);
            // The first pass extends a line. With a same-type neighbor on one side and nothing on
            // the opposite side, it returns the opposite tile. For example, a building at (5, 5)
            // with a same-type building at (4, 5) and none at (6, 5) gives (6, 5).
            if (vNeighbors[0] != null && vNeighbors[1] == null && vNeighbors[0].GetBuildingType() == pBuilding.GetBuildingType())
            {
                pPoint = pBuilding.GetTile();
                pPoint.x += 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }

            //Search at Right
            if (vNeighbors[1] != null && vNeighbors[0] == null && vNeighbors[1].GetBuildingType() == pBuilding.GetBuildingType())
            {
                pPoint = pBuilding.GetTile();
                pPoint.x -= 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }

            //Search at Top
            if (vNeighbors[2] != null && vNeighbors[3] == null && vNeighbors[2].GetBuildingType() == pBuilding.GetBuildingType())
            {
                pPoint = pBuilding.GetTile();
                pPoint.y += 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }

            //Search at Bottom
            if (vNeighbors[3] != null && vNeighbors[2] == null && vNeighbors[3].GetBuildingType() == pBuilding.GetBuildingType())
            {
                pPoint = pBuilding.GetTile();
                pPoint.y -= 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }

            //Second try, now just any valid

            //Left
            if (vNeighbors[0] == null)
            {
                pPoint = pBuilding.GetTile();
                pPoint.x -= 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }

            //Right
            if (vNeighbors[1] == null)
            {
                pPoint = pBuilding.GetTile();
                pPoint.x += 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }

            //Top
            if (vNeighbors[2] == null)
            {
                pPoint = pBuilding.GetTile();
                pPoint.y -= 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }

            //Bottom
            if (vNeighbors[3] == null)
            {
                pPoint = pBuilding.GetTile();
                pPoint.y += 1;
                if (BuildingsTileManager.GetInstance().IsWithinTerrain(pPoint, 1) == true)
                {
                    return pPoint;
                }
            }
        }

        return null;
    }

    public void CancelSelection()
    {
        // For a building never placed, the tint and move mode are switched off first. The
        // following SetSelectedBuilding(null) then takes the normal branch, so it neither saves
        // the scene nor snaps positions back. After that the building is cancelled, announced as
        // removed and despawned. A placed building is simply deselected.
        BaseBuilding pBuilding = GetSelectedBuilding();
        if (pBuilding == null)
        {
            return;
        }

        //That means the building was not placed by the player
        if (pBuilding.GetBuildingState() == BuildingState.NOT_PLACED)
        {
            SetSelectedBuildingNinjed(false);
            SetMoveBuildingAllowed(false);

            SetSelectionAsNewTower(false);
            SetSelectedBuilding(null);
            pBuilding.OnCancelBuilding();
            RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBuildingRemoved, pBuilding);

            pBuilding.Despawn();
        }
        else
        {
            SetSelectedBuilding(null);
        }
    }

    public void BuildingPurchaseConfirmed()
    {
        // Completes a placement after payment. It starts construction on the primary, triggers the
        // upgrade-start event, reapplies its current position, finishes the placement tutorial
        // steps, clears the new-tower flag and saves the scene's buildings.
        BaseBuilding pBuilding = GetSelectedBuilding();
        float fFinalPrice = DorvenexUtility.GetShoppingInfoFinalPriceFactor(
                                                 GameDataReader.GetShoppingInfo(
                                                                pBuilding.GetBuildingType()));

        pBuilding.StartUpgrade(
            true);

        RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeStart, pBuilding);

        pBuilding.SetPosition(pBuilding.GetTransform().position);

        //Finish tutorial triggers
        TutorialBaseManagement.Finish(
            "BuildNanoExtractor_PlaceBuilding",
            "BuildNanoWarehouse_PlaceBuilding",
            "BuildBotFactory_PlaceBuilding",
            "BuildHeroesHall_PlaceBuilding");

        SetSelectionAsNewTower(false);
        BaseBuilding.SaveSceneBuildings();

        bool bMayRefreshManagementMenu = true;
        BUILDING_TYPE eBuildingType = pBuilding.GetBuildingType();
        // Barriers and traps chain straight into placing another building of the same type while
        // the type limit allows it, and the menu refresh is skipped in that case. At the limit, a
        // barrier shows a message and tells the Optimizer.
        if (pBuilding.IsBarrier() || pBuilding.IsTrap())
        {
            EventsHelper.CompleteBuildingEvent(pBuilding);
            if (BuildingsInfoManager.GetInstance().MayAddBuilding(eBuildingType) == true)
            {
                CreateAnotherBarrier(pBuilding);
                bMayRefreshManagementMenu = false;
            }
            else
            {
                bMayRefreshManagementMenu = true;
                if (pBuilding.IsBarrier())
                {
                    GlobalTextInfo.GetInstance().AddText((Lokaki.GetText(41)));
                    Optimizer.GetInstance().SetBarrierLimitInsertionReached();
                }
            }
        }

        if (bMayRefreshManagementMenu == true)
        {
            GetManagementMenu().UpdateBuildingMenu();
        }
    }

    protected void CreateAnotherBarrier(BaseBuilding pBuilding)
    {
        // Requires building data for the type. It prefers a tile right next to the building just
        // placed, and otherwise lets CreateTower search from the camera's ground point.
        BUILDING_TYPE eBarrierType = pBuilding.GetBuildingType();
        UnitData? pBuildingData = GameDataReader.GetBuildingData(eBarrierType);
        if (pBuildingData != null)
        {
            RenrenorPoint2? pTile = GetValidPointNearBuilding(pBuilding);

            if (pTile != null)
            {
                CreateTower(eBarrierType, pTile);
            }
            else
            {
                CreateTower(eBarrierType);
            }
        }
    }

    //This is the handle for IAP (server side), after performed the charge on googlePlay or iOS
    private void OnConfirmPurchaseResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Only SERVER mode acts on the reply. The player's resources are overwritten with the
        // server's values before the pass flag is checked, so they sync even when the purchase
        // failed. Placement completes only on the success message.
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
        if (iSSO == WebServiceHandler.SSO_SERVER)
        {
            var resultOfAction = resultJson.GetHastable("result");

            Player.GetInstance().GetData().SetNano(int.Parse(resultOfAction["elixir"].ToString()));
            Player.GetInstance().GetData().SetThorium(int.Parse(resultOfAction["gold"].ToString()));
            Player.GetInstance().GetData().SetCash(int.Parse(resultOfAction["preemium"].ToString()));


            if (passed == 0)
            {
                Debug.Log(resultOfAction["msg"].ToString());
                return;
            }

            if (resultOfAction["msg"].ToString() == "RES_OPERATION_SUCCESS")
            {
                BuildingPurchaseConfirmed();
            }
            else if (resultOfAction["msg"].ToString() == "ERROR_PARAMETER_INVALID")
            {

            }
            else if (resultOfAction["msg"].ToString() == "ERROR_NOT_ENOUGH_CASH")
            {
            }
        }
    }

    public void ConfirmBuilding()
    {
        // Charges for and confirms the primary building according to the SSO mode. SERVER sends a
        // purchase and waits for OnConfirmPurchaseResponse. LOCAL charges locally and confirms at
        // once. PUSH does both, pushing the purchase and confirming locally.
        BaseBuilding pBuilding = GetSelectedBuilding();
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();


        EventsHelper.UpgradeBuildingEvent(pBuilding, 0, true);

        VelsaniaAudioList.GetInstance().Play("StructurePlacement1");

        if (iSSO == WebServiceHandler.SSO_SERVER || iSSO == WebServiceHandler.SSO_PUSH)
        {
            string sBuildingType = pBuilding.GetBuildingType().ToString();
            string sUnityType = pBuilding.GetUnityType().ToString();
            int iLevel = pBuilding.GetLevel();

            if (iSSO == WebServiceHandler.SSO_SERVER)
            {
                WebServiceHandler.GetInstance().PurchaseItem(sBuildingType, sUnityType, iLevel, OnConfirmPurchaseResponse);
            }
            else if (iSSO == WebServiceHandler.SSO_PUSH)
            {
                WebServiceHandler.GetInstance().PushPurchase(sBuildingType, sUnityType, iLevel);
            }
        }

        if (iSSO == WebServiceHandler.SSO_LOCAL || iSSO == WebServiceHandler.SSO_PUSH)
        {
            //Until confirmed
            WebServiceHandler.GetInstance().PrepareForSync();

            float fFinalPrice = DorvenexUtility.GetShoppingInfoFinalPriceFactor(GameDataReader.GetShoppingInfo(pBuilding.GetBuildingType()));
            UnitData pBuildingData = pBuilding.GetUnitData();

            DorvenexUtility.PlayerBuyData(pBuildingData, fFinalPrice);
            BuildingPurchaseConfirmed();
        }

        // Barrier confirmations also go to the Optimizer; in SERVER mode this happens before the
        // reply arrives.
        if (pBuilding.IsBarrier())
        {
            Optimizer.GetInstance().HandleConfirmBuilding(pBuilding as BaseTower);
        }
    }

    public bool UpgradeBuildingConfirmed()
    {
        // Keeps only the buildings the main hall level allows and then upgrades them over several
        // frames. It returns true as soon as the coroutine starts, before any building has begun
        // upgrading.
        BaseBuilding[] vBuildings = GetSelectedBuildingAll();
        vBuildings = DorvenexUtility.FilterUpgradeableBuildings(vBuildings, BuildingsInfoManager.GetInstance().GetMainHallLevel());

        StartCoroutine(_UpgradeBuildings(vBuildings));

        bool bSuccess = true;
        return bSuccess;
    }

    protected IEnumerator _UpgradeBuildings(BaseBuilding[] vBuildings)
    {
        VelsaniaTimingChecker pTimer = new VelsaniaTimingChecker();
        pTimer.SetFPSRate();

        // Input and selection stay locked for the whole batch, so taps cannot change the selection
        // while it runs. The loop yields whenever pTimer.MayEndFrame returns true, spreading the
        // work across frames.
        UIManager.instance.LockInput();
        SetLockSelection(true);
        yield return null;

        //Tells the WS to not sync while we are upgrading all
        WebServiceHandler.GetInstance().ClearSave(WebServiceHandler.SaveType_e.Builds);

        for (int i = 0; i < vBuildings.Length; ++i)
        {
            if (vBuildings[i] != null)
            {
                vBuildings[i].StartUpgrade(false);
                RenrenorTriggerManager.TriggerEvent(RenrenorTriggerManager.EVENT.OnBuildingUpgradeStart, vBuildings[i]);
            }

            if (pTimer.MayEndFrame())
            {
                yield return null;
            }
        }

        SetLockSelection(false);
        UIManager.instance.UnlockInput();
        PanelControllerBase.GetPanel<ManagementMenu>().UpdateBuildingMenu(true);

        if (IsSingleSelection() == false)
        {
            //Tells the WS to start sync again and sync everything (we already called an unique sync, this call is only to restart syncing)
            WebServiceHandler.GetInstance().SyncServer();
        }
    }

    //This is the handle for IAP (server side), after performed the charge on googlePlay or iOS
    private void OnConfirmUpgradeResponse(int passed, string act, string result, JsonObjectHelper resultJson)
    {
        // Follows the same pattern as OnConfirmPurchaseResponse. Resources from the server are
        // applied first, and the upgrade starts only on the success message.
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
        if (iSSO == WebServiceHandler.SSO_SERVER)
        {
            var resultOfAction = resultJson.GetHastable("result");

            Player.GetInstance().GetData().SetNano(int.Parse(resultOfAction["elixir"].ToString()));
            Player.GetInstance().GetData().SetThorium(int.Parse(resultOfAction["gold"].ToString()));
            Player.GetInstance().GetData().SetCash(int.Parse(resultOfAction["preemium"].ToString()));

            if (passed == 0)
            {
                Debug.LogError(resultOfAction["msg"].ToString());
                return;
            }

            if (resultOfAction["msg"].ToString() == "RES_OPERATION_SUCCESS")
            {
                UpgradeBuildingConfirmed();
            }
            else if (resultOfAction["msg"].ToString() == "ERROR_PARAMETER_INVALID")
            {

            }
            else if (resultOfAction["msg"].ToString() == "ERROR_NOT_ENOUGH_CASH")
            {
            }
        }
    }

    public bool UpgradeBuilding()
    {
        // Checks the cost of upgrading the whole selection against the player's resources, then
        // reports and requests the upgrade according to the SSO mode. Only LOCAL and PUSH start
        // the upgrade here and return true. SERVER returns false and starts the upgrade from
        // OnConfirmUpgradeResponse.
        if (HasSelectedBuilding() == false)
        {
            return false;
        }

        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
        bool bSuccess = false;

        BaseBuilding pBuilding = DorvenexUtility.GetLowerLevelBuilding(
            GetSelectedBuildingAll());

        RESOURCE_TYPE eResource;
        int iNeededValue, iPlayerValue;

        BaseBuilding[] vSelectedBuildings = GetSelectedBuildingAll();
        DorvenexUtility.GetUpgradeCost(vSelectedBuildings, out eResource, out iNeededValue);

        bool bCanUpgrade = DorvenexUtility.PlayerMayPurchase(eResource, iNeededValue, out iPlayerValue);
        if (bCanUpgrade == true)
        {
            WebServiceHandler.GetInstance().PrepareForSync();
            if (iSSO == WebServiceHandler.SSO_SERVER || iSSO == WebServiceHandler.SSO_PUSH)
            {
                string sBuildingType = pBuilding.GetBuildingType().ToString();
                string sUnityType = pBuilding.GetUnityType().ToString();
                int iLevel;
                // Requests name the type of the building returned by
                // DorvenexUtility.GetLowerLevelBuilding. A single building asks for its next
                // level, or for its current level when it is trash.
                if (pBuilding.IsTrash())
                {
                    iLevel = pBuilding.GetLevel();
                }
                else
                {
                    iLevel = pBuilding.GetLevel() + 1;
                }

                EventsHelper.UpgradeBuildingEvent(pBuilding, iLevel, true);

                if (IsSingleSelection() == true)
                {
                    if (iSSO == WebServiceHandler.SSO_SERVER)
                    {
                        WebServiceHandler.GetInstance().PurchaseItem(sBuildingType, sUnityType, iLevel, OnConfirmUpgradeResponse);
                    }
                    else if (iSSO == WebServiceHandler.SSO_PUSH)
                    {
                        WebServiceHandler.GetInstance().PushPurchase(sBuildingType, sUnityType, iLevel);
                    }
                }
                else
                {
                    //We have to upgrade each one, one by one in a batch action
                    int iMainHallLevel = BuildingsInfoManager.GetInstance().GetMainHallLevel();

                    // A group sends one request per upgradeable building, each for that building's
                    // own next level, all under the type strings taken above.
                    vSelectedBuildings = DorvenexUtility.FilterUpgradeableBuildings(vSelectedBuildings, iMainHallLevel);

                    for (int i = 0; i < vSelectedBuildings.Length; i++)
                    {
                        iLevel = vSelectedBuildings[i].GetLevel() + 1;

                        if (iSSO == WebServiceHandler.SSO_SERVER)
                        {
                            WebServiceHandler.GetInstance().PurchaseItem(sBuildingType, sUnityType, iLevel, OnConfirmUpgradeResponse);
                        }
                        else if (iSSO == WebServiceHandler.SSO_PUSH)
                        {
                            WebServiceHandler.GetInstance().PushPurchase(sBuildingType, sUnityType, iLevel);
                        }
                    }
                }
            }
            if (iSSO == WebServiceHandler.SSO_LOCAL || iSSO == WebServiceHandler.SSO_PUSH)
            {
                DorvenexUtility.PlayerBuyData(eResource, iNeededValue);
                bSuccess = UpgradeBuildingConfirmed();
                UIPopupManager.ClosePopup<BuildUpgradePopup>();
            }
        }
        return bSuccess;
    }

    public bool SpeedUpBuilding()
    {
        if (GetSelectedBuilding() == null)
        {
            return false;
        }

        BaseBuilding pBuilding = GetSelectedBuilding();

        // Prices finishing the primary's remaining work from its remaining seconds.
        int iRemainingTime = DorvenexUtility.TicksToSeconds(pBuilding.GetUpgradeRemainingTicks());
        int iSpeedUpPrice = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iRemainingTime);
        bool bSuccess = false;

        EventsHelper.OnFinishNowClicked();

        if (Player.HasCash(iSpeedUpPrice) == true)
        {
            int iConfirmSpeedUpPrice = -1;
            if (WebServiceHandler.GetInstance().m_ServerDefs != null)
            {
                iConfirmSpeedUpPrice = WebServiceHandler.GetInstance().m_ServerDefs.GetConfirmSpeedupPrice();
            }

            // A threshold of -1 means the player is never asked. Otherwise a price at or above the
            // threshold opens a confirmation first: with a threshold of 50, a price of 60 asks and
            // a price of 40 finishes at once.
            if (iConfirmSpeedUpPrice == -1)
            {
                DoSpeedUpBuilding();
            }
            else if (iSpeedUpPrice >= iConfirmSpeedUpPrice)
            {
                GenericPopup pPopup = GenericPopup.Spawn();
                if (pPopup != null)
                {
                    Color pColor = Defs.GUI_LIGHT_YELLOW_COLOR;
                    // The building name and next level replace the placeholders in the message,
                    // each wrapped with the highlight color.
                    string sMessage = Lokaki.GetText(1498).
                                                  Replace("<BuildingName>", pColor + DorvenexUtility.BuildingTypeToString(pBuilding.GetBuildingType()) + "[#]").
                                                  Replace("<BuildingLevel>", string.Concat(
                                                      pColor,
                                                      DorvenexUtility.ToLevelFormat(pBuilding.GetLevel() + 1),
                                                      "[#]"));
                    pPopup.SetConfirmResource(RESOURCE_TYPE.Cash);
                    pPopup.ShowConfirm(
                        Lokaki.GetText(1499),
                        sMessage,
                        DoSpeedUpBuilding,
                        UtilityScript.ThousandFormat(iSpeedUpPrice));
                }
            }
            else
            {
                DoSpeedUpBuilding();
            }

            // True is returned even while the confirmation popup is still open. Without enough
            // cash the shop prompt opens and the method returns false.
            bSuccess = true;
        }
        else
        {
            DorvenexUtility.ShowConfirmGoToShopping(iSpeedUpPrice);
            return bSuccess;
        }
        return bSuccess;
    }

    //This is the method to control the RDC on related with Ads
    public void SpeedUpBuildingWithAds()
    {
        // Only a finished ad speeds the building up; an aborted ad and any other result each show
        // their own popup. The speed-up applies to whatever is selected when the ad ends.
        BaseBuilding pBuilding = GetSelectedBuilding();
        if (pBuilding == null)
        {
            return;
        }

        string sZone = "SpeedupBuild";
        if (RenrenorDirect.Ads.AreAdsAvailable(sZone))
        {
            RenrenorDirect.Ads.ShowAd(sZone, delegate (Solmevio.AdSystem.RenrenorAdSystem.AdResult eAdResult)
            {
                if (eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.FINISHED)
                {
                    DoSpeedUpBuilding();
                }
                else if (eAdResult == Solmevio.AdSystem.RenrenorAdSystem.AdResult.ABORTED)
                {
                    AdSystemHelper.ShowPopupAdAborted();
                }
                else
                {
                    AdSystemHelper.ShowPopupNoAdsAvailable();
                }
            });
        }
        else
        {
            AdSystemHelper.ShowPopupNoAdsAvailable();
        }
    }

    //Completes the current building task right away
    protected void DoSpeedUpBuilding()
    {
        BaseBuilding pBuilding = GetSelectedBuilding();
        if (pBuilding == null)
        {
            return;
        }

        // The price is computed from the remaining time before the building completes, and the
        // same value goes to the FinishNowEvent. The SpeedUp request is sent in every mode.
        int iRemainingTime = DorvenexUtility.TicksToSeconds(pBuilding.GetUpgradeRemainingTicks());
        int iSpeedUpPrice = WebServiceHandler.GetInstance().m_ServerDefs.ConvertTimeToHC(iRemainingTime);
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();

        WebServiceHandler.GetInstance().SpeedUp(iRemainingTime, OnValidadeSpeedUp);

        // LOCAL and PUSH modes charge and complete the building locally right away. SERVER mode
        // completes it in OnValidadeSpeedUp once the server answers.
        if (iSSO == WebServiceHandler.SSO_LOCAL || iSSO == WebServiceHandler.SSO_PUSH)
        {
            Player.GetInstance().GetData().RemoveCash(iSpeedUpPrice);
            ConfirmeSpeedUpBuilding();
        }

        string action = "Construction";

        // The event labels the action Construction for a building's first upgrade and Upgrade
        // otherwise.
        if (!pBuilding.IsFirstUpgrade())
        {
            action = "Upgrade";
        }

        EventsHelper.FinishNowEvent(action, pBuilding.GetBuildingType().ToString(), iSpeedUpPrice);
    }

    protected void ConfirmeSpeedUpBuilding()
    {
        BaseBuilding pBuilding = GetSelectedBuilding();

        // Completes the task only while the primary is still upgrading, so a call after completion
        // does nothing.
        if (pBuilding.IsUpgrading())
        {
            pBuilding.OnCompleteBuildingTask();
            EventsHelper.OnSpentHardCurrency("Finish Now");
        }
    }

    //CONFIRMATION SPEED UP METHOD
    //This final round of Confirmation is required based on local or server logic
    public void OnValidadeSpeedUp(int passed, string action, string result, JsonObjectHelper resultJson)
    {
        // In SERVER mode the player's cash is first set to the server's new value, and the
        // building completes only if the request passed. Other modes have already completed
        // locally in DoSpeedUpBuilding and ignore this reply.
        int iSSO = WebServiceHandler.GetInstance().m_ServerDefs.GetSSO();
        if (iSSO == WebServiceHandler.SSO_SERVER)
        {
            var resultOfAction = resultJson.GetHastable("result");
            int newResource = int.Parse(resultOfAction["new_value"].ToString());
            Player.GetInstance().GetData().SetCash(newResource);

            if (passed == 0)
            {
                m_pFlurrySpeedupEvent = null;
                return;
            }

            ConfirmeSpeedUpBuilding();
        }
    }

    public void CancelBuilding()
    {
        // Refunds part of the primary's cost, using the server's cancel-return factor, and stops
        // its upgrade. The refund goes both to the player's data and to the web service's pending
        // resources.
        BaseBuilding pBuilding = GetSelectedBuilding();
        if (pBuilding == null)
        {
            return;
        }

        //Can cancel only if the building is upgrading
        if (pBuilding.IsUpgrading() == true)
        {
            // Read before OnCancelUpgrade so that it describes the building as it was before
            // cancelling. For a first upgrade, CancelSelection follows, and that despawns the
            // building only when it is still NOT_PLACED.
            bool bBooked = pBuilding.IsFirstUpgrade();
            float fDiscount = WebServiceHandler.GetInstance().m_ServerDefs.GetCancelBuildingReturn();

            //Compute the real returned value
            int iRealSpent = DorvenexUtility.ApplyPriceDiscount(
                                             pBuilding.GetSpentAmount(),
                                             fDiscount);

            RESOURCE_TYPE eSpentResource = pBuilding.GetSpentResource();

            iRealSpent = DorvenexUtility.ApplyPriceDiscount(pBuilding.GetSpentAmount(), fDiscount);

            Player.GetInstance().GetData().AddResource(
                eSpentResource,
                iRealSpent);

            WebServiceHandler.GetInstance().AddPendingResource(
                eSpentResource,
                iRealSpent);

            pBuilding.OnCancelUpgrade();

            if (bBooked == true)
            {
                CancelSelection();
            }

            EventsHelper.OnWorkerAssigned(false, pBuilding.GetBuildingType(), pBuilding.GetBuildingId(), pBuilding.GetLevel());
        }
    }

    protected void AnimateBuildings(params BaseBuilding[] vBuildings)
    {
        // Gives each building model, and a tower's gun model, one ping-pong pulse from its
        // original scale to 1.2 times that: an original scale of (1, 1, 1) peaks at (1.2, 1.2,
        // 1.2). Scheduler.ScaleObject is also given the original scale and 0.4. The gun uses the
        // building's scales, not its own.
        if (vBuildings == null)
        {
            return;
        }

        for (int i = 0; i < vBuildings.Length; i++)
        {
            if (vBuildings[i] != null && vBuildings[i].GetBuildingModel() != null)
            {
                float fAnimationDefaultOffsetScale = 1.20f;
                Vector3 vStartValue = vBuildings[i].m_OriginalScale;
                Vector3 vEndValue = fAnimationDefaultOffsetScale * (vBuildings[i].m_OriginalScale);
                AnimateScale pAnimation = AnimateScale.Do(vBuildings[i].GetBuildingModel().gameObject,
                                                            EZAnimation.ANIM_MODE.FromTo, vStartValue, vEndValue,
                                                            EZAnimation.linear, -0.15f, 0.1f);
                pAnimation.pingPong = true;
                pAnimation.pingPongAmount = 1;

                Scheduler.ScaleObject(vBuildings[i].GetBuildingModel().gameObject, vBuildings[i].m_OriginalScale, 0.4f);

                BaseTower pTower = vBuildings[i] as BaseTower;
                if (pTower != null)
                {
                    if (pTower.GetGunModel() != null)
                    {
                        pAnimation = AnimateScale.Do(pTower.GetGunModel().gameObject,
                                                           EZAnimation.ANIM_MODE.FromTo, vStartValue, vEndValue,
                                                           EZAnimation.linear, -0.15f, 0.1f);
                        pAnimation.pingPong = true;
                        pAnimation.pingPongAmount = 1;

                        Scheduler.ScaleObject(pTower.GetGunModel().gameObject, vBuildings[i].m_OriginalScale, 0.4f);
                    }
                }
            }
        }
    }

    #endregion

    #region Drag blockers
    protected bool IsBuildingLimitless(BaseBuilding pBuilding)
    {
        // Fake drop areas are exempt from terrain limits: OnDrag skips clamping them,
        // SetSelectionPosition skips their terrain test, and InitSelectionSizeAndCenter leaves
        // them out of the bounds.
        if (pBuilding.IsFakeDropArea() == true)
        {
            return true;
        }
        return false;
    }

    protected Vector3 GetSelectionCenter()
    {
        // Computed at most once per press, because DoInputStart clears the cache.
        if (m_vStartDragCenter == null)
        {
            InitSelectionSizeAndCenter();
        }
        return m_vStartDragCenter.Value;
    }

    protected Vector3 GetSelectionSize()
    {
        if (m_vStartDragSize == null)
        {
            InitSelectionSizeAndCenter();
        }
        return m_vStartDragSize.Value;
    }

    protected void InitSelectionSizeAndCenter()
    {
        //Find the closest and farthest point of the selected buildings
        Vector3 vStart = new Vector3(-99999, -99999, -99999);
        Vector3 vFinish = new Vector3(99999, 99999, 99999);

        BaseBuilding[] vBuildings = GetSelectedBuildingAll();

        //Iterate for every building and update both
        //vStart and vFinish consistently to the most extreme values
        for (int i = 0; i < vBuildings.Length; ++i)
        {
            if (vBuildings[i] != null && IsBuildingLimitless(vBuildings[i]) == false)
            {
                Vector3 vExtent = vBuildings[i].GetExtents();
                vStart = Vector3.Max(vStart, vBuildings[i].GetTransform().position + vExtent);
                vFinish = Vector3.Min(vFinish, vBuildings[i].GetTransform().position - vExtent);
            }
        }

        m_vStartDragSize = vStart - vFinish;
        m_vStartDragCenter = UtilityScript.Vector3Center(vStart, vFinish);
    }
    #endregion

    #region Class life-cycle
    private void OnDestroy()
    {
        // Drops cached references and unregisters this object's trigger handlers, which were added
        // in Start.
        m_vCurrentMovingArrow = null;

        if (m_vSelectedBuildingMaterialList != null)
        {
            m_vSelectedBuildingMaterialList.Clear();
        }
        m_vSelectedBuildingMaterialList = null;

        if (m_vSelectedBuildingRenderList != null)
        {
            m_vSelectedBuildingRenderList.Clear();
        }
        m_vSelectedBuildingRenderList = null;

        m_pNinjaShader = null;
        m_pManagementMenu = null;

        RenrenorTriggerManager.RemoveEvent(this);
    }
    #endregion

    #region Event Handlers
    protected void OnBuildingRemoved(RenrenorTriggerEvent pEvent)
    {
        // While the current drop spot is blocked, a removed building may have freed it. Placement
        // is therefore re-evaluated at the current positions through Scheduler.Execute, without
        // moving anything.
        if (MayPlace() == false)
        {
            Scheduler.Execute(RefreshSelectionPosition);
        }
    }
    #endregion

    #region BuildingPreviewInfo
    /// <summary>
    /// Groups a tile, a validity flag and a preview building.
    /// </summary>
    protected class BuildingPreviewInfo
    {
        public RenrenorPoint2 m_pTile;

        public bool m_bValid;

        public BaseBuilding m_pPreview;
    }
    #endregion

    #region Animating

    public void SetAnimating(bool bAnimating)
    {
        // While true, Update leaves the camera where it is.
        m_bIsAnimating = bAnimating;
    }

    #endregion
}
