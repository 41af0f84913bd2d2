/*
 * Keeps a singleton map of 5-unit tiles that marks where buildings stand during a fight, so troop
 * drops can be refused on those tiles, and shows the drop-area shadow effects. SetBuildingOnGrid
 * marks tiles and spawns a shadow through CreateDropArea, and CanDrop snaps a position to the
 * nearest tile and checks its mark. The getters find and cache the drop-area objects and the
 * effect pool. While m_bIgnoreExistence is true, SetBuildingOnGrid, CreateDropArea, ShowDropArea,
 * GetDropAreaEffectPool and GetDropAreaGO do nothing or return null, and CanDrop allows every
 * drop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridManager
{
	private static GridManager m_instance;
	
	private int m_maxX = 110;
	private int m_minX = -110;
	
	private int m_maxZ = 110;
	private int m_minZ = -110;
	
	private int m_tileOffSet;
	
	private bool[,] m_booleanGrid;
	private bool[] m_booleanVector;
	
	private int m_gridLenght;
	private int m_gridHeight;
	
	
	private GameObject m_dropAreaGO;
	private GameObject m_dropAreaManagementGO;
	private Transform m_dropAreaTransform;
	private SpawnPool m_dropAreaEffectPool;
	
	public bool m_isShowingDropArea;
	
	public bool m_bIgnoreExistence = false;
	
	private Dictionary<Vector3, bool> m_tilesDictionary;

	public GridManager()
	{
        //check initialize
        m_bIgnoreExistence = false;
        
        //set offset
		m_tileOffSet = 5;
		
        //set grid size
		int _gridLenght = m_maxX - m_minX;
		// Both sizes are 220, the span from -110 to 110.
		int _gridHeight = m_maxZ - m_minZ;
		
		m_tilesDictionary = new Dictionary<Vector3, bool>();
		for(int x = 0; x < _gridLenght; x++)
		{
			for(int z = 0; z < _gridHeight; z++)
			{
				// Keys run down from 110 in steps of 5, so x and z each cover 110 to -985 in 220
				// steps, giving 48,400 keys in all. CanDrop only matches positions that land
				// exactly on these values.
				m_tilesDictionary.Add(new Vector3(m_maxX - x * m_tileOffSet,0,m_maxZ -z *  m_tileOffSet),false);
			}
		}
		
       //clear grid variable
		m_booleanGrid = new bool[_gridLenght,_gridHeight];
		
        for (int x = 0; x < _gridLenght; x++)
        {
            for (int z = 0; z < _gridHeight; z++)
            {
                m_booleanGrid[x, z] = false;
            }
        }
		
		m_isShowingDropArea = true;
		
	}
	
	public static GridManager GetInstance()
	{
		if (m_instance == null)
        {
            m_instance = new GridManager();
        }
        return m_instance;
	}
	
	public static void Initialize()
	{
		//cache drop area
		GridManager.GetInstance().GetDropAreaGO();
		
		// GetDropAreaGO already calls CacheDropArea, so this second call does nothing more once
		// the object has been found.
		GridManager.GetInstance().CacheDropArea();
	}
	
	#region Interactivity with other classes
	
	public void ClearInstance()
	{
        //clear initialize
        m_bIgnoreExistence = false;

		// Only the static reference is dropped. This object's tile map is emptied, so anyone still
		// holding the object sees no marked tiles.
		m_instance = null;
		
		m_tilesDictionary.Clear();
	}
	
	public void SetBuildingOnGrid(Vector3 pPosition, int pTilesNumber)
	{
		if (m_bIgnoreExistence)
			return;

        // The two extra tiles give a one-tile margin on each side, so 3 becomes 5 and marks a 5 by
        // 5 block.
        pTilesNumber +=2;
        
        //if player is not buliding
		if(GameModeChanger.IsFighting())
		{
			CreateDropArea(pPosition, pTilesNumber);
			
            //odd
			if(pTilesNumber%2 != 0)
			{
				// Only odd counts mark tiles, and an even count gets the drop-area effect but no
				// marks. With 5 tiles i is 2, so offsets -2 to 2 cover 25 tiles centred on
				// pPosition.
				int i = Mathf.FloorToInt(pTilesNumber/2);
				
				for(int x = -i; x <= i  ; x++)
				{
					for(int z = -i; z <= i ; z++)
					{
						Vector3 _pos = (pPosition) - (new Vector3(x * m_tileOffSet,0,z * m_tileOffSet));
						
						// Assigning through the indexer adds a missing key rather than throwing.
						m_tilesDictionary[_pos] = true;
						// These indices are relative to the building and run from 0 to 2i, not
						// from its world position.
						m_booleanGrid[x+i,z+i] = true;
					}
				}
			}
		}
	}
	
	public bool CanDrop(Vector3 pPosition)
	{
		if (m_bIgnoreExistence)
			return true;
		
		// Snaps the position to the nearest multiple of 5: an x of 12.4 gives 2.48, rounds to 2
		// and becomes 10.
		float _x = m_tileOffSet * Mathf.RoundToInt(pPosition.x / m_tileOffSet);
		float _z = m_tileOffSet * Mathf.RoundToInt(pPosition.z / m_tileOffSet);
		
		pPosition = new Vector3(_x,0,_z);

		// Unknown or unmarked tiles allow the drop.
		if(m_tilesDictionary.ContainsKey(pPosition))
		{
			if(m_tilesDictionary[pPosition] == true)
			{
                // A marked tile still allows the drop outside single player when the position is
                // off the terrain.
                if (!GameModeChanger.IsSinglePlayer() && !BuildingsTileManager.GetInstance().IsWithinTerrain(pPosition))
                {
                    return true;
                }

                return false;
			}
		}
        
		return true;
	}
	
	#endregion
	
	#region Drop Area
	
	public void CreateDropArea(Vector3 pPosition, int pTilesNumber)
	{
		if (m_bIgnoreExistence)
			return;
		
		// Outside the tutorial, no effect is spawned once a battle has started.
		if(!TutorialBattle.IsRunning())
		{
			if(BattleInspector.HasInstance() && BattleInspector.GetInstance().IsBattleStarted())
				return;
		}

		
		pPosition.y += 1;
		
		//show drop area effect
		if(GetDropAreaEffectPool())
		{
			FS_ShadowSimple _shadow = GetDropAreaEffectPool().Spawn<FS_ShadowSimple>(pPosition, Quaternion.identity);
			
			// Girth is half the tile count times the tile size, so 5 tiles give 12.5.
			_shadow.girth = (pTilesNumber/2f)*5f;
			_shadow.SetStaticInSeconds(1,true);
		}
	}
	
	public void ShowDropArea(bool pShow)
	{
		if (m_bIgnoreExistence)
			return;
		
		m_isShowingDropArea = pShow;
		
		// Fights toggle the battle drop-area object and other modes toggle the management one, and
		// the flag is stored either way.
		if(GameModeChanger.IsFighting())
		{
			if(GetDropAreaGO() != null)
			{
				GetDropAreaGO().SetActive(pShow);
			}
		}
		else
		{
			if(GetDropAreaManagementGO() != null)
			{
				GetDropAreaManagementGO().SetActive(pShow);
			}
		}
	}
	
	#endregion
	
	#region Getters
	
	public SpawnPool GetDropAreaEffectPool()
	{
		if (m_bIgnoreExistence)
			return null;
		
		// The pool is looked up once and reused, and a null result is looked up again on the next
		// call.
		if(m_dropAreaEffectPool == null)
		{
			m_dropAreaEffectPool = PoolManager.GetInstance().GetPool<SpawnPool>("DropAreaEffectPool");
		}
		
		return m_dropAreaEffectPool;
	}
	
	public GameObject GetDropAreaGO()
	{
		if (m_bIgnoreExistence)
			return null;
		
		CacheDropArea();
		return m_dropAreaGO;
	}
	
	public void CacheDropArea()
	{
		//cache only if you need to
		if(m_dropAreaGO == null)
		{
			// Every shadow mesh is searched for the exact name only while nothing is cached, and
			// the search isn't repeated while the cached reference stays non-null.
			FS_ShadowManagerMesh[] _meshes = (FS_ShadowManagerMesh[])GameObject.FindObjectsOfType(typeof(FS_ShadowManagerMesh));
			
			foreach(FS_ShadowManagerMesh _mesh in _meshes)
			{
				if(_mesh.gameObject.name.Equals("ShadowMeshStatic_DropAreaMaterial"))
				{
					m_dropAreaGO = _mesh.gameObject;
					
					return ;
				}
			}
		}
	}
	
	/// <summary>
	/// Caches the management drop-area object separately from the one returned by
	/// GetDropAreaGO.
	/// </summary>
	public GameObject GetDropAreaManagementGO()
	{
        // This getter matches names that contain the text, unlike CacheDropArea's exact match,
        // keeps the first match, and doesn't check m_bIgnoreExistence.
        if (m_dropAreaManagementGO == null)
        {
            FS_ShadowManagerMesh[] _meshes = (FS_ShadowManagerMesh[])GameObject.FindObjectsOfType(typeof(FS_ShadowManagerMesh));

            foreach (FS_ShadowManagerMesh _mesh in _meshes)
            {
                if (_mesh.gameObject.name.Contains("DropAreaMaterial_Management"))
                {
                    m_dropAreaManagementGO = _mesh.gameObject;

                    break;
                }
            }
        }
		
		return m_dropAreaManagementGO;
	}
	#endregion
}
