/*
 * Shows an on-screen debug panel for comparing rendering cost. Its buttons set the Unity quality
 * level between 0 and 5, swap objects tagged Bullet for cube copies, and switch named scene
 * objects, shadow meshes, scripts, particle emission and barrier levels on and off. Start collects
 * the tagged objects into ChangeList when none were assigned, then applies the starting quality.
 * Named objects go through ToggleEnable, which caches each GameObject.Find result in m_Objs.
 * GameObject.Find only returns active objects, so without the cache a switched-off object could
 * not be switched back on.
 */
using UnityEngine;
using System.Collections.Generic;

public class GraphicsTest : MonoBehaviour {

	private Animation[] anims;
	/// <summary>
	/// Name-to-object cache filled by ToggleEnable; it keeps holding an object after it is
	/// deactivated, when GameObject.Find could no longer return it.
	/// </summary>
	public Dictionary<string, GameObject> m_Objs = new Dictionary<string, GameObject>();
	/// <summary>
	/// Cube copies keyed by object name plus its x and z position, so two Bullet objects with the
	/// same name at different spots get separate cubes.
	/// </summary>
	private Dictionary<string, GameObject> m_Cubes = new Dictionary<string, GameObject>();
	/// <summary>
	/// Scripts disabled by ToggleScripts, kept so the next call re-enables exactly those and no
	/// others.
	/// </summary>
	private Dictionary<string, MonoBehaviour> m_Scripts = new Dictionary<string, MonoBehaviour>();
	public GameObject CubeRef;
	/// <summary>
	/// Objects swapped for cubes; if left empty in the inspector, Start fills it with the active
	/// objects tagged Bullet.
	/// </summary>
	public GameObject[] ChangeList = null;
	bool bCube = false;
	int iCurrQuality = 0;
	string sQualityLv = "Quality 0";
	bool m_bScriptEnabled = true;
	bool m_bEnableParticle = true;
	bool bBarrierLvMax = true;
	
	private void StoreChangers()
	{
		// FindObjectsOfType only returns active objects, so Bullet objects that are inactive at
		// Start are not collected.
		GameObject[] toChanges = (GameObject[]) FindObjectsOfType (typeof(GameObject));	
		List<GameObject> lst = new List<GameObject> ();
		foreach (GameObject pObject in toChanges)
		{
			if (pObject.tag == "Bullet")
			{
				lst.Add(pObject);
			}
		}
		ChangeList = lst.ToArray ();
	}

	void Start () 
	{
		Application.targetFrameRate = 60;
		
		if (ChangeList == null || ChangeList.Length == 0) 
		{
			StoreChangers();
		}

		UpdateQuality ();
	}
	
	Animation[] GetAnims()
	{
		return null;
	}

	void UpdateQuality()
	{
		// Clamps to 0..5 before applying, e.g. pressing + at level 5 makes 6, which is pulled back
		// to 5, so the label never shows a level outside that range.
		if( iCurrQuality > 5)
			iCurrQuality = 5;
		if (iCurrQuality <= 0)
			iCurrQuality = 0;
		QualitySettings.SetQualityLevel(iCurrQuality);
		sQualityLv = "Quality " + iCurrQuality;
	}
	
	void OnGUI()
	{
		int iCount = 0;

		GUI.Label (new Rect (120, 30, 130, 50), sQualityLv);

		if (GUI.Button (new Rect (120, 50, 50, 30), "+")) 
		{
			iCurrQuality ++;
			UpdateQuality();
		}
		if (GUI.Button (new Rect (170, 50, 50, 30), "-")) 
		{
			iCurrQuality --;
			UpdateQuality();
		}


		// iCount++ gives each button its own 50-pixel row starting at y=20: the first at 20, the
		// second at 70, the third at 120, and so on.
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), bCube?"Change Model":"Change Cube")) 
		{
			if( ChangeList != null)
				ToggleToCube();
		}

		// Each group flips on its own, so a group already switched off by its own button is
		// switched back on by Toggle ALL.
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle ALL")) 
		{
			ToggleGui();
			ToggleTowers();
			ToggleBuildings();
			ToggleBarriers();
			ToggleAnimations();
			ToggleLevel();
		}

		if (GUI.Button (new Rect (20,(iCount++)*50+20, 100,30), "Toggle UI")) 
		{
			ToggleGui();
		}
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Towers")) 
		{
			ToggleTowers();
		}
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Buildings")) 
		{
			ToggleBuildings();
		}
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Barrier")) 
		{
			ToggleBarriers();
		}
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Animations")) 
		{
			ToggleAnimations();
		}
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Scene")) 
		{	
			ToggleLevel();
		}
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Shadows")) 
		{	
			ToggleShadows();
		}

		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Scripts")) 
		{	
			ToggleScripts();
		}
		if (GUI.Button (new Rect (0,(iCount++)*50+20, 100,30), "Toggle Particle")) 
		{	
			ToggleParticle();
		}
		if (GUI.Button (new Rect (20,(iCount++)*50+20, 100,30), "Toggle BarrLv")) 
		{	
			ToggleBarrierLevel();
		}
	}
	
	void ToggleToCube()
	{
		// Going to cubes: each original is hidden and its cube shown, creating and caching a cube
		// the first time, placed at the original's position under the same parent.
		if (bCube == false) 
		{
			foreach (GameObject thisObject in ChangeList) 
			{
				thisObject.SetActive(false);
				GameObject goObj;
				// The key is rebuilt from the current position, so an object moved since its first
				// swap gets a new key and a second cube.
				string sName = thisObject.name + thisObject.transform.position.x + thisObject.transform.position.z;
				if( m_Cubes.ContainsKey(sName) )
				{
					m_Cubes.TryGetValue(sName, out goObj);
					goObj.SetActive(true);
				}
				else
				{
					goObj = Instantiate( CubeRef ) as GameObject;
					m_Cubes.Add(sName, goObj);
					goObj.transform.position = thisObject.transform.position;
					goObj.transform.parent = thisObject.transform.parent;
				}
			}	
		}
		else 
		{
			// Going back: originals are shown and their cubes hidden; an original whose key has no
			// cube, e.g. because it moved, simply reappears.
			foreach (GameObject thisObject in ChangeList) 
			{
				string sName = thisObject.name + thisObject.transform.position.x + thisObject.transform.position.z;
				thisObject.SetActive(true);
				if(m_Cubes.ContainsKey(sName))
				{
					GameObject goObj;
					m_Cubes.TryGetValue(sName, out goObj);
					goObj.SetActive(false);
				}
			}	
		}
		bCube = !bCube;
	}

	void ToggleGui()
	{
		ToggleEnable ("Management GUI System");
	}

	void ToggleTowers()
	{
		string[] obs = {"BuildingSpeedTowerPool","BuildingSplashTowerPool",
						"BuildingStrongTowerPool","BuildingAntiAirTowerPool",
						"BuildingChainTowerPool"};
		ToggleEnable (obs);
	}

	void ToggleBuildings()
	{
		string[] obs = {"BuildingDefensorFactoryPool","BuildingExtractorNanoPool",
						"BuildingExtractorThoriumPool","BuildingFakeDropAreaPool",
						"BuildingHeroesHallPool","BuildingMainHallPool",
						"BuildingNanoBotsCampPool","BuildingNanoBotsFactoryPool",
						"BuildingResearchCenterPool",
						"BuildingWarehouseNanoPool","BuildingWarehouseThoriumPool"};

		ToggleEnable (obs);
	}

	void ToggleBarriers()
	{
		ToggleEnable ("BuildingBarrierPool");
	}

	void ToggleAnimations()
	{
		Animation[] Anims = GetAnims ();
		if (Anims == null)
			return;
		foreach (Animation anim in Anims) 
		{
			anim.gameObject.SetActive (!anim.gameObject.activeSelf);
		}
	}

	void ToggleLevel()
	{
		ToggleEnable ("Scene_Level01");
	}

	void ToggleShadows()
	{
		ToggleEnable("ShadowMeshStatic_BuildingsShadows");
		ToggleEnable("ShadowMesh_BuildingsShadows");
		ToggleEnable("ShadowMeshStatic_DropAreaMaterial_Management");
	}

	void ToggleScripts ()
	{
		m_bScriptEnabled = !m_bScriptEnabled;

		// Disabling pass: every active MonoBehaviour except this panel and GameDebug is switched
		// off and recorded. The enabling pass turns back on only the recorded ones and then
		// empties the record.
		if (!m_bScriptEnabled) 
		{
			m_Scripts.Clear ();
			MonoBehaviour[] meshArray = (MonoBehaviour[]) FindObjectsOfType (typeof(MonoBehaviour));			
			foreach (MonoBehaviour mesh in meshArray) 
			{
				// Skipping this component matters because Unity does not call OnGUI on a disabled
				// behaviour, so the panel would vanish and scripts could not be turned back on.
				if(mesh == (MonoBehaviour)this || mesh is GameDebug)
					continue;
				mesh.enabled = false;
				Vector3 vTemp = mesh.gameObject.transform.position;
				// The key joins name, type, full position and instance id, so every disabled
				// script gets its own entry.
				string sName = mesh.name + mesh.GetType() + vTemp.x + vTemp.y + vTemp.z + mesh.GetInstanceID();
				m_Scripts.Add(sName, mesh);
			}	
		} 
		else if(m_Scripts != null)
		{
			foreach( KeyValuePair<string,MonoBehaviour> entry in m_Scripts )
			{
				entry.Value.enabled = true;
			}
			m_Scripts.Clear();
		}
	}

	void ToggleParticle ()
	{
		ParticleSystem[] parts = (ParticleSystem[])GameObject.FindObjectsOfType(typeof(ParticleSystem));
		// Every particle system found gets the same new value, so systems that were set
		// differently beforehand end up matching.
		m_bEnableParticle = !m_bEnableParticle;

		foreach(ParticleSystem part in parts)
		{
			part.enableEmission = m_bEnableParticle;
		}
	}

	void ToggleBarrierLevel ()
	{
		bBarrierLvMax = !bBarrierLvMax;
		
		// Barriers alternate between level 7 and level 0; bBarrierLvMax starts true, so the first
		// press sets level 0.
		BaseBuilding[] tScripts = (BaseBuilding[]) FindObjectsOfType (typeof(BaseBuilding));	
		foreach (BaseBuilding script in tScripts) 
		{
			if(script.IsBarrier())
			{
				script.SetLevel((bBarrierLvMax?7:0));
			}
		}
	}

	void ToggleEnable (string[] sName)
	{
		foreach (string sEntry in sName) 
		{
			ToggleEnable(sEntry);
		}
	}

	void ToggleEnable(string sName)
	{
		GameObject go = null;
		// Checks the cache first; on a miss, or an entry whose object was destroyed (Unity
		// compares destroyed objects equal to null), it falls back to GameObject.Find and stores
		// any hit.
		if (m_Objs.ContainsKey (sName)) 
		{
			m_Objs.TryGetValue(sName, out go);
		}

		if (go == null) 
		{
			go = GameObject.Find(sName);
			if(go != null)
				m_Objs[sName] = go;
		}

		if (go) 
		{
			go.SetActive(!go.activeSelf);
		}
		else
		{
			// A name that is neither cached nor active in the scene is only logged as an error.
			Debug.LogError("[" + sName + "] does not exist");
		}
	}
}
