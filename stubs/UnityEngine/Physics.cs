// Stand-in for the Unity engine (UnityEngine): colliders, rigidbodies, layers and Physics. There is no physics
// simulation: parts hold what is set on them; a ray hits the colliders' boxes, other queries hit nothing.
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
		/// The engine's own layers keep their numbers; a project layer gets the next free number (8 up to
		/// 31) the first time its name is asked for, since the project settings are not here.
		/// </summary>
		public static int NameToLayer(string sLayerName)
		{
			int iLayer = s_vLayerNames.IndexOf(sLayerName);
			if (iLayer >= 0 && sLayerName.Length > 0) return iLayer;
			if (s_vLayerNames.Count >= 32) return -1;
			s_vLayerNames.Add(sLayerName);
			return s_vLayerNames.Count - 1;
		}

		public static string LayerToName(int iLayer)
		{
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
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	/// <summary>
	/// Physics queries: nothing is simulated. A ray hits the colliders of the scene (the nearest, by
	/// the world box of its shape); a line or a sphere hits nothing.
	/// </summary>
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray pRay, out RaycastHit pHit) { return Raycast(pRay, out pHit, float.PositiveInfinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray pRay, out RaycastHit pHit, float fDistance) { return Raycast(pRay, out pHit, fDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray pRay, float fDistance) { RaycastHit pHit; return Raycast(pRay, out pHit, fDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray pRay, float fDistance, int iLayerMask) { RaycastHit pHit; return Raycast(pRay, out pHit, fDistance, iLayerMask); }
		public static bool Raycast(Vector3 vOrigin, Vector3 vDirection, float fDistance) { RaycastHit pHit; return Raycast(new Ray(vOrigin, vDirection), out pHit, fDistance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 vOrigin, Vector3 vDirection, float fDistance, int iLayerMask) { RaycastHit pHit; return Raycast(new Ray(vOrigin, vDirection), out pHit, fDistance, iLayerMask); }
		public static bool Raycast(Vector3 vOrigin, Vector3 vDirection, out RaycastHit pHit, float fDistance, int iLayerMask) { return Raycast(new Ray(vOrigin, vDirection), out pHit, fDistance, iLayerMask); }

		/// <summary>
		/// The nearest enabled collider of an active object on a layer of the mask that the ray enters
		/// within fDistance (slab test on the collider's world box).
		/// </summary>
		public static bool Raycast(Ray pRay, out RaycastHit pHit, float fDistance, int iLayerMask)
		{
			pHit = new RaycastHit();
			bool bHit = false;
			Vector3 vOrigin = pRay.origin, vDirection = pRay.direction;
			foreach (Collider pCollider in Object.FindObjectsOfType<Collider>())
			{
				if (!pCollider.enabled || (iLayerMask & (1 << pCollider.gameObject.layer)) == 0) continue;
				Bounds pBounds = pCollider.bounds;
				Vector3 vMin = pBounds.min, vMax = pBounds.max;
				float fEnter = 0f, fExit = float.PositiveInfinity;
				int iAxis = -1;
				bool bMiss = false;
				for (int i = 0; i < 3 && !bMiss; i++)
				{
					if (Math.Abs(vDirection[i]) < 1e-8f)
					{
						bMiss = vOrigin[i] < vMin[i] || vOrigin[i] > vMax[i];
						continue;
					}
					float fNear = (vMin[i] - vOrigin[i]) / vDirection[i];
					float fFar = (vMax[i] - vOrigin[i]) / vDirection[i];
					if (fNear > fFar) { float f = fNear; fNear = fFar; fFar = f; }
					if (fNear > fEnter) { fEnter = fNear; iAxis = i; }
					fExit = Math.Min(fExit, fFar);
					bMiss = fEnter > fExit;
				}
				if (bMiss || fEnter > fDistance || (bHit && fEnter >= pHit.distance)) continue;
				Vector3 vNormal = Vector3.zero;
				if (iAxis >= 0) vNormal[iAxis] = vDirection[iAxis] > 0f ? -1f : 1f;
				pHit = new RaycastHit { point = vOrigin + vDirection * fEnter, normal = vNormal, distance = fEnter, collider = pCollider };
				bHit = true;
			}
			return bHit;
		}

		public static bool Linecast(Vector3 vStart, Vector3 vEnd) { return false; }
		public static bool Linecast(Vector3 vStart, Vector3 vEnd, int iLayerMask) { return false; }
		public static bool Linecast(Vector3 vStart, Vector3 vEnd, out RaycastHit pHit) { pHit = new RaycastHit(); return false; }
		public static bool Linecast(Vector3 vStart, Vector3 vEnd, out RaycastHit pHit, int iLayerMask) { pHit = new RaycastHit(); return false; }

		public static Collider[] OverlapSphere(Vector3 vPosition, float fRadius) { return new Collider[0]; }
		public static Collider[] OverlapSphere(Vector3 vPosition, float fRadius, int iLayerMask) { return new Collider[0]; }

		public static bool CheckSphere(Vector3 vPosition, float fRadius) { return false; }
		public static bool CheckSphere(Vector3 vPosition, float fRadius, int iLayerMask) { return false; }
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
