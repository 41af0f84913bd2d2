// Stand-in for the Unity engine (UnityEngine): the base of every engine object, with the engine's null rule
// (a destroyed object compares equal to null) and the static Destroy / Instantiate / Find entry points.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_iNextInstanceId = 1;

		private int m_iInstanceId;
		private string m_sName = "";

		/// <summary>
		/// Set once the object is destroyed; from then on it compares equal to null.
		/// </summary>
		internal bool m_bDestroyed;

		public Object()
		{
			m_iInstanceId = s_iNextInstanceId++;
		}

		#region Identity

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_sName; }
		internal virtual void SetName(string sName) { m_sName = sName; }

		public int GetInstanceID() { return m_iInstanceId; }

		/// <summary>
		/// A copy of this object with its own id (used by Instantiate of assets and components).
		/// </summary>
		internal Object CloneShallow()
		{
			Object pCopy = (Object)MemberwiseClone();
			pCopy.m_iInstanceId = s_iNextInstanceId++;
			pCopy.m_bDestroyed = false;
			pCopy.AfterShallowCopy();
			return pCopy;
		}

		/// <summary>
		/// Called on a shallow copy; objects that keep their own collections copy them here.
		/// </summary>
		internal virtual void AfterShallowCopy() { }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_iInstanceId; }

		public override bool Equals(object other)
		{
			Object pOther = other as Object;
			if (other != null && ReferenceEquals(pOther, null)) return false;
			return this == pOther;
		}

		#endregion

		#region Null rule

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_bDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool bANull = IsNull(a);
			bool bBNull = IsNull(b);
			if (bANull || bBNull) return bANull && bBNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		#endregion

		#region Static entry points

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		/// <summary>
		/// Destroys obj at the end of the frame, or fDelay seconds of game time later.
		/// </summary>
		public static void Destroy(Object obj, float fDelay)
		{
			if (IsNull(obj)) return;
			EnginePlayer.QueueDestroy(obj, fDelay);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		public static void DestroyImmediate(Object obj, bool bAllowDestroyingAssets)
		{
			if (IsNull(obj)) return;
			EnginePlayer.DestroyNow(obj);
		}

		/// <summary>
		/// Keeps the root object of obj alive through Application.LoadLevel.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject pObject = obj as GameObject;
			if (pObject == null && obj is Component pComponent) pObject = pComponent.gameObject;
			if (pObject != null) pObject.transform.root.gameObject.m_bDontDestroyOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			return EnginePlayer.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 vPosition, Quaternion qRotation)
		{
			return EnginePlayer.Clone(original, true, vPosition, qRotation);
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] vFound = FindObjectsOfType(type);
			return vFound.Length > 0 ? vFound[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		/// <summary>
		/// Every live object of the type in the scene: active game objects and their components.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> vFound = new List<Object>();
			foreach (GameObject pObject in EnginePlayer.SceneObjects())
			{
				if (!pObject.activeInHierarchy || pObject.m_bBeingDestroyed) continue;
				if (type.IsInstanceOfType(pObject)) vFound.Add(pObject);
				foreach (Component pComponent in pObject.m_vComponents)
					if (!pComponent.m_bDestroyed && type.IsInstanceOfType(pComponent)) vFound.Add(pComponent);
			}
			// As the engine does, the array is of the asked type, so "as BaseBuilding[]" works.
			if (!typeof(Object).IsAssignableFrom(type)) return vFound.ToArray();
			Object[] vTyped = (Object[])Array.CreateInstance(type, vFound.Count);
			vFound.CopyTo(vTyped);
			return vTyped;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] vFound = FindObjectsOfType(typeof(T));
			T[] vTyped = new T[vFound.Length];
			for (int i = 0; i < vFound.Length; i++) vTyped[i] = (T)vFound[i];
			return vTyped;
		}

		#endregion
	}
}
