/*
 * Tracks which building occupies each tile of a square grid whose cells are TILE_SIZE world units
 * wide, and answers placement questions against that map. A lazily created singleton keeps a
 * dictionary from "x,y" keys to TilePoint entries: AddBuilding writes one entry per tile of a
 * building's footprint, and RemoveBuilding and Clear delete entries and call OnRemoveFromTile.
 * ScanTerrain fixes the world and tile limits once, and the terrain checks, the clamps and
 * GetAllTiles call it before they read those limits. Occupancy lookups, neighbour queries and the
 * ring and random searches for a free spot all read the same dictionary. GetAllTiles caches its
 * array once, and Clear does not reset it.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class BuildingsTileManager
{
    /// <summary>
    /// One map entry: the owning building, its tile coordinate and the dictionary key cached from
    /// that coordinate. A building covering several tiles gets a separate TilePoint for each tile,
    /// and all of them hold the same building reference.
    /// </summary>
    public class TilePoint
    {
        protected BaseBuilding m_pBuilding;
        /// <summary>
        /// Nullable so SetTile can tell "never set" apart from any real coordinate. GetTile reads
        /// .Value, so calling it before the first SetTile throws InvalidOperationException.
        /// </summary>
        protected RenrenorPoint2? m_Point;
        /// <summary>
        /// Stays null until the first SetTile, and afterwards always matches m_Point.
        /// </summary>
        protected string m_sKey;

        public TilePoint(BaseBuilding pBuilding)
        {
            m_pBuilding = pBuilding;
        }

        // return the tile that is center (only for 1x1,3x3,.)
        public static RenrenorPoint2 GetPoint(Vector3 vPos, int iTileTarget)
        {
            // Odd sizes just round the position to the nearest tile. Even sizes first shift down
            // by (size-1)*TILE_SIZE/2, which gives the lower-left tile of the central block. For
            // example, size 2 at x=7.5 gives an offset of 2.5, so 5/5 = tile 1. Mathf.RoundToInt
            // sends exact halves to the even integer, so x=12.5 gives tile 2.
            RenrenorPoint2 pointTile = new RenrenorPoint2();

            // A size of 0 also takes this branch, with offset -2.5, so it shifts the position up
            // by half a tile.
            if (iTileTarget % 2 == 0)
            {
                float fOffset = ((iTileTarget - 1) * TILE_SIZE) * 0.5f;
                vPos.x -= fOffset;
                vPos.z -= fOffset;
            }

            pointTile.x = Mathf.RoundToInt(vPos.x / TILE_SIZE);
            pointTile.y = Mathf.RoundToInt(vPos.z / TILE_SIZE);

            return pointTile;
        }

        /// <summary>
        /// The inverse of GetPoint: it multiplies the tile by TILE_SIZE, fixes y at 0 and shifts
        /// even sizes back up. Tile 1 with size 2 gives 5+2.5 = 7.5, which round-trips the GetPoint
        /// example.
        /// </summary>
        public static Vector3 GetPosition(RenrenorPoint2 point, int iTileTarget)
        {
            Vector3 vPos = new Vector3((float)point.x * TILE_SIZE, 0.0f, (float)point.y * TILE_SIZE);

            if (iTileTarget % 2 == 0)
            {
                float fOffset = ((iTileTarget - 1) * TILE_SIZE) * 0.5f;
                vPos.x += fOffset;
                vPos.z += fOffset;
            }

            return vPos;
        }

        public static string GetPointKey(RenrenorPoint2 point)
        {
            return GetPointKey(point.x, point.y);
        }

        /// <summary>
        /// Every dictionary lookup builds its key this way; for example, (-3,4) becomes "-3,4".
        /// Changing the format would stop existing entries from being found.
        /// </summary>
        public static string GetPointKey(int x, int y)
        {
            return string.Format("{0},{1}", x, y);
        }

        public void SetTile(Vector3 vPos, int iTileTarget)
        {
            RenrenorPoint2 point = GetPoint(vPos, iTileTarget);
            SetTile(point);
        }

        public void SetTile(RenrenorPoint2 point)
        {
            // Rebuilds the key string only on the first call or when the coordinate changes, which
            // keeps m_sKey in step with m_Point.
            if (m_Point == null || m_Point.Value != point)
            {          
                m_Point = point;
				m_sKey = GetPointKey(point);
			}
        }

        public RenrenorPoint2 GetTile()
        {
            return m_Point.Value;
        }

        public void SetBuilding(BaseBuilding pBuilding)
        {
            m_pBuilding = pBuilding;
        }

        public BaseBuilding GetBuilding()
        {
            return m_pBuilding;
        }

        public string GetKey()
        {
            return m_sKey;
        }
    }

    // 1 structure = 5x5 +1
    protected const float TILE_SIZE = 5;
    /// <summary>
    /// Created on first GetInstance. After ClearInstance, the next GetInstance starts with an empty
    /// map and unscanned terrain.
    /// </summary>
    private static BuildingsTileManager m_instance;

    /// <summary>
    /// Holds one entry per occupied tile, keyed by GetPointKey. A key is never overwritten:
    /// AddBuilding skips tiles that are already present.
    /// </summary>
    protected readonly Dictionary<string, TilePoint> m_dTileInfo = new Dictionary<string, TilePoint>();
    /// <summary>
    /// Filled once by GetAllTiles.
    /// </summary>
    protected RenrenorPoint2[] m_vAllTiles;
    /// <summary>
    /// Set by ScanTerrain and reset by Clear. While it is true, ScanTerrain skips recomputation
    /// unless forced.
    /// </summary>
    protected bool m_bTerrainScanned;
    /// <summary>
    /// Tile coordinates of the world limits: ±20 with the default ±100 bounds, or ±21 when the
    /// red-zone offset widens them to ±105.
    /// </summary>
    protected RenrenorPoint2 m_pLimitPointMin;
    protected RenrenorPoint2 m_pLimitPointMax;
    protected Vector3 m_vLimitPosMin;
    protected Vector3 m_vLimitPosMax;
    /// <summary>
    /// The play limits widened by five tiles on every side, for example -25..25. These are used
    /// only when a caller allows the drop area.
    /// </summary>
    protected RenrenorPoint2 m_pDropAreaLimitPointMin;
    protected RenrenorPoint2 m_pDropAreaLimitPointMax;

    public static BuildingsTileManager GetInstance()
    {
        if (m_instance == null)
        {
            m_instance = new BuildingsTileManager();
        }

        return m_instance;
    }

    public static bool HasInstance()
    {
		return m_instance != null;
    }

    public static void ClearInstance()
    {
        m_instance = null;
    }

    public void Clear()
    {
        // NOTE: this should not happen in the middle of a game....
        // Hence, if this does happen something is off. For example maybe
        // the player is trying to rebase while a building is being built
        
        // Clear because otherwise Unity thinks these mesh filters are still active BEFORE
        // deleting them
        foreach (TilePoint point in m_dTileInfo.Values)
        {
            // Called once per tile entry, so a 3x3 building receives OnRemoveFromTile nine times.
            if (point != null && point.GetBuilding() != null)
            {
                point.GetBuilding().OnRemoveFromTile();
            }
        }

        // Resetting the flag makes the next limit query scan again.
        m_bTerrainScanned = false;
        m_dTileInfo.Clear();
    }

    public void ScanAll()
    {
        // Buildings that are already registered are skipped by AddBuilding's ContainsBuilding
        // check, so calling this again does not duplicate entries.
        List<BaseBuilding> lstBuildings = GameWorld.GetUnitsManager().GetBuildings();
        for (int i = 0; i < lstBuildings.Count; i++)
        {
            AddBuilding(lstBuildings[i]);
        }
    }

    public void ScanTerrain(bool bForceRescan = false)
    {
        // Bounds are computed once per scan flag. Pass bForceRescan to recompute them after the
        // game mode changes.
        if (!bForceRescan && m_bTerrainScanned)
        {
            return;
        }

        Vector3 vRedZoneOffset = Vector3.zero;
        // Only a match that is not single-player and is in the fighting state widens the limits,
        // by one TILE_SIZE on x and z.
        if (GameModeChanger.IsSinglePlayer() == false && GameModeChanger.IsFighting() == true)
        {
            float fRedZoneSize = TILE_SIZE;
            vRedZoneOffset = new Vector3(fRedZoneSize, 0, fRedZoneSize);
        }

        m_bTerrainScanned = true;

        // The world limits are fixed at ±100 on x and z, with y at -5.
        m_vLimitPosMax = new Vector3(100f, -5f, 100f) + vRedZoneOffset;
        m_vLimitPosMin = new Vector3(-100f, -5f, -100f) - vRedZoneOffset;

        m_pLimitPointMin = TilePoint.GetPoint(m_vLimitPosMin, 1);
        m_pLimitPointMax = TilePoint.GetPoint(m_vLimitPosMax, 1);

        int iDroppingArea = 5;
        // This relies on RenrenorPoint2 addition to widen each corner by iDroppingArea tiles.
        m_pDropAreaLimitPointMin = m_pLimitPointMin + new RenrenorPoint2(-iDroppingArea, -iDroppingArea);
        m_pDropAreaLimitPointMax = m_pLimitPointMax + new RenrenorPoint2(iDroppingArea, iDroppingArea);
    }

    /// <summary>
    /// Returns false outside play mode, when the building is already registered, or when the last
    /// tile visited was already taken. bDone is overwritten for each tile, so an earlier tile may
    /// have been added even though the result is false.
    /// </summary>
    public bool AddBuilding(BaseBuilding pBuilding)
    {
        // A little hack to avoid augmenting tile count
        // techinically this shouldn't be used
        if (!Application.isPlaying)
        {
            return false;
        }

        bool bDone = false;
        if (!ContainsBuilding(pBuilding))
        {
            // Do this only if the building is bigger than 1x1
            int tileSize = pBuilding.GetTileSize();
            if (tileSize <= 1)
            {
                TilePoint newPoint = new TilePoint(pBuilding);
                // Sizes 0 and 1 register only the single tile that GetPoint picks for the
                // building's position.
                newPoint.SetTile(pBuilding.GetTransform().position, tileSize);

                // Safety check, if key is already found do not add it to the dictionary
                if (!m_dTileInfo.ContainsKey(newPoint.GetKey()))
                {
                    m_dTileInfo.Add(newPoint.GetKey(), newPoint);
                    bDone = true;
                }
                else
                {
                    bDone = false;
                }
            }
            else
            {
                TilePoint newPoint;
                // Footprint offsets from GetIterateIndicesStartFinal: size 3 covers -1..1 and size
                // 2 covers 0..1 around this centre tile, so a 3x3 building adds nine entries.
                RenrenorPoint2 centerTile = TilePoint.GetPoint(pBuilding.GetTransform().position, tileSize);

                int iStart = 0;
                int iIterateFinal = 0;
                GetIterateIndicesStartFinal(tileSize, out iStart, out iIterateFinal);

                for (int x = iStart; x <= iIterateFinal; x++)
                {
                    for (int y = iStart; y <= iIterateFinal; y++)
                    {
                        newPoint = new TilePoint(pBuilding);
                        // Each entry keeps the building reference, which is how ContainsBuilding
                        // and RemoveBuilding later find every tile of it.
                        newPoint.SetTile(new RenrenorPoint2(centerTile.x + x, centerTile.y + y));

                        // Safety check, if key is already found do not add it to the dictionary
                        if (!m_dTileInfo.ContainsKey(newPoint.GetKey()))
                        {
                            m_dTileInfo.Add(newPoint.GetKey(), newPoint);
                            bDone = true;
                        }
                        else
                        {
                            bDone = false;
                        }
                    }
                }
            }
        }

        return bDone;
    }

    // Obs.: on SP this is rarely needed...
    public bool RemoveBuilding(BaseBuilding pBuilding)
    {
        bool bDone = false;

        if (pBuilding != null)
        {
            List<string> keysToRemove = new List<string>();
            foreach (TilePoint point in m_dTileInfo.Values)
            {
                if (point != null && point.GetBuilding() == pBuilding)
                {
                    bDone = true;
                    keysToRemove.Add(point.GetKey());
                }
            }

            for (int i = 0; i < keysToRemove.Count; ++i)
            {
                m_dTileInfo.Remove(keysToRemove[i]);
            }
        }

        if (bDone)
        {
            pBuilding.OnRemoveFromTile();
        }

        return bDone;
    }

    // Obs.: on SP this is rarely needed...
    public bool ContainsBuilding(BaseBuilding pBuilding)
    {
        if (pBuilding == null)
        {
            return false;
        }

        foreach (TilePoint point in m_dTileInfo.Values)
        {
            if (point != null && point.GetBuilding() == pBuilding)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Gives the footprint offsets around the centre tile for both axes, with the range
    /// start..final inclusive. Odd n spans -half..half: n=3 gives -1..1 and n=5 gives -2..2. Even n
    /// starts at -floor(half/2): n=2 gives 0..1 and n=4 gives -1..2. Sizes of 0 or less give 0..0,
    /// a single tile.
    /// </summary>
    protected static void GetIterateIndicesStartFinal(int iTileSize, out int iStart, out int iFinal)
    {
        int iInternalTileSize = GetInternalTileSize(iTileSize);
        if (iTileSize % 2 == 0)
        {
            iStart = -Mathf.FloorToInt(iInternalTileSize * 0.5f);
            iFinal = iInternalTileSize;
        }
        else
        {
            iStart = -(iInternalTileSize);
            iFinal = iInternalTileSize;
        }
    }

    /// <summary>
    /// Half the size, rounded down, with values below 1 treated as 1. So 1 gives 0, 2 and 3 give 1,
    /// and 4 and 5 give 2.
    /// </summary>
    public static int GetInternalTileSize(int iTileSize)
    {
        iTileSize = Mathf.Max(1, iTileSize);
        return Mathf.FloorToInt(iTileSize * 0.5f);
    }

    /// <summary>
    /// An exact key lookup that returns null for an empty tile.
    /// </summary>
    public BaseBuilding GetTileBuilding(RenrenorPoint2 point)
    {
        string sKey = TilePoint.GetPointKey(point);
        TilePoint tile = null;
        if (m_dTileInfo.TryGetValue(sKey, out tile))
        {
            return tile.GetBuilding();
        }

        return null;
    }

    public BaseBuilding GetTileBuilding(int x, int y)
    {
        return GetTileBuilding(new RenrenorPoint2(x, y));
    }

    /// <summary>
    /// Looks up the exact tile first, rounding as for size 1. If that tile is empty and iTolerance
    /// &gt; 0, it scans the surrounding (2t+1)² square minus its centre; tolerance 1 checks eight
    /// tiles. It then returns the building whose transform position is nearest to vPosition in full
    /// 3D distance.
    /// </summary>
    public BaseBuilding GetTileBuilding(Vector3 vPosition, int iTolerance = 0)
    {
        RenrenorPoint2 exactPoint = TilePoint.GetPoint(vPosition, 1);
        BaseBuilding building = GetTileBuilding(exactPoint);

        // Non exact match, let's tolerate some distance so to catch buildings placed in between tiles
        if (building == null && iTolerance > 0)
        {
            TilePoint closestPoint = null;
            float fClosestDist = float.MaxValue;

            TilePoint tile = null;
            for (int x = -iTolerance; x <= iTolerance; x++)
            {
                for (int y = -iTolerance; y <= iTolerance; y++)
                {
                    // Exact match has already been checked
                    if (x == 0 && y == 0)
                    {
                        continue;
                    }

                    string key = TilePoint.GetPointKey(exactPoint.x + x, exactPoint.y + y);
                    if (m_dTileInfo.TryGetValue(key, out tile) && tile != null && tile.GetBuilding() != null)
                    {
                        float fTileDist = Vector3.Distance(vPosition, tile.GetBuilding().GetTransform().position);

                        if (closestPoint == null)
                        {
                            closestPoint = tile;
                            fClosestDist = fTileDist;
                        }
                        else if (fTileDist < fClosestDist)
                        {
                            closestPoint = tile;
                            fClosestDist = fTileDist;
                        }
                    }
                }
            }

            if (closestPoint != null)
            {
                building = closestPoint.GetBuilding();
            }
        }

        return building;
    }

    public bool IsWithinTerrain(RenrenorPoint2 point, int iTileSize = 1, bool bAllowDropArea = false)
    {
        // Scanning first guarantees the limits exist before they are read.
        ScanTerrain();
        int iInternal = GetInternalTileSize(iTileSize);

        RenrenorPoint2 pMin;
        RenrenorPoint2 pMax;
        if (bAllowDropArea)
        {
            pMin = m_pDropAreaLimitPointMin;
            pMax = m_pDropAreaLimitPointMax;
        }
        else
        {
            pMin = m_pLimitPointMin;
            pMax = m_pLimitPointMax;
        }

        // Even footprints extend less far on the low side, so the margin shrinks by one. Size 4
        // gives 2-1 = 1.
        if (iTileSize % 2 == 0)
        {
            iInternal--;
        }
		
        // Horizontal constraints			
        if (point.x >= (pMin.x + iInternal)	&& point.x < (pMax.x - iInternal)
        // Vertical constraints				
        &&	point.y >= (pMin.y + iInternal)	&& point.y < (pMax.y - iInternal))
        {
            return true;
        }
        return false;
    }

    public bool IsWithinTerrain(Vector3 vPos, int iTileSize = 1, bool bAllowDropArea = false)
    {
        return IsWithinTerrain(TilePoint.GetPoint(vPos, iTileSize), iTileSize, bAllowDropArea);
    }

    /// <summary>
    /// A point is valid when its centre fits inside the limits and its footprint holds no building.
    /// </summary>
    public bool IsPointValid(RenrenorPoint2 point, int iTileSize = 1, bool bAllowDropArea = false)
    {
        if (bAllowDropArea)
        {
            // In drop mode, occupancy is tested with size+2, which requires a clear ring around
            // the footprint. Size 1 checks a 3x3 area, and size 3 checks offsets -2..2.
            return IsWithinTerrain(point, iTileSize, bAllowDropArea) && !HasBuilding(point, iTileSize + 2);
        }
        else
        {
            return  IsWithinTerrain(point, iTileSize, bAllowDropArea)
                && !HasBuilding(point, iTileSize)
                ;
        }
    }

    /// <summary>
    /// Both getters scan on demand, so callers get valid limits even if ScanTerrain was never
    /// called.
    /// </summary>
    public Vector3 GetLimitPositionMin()
    {
        ScanTerrain();
        return m_vLimitPosMin;
    }

    public Vector3 GetLimitPositionMax()
    {
        ScanTerrain();
        return m_vLimitPosMax;
    }

    /// <summary>
    /// Steps from start+interval, start+2*interval and so on, collecting buildings while each tile
    /// holds the given type. It stops at the first empty or different tile. The start tile is
    /// excluded, and a building spanning several tiles on the line is added once per tile.
    /// </summary>
    public BaseBuilding[] GetBuildingsAtLine(RenrenorPoint2 pStartPoint, RenrenorPoint2 pPointInterval, BUILDING_TYPE eType)
    {
        List<BaseBuilding> lstBuildings = new List<BaseBuilding>();

        BaseBuilding pBuilding = null;
        int iFactor = 1;
        while (true)
        {
            RenrenorPoint2 newPoint = pStartPoint + iFactor * pPointInterval;

            pBuilding = GetTileBuilding(newPoint);
            if (pBuilding == null || pBuilding.GetBuildingType() != eType)
            {
                break;
            }
            else
            {
                lstBuildings.Add(pBuilding);
                iFactor++;
            }
        }

        return lstBuildings.ToArray();
    }

    /// <summary>
    /// The offset reduces to internal*TILE_SIZE. Size 3 gives 5, so with ±100 limits x and z are
    /// clamped to [-95, 95]. The y value is left unchanged.
    /// </summary>
    public Vector3 ClampTerrain(Vector3 vPos, int iTileSize = 1)
    {
        ScanTerrain();

        int iInternal = GetInternalTileSize(iTileSize);
		float fOffset = iInternal * (TILE_SIZE * 0.5f) * 2;
		vPos.x = Mathf.Clamp(vPos.x, m_vLimitPosMin.x + fOffset, m_vLimitPosMax.x - fOffset);
		vPos.z = Mathf.Clamp(vPos.z, m_vLimitPosMin.z + fOffset, m_vLimitPosMax.z - fOffset);
        return vPos;
    }

    /// <summary>
    /// vSize is in world units. Half of it is kept inside the limits, so size (10, _, 20) clamps x
    /// to [-95, 95] and z to [-90, 90].
    /// </summary>
    public Vector3 ClampTerrain(Vector3 vPos, Vector3 vSize)
    {
        ScanTerrain();

        vSize *= 0.5f;

        vPos.x = Mathf.Clamp(vPos.x, m_vLimitPosMin.x + vSize.x, m_vLimitPosMax.x - vSize.x);
        vPos.z = Mathf.Clamp(vPos.z, m_vLimitPosMin.z + vSize.z, m_vLimitPosMax.z - vSize.z);

        return vPos;
    }

    public BaseBuilding[] GetBuildingNeighbors(BaseBuilding pBuilding)
    {
        // A null building yields four nulls.
        BaseBuilding[] arrBuildings = new BaseBuilding[4];

        if (pBuilding != null)
        {
            // Only neighbours of the building's own type are reported.
            arrBuildings = GetBuildingNeighbors(TilePoint.GetPoint(pBuilding.GetTransform().position, pBuilding.GetTileSize()), pBuilding.GetBuildingType());
        }

        return arrBuildings;
    }

    /// <summary>
    /// Slots are ordered 0: x-1, 1: x+1, 2: y-1, 3: y+1. A slot stays null when the tile is empty
    /// or the type does not match, and _NONE accepts any type. Only the four tiles touching the
    /// centre tile are checked, so for footprints of size 3 or more those tiles belong to the
    /// building's own footprint.
    /// </summary>
    public BaseBuilding[] GetBuildingNeighbors(RenrenorPoint2 point, BUILDING_TYPE eType = BUILDING_TYPE._NONE)
    {
        BaseBuilding[] arrBuildings = new BaseBuilding[4];

        BaseBuilding tile;
        int index = 0;
        for (int x = -1; x <= 1; x += 2)
        {
            tile = GetTileBuilding(point.x + x, point.y);
            if (tile != null)
            {
                if (eType == BUILDING_TYPE._NONE || tile.GetBuildingType() == eType)
                {
                    arrBuildings[index] = tile;
                }
            }

            index++;
        }

        for (int y = -1; y <= 1; y += 2)
        {
            tile = GetTileBuilding(point.x, point.y + y);
            if (tile != null)
            {
                if (eType == BUILDING_TYPE._NONE || tile.GetBuildingType() == eType)
                {
                    arrBuildings[index] = tile;
                }
            }

            index++;
        }

        return arrBuildings;
    }

    /// <summary>
    /// pBuilding is dereferenced directly, so it must not be null. Slots follow row-major order
    /// with y outer, skipping the centre: 0..2 are the row y-1, 3 is x-1 and 4 is x+1 on the centre
    /// row, and 5..7 are the row y+1.
    /// </summary>
    public BaseBuilding[] GetBuildingNeighbors8(BaseBuilding pBuilding, BUILDING_TYPE eType)
    {
        RenrenorPoint2 point = TilePoint.GetPoint(pBuilding.GetTransform().position, pBuilding.GetTileSize());

        BaseBuilding[] arrBuildings = new BaseBuilding[8];

        BaseBuilding tile;
        int index = 0;

        for (int y = -1; y <= 1; y++)
        {
            for (int x = -1; x <= 1; x++)
            {
                tile = GetTileBuilding(point.x + x, point.y + y);
                // The centre is tested inside this branch, so its continue also skips index++,
                // which keeps the array at eight slots.
                if (tile != null || (x == 0 && y == 0))
                {
                    // Ignore own fragments, which have same position at the center
                    if (x == 0 && y == 0)
                    {
                        continue;
                    }

                    if (tile.GetBuildingType() == eType)
                    {
                        arrBuildings[index] = tile;
                    }
                }

                index++;
            }
        }

        return arrBuildings;
    }

    /// <summary>
    /// Counts only orthogonal neighbours of the same type as pBuilding. For larger footprints, the
    /// building's own adjacent tiles count as neighbours.
    /// </summary>
    public bool HasNeighbors(BaseBuilding pBuilding)
    {
        BaseBuilding[] arrBuildings = GetBuildingNeighbors(pBuilding);

        for (int i = 0; i < arrBuildings.Length; i++)
        {
            if (arrBuildings[i] != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks the footprint of iTileSize around point, using the same offsets as AddBuilding, and
    /// returns true at the first blocking tile. Tiles whose building IsSelected() are skipped when
    /// bIgnoreSelected is set, and tiles owned by pExcludeBuilding never block.
    /// </summary>
    public bool HasBuilding(RenrenorPoint2 point, int iTileSize = 1, BaseBuilding pExcludeBuilding = null, bool bIgnoreSelected = false)
    {
        int iStart = 0;
        int iIterateFinal = 0;

        GetIterateIndicesStartFinal(iTileSize, out iStart, out iIterateFinal);

        string key;
        TilePoint tempPoint;
        for (int x = iStart; x <= iIterateFinal; x++)
        {
            for (int y = iStart; y <= iIterateFinal; y++)
            {
                key = TilePoint.GetPointKey(point.x + x, point.y + y);

                if (m_dTileInfo.TryGetValue(key, out tempPoint) && tempPoint != null)
                {
                    if (bIgnoreSelected && tempPoint.GetBuilding() != null && tempPoint.GetBuilding().IsSelected())
                    {
                        continue;
                    }

                    if (pExcludeBuilding != null)
                    {
                        if (tempPoint.GetBuilding() != pExcludeBuilding)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public bool HasBuilding(Vector3 vPos, int iTileSize = 1, BaseBuilding pExcludeBuilding = null, bool bIgnoreSelected = false)
    {
        return HasBuilding(TilePoint.GetPoint(vPos, iTileSize), iTileSize, pExcludeBuilding, bIgnoreSelected);
    }

    public bool AreaContainsNonSelected(Vector3 vPos, int iTileSize = 1)
    {
        // True when the area holds any building that is not currently selected.
        return HasBuilding(vPos, iTileSize, null, true);
    }

    /// <summary>
    /// Tests the centre, then square rings of radius 1 through iMaxLimit-1, and returns the first
    /// valid tile, or null. Each ring has 8i tiles. The bottom row (y-i) and the top row (y+i) are
    /// scanned in full, from x-i to x+i. The rows between them check only the left and right
    /// columns, going from y+i-1 down to y-i+1. With iMaxLimit 1 or less, only the centre is tried.
    /// </summary>
    public RenrenorPoint2? GetFirstAvailableTile(RenrenorPoint2 pCenter, int iTileSize, int iMaxLimit = 20, bool bAllowDropArea = false)
    {
        RenrenorPoint2 pCurTile = new RenrenorPoint2();
        RenrenorPoint2? pPosFound = null;

        pCurTile = pCenter;
        if (IsPointValid(pCurTile, iTileSize, bAllowDropArea))
        {
            pPosFound = pCurTile;
        }

        if (!pPosFound.HasValue)
        {
            for (int i = 1; i < iMaxLimit; i++)
            {
                int side = i * 2;
                for (int j = 0; j <= side; j++)
                {
                    if (j == 0 || j == side)
                    {
                        for (int k = 0; k <= side; k++)
                        {
                            pCurTile.x = pCenter.x + k - i;
                            pCurTile.y = pCenter.y + j - i;

                            if (IsPointValid(pCurTile, iTileSize, bAllowDropArea))
                            {
                                pPosFound = pCurTile;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // For ring 1, j=1 gives y = centre, so the order is (x-1, y) and then
                        // (x+1, y).
                        pCurTile.y = pCenter.y + i - j;

                        pCurTile.x = pCenter.x - i;
                        if (IsPointValid(pCurTile, iTileSize, bAllowDropArea))
                        {
                            pPosFound = pCurTile;
                            break;
                        }

                        pCurTile.x = pCenter.x + i;
                        if (IsPointValid(pCurTile, iTileSize, bAllowDropArea))
                        {
                            pPosFound = pCurTile;
                            break;
                        }
                    }

                    if (pPosFound.HasValue)
                    {
                        break;
                    }
                }

                if (pPosFound.HasValue)
                {
                    break;
                }
            }
        }

        return pPosFound;
    }

    /// <summary>
    /// Converts using the footprint size and never allows the drop area.
    /// </summary>
    public RenrenorPoint2? GetFirstAvailableTile(Vector3 vPos, int iTileSize, int iMaxLimit = 20)
    {
        RenrenorPoint2 pCenter = TilePoint.GetPoint(vPos, iTileSize);
        return GetFirstAvailableTile(pCenter, iTileSize, iMaxLimit);
    }

    public RenrenorPoint2? GetFirstAvailableTileRandom(int iTileSize, bool bAllowDropArea)
    {
        string key = "TrashManager";
        // Candidates come from the coarse grid of GetAllTiles.
        VelsaniaRandom<RenrenorPoint2> random = new VelsaniaRandom<RenrenorPoint2>(GetAllTiles(), key);
        RenrenorPoint2? pPosFound = null;
        for (int i = 0; i < random.Length; i++)
        {
            RenrenorPoint2 curPoint = random.Next();

            pPosFound = null;
            if (IsPointValid(curPoint, iTileSize, bAllowDropArea))
            {                
                // The candidate has already passed IsPointValid with the same arguments, so this
                // search returns the candidate itself from its centre check.
                pPosFound = GetFirstAvailableTile(curPoint, iTileSize, 6, bAllowDropArea);
                if (pPosFound.HasValue)
                {
                    break;
                }
            }
        }

        return pPosFound;
    }

    /// <summary>
    /// Builds a coarse grid with step 3 spanning the tile limits plus a 3-tile margin. With ±20
    /// limits, x and y run -23, -20 ... 22, which gives 16×16 = 256 points. It is built once from
    /// whatever limits exist at the first call and is never rebuilt.
    /// </summary>
    protected RenrenorPoint2[] GetAllTiles()
    {
        if (m_vAllTiles == null)
        {
            // Users will be able to build themselves equal or less than 3x3
            int iSize = 3;

            // Offset for extra spare tiles around the barrier
            const int offset = 3;

            RenrenorPoint2 maxPos = TilePoint.GetPoint(GetLimitPositionMax(), 1);
            RenrenorPoint2 minPos = TilePoint.GetPoint(GetLimitPositionMin(), 1);

            maxPos.x += offset;
            maxPos.y += offset;

            minPos.x -= offset;
            minPos.y -= offset;

            // Ceiling division matches the number of loop steps from min while below max, so the
            // array is filled exactly.
            int xSize = Mathf.CeilToInt((maxPos.x - minPos.x) / (float)iSize);
            int ySize = Mathf.CeilToInt((maxPos.y - minPos.y) / (float)iSize);

            m_vAllTiles = new RenrenorPoint2[xSize * ySize];

            int i = 0;
            for (int x = minPos.x; x < maxPos.x; x += iSize)
            {
                for (int y = minPos.y; y < maxPos.y; y += iSize)
                {
                    m_vAllTiles[i++] = new RenrenorPoint2(x, y);
                }
            }
        }

        return m_vAllTiles;
    }

    /// <summary>
    /// Returns null unless the building is a barrier. For a barrier, it picks the axis along which
    /// same-type neighbours exist, walks both ways with GetBuildingsAtLine and merges the building
    /// itself with both runs. If no neighbour matches, left and right stay null.
    /// </summary>
    public BaseBuilding[] GetSimilarBuildings(BaseBuilding pBuilding)
    {
        BaseBuilding[] arrBuildingsFound = null;

        if (pBuilding.IsBarrier())
        {
            arrBuildingsFound = GetBuildingNeighbors(pBuilding);

            BaseBuilding[] left = null;
            BaseBuilding[] right = null;

            // left - right
            if (arrBuildingsFound[2] != null || arrBuildingsFound[3] != null)
            {
                left = GetBuildingsAtLine(pBuilding.GetTile(), new RenrenorPoint2(0, -1), pBuilding.GetBuildingType());
                right = GetBuildingsAtLine(pBuilding.GetTile(), new RenrenorPoint2(0, 1), pBuilding.GetBuildingType());
            }
            // up - down
            else if (arrBuildingsFound[0] != null || arrBuildingsFound[1] != null)
            {
                left = GetBuildingsAtLine(pBuilding.GetTile(), new RenrenorPoint2(-1, 0), pBuilding.GetBuildingType());
                right = GetBuildingsAtLine(pBuilding.GetTile(), new RenrenorPoint2(1, 0), pBuilding.GetBuildingType());
            }

            arrBuildingsFound = UtilityScript.Merge<BaseBuilding>(new BaseBuilding[][] {new BaseBuilding[]{pBuilding}, left, right} );
        }

        return arrBuildingsFound;
    }

    /// <summary>
    /// Writes one line per tile entry in the form "(x,y) = TYPE lvN", so a multi-tile building
    /// appears once for every tile it covers. Each entry's building is dereferenced and must
    /// therefore be non-null.
    /// </summary>
    public string Dump()
    {
        StringBuilder sb = new StringBuilder(string.Empty);
        foreach (KeyValuePair<string, TilePoint> pair in m_dTileInfo)
        {
            sb.AppendFormat("({0}) = {1} lv{2}\n", pair.Key, pair.Value.GetBuilding().GetBuildingType().ToString(), pair.Value.GetBuilding().GetLevel().ToString());
        }

        string sDump = sb.ToString();

        return sDump;
    }
}
