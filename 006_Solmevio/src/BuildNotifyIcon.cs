using UnityEngine;

/// <summary>
/// Drawing a small atlas texture on top of a given scene object
/// GUI position is calculated based on scene object position
/// Drawn element atlas image depends to the scene object type
/// </summary>
public class BuildNotifyIcon : BaseSceneIcon, IPoolObject 
{
    /// <summary>
    /// Worked out once and shared by every icon: 30 units behind the UI panel manager along z.
    /// </summary>
    static protected float? m_fPosZ = null;

    private IPool m_pool;

    public BuildNotifyIcon() : base()
    {
    }    
    
    #region Functions
    public virtual void OnSpawn() 
    { 
    }
    public virtual void OnDespawn() 
    {
        // A null target leaves the icon in place, and LateUpdate stops moving it until a new
        // target is set.
        SetTarget(null);
    }
    public virtual void OnDespawnIn(float fTime) 
    { 
        SetTarget(null);
    }

    public IPool PoolOwner
    {
        set { m_pool = value; }
        get { return m_pool; }
    }

    public virtual void SetTarget(BaseUnity pUnit)
    {
        if (pUnit != null)
        {       
            m_tTarget = pUnit.GetTransform();      
            
            if(pUnit is BaseBuilding)
            {
                BaseBuilding pBuilding = (BaseBuilding)pUnit;
                
                if(pBuilding.GetBuildingModel() != null)
                {
                    // Lifts the icon by the model's mesh height so it sits above the building
                    // instead of at its base.
                    m_vPreOffset = pBuilding.GetBuildingModel().GetMeshSizeAsHeight();
                }
            }

            // Positioned at once so it does not show at a stale spot before the next LateUpdate.
            UpdatePositionInGUI();           
        }
    }

    protected override float GetZ()
    {
        if (Application.isPlaying)
        {
            if (m_fPosZ.HasValue == false)
            {
                m_fPosZ = UIPanelManager.instance.transform.position.z + 30f;
            }
            return m_fPosZ.Value;
        }
        // Outside play mode the panel manager may not exist, so zero is returned.
        return 0;
    }

    void LateUpdate()
    {
        if (m_tTarget != null)
        {
            UpdatePositionInGUI();
        }
    }
    #endregion
}
