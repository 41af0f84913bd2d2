/*
 * Shows a tappable balloon over a collectable object once it holds enough resource, and turns a
 * tap into collection plus a flying-icon animation. SetTarget binds the balloon to an
 * ICollectableObject, spawns its pooled resource icon and subscribes to the player's thorium or
 * nano change event; SetTarget(null), also run from OnDestroy, undoes all three. LateUpdate keeps
 * the balloon placed over the target and periodically re-checks visibility. A press on the
 * background runs OnCollect, which starts ResourceAnimationCoroutine; each spawned icon flies to
 * the matching ManagementMenu counter and credits its share on arrival in OnSpriteAnimateEnd.
 */
using UnityEngine;
using System.Collections;
using IB;

public class CollectResourceBalloon : BaseSceneIcon
{
    /// <summary>
    /// Delay rate handed to m_pTimer in SetTarget; it paces the visibility re-check in LateUpdate.
    /// </summary>
    const float UPDATE_INTERVAL = 5.0f;
    /// <summary>
    /// Shared by every balloon: GetZ computes it once from the UI panel manager and reuses it
    /// afterwards.
    /// </summary>
    static protected float? m_fPosZ = null;

    [SerializeField] protected UISimpleSprite m_imgBackground = null;
    [SerializeField] protected SpriteText m_labelFull = null;

    /// <summary>
    /// Pooled icon shown inside the balloon and used as the start point of each flying icon;
    /// spawned in SetTarget and despawned when the target is cleared.
    /// </summary>
    protected ResourceIcon m_imgResource = null;
    /// <summary>
    /// Cached HUD icon that flying icons travel to; filled lazily by GetResourceTarget and reset
    /// when the target is cleared.
    /// </summary>
    protected GameObject m_imgResourceTarget = null;
    protected ICollectableObject m_pTarget = null;
    protected readonly VelsaniaTimingChecker m_pTimer = new VelsaniaTimingChecker(10);
    /// <summary>
    /// Decides the collect sound, the full colour, the HUD destination and which player change
    /// event is subscribed; Undefined means none of them apply.
    /// </summary>
    protected RESOURCE_TYPE m_eResourceType = RESOURCE_TYPE.Undefined;
    /// <summary>
    /// Last visibility requested through SetVisible; OnFadeBalloon reads it when a fade finishes.
    /// </summary>
    protected bool m_bVisible = false;

    protected virtual void Awake()
    {
        if (m_imgBackground != null)
        {
            m_imgBackground.AddInputDelegate(OnInputBackground);
        }
    }

    protected virtual void Start()
    {
        if (m_labelFull != null)
        {
            m_labelFull.SetColor(Defs.GUI_LIGHT_YELLOW_COLOR);
        }
    }

    protected virtual void LateUpdate()
    {
        // Nothing runs until SetTarget supplies a target.
        if (m_pTarget != null)
        {
            UpdatePositionInGUI();

            // Positioning happens every frame, but the visibility re-check only when
            // m_pTimer.MayEndFrame returns true.
            if (m_pTimer.MayEndFrame(true))
            {
                UpdateVisibility(true);
            }
        }
    }

    protected virtual void OnDestroy()
    {
        // Clearing the target removes the player-data delegate and returns the pooled icon before
        // the balloon goes away.
        SetTarget(null);
    }

    protected void OnInputBackground(ref POINTER_INFO ptr)
    {
        // Only the press event collects; other pointer events on the background are ignored.
        if (ptr.evt == Defs.GUI_PRESS_EVENT)
        {
            OnCollect();
        }
    }

    protected void OnCollect()
    {
        if (m_pTarget == null)
        {
            return;
        }

        // CollectResource reports how much was taken; zero or less falls through to the negative
        // feedback sound.
        int iResources = m_pTarget.CollectResource();
        if (iResources > 0)
        {
            // Once the target can take no more collections the background stops receiving input;
            // SetVisible unblocks it when the balloon is shown again and MayCollect is true.
            if (!m_pTarget.MayCollect())
            {
                m_imgBackground.blockInput = true;
            }

            // The number of flying icons scales with the share of capacity collected: 430 of 1000
            // gives 0.43, so 4 icons, while 30 of 1000 rounds to 0 and is raised to 1.
            float fPercentage = (float)iResources / m_pTarget.GetResourceCapacity();
            int iSpriteAmount = Mathf.RoundToInt(10 * fPercentage);
            iSpriteAmount = Mathf.Max(1, iSpriteAmount);//1이하로 적용될 경우 애니메이션되지 않음.

            // The icons split the collected amount between them and credit it to the HUD only as
            // they land.
            StartCoroutine(ResourceAnimationCoroutine(iSpriteAmount, iResources));

            if (VelsaniaAudioList.GetInstance() != null)
            {
                string sAudio = string.Empty;
                // Types other than nano and thorium leave the audio name empty.
                switch (m_eResourceType)
                {
                    case RESOURCE_TYPE.Nano:
                        sAudio = "Collect_Oil";
                        break;
                    case RESOURCE_TYPE.Thorium:
                        sAudio = "Collect_Thorium";
                        break;
                }

                VelsaniaAudioList.GetInstance().Play(sAudio);
            }

            // If the building is selected, its management menu is refreshed so it reflects the
            // collection.
            if (m_pTarget is BaseBuilding && ((BaseBuilding)m_pTarget).IsSelected())
            {
                ManagementMenu pPanel = PanelControllerBase.GetPanel<ManagementMenu>();
                if (pPanel != null)
                {
                    pPanel.UpdateBuildingMenu(true);
                }
            }
        }
        else
        {
            VelsaniaAudioList.GetInstance().Play("Feedback_Negative");
        }
    }

    protected override float GetZ()
    {
        if (Application.isPlaying)
        {
            // The value is only cached once UIPanelManager exists; before that 0 is returned and
            // the next call tries again. With the panel manager at z 0, every balloon gets z 20.
            if (m_fPosZ == null &&
                UIPanelManager.instance != null)
            {
                //---------------------------------------------------------------------------------------
                // 객체가 카메라 가까이에 있으니까 강제시킨다.(NGUI보다 인게임이 가까이 있으니까 혼선)
                m_fPosZ = UIPanelManager.instance.transform.position.z + 20.0f;
            }
            return m_fPosZ ?? 0.0f;
        }
        // Outside play mode the depth is always 0.
        return 0.0f;
    }

    public void SetTarget(ICollectableObject pTarget)
    {
        // The pool is fetched for both branches: spawning on a new target and despawning on clear.
        SpawnPool pIconPool = DorvenexPools.GetCollectResourceIconPool();
        if (pTarget != null)
        {
            // Restarts the timer so the periodic visibility check begins counting from this
            // binding.
            m_pTimer.SetDelayRate(UPDATE_INTERVAL);
            m_pTimer.UpdateTimer();

            // A balloon re-targeted while it still holds an icon keeps that icon and only updates
            // its resource state below.
            if (m_imgResource == null && pIconPool != null)
            {
                m_imgResource = pIconPool.Spawn<ResourceIcon>();
                m_imgResource.transform.parent = GetTransform();
                m_imgResource.transform.localScale = Vector3.one;
                m_imgResource.transform.localPosition = new Vector3(0.0f, 15.0f, 0.0f);
                m_imgResource.SetColorAlpha(1.0f);
            }

            // The old delegate must be removed while m_eResourceType still holds the previous
            // type, otherwise the wrong event list would be searched and the old subscription
            // would stay.
            RemoveResourceChangeDelegate();
            m_eResourceType = pTarget.GetResourceType();
            AddResourceChangeDelegate();
            m_imgResource.SetResourceState(pTarget.GetResourceType());
            m_vOffset = Vector3.zero;
            m_tTarget = pTarget.transform;
        }
        else
        {
            RemoveResourceChangeDelegate();
            if (m_imgResource != null && pIconPool != null)
            {
                pIconPool.Despawn(m_imgResource.gameObject);
            }
            m_imgResource = null;
            m_tTarget = null;
            m_imgResourceTarget = null;
        }
        m_pTarget = pTarget;
    }

    public void SetVisible(bool bVisible, bool bAnimate = false)
    {
        // Input is re-enabled only when showing a target that can still be collected; hiding never
        // touches blockInput.
        if (bVisible && m_pTarget.MayCollect())
        {
            m_imgBackground.blockInput = false;
        }
        if (bAnimate)
        {
            float fBegin, fEnd;
            if (bVisible)
            {
                // Already shown or fading in (active with some alpha): starting another fade-in
                // would snap the alpha back to 0, so it is skipped.
                if (m_imgBackground.gameObject.activeSelf && m_imgBackground.Color.a > 0.0f)
                {
                    return;
                }
                fBegin = 0.0f;
                fEnd = 1.0f;
            }
            else
            {
                // Fading out starts only from fully opaque; a balloon already partly faded or
                // hidden is left alone.
                if (m_imgBackground.Color.a < 1.0f)
                {
                    return;
                }
                fBegin = 1.0f;
                fEnd = 0.0f;
            }
            const float DURATION = 0.5f;
            // OnFadeBalloon runs when the fade ends and sets the objects' active state from
            // m_bVisible, so a fade-out leaves them inactive.
            VelsaniaFade.DoAlpha(new IColorable[]{m_imgBackground, m_imgResource, m_labelFull}, EZAnimation.ANIM_MODE.FromTo, fBegin, fEnd, EZAnimation.linear, DURATION, del:OnFadeBalloon);
            if (bVisible)
            {
                // Objects are activated so the fade-in can be seen; deactivation for a fade-out
                // waits for OnFadeBalloon.
                m_imgBackground.gameObject.SetActive(true);
                m_imgResource.gameObject.SetActive(true);
                m_labelFull.gameObject.SetActive(true);
            }
        }
        else
        {
            // Without animation the change is immediate and each part is null-checked separately.
            float fAlpha = bVisible ? 1.0f : 0.0f;
            if (m_imgBackground != null)
            {
                m_imgBackground.gameObject.SetActive(bVisible);
                m_imgBackground.SetColorAlpha(fAlpha);
            }
            if (m_imgResource != null)
            {
                m_imgResource.gameObject.SetActive(bVisible);
                m_imgResource.SetColorAlpha(fAlpha);
            }
            if (m_labelFull != null)
            {
                m_labelFull.gameObject.SetActive(bVisible);
                m_labelFull.SetColorAlpha(fAlpha);
            }
        }
        // Not reached when an animated call returns early above, so m_bVisible keeps its earlier
        // value in that case.
        m_bVisible = bVisible;
    }

    public void UpdateVisibility(bool bAnimate = false)
    {
        if (m_pTarget == null)
        {
            return;
        }
        bool bVisible;
        // The balloon appears at 20 or more stored units, and only if the target can be collected:
        // 19 hides it regardless of MayCollect.
        int iResources = m_pTarget.GetResourceCount();
        if (iResources >= 20)
        {
            bVisible = true;
        }
        else
        {
            bVisible = false;
        }
        if (bVisible)
        {
            bVisible = m_pTarget.MayCollect();
        }

        SetVisible(bVisible, bAnimate);
        // The full state is refreshed on every visibility pass, shown or not.
        UpdateFullState();
    }

    protected void UpdateFullState()
    {
        if (m_labelFull == null)
        {
            return;
        }
        // Normal colour is the default; the type-specific full colour is picked below but only
        // kept when the target is full.
        Color NewColor = Defs.GUI_COLOR_COLLECT_RESOURCE_NORMAL;
        bool bFull = true;
        if (m_eResourceType == RESOURCE_TYPE.Undefined)
        {
            bFull = false;
        }
        else
        {
            int iResource = 0;
            int iCapacity = 0;

            iResource = m_pTarget.GetResourceCount();
            iCapacity = m_pTarget.GetResourceCapacity();

            if (m_eResourceType == RESOURCE_TYPE.Thorium)
            {
                NewColor = Defs.GUI_COLOR_COLLECT_RESOURCE_FULL_THORIUM;
            }
            else if (m_eResourceType == RESOURCE_TYPE.Nano)
            {
                NewColor = Defs.GUI_COLOR_COLLECT_RESOURCE_FULL_NANO;
            }
            // Full means stored amount at or above capacity, e.g. 1000 of 1000; 999 of 1000 hides
            // the label and restores the normal colour.
            bFull = iResource >= iCapacity;
        }
        if (bFull)
        {
            if (m_labelFull.IsHidden())
            {
                m_labelFull.Hide(false);
            }
        }
        else
        {
            NewColor = Defs.GUI_COLOR_COLLECT_RESOURCE_NORMAL;
            if (!m_labelFull.IsHidden())
            {
                m_labelFull.Hide(true);
            }
        }
        if (m_imgBackground.Color != NewColor)
        {
            m_imgBackground.SetColorRGB(NewColor);
        }
    }

    public UISimpleSprite GetBackgroundImage()
    {
        return m_imgBackground;
    }

    /// <summary>
    /// Must run with the same m_eResourceType as the matching RemoveResourceChangeDelegate, a
    /// pairing SetTarget keeps; Undefined subscribes to nothing.
    /// </summary>
    protected void AddResourceChangeDelegate()
    {
        if (m_eResourceType == RESOURCE_TYPE.Thorium)
        {
            Player.GetInstance().GetData().AddThoriumChangeDel(OnChangeResource);
        }
        else if (m_eResourceType == RESOURCE_TYPE.Nano)
        {
            Player.GetInstance().GetData().AddNanoChangeDel(OnChangeResource);
        }
    }

    protected void RemoveResourceChangeDelegate()
    {
        if (m_eResourceType == RESOURCE_TYPE.Thorium)
        {
            Player.GetInstance().GetData().RemoveThoriumChangeDel(OnChangeResource);
        }
        else if (m_eResourceType == RESOURCE_TYPE.Nano)
        {
            Player.GetInstance().GetData().RemoveNanoChangeDel(OnChangeResource);
        }
    }

    /// <summary>
    /// The new player total is not used; the target's own count and capacity are re-read instead.
    /// </summary>
    protected void OnChangeResource(int iNewValue)
    {
        UpdateFullState();
    }

    protected GameObject GetResourceTarget()
    {
        // Looked up once per binding; an Undefined type, or no ManagementMenu, leaves it null so
        // later calls look again.
        if (m_imgResourceTarget == null)
        {
            ManagementMenu pPanel = PanelControllerBase.GetPanel<ManagementMenu>();
            if (pPanel != null)
            {
                if (m_eResourceType == RESOURCE_TYPE.Nano)
                {
                    m_imgResourceTarget = PanelControllerBase.GetPanel<ManagementMenu>().GetIconNano().gameObject;
                }
                else if (m_eResourceType == RESOURCE_TYPE.Thorium)
                {
                    m_imgResourceTarget = PanelControllerBase.GetPanel<ManagementMenu>().GetIconThorium().gameObject;
                }
            }
        }
        return m_imgResourceTarget;
    }

    public void DoCollect()
    {
        OnCollect();
    }

    protected IEnumerator ResourceAnimationCoroutine(int iSpriteAmount, int iTotalResource)
    {
        // Waits one frame before the first icon spawns.
        yield return null;
        // Each icon carries a rounded-up share and the last one takes the remainder: 430 over 4
        // icons gives 108, 108, 108 and 106.
        int iResourcePerSprite = Mathf.CeilToInt((float)iTotalResource / iSpriteAmount);
        int iRemainingResource = iTotalResource;
        for (int i = 0; i < iSpriteAmount; i++)
        {
            // Icons are spawned 0.04 seconds apart.
            yield return new WaitForSeconds(0.04f);
            int iResource;
            if (iRemainingResource >= iResourcePerSprite)
            {
                iResource = iResourcePerSprite;
                iRemainingResource -= iResourcePerSprite;
            }
            else
            {
                iResource = iRemainingResource;
                iRemainingResource = 0;
            }

            SpawnAnimatingResource(i + 1, iResource);
        }
        // After the last icon is spawned the balloon re-checks whether it should stay visible, now
        // that the target has less stored.
        UpdateVisibility(true);
    }

    protected void SpawnAnimatingResource(int iIndex, int iResource)
    {
        // A target cleared while the coroutine runs stops further icons.
        if (m_pTarget == null)
        {
            return;
        }
        ResourceIcon pImg = DorvenexPools.SpawnCollectResourceIcon();
        if (pImg != null)
        {
            pImg.SetResourceState(m_eResourceType);
            // The amount rides on the icon so OnSpriteAnimateEnd can credit it to the HUD on
            // arrival.
            pImg.Data = iResource;

            Vector3 vStart = m_imgResource.transform.position;
            vStart.z += -1f;
            pImg.transform.position = vStart;

            Vector3 vFinal = GetResourceTarget().transform.position;
            vFinal = pImg.transform.InverseTransformDirection(vFinal);
            vFinal.z += -1f;

            const float DURATION = 0.7F;
            // The Bezier control point has a random horizontal spread of up to 120 either way, so
            // icons from one collection fan out on different curves; OnSpriteAnimateEnd fires when
            // the 0.7-second flight ends.
            VelsaniaAnimatePositionBezier.Do(pImg.gameObject, EZAnimation.ANIM_MODE.To, vFinal, new Vector3(Random.Range(-120f, 120f), -20f), EZAnimation.linear, DURATION, 0f, null, OnSpriteAnimateEnd);

            AnimateScale.Do(pImg.gameObject, EZAnimation.ANIM_MODE.FromTo, GetCurrentScale(), 0.4f * GetCurrentScale(), EZAnimation.bounceOut, 0.5F);

            pImg.SetColorAlpha(1f);
            // The fade delay grows with the index at 0.06 seconds per icon: icon 3 waits 0.18
            // seconds, then fades over 0.75 seconds.
            VelsaniaFade.DoAlpha(pImg, EZAnimation.ANIM_MODE.FromTo, 1.0f, 0.0f, EZAnimation.quadraticOut, DURATION + 0.05f, 0.1f * iIndex - 0.04f * iIndex);
        }
    }

    protected void OnSpriteAnimateEnd(EZAnimation pAnim)
    {
        // Only GameObject subjects are handled; anything else is ignored.
        if (pAnim.GetSubject() != null && pAnim.GetSubject() is GameObject)
        {
            GameObject pIcon = pAnim.GetSubject() as GameObject;

            // Despawned with a 0.5-second delay; its position animation is stopped and the HUD
            // icon gets a short pulse from 1.2 scale back to 1.
            DorvenexPools.GetCollectResourceIconPool().Despawn(pIcon, 0.5f);
            EZAnimator.instance.Stop(pIcon, EZAnimation.ANIM_TYPE.Position);
            AnimateScale.Do(GetResourceTarget(), EZAnimation.ANIM_MODE.FromTo, 1.2f * Vector3.one, Vector3.one, EZAnimation.linear, 0.1F);

            ResourceIcon pImg = pIcon.GetComponent<ResourceIcon>();
            if (pImg != null)
            {
                // Data was set to the icon's share in SpawnAnimatingResource; it is added to the
                // menu's matching current counter.
                int iResource = (int)pImg.Data;

                VelsaniaAudioList.GetInstance().Play("UI_FillingBar");
                if (pImg.GetResourceState() == RESOURCE_TYPE.Thorium)
                {
                    PanelControllerBase.GetPanel<ManagementMenu>().AddCurrentThorium(iResource, true);
                }
                else if (pImg.GetResourceState() == RESOURCE_TYPE.Nano)
                {
                    PanelControllerBase.GetPanel<ManagementMenu>().AddCurrentNano(iResource, true);
                }
            }
        }
    }

    protected void OnFadeBalloon(EZAnimation pAnim)
    {
        // Runs at the end of every SetVisible fade, applying whichever visibility was requested
        // last.
        m_imgBackground.gameObject.SetActive(m_bVisible);
        m_imgResource.gameObject.SetActive(m_bVisible);
        m_labelFull.gameObject.SetActive(m_bVisible);
    }

    private class UpdateResoureInfo
    {
        public EncodedInt m_iResource;
        public RESOURCE_TYPE m_eType;

        public UpdateResoureInfo(int iResource, RESOURCE_TYPE eType)
        {
            m_iResource = iResource;
            m_eType = eType;
        }
    }
}
