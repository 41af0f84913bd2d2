/*
 * Debug on-screen buttons. Player hands control back to the player; Beetle or Mosquito takes
 * control away and enters a mode where each left click raycasts from the hero's camera. A hit on
 * layer 16 moves a spawn marker to the hit point and calls the matching spawn method. The mode
 * stays on until Player is pressed.
 */
using UnityEngine;

public class DebugTroopSpawner : MonoBehaviour
{
	private const float BTN_WIDTH = 60f;
	private const float BTN_HEIGHT = 50f;
	private const float BTN_SPACE = 20f;
	
	private BaseEnemy t;
	
	private GameObject[] p;
	
	private GameObject[] spawnPoint;
	
	private Rect m_pBeetleRect;
	private Rect m_pMosquitoRect;
	private Rect m_pPlayerRect;
	
	private string spawnType;
	
	private bool m_bIsSelectingSpawnPoint = false;
	
	private BaseHero baseHero;
	
	#region UNITY
	public GameObject[] GetPositions()
	{
		if(p!=null) 
			return p;
	
		// Found once and cached; p and spawnPoint share this one-element array.
		p = spawnPoint = new [] { GameObject.Find("/GameWorld/EnemySpawn/Spawn1") };
		return p;
	}
	
	private void Start()
	{
		// Keeps a hero that is already set; otherwise takes the main hero from GameWorld.
		if(!baseHero) baseHero = GameWorld.GetInstance().GetMainHero();
		int iBtnCount = 0;
		// Buttons sit in a row along the bottom edge. x is 60 * index + 20, giving 20, 80 and 140,
		// and the row height uses the screen height read once here.
		m_pPlayerRect = new Rect(BTN_WIDTH*iBtnCount + BTN_SPACE, Screen.height-BTN_HEIGHT, BTN_WIDTH, BTN_HEIGHT);
		iBtnCount ++;
		m_pBeetleRect = new Rect(BTN_WIDTH*iBtnCount + BTN_SPACE, Screen.height-BTN_HEIGHT, BTN_WIDTH, BTN_HEIGHT);
		iBtnCount ++;
		m_pMosquitoRect = new Rect(BTN_WIDTH*iBtnCount + BTN_SPACE, Screen.height-BTN_HEIGHT, BTN_WIDTH, BTN_HEIGHT);
		
		
	}
	
	private void Update()
	{
		if(m_bIsSelectingSpawnPoint)
		{
			SelectSpawnPoint();
		}
	}
	
	#endregion
	
	private void OnGUI()
	{
		if(GUI.Button(m_pPlayerRect, "Player"))
		{
			baseHero.SetPlayerControl(true);
			m_bIsSelectingSpawnPoint = false;
		}
		
		if(GUI.Button(m_pBeetleRect, "Beetle"))
		{
			baseHero.SetPlayerControl(false);
			spawnType = "Beetle";
			m_bIsSelectingSpawnPoint = true;
		}
		
		if(GUI.Button(m_pMosquitoRect, "Mosquito"))
		{
			baseHero.SetPlayerControl(false);
			spawnType = "Mosquito";
			m_bIsSelectingSpawnPoint = true;
		}
	}
	
	public void MoveSpawnPoint(Vector3 position)
	{
	}
	
	public void SelectSpawnPoint()
	{		
		if(Input.GetKeyDown(KeyCode.Mouse0))
		{
			RaycastHit hit;
			
			Ray ray = baseHero.GetCurrentCamera().camera.ScreenPointToRay(Input.mousePosition);
			
			if (Physics.Raycast(ray, out hit))
			{
				int hitLayer=hit.transform.gameObject.layer;
				switch(hitLayer)
				{
				case 16: //Ground
					GetPositions();
					spawnPoint[0].transform.position = hit.point;
					// Any other spawnType value does nothing.
					switch(spawnType)
					{
					case "Beetle":
						Debug.Log("SPAWN BEETLE");
						SpawnBeetle();
						break;
					case "Mosquito":
						Debug.Log("SPAWN MOSQUITO");
						SpawnMosquito();
						break;
					}
					break;
				}
			}
		}
	}
	
	public void SpawnBeetle()
	{
	}
	
	public void SpawnMosquito()
	{
	}
}
