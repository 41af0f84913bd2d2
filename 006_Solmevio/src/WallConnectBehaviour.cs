/*
 * Joins wall tiles visually and physically. Of the four neighbours that the tile manager returns
 * for the owner's tile, entries 1 and 3 can connect to this wall; a side counts as connected when
 * both walls are alive. A scan started by an event is scheduled under a name unique to the owner
 * and refreshes the view of every neighbour. The scan run each frame is non-recursive, so it never
 * pushes refreshes onto neighbours. In fight mode the owner's box collider is stretched toward
 * connected sides.
 */
using UnityEngine;


public class WallConnectBehaviour : BaseViewBehaviour
{
    // The distance between the centres of two neighbouring tiles (BuildingsTileManager).
    protected const float TRUE_TILE_SIZE = 5f;

    protected bool[] m_vHasConnection;
    protected string m_sName;
    /// <summary>
    /// Holds the latest four neighbours from the tile manager. Entries 0 and 2 are only refreshed
    /// and never connected.
    /// </summary>
    protected BaseBuilding[] m_vAllNeighbors = new BaseBuilding[4];
    /// <summary>
    /// Entries 1 and 3 of the full neighbour set, in that order; connection flag i belongs to entry
    /// i.
    /// </summary>
    protected BaseBuilding[] m_vNeighbors = new BaseBuilding[2];
    protected BuildingModel[] m_vConnectors = new BuildingModel[2];
    /// <summary>
    /// Set only in fight mode. While it is null, UpdateConnectors leaves colliders alone.
    /// </summary>
    protected BoxCollider m_pParentCollider = null;
    public override void SetOwner(BaseBuilding pOwner)
    {
        base.SetOwner(pOwner);
        if (m_pOwner != null)
        {
            m_sName = "WallConnectBehaviour."+m_pOwner.GetInstanceID();
            m_vHasConnection = new bool[m_vNeighbors.Length]; // Only bottom left and right
            // The collider must be chosen before the first scan, so that the scan can resize it.
            UpdateCollider();
            ScanNeighbors();
        }
    }

    public override void OnKilled()
    {
        base.OnKilled();
        ScanNeighbors();
    }

    public override void OnDespawn()
    {
        base.OnDespawn();
        ScanNeighbors();
    }

    public override void OnTileChanged(RenrenorPoint2 pOldPoint, RenrenorPoint2 pNewPoint)
    {
        base.OnTileChanged(pOldPoint, pNewPoint);

        // Neighbours at the old tile are told to refresh so they drop their connection to this
        // wall before it rescans at the new tile.
        BaseBuilding[] vNeighbors = BuildingsTileManager.GetInstance().GetBuildingNeighbors(pOldPoint, m_pOwner.GetBuildingType());

        for(int i = 0; i< vNeighbors.Length; ++i)
        {
            if(vNeighbors[i] != null) {
                vNeighbors[i].UpdateViewBehaviour();
            }
        }
        
        ScanNeighbors();
    }

    
    public override void OnLevelChanged(int iOldLevel, int iNewLevel)
    {
        base.OnLevelChanged(iOldLevel, iNewLevel);
        // All flags are cleared, then recomputed without notifying neighbours. This loop relies on
        // the connectors array having the same length as the flags.
        for (int i = 0; i < m_vConnectors.Length; ++i)
        {
            m_vHasConnection[i] = false;
        }
        
        UpdateConnectors(true);
    }
    
    public override void Update()
    {
        base.Update();
        _ScanNeighbors(true);
    }

    public void ScanNeighbors()
    {
        if (m_pOwner != null)
        {
            Scheduler.ManagedExecute(m_sName, new CommonDefs.SimpleCommand(_ScanNeighbors));
        }
    }

    public static readonly Vector3[] m_vBarrierAngles = new Vector3[]
    {
        new Vector3(270, 180, 0),
        new Vector3(270, 90, 0)
    };

    public void _ScanNeighbors()
    {
        _ScanNeighbors(false);
    }
    protected void _ScanNeighbors(bool bNonRecursive)
    {
        if (m_pOwner != null)
        {
            RenrenorPoint2 pPoint = BuildingsTileManager.TilePoint.GetPoint(m_pOwner.GetTransform().position, m_pOwner.GetTileSize());
            BaseBuilding[] vNeighbors = BuildingsTileManager.GetInstance().GetBuildingNeighbors(pPoint, m_pOwner.GetBuildingType());
            m_vAllNeighbors = vNeighbors;
            m_vNeighbors[0] = vNeighbors[1];
            m_vNeighbors[1] = vNeighbors[3];
            UpdateConnectors(bNonRecursive);
        }
    }

    protected void UpdateConnectors(bool bNonRecursive = false)
    {
        BaseBuilding pNeighbor;
        BuildingSettings pTempSettings = new BuildingSettings(BUILDING_TYPE.BarrierConnector, m_pOwner.m_pBuildingSettings.m_iTowerLevel);
        for (int i = 0; i < m_vNeighbors.Length; ++i)
        {
            pNeighbor = m_vNeighbors[i];

            // Update connectors
            if (m_pOwner.IsAlive() && pNeighbor != null && pNeighbor != m_pOwner && pNeighbor.IsAlive())
            {
                // A connection needs this wall and a different, living neighbour.
                m_vHasConnection[i] = true;
            }
            else
            {
                m_vHasConnection[i] = false;
            }
            
            if (!bNonRecursive && pNeighbor != null)
            {
                // Neighbours are told to refresh unless the scan is non-recursive.
                pNeighbor.UpdateViewBehaviour();
            }
        }

        if (!bNonRecursive)
        {
            if (m_vAllNeighbors[0] != null)
            {
                m_vAllNeighbors[0].UpdateViewBehaviour();
            }

            if (m_vAllNeighbors[2] != null)
            {
                m_vAllNeighbors[2].UpdateViewBehaviour();
            }
        }

        if (m_pParentCollider != null)
        {
            Vector3 v3NewCenter = Vector3.zero;
            // The collider starts as half a tile in x and z (2.5 by 5 by 2.5) and is centred. A
            // connected side doubles that axis to 5 and shifts the centre by 1.25, so the collider
            // spans from -1.25 to 3.75 toward the neighbour.
            Vector3 v3NewSize = new Vector3(TRUE_TILE_SIZE/2f, 5, TRUE_TILE_SIZE/2f);
            v3NewCenter = Vector3.zero;
            if (IsSideConnectedRight())
            {
                v3NewCenter.x = TRUE_TILE_SIZE / 4f;
                v3NewSize.x = TRUE_TILE_SIZE;
            }
            if (IsSideConnectedTop())
            {
                v3NewCenter.z = TRUE_TILE_SIZE / 4f;
                v3NewSize.z = TRUE_TILE_SIZE;
            }

            m_pParentCollider.center = v3NewCenter;
            m_pParentCollider.size = v3NewSize;
        }
    }

    protected bool IsSideConnectedRight()
    {
        int iRightSide = 0;
        // Flag 0 comes from neighbour entry 1.
        return m_vHasConnection[iRightSide];
    }

    protected bool IsSideConnectedTop()
    {
        // Flag 1 comes from neighbour entry 3.
        int iRightSide = 1;
        return m_vHasConnection[iRightSide];
    }

    public void UpdateCollider()
    {
        if (GameModeChanger.IsFighting())
        {
            if (m_pOwner.GetCollider() is BoxCollider)
            {
                m_pParentCollider = (BoxCollider)m_pOwner.GetCollider();
                BoxCollider pModelCollider = m_pOwner.GetBuildingModel().GetComponentInChildren<BoxCollider>();
                if (pModelCollider != null)
                {
                    // The model's child box collider is shrunk to zero size, leaving the owner's
                    // collider as the only one that is resized and hit.
                    pModelCollider.size = Vector3.zero;
                }
            }
        }
        else
        {
            m_pParentCollider = null;
        }
    }
}
