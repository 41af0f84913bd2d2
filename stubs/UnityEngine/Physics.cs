// Stand-in for the Unity engine (UnityEngine): colliders, rigidbodies, layers and Physics. There is no physics
// simulation (nothing moves or collides): parts hold what is set on them; Physics queries (rays, lines, spheres)
// test the world boxes of the active colliders of the scene, and each physics step sends the trigger messages
// (OnTriggerEnter, OnTriggerStay, OnTriggerExit) of the trigger colliders whose boxes meet another collider's,
// on layers that the project's layer collision settings (IgnoreLayerCollision) let meet.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	#region Layers

	public struct LayerMask
	{
		private static readonly List<string> s_vLayerNames = new List<string>
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
		};

		/// <summary>
		/// The project's layers whose numbers the game's code also writes as numbers: the selection
		/// colliders (BaseBuilding puts its own on 22) and the teams (the player's units are on 25,
		/// which the drag's target and splash damage test; the others follow it), which the battle's
		/// taps and drags (TroopsManager's masks) look for.
		/// </summary>
		private static readonly Dictionary<string, int> s_vProjectLayers = new Dictionary<string, int>
		{
			{ "SelectionCollider", 22 }, { "Team1", 25 }, { "Team2", 26 }, { "Team3", 27 }, { "Team4", 28 },
		};

		private int m_iMask;

		public int value { get { return m_iMask; } set { m_iMask = value; } }

		public static implicit operator int(LayerMask pMask) { return pMask.m_iMask; }

		public static implicit operator LayerMask(int iMask)
		{
			LayerMask pMask = new LayerMask();
			pMask.m_iMask = iMask;
			return pMask;
		}

		/// <summary>
		/// The engine's own layers keep their numbers, and so do the project's layers above; any other
		/// project layer gets the next free number (8 up to 31) the first time its name is asked for,
		/// since the project settings are not here.
		/// </summary>
		public static int NameToLayer(string sLayerName)
		{
			int iLayer;
			if (sLayerName != null && s_vProjectLayers.TryGetValue(sLayerName, out iLayer)) return iLayer;
			iLayer = s_vLayerNames.IndexOf(sLayerName);
			if (iLayer >= 0 && sLayerName.Length > 0) return iLayer;
			if (s_vLayerNames.Count >= 32) return -1;
			s_vLayerNames.Add(sLayerName);
			return s_vLayerNames.Count - 1;
		}

		public static string LayerToName(int iLayer)
		{
			foreach (KeyValuePair<string, int> pLayer in s_vProjectLayers)
				if (pLayer.Value == iLayer) return pLayer.Key;
			return iLayer >= 0 && iLayer < s_vLayerNames.Count ? s_vLayerNames[iLayer] : "";
		}
	}

	#endregion

	#region Colliders

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>
		/// World box of the collider's shape.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Bounds pLocal = LocalBounds();
				Vector3 vMin = pLocal.min, vMax = pLocal.max;
				Bounds pWorld = new Bounds(transform.TransformPoint(vMin), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 vCorner = new Vector3((i & 1) != 0 ? vMax.x : vMin.x, (i & 2) != 0 ? vMax.y : vMin.y, (i & 4) != 0 ? vMax.z : vMin.z);
					pWorld.Encapsulate(transform.TransformPoint(vCorner));
				}
				return pWorld;
			}
		}

		internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Bounds LocalBounds() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * radius * 2f); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;

		internal override Bounds LocalBounds()
		{
			Vector3 vSize = Vector3.one * radius * 2f;
			vSize[direction] = Math.Max(height, radius * 2f);
			return new Bounds(center, vSize);
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
	}

	/// <summary>
	/// A contact between two bodies (never made here: nothing collides).
	/// </summary>
	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	#endregion

	#region Bodies

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }

		/// <summary>
		/// The body's position is its object's position (no simulation moves it).
		/// </summary>
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public void MovePosition(Vector3 vPosition) { transform.position = vPosition; }
	}

	public class Rigidbody2D : Component
	{
		public bool isKinematic { get; set; }
	}

	public class ConstantForce : Behaviour
	{
		public Vector3 force { get; set; }
	}

	public class HingeJoint : Component
	{
	}

	#endregion

	#region Queries

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		/// <summary>
		/// As in the engine: the body's transform when the collider is part of one (on its object or
		/// under it), else the collider's.
		/// </summary>
		public Transform transform
		{
			get
			{
				if (collider == null) return null;
				Rigidbody pBody = Physics.Body(collider);
				return pBody != null ? pBody.transform : collider.transform;
			}
		}
	}

	/// <summary>
	/// Physics queries: nothing is simulated; a ray, a line or a sphere is tested against the world box
	/// (bounds) of every enabled collider of an active object in the scene whose layer is in the mask.
	/// As in the engine, a ray does not hit a collider it starts inside.
	/// </summary>
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static bool Raycast(Ray pRay, out RaycastHit pHit) { return Cast(pRay.origin, pRay.direction, float.PositiveInfinity, DefaultRaycastLayers, out pHit); }
		public static bool Raycast(Ray pRay, out RaycastHit pHit, float fDistance) { return Cast(pRay.origin, pRay.direction, fDistance, DefaultRaycastLayers, out pHit); }
		public static bool Raycast(Ray pRay, out RaycastHit pHit, float fDistance, int iLayerMask) { return Cast(pRay.origin, pRay.direction, fDistance, iLayerMask, out pHit); }
		public static bool Raycast(Ray pRay, float fDistance) { RaycastHit pHit; return Cast(pRay.origin, pRay.direction, fDistance, DefaultRaycastLayers, out pHit); }
		public static bool Raycast(Ray pRay, float fDistance, int iLayerMask) { RaycastHit pHit; return Cast(pRay.origin, pRay.direction, fDistance, iLayerMask, out pHit); }
		public static bool Raycast(Vector3 vOrigin, Vector3 vDirection, float fDistance) { RaycastHit pHit; return Cast(vOrigin, vDirection, fDistance, DefaultRaycastLayers, out pHit); }
		public static bool Raycast(Vector3 vOrigin, Vector3 vDirection, float fDistance, int iLayerMask) { RaycastHit pHit; return Cast(vOrigin, vDirection, fDistance, iLayerMask, out pHit); }
		public static bool Raycast(Vector3 vOrigin, Vector3 vDirection, out RaycastHit pHit, float fDistance, int iLayerMask) { return Cast(vOrigin, vDirection, fDistance, iLayerMask, out pHit); }

		public static bool Linecast(Vector3 vStart, Vector3 vEnd) { RaycastHit pHit; return Linecast(vStart, vEnd, out pHit, DefaultRaycastLayers); }
		public static bool Linecast(Vector3 vStart, Vector3 vEnd, int iLayerMask) { RaycastHit pHit; return Linecast(vStart, vEnd, out pHit, iLayerMask); }
		public static bool Linecast(Vector3 vStart, Vector3 vEnd, out RaycastHit pHit) { return Linecast(vStart, vEnd, out pHit, DefaultRaycastLayers); }
		public static bool Linecast(Vector3 vStart, Vector3 vEnd, out RaycastHit pHit, int iLayerMask) { return Cast(vStart, vEnd - vStart, (vEnd - vStart).magnitude, iLayerMask, out pHit); }

		public static Collider[] OverlapSphere(Vector3 vPosition, float fRadius) { return OverlapSphere(vPosition, fRadius, AllLayers); }

		/// <summary>
		/// The colliders whose box touches or lies inside the sphere.
		/// </summary>
		public static Collider[] OverlapSphere(Vector3 vPosition, float fRadius, int iLayerMask)
		{
			List<Collider> vFound = new List<Collider>();
			foreach (Collider pCollider in Colliders(iLayerMask))
			{
				Bounds pBounds = pCollider.bounds;
				Vector3 vMin = pBounds.min, vMax = pBounds.max;
				Vector3 vClosest = new Vector3(Mathf.Clamp(vPosition.x, vMin.x, vMax.x), Mathf.Clamp(vPosition.y, vMin.y, vMax.y), Mathf.Clamp(vPosition.z, vMin.z, vMax.z));
				if ((vClosest - vPosition).sqrMagnitude <= fRadius * fRadius) vFound.Add(pCollider);
			}
			return vFound.ToArray();
		}

		public static bool CheckSphere(Vector3 vPosition, float fRadius) { return OverlapSphere(vPosition, fRadius, AllLayers).Length > 0; }
		public static bool CheckSphere(Vector3 vPosition, float fRadius, int iLayerMask) { return OverlapSphere(vPosition, fRadius, iLayerMask).Length > 0; }

		#region Layer collisions

		/// <summary>
		/// The project's layer collision matrix: for each layer, the layers its colliders do not meet
		/// (one bit each). All layers meet until the project's settings say otherwise.
		/// </summary>
		private static readonly int[] s_vIgnoredLayers = new int[32];

		public static void IgnoreLayerCollision(int iLayer1, int iLayer2)
		{
			s_vIgnoredLayers[iLayer1 & 31] |= 1 << (iLayer2 & 31);
			s_vIgnoredLayers[iLayer2 & 31] |= 1 << (iLayer1 & 31);
		}

		public static bool GetIgnoreLayerCollision(int iLayer1, int iLayer2)
		{
			return (s_vIgnoredLayers[iLayer1 & 31] & (1 << (iLayer2 & 31))) != 0;
		}

		#endregion

		#region Triggers

		private static Dictionary<long, Collider[]> s_vTouching = new Dictionary<long, Collider[]>();

		/// <summary>
		/// Run by the frame loop at each physics step: for each pair of colliders where one is a
		/// trigger and one has a rigidbody (on its object or above), as in the engine, on layers that
		/// meet (IgnoreLayerCollision), whose boxes meet
		/// (and that do not share their rigidbody), the scripts of both objects get OnTriggerEnter the
		/// first step, OnTriggerStay the next ones, and OnTriggerExit once they part or one of them is
		/// gone; each gets the other collider (a collider that is gone is passed as it was).
		/// </summary>
		internal static void SendTriggers()
		{
			List<Collider> vColliders = Colliders(AllLayers);
			Bounds[] vBounds = new Bounds[vColliders.Count];
			Rigidbody[] vBodies = new Rigidbody[vColliders.Count];
			for (int i = 0; i < vColliders.Count; i++)
			{
				vBounds[i] = vColliders[i].bounds;
				vBodies[i] = Body(vColliders[i]);
			}
			Dictionary<long, Collider[]> vNow = new Dictionary<long, Collider[]>();
			for (int i = 0; i < vColliders.Count; i++)
			{
				for (int j = i + 1; j < vColliders.Count; j++)
				{
					Collider a = vColliders[i], b = vColliders[j];
					if (!a.isTrigger && !b.isTrigger) continue;
					if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
					if (vBodies[i] == null && vBodies[j] == null) continue;
					if (vBodies[i] != null && ReferenceEquals(vBodies[i], vBodies[j])) continue;
					if (!Meet(vBounds[i], vBounds[j])) continue;
					int iA = a.GetInstanceID(), iB = b.GetInstanceID();
					long lKey = iA < iB ? ((long)iA << 32) ^ (uint)iB : ((long)iB << 32) ^ (uint)iA;
					vNow[lKey] = new Collider[] { a, b };
				}
			}
			Dictionary<long, Collider[]> vBefore = s_vTouching;
			s_vTouching = vNow;
			foreach (KeyValuePair<long, Collider[]> pPair in vBefore)
			{
				if (!vNow.ContainsKey(pPair.Key)) Send("OnTriggerExit", pPair.Value[0], pPair.Value[1]);
			}
			foreach (KeyValuePair<long, Collider[]> pPair in vNow)
			{
				Send(vBefore.ContainsKey(pPair.Key) ? "OnTriggerStay" : "OnTriggerEnter", pPair.Value[0], pPair.Value[1]);
			}
		}

		internal static void ClearTriggers() { s_vTouching = new Dictionary<long, Collider[]>(); }

		/// <summary>
		/// The rigidbody a collider is part of: the first on its object or above it; null when none.
		/// </summary>
		internal static Rigidbody Body(Collider pCollider)
		{
			for (Transform t = pCollider.transform; t != null; t = t.parent)
			{
				Rigidbody pBody = (Rigidbody)t.GetComponent(typeof(Rigidbody));
				if (pBody != null) return pBody;
			}
			return null;
		}

		private static bool Meet(Bounds a, Bounds b)
		{
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			return aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y && aMin.z <= bMax.z && bMin.z <= aMax.z;
		}

		/// <summary>
		/// Each side's message goes to its collider's object and, when its rigidbody is on another
		/// object above it, to that one too; a side that is gone gets none.
		/// </summary>
		private static void Send(string sMessage, Collider a, Collider b)
		{
			SendTo(sMessage, a, b);
			SendTo(sMessage, b, a);
		}

		private static void SendTo(string sMessage, Collider pSelf, Collider pOther)
		{
			if (IsNull(pSelf) || !pSelf.gameObject.activeInHierarchy) return;
			EnginePlayer.SendMessageTo(pSelf.gameObject, sMessage, pOther);
			for (Transform t = pSelf.transform.parent; t != null; t = t.parent)
			{
				if (t.GetComponent(typeof(Rigidbody)) != null)
				{
					if (!IsNull(t)) EnginePlayer.SendMessageTo(t.gameObject, sMessage, pOther);
					break;
				}
			}
		}

		private static bool IsNull(Object pObject) { return Object.IsNull(pObject); }

		#endregion

		private static List<Collider> Colliders(int iLayerMask)
		{
			List<Collider> vColliders = new List<Collider>();
			foreach (GameObject pObject in EnginePlayer.SceneObjects())
			{
				if (pObject.m_bDestroyed || !pObject.activeInHierarchy || (iLayerMask & (1 << (pObject.layer & 31))) == 0) continue;
				foreach (Component pComponent in pObject.m_vComponents)
				{
					if (pComponent is Collider pCollider && pCollider.enabled) vColliders.Add(pCollider);
				}
			}
			return vColliders;
		}

		/// <summary>
		/// The nearest box the ray enters within fDistance (slab test), with the entry point and the
		/// normal of the face it enters by.
		/// </summary>
		private static bool Cast(Vector3 vOrigin, Vector3 vDirection, float fDistance, int iLayerMask, out RaycastHit pHit)
		{
			pHit = new RaycastHit();
			Vector3 vDir = vDirection.normalized;
			if (vDir == Vector3.zero) return false;
			bool bHit = false;
			foreach (Collider pCollider in Colliders(iLayerMask))
			{
				Bounds pBounds = pCollider.bounds;
				float fNear = float.NegativeInfinity, fFar = float.PositiveInfinity;
				int iAxis = -1;
				bool bMiss = false;
				for (int i = 0; i < 3 && !bMiss; i++)
				{
					float fMin = pBounds.min[i], fMax = pBounds.max[i];
					if (Math.Abs(vDir[i]) < 1e-8f)
					{
						bMiss = vOrigin[i] < fMin || vOrigin[i] > fMax;
						continue;
					}
					float t1 = (fMin - vOrigin[i]) / vDir[i], t2 = (fMax - vOrigin[i]) / vDir[i];
					if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
					if (t1 > fNear) { fNear = t1; iAxis = i; }
					if (t2 < fFar) fFar = t2;
					bMiss = fNear > fFar;
				}
				if (bMiss || iAxis < 0 || fNear < 0f || fNear > fDistance || (bHit && fNear >= pHit.distance)) continue;
				Vector3 vNormal = Vector3.zero;
				vNormal[iAxis] = vDir[iAxis] > 0f ? -1f : 1f;
				pHit = new RaycastHit { point = vOrigin + vDir * fNear, normal = vNormal, distance = fNear, collider = pCollider };
				bHit = true;
			}
			return bHit;
		}
	}

	#endregion

	#region Navigation

	/// <summary>
	/// A navigation mesh agent: it keeps its destination; no navigation mesh moves it.
	/// </summary>
	public sealed class NavMeshAgent : Behaviour
	{
		public Vector3 destination { get; set; }
		public float speed { get; set; } = 3.5f;

		public bool SetDestination(Vector3 vTarget)
		{
			destination = vTarget;
			return true;
		}
	}

	#endregion
}
