/*
 * Every m_Time seconds, DoPF steps to the next object in m_Target and asks the Seeker for a path
 * to it, keeping the latest successful result in m_pPath. For targets with a BaseBuilding, the
 * goal moves from the centre to the building's edge facing this object. Two debug cubes then mark
 * the nearest graph nodes at each end, and the log reports their areas and whether they connect.
 * Once a path exists, an instance with m_bIsCopy false shows a button that clones it.
 */
using UnityEngine;
using Pathfinding;

[RequireComponent(typeof(Seeker))]
public class TestPathFinding : MonoBehaviour {

	public bool m_Move = false;
	public Path m_pPath = null;
	private Seeker m_pSeeker;
	public GameObject[] m_Target = null;
	private int m_iIdx = 0;
	private float m_fStarTime = 0;	
	public float m_Time = 0.5f;

	public GameObject m_pDebugCube1;
	public GameObject m_pDebugCube2;
	
	void Start () 
	{		
		m_pSeeker = GetComponent<Seeker>();

		InvokeRepeating ("DoPF", m_Time, m_Time);

        Application.targetFrameRate = 60;
	}

	public bool m_bIsCopy = true;
	private int m_iCount = 1;
	public void DoPF()
	{
		if (m_Target != null) 
		{
			// The index advances before use and starts at 0, so the first request goes to entry 1,
			// or to entry 0 when the array has one element.
			m_iIdx ++;
			if (m_iIdx >= m_Target.Length)
			{
				m_iIdx = 0;
			}

			// An empty slot is skipped for this tick, and the next tick moves on to the following
			// entry.
			if (m_Target == null || m_Target[m_iIdx] == null)
			{
				return;
			}

			Vector3 vTarg = m_Target[m_iIdx].transform.position;
			BaseBuilding pBuilding = m_Target[m_iIdx].GetComponent<BaseBuilding> ();
			if(pBuilding != null)
			{
				// A building 6 units wide gives an offset of 6*0.5-0.5 = 2.5, putting the goal 2.5
				// units from its centre toward this object.
				vTarg += RenrenorMath.Normalize (transform.position - pBuilding.GetTransform().position) * (pBuilding.GetModelBounds(false).size.x*0.5f - 0.5f);
				
				GraphNode pNodeStart = AstarPath.active.GetNearest(transform.position, NNConstraint.Default).node;
				GraphNode pNodeTarget = AstarPath.active.GetNearest(vTarg, NNConstraint.Default).node;
				
				if(m_pDebugCube1 == null)
				{
					m_pDebugCube1 = GameObject.CreatePrimitive( PrimitiveType.Cube );
					Destroy(m_pDebugCube1.gameObject.collider);
				}
				if(m_pDebugCube2 == null)
				{
					m_pDebugCube2 = GameObject.CreatePrimitive( PrimitiveType.Cube );
					Destroy(m_pDebugCube2.gameObject.collider);
				}
				// Graph node positions are integer coordinates scaled by 1000, so dividing by 1000
				// gives world units, e.g. 12500 becomes 12.5.
				m_pDebugCube1.transform.position = new Vector3( pNodeStart.position.x, 
						                                        pNodeStart.position.y,
				                                                pNodeStart.position.z)/1000.0f;
				
				m_pDebugCube2.transform.position = new Vector3( pNodeTarget.position.x,
				         										pNodeTarget.position.y,
				                                                pNodeTarget.position.z)/1000.0f;
				Debug.Log("AREAs OBJ[" + pNodeStart.Area + "]  TARG[" + pNodeTarget.Area + "]");
			
				if(!GraphUpdateUtilities.IsPathPossible(pNodeStart, pNodeTarget))
				{
					Debug.Log("Oh noes, there is no path between those nodes!");
				}
				else
				{
					Debug.Log("REACHABLE!");
				}
			}
			// The path request is made whether or not the reachability check above succeeded; that
			// check only logs.
			m_pSeeker.StartPath (transform.position, vTarg, OnPathComplete);
		}
	}
	
	public void OnPathComplete (Path p) 
	{
		// A failed path is logged and leaves m_pPath holding the previous result.
		if (p.error) 
		{
			Debug.LogError("PathError: " + p.errorLog);
			return;
		}

		m_pPath = p;
	}

	void OnGUI()
	{
		if (m_bIsCopy)
			return;

		if (m_pPath != null) 
		{
			if(GUI.Button(new Rect(0,150,100,50), "New " + m_iCount))
			{
				// Places the copy within about 30 units of the world origin on x and z.
				Vector3 pPos = new Vector3(Random.Range(30,-30), 0, Random.Range(30,-30));
				TestPathFinding copy = Instantiate(this, pPos, Quaternion.identity) as TestPathFinding;
				// Marking the clone as a copy hides its button, so only an instance with m_bIsCopy
				// false spawns clones.
				copy.m_bIsCopy = true;
				m_iCount++;
			}
		}
	}
	
	void Update ()
	{
	}
}
