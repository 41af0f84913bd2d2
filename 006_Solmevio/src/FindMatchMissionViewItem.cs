/*
 * Shows one mission as a pooled list row. SetData stores the mission in the inherited Data slot,
 * then updates the reward panel, the name label and icon (through SetMissionType), the medal
 * sprites and the locked label. Each of these steps reads the lock state through IsLocked, which
 * reads GetData, so Data must be assigned before any of them runs. SetIndexView picks a background
 * variation on its own. The pool methods release the icon texture and clear the list selection
 * when the row is despawned.
 */
using System;
using UnityEngine;

public class FindMatchMissionViewItem : UIListItemContainer, IPoolObject
{
    //---------------------------
	//  Variables 
	//---------------------------
    [SerializeField]
    protected SpriteText m_labelName;

    [SerializeField]
    protected FindMatchRewardInfoView m_pRewardInfo;

    [SerializeField]
    protected UISimpleSprite[] m_vMedals;

    [SerializeField]
    protected SimpleSprite m_imgMissionIcon;

    [SerializeField]
    protected SpriteText m_labelLocked;

    [SerializeField]
    protected UISimpleSprite m_imgBackground;

    protected MissionInfo m_pData;

    private IPool m_pool;

    //--------------------------------------
    // GET - SET
    //--------------------------------------
    public Transform GetUIItem()
    {
        return m_labelName.transform;
    }

    //--------------------------------------
    // INITIALIZE
    //--------------------------------------
    protected override void Awake()
    {
        base.Awake();
    }
   
    //--------------------------------------
    // ACTIONS
    //--------------------------------------

    public void SetData(MissionInfo pData)
    {
        // Assigned first because IsLocked and GetData read it back. A null mission clears Data but
        // leaves every visual as it was.
        Data = pData;

        if (pData != null)
        {
            if (m_pRewardInfo != null)
            {
                bool bCompleted = pData.IsCompleted();
                m_pRewardInfo.SetCompleted(bCompleted);
                
                // Completed missions only switch the panel to its completed view. Reward numbers
                // are refreshed only for missions not yet completed, and MEDAL.None makes
                // SetRewards use the base amounts.
                if (!bCompleted)
                {
                    m_pRewardInfo.SetRewards(pData, MEDAL.None);
                }
            }

            MISSION eMissionType = pData.GetMissionType();
            SetMissionType(
                eMissionType
            );

            SetMedal(pData.GetMedal());

            if (m_labelLocked != null)
            {
                m_labelLocked.gameObject.SetActive(IsLocked());
            }
        }
    }

    public MissionInfo GetData()
    {
        // If Data holds any other type, this returns null rather than throwing.
        if (Data is MissionInfo)
        {
            return (MissionInfo)Data;
        }
        return null;
    }

    public void SetMissionType(MISSION eMission)
    {
        // Requires Data to hold a MissionInfo, because GetData() is dereferenced directly; SetData
        // calls this only after its null check.
        int iIndex = GetData().GetIndex();

        string sMissionName;
        // Index 0 uses the tutorial text. Otherwise "<Level>" is replaced by the index, so index 3
        // becomes "3". The mission type's name is then appended on a second line.
        if (iIndex == 0)
        {
            sMissionName = Lokaki.GetText("Mission_Tutorial");
        }
        else
        {
            sMissionName = Lokaki.GetText("Mission_Level_Template").Replace("<Level>", iIndex.ToString());
        }
        sMissionName += "\n"+DorvenexUtility.GetMissionName(eMission);
       
        this.SetName(sMissionName);
        this.SetIcon(eMission);
    }
    public void SetName(string sName)
    {
        if (m_labelName == null)
        {
            return;
        }

        // Labels with a style switch style index (1 when locked, 0 when not); labels without one
        // get a color instead.
        if (m_labelName.HasStyleName())
        {
            if (IsLocked())
            {
                m_labelName.ApplyStyleIndex(1);
            }
            else
            {
                m_labelName.ApplyStyleIndex(0);
            }
        }
        else
        {
            if (IsLocked())
            {
                m_labelName.SetColor(Defs.GUI_DISABLED_TEXT_COLOR, true);
            }
            else
            {
                m_labelName.SetColor(Color.black, true);
            }
        }

        m_labelName.Text = sName;
    }

    public void SetIcon(MISSION eMission)
    {
        if (m_imgMissionIcon == null)
        {
            return;
        }

        bool bLocked;
        if (IsLocked())
        {
            bLocked = true;
        }
        else
        {
            bLocked = false;
        }

        string sPath = DorvenexUtility.GetMissionIconPath(eMission, bLocked);

        m_imgMissionIcon.LoadAssetTexture(sPath, false);
    }

    public void SetMedal(MEDAL eMedal)
    {
        // Slot i shows state 0 when the medal's integer value is at least i and state 1 otherwise;
        // a locked mission puts every slot in state 2. For example, value 1 with three slots gives
        // states 0, 0, 1.
        int iValue = (int)eMedal;

        bool bLocked = IsLocked();
        for (int i = 0; i < m_vMedals.Length; ++i)
        {
            if (m_vMedals[i] != null)
            {
                if (bLocked)
                {
                    m_vMedals[i].SetToggleState(2, false);
                }
                else if (iValue >= i)
                {
                    m_vMedals[i].SetToggleState(0, false);
                }
                else
                {
                    m_vMedals[i].SetToggleState(1, false);
                }
            }
        }
    }

    public bool IsLocked()
    {
        // Having no data counts as unlocked.
        return GetData() != null && GetData().IsLocked();
    }

    public void SetIndexView(int iIndex)
    {
        if (m_imgBackground == null)
        {
            return;
        }

        // The last background state is kept for locked rows, and the others cycle by index. For
        // example, with 4 states, index 5 gives 5 % 3 = 2, and a locked row gets state 3.
        int iVariationCount = m_imgBackground.States.Length;
        if (iVariationCount == 0)
        {
            return;
        }

        int iDefIndex = 0;
        if (IsLocked())
        {
            iDefIndex = iVariationCount - 1;
        }
        else
        {
            iDefIndex = iIndex % (iVariationCount - 1);
        }

        m_imgBackground.SetToggleState(iDefIndex, false);
    }
    
    //---------------------------
	//  Object Pool Implementation 
	//---------------------------
    #region IPool
    public virtual void OnSpawn()
    {
    }

    public virtual void OnDespawn()
    {
        if (m_imgMissionIcon != null)
        {
            m_imgMissionIcon.UnloadAssetTexture();
        }

        // Clears the selection so the scroll list does not keep pointing at a row that has gone
        // back to the pool.
        if (GetScrollList().SelectedItem == this)
        {
            GetScrollList().SelectedItem = null;
        }
    }
    public virtual void OnDespawnIn(float fTime)
    {
    }

    public IPool PoolOwner
    {
        get
        {
            return m_pool;
        }
        set
        {
            m_pool = value;
        }
    }

    public void Despawn()
    {
        // Without a pool owner, the row is destroyed instead of recycled.
        if (PoolOwner != null)
        {
            PoolOwner.Despawn(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion
}
