// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of components in the scene tree.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5,
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class GameObject : Object
	{
		#region Fields

		internal readonly List<Component> m_vComponents = new List<Component>();
		internal Transform m_pTransform;
		internal bool m_bActiveSelf = true;

		/// <summary>
		/// Cached active state in the scene; kept up to date by EnginePlayer.RefreshActive.
		/// </summary>
		internal bool m_bActiveInHierarchy;

		/// <summary>
		/// True for templates that are not in the scene (Resources prefabs, objects being cloned).
		/// </summary>
		internal bool m_bIsAsset;

		internal bool m_bDontDestroyOnLoad;
		internal bool m_bBeingDestroyed;
		private string m_sName;

		public int layer;
		public string tag = "Untagged";

		#endregion

		#region Construction

		public GameObject() : this("New Game Object") { }

		public GameObject(string sName) : this(sName, false) { }

		public GameObject(string sName, params Type[] vComponents) : this(sName, false)
		{
			foreach (Type type in vComponents) AddComponent(type);
		}

		internal GameObject(string sName, bool bIsAsset)
		{
			m_sName = sName;
			m_bIsAsset = bIsAsset;
			m_pTransform = new Transform();
			m_pTransform.m_pGameObject = this;
			m_vComponents.Add(m_pTransform);
			if (!bIsAsset)
			{
				m_bActiveInHierarchy = true;
				EnginePlayer.RegisterGameObject(this);
			}
		}

		internal override string GetName() { return m_sName; }
		internal override void SetName(string sName) { m_sName = sName; }

		#endregion

		#region Scene state

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_pTransform; } }

		public bool activeSelf { get { return m_bActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_bIsAsset) return m_bActiveInHierarchy;
				// Templates: active when every object up the tree is active by itself.
				for (Transform t = m_pTransform; t != null; t = t.m_pParent)
					if (!t.m_pGameObject.m_bActiveSelf) return false;
				return true;
			}
		}

		/// <summary>
		/// Old name of activeSelf / SetActive.
		/// </summary>
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (m_bActiveSelf == value) return;
			m_bActiveSelf = value;
			EnginePlayer.RefreshActive(this);
		}

		/// <summary>
		/// Sets this object and every child object active or inactive.
		/// </summary>
		public void SetActiveRecursively(bool bValue)
		{
			foreach (Transform t in m_pTransform.DescendantsAndSelf()) t.m_pGameObject.m_bActiveSelf = bValue;
			EnginePlayer.RefreshActive(this);
		}

		/// <summary>
		/// Poses the object as the clip is at that time; nothing is animated here.
		/// </summary>
		public void SampleAnimation(AnimationClip pClip, float fTime) { }

		#endregion

		#region Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// Adds a component (and the ones it requires); a script gets Awake and OnEnable at once when
		/// the object is active in the scene.
		/// </summary>
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent pRequire in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { pRequire.m_Type0, pRequire.m_Type1, pRequire.m_Type2 })
				{
					if (required != null && GetComponent(required) == null) AddComponent(EnginePlayer.ConcreteComponentType(required));
				}
			}
			Component pComponent = (Component)Activator.CreateInstance(EnginePlayer.ConcreteComponentType(type), true);
			pComponent.m_pGameObject = this;
			m_vComponents.Add(pComponent);
			EnginePlayer.ComponentAdded(pComponent);
			return pComponent;
		}

		public T GetComponent<T>()
		{
			foreach (Component pComponent in m_vComponents)
				if (pComponent is T tFound && !pComponent.m_bDestroyed) return tFound;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component pComponent in m_vComponents)
				if (type.IsInstanceOfType(pComponent) && !pComponent.m_bDestroyed) return pComponent;
			return null;
		}

		public Component GetComponent(string sType)
		{
			foreach (Component pComponent in m_vComponents)
				if (pComponent.GetType().Name == sType && !pComponent.m_bDestroyed) return pComponent;
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> vFound = new List<T>();
			foreach (Component pComponent in m_vComponents)
				if (pComponent is T tFound && !pComponent.m_bDestroyed) vFound.Add(tFound);
			return vFound.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> vFound = new List<Component>();
			foreach (Component pComponent in m_vComponents)
				if (type.IsInstanceOfType(pComponent) && !pComponent.m_bDestroyed) vFound.Add(pComponent);
			return vFound.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			foreach (Transform t in m_pTransform.DescendantsAndSelf())
			{
				if (!t.m_pGameObject.activeInHierarchy) continue;
				T tFound = t.m_pGameObject.GetComponent<T>();
				if (tFound != null) return tFound;
			}
			return default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			foreach (Transform t in m_pTransform.DescendantsAndSelf())
			{
				if (!t.m_pGameObject.activeInHierarchy) continue;
				Component pFound = t.m_pGameObject.GetComponent(type);
				if (pFound != null) return pFound;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool bIncludeInactive)
		{
			List<T> vFound = new List<T>();
			foreach (Transform t in m_pTransform.DescendantsAndSelf())
			{
				if (!bIncludeInactive && !t.m_pGameObject.activeInHierarchy) continue;
				vFound.AddRange(t.m_pGameObject.GetComponents<T>());
			}
			return vFound.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		public Component[] GetComponentsInChildren(Type type, bool bIncludeInactive)
		{
			List<Component> vFound = new List<Component>();
			foreach (Transform t in m_pTransform.DescendantsAndSelf())
			{
				if (!bIncludeInactive && !t.m_pGameObject.activeInHierarchy) continue;
				vFound.AddRange(t.m_pGameObject.GetComponents(type));
			}
			return vFound.ToArray();
		}

		#endregion

		#region Shortcut properties

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }

		#endregion

		#region Messages

		/// <summary>
		/// Calls the named method on every script of this object.
		/// </summary>
		public void SendMessage(string sMethodName) { SendMessage(sMethodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string sMethodName, object pValue) { SendMessage(sMethodName, pValue, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string sMethodName, SendMessageOptions eOptions) { SendMessage(sMethodName, null, eOptions); }

		public void SendMessage(string sMethodName, object pValue, SendMessageOptions eOptions)
		{
			bool bReceived = EnginePlayer.SendMessageTo(this, sMethodName, pValue);
			if (!bReceived && eOptions == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + sMethodName + " has no receiver!");
		}

		/// <summary>
		/// Calls the named method on every script of this object and of its children.
		/// </summary>
		public void BroadcastMessage(string sMethodName) { BroadcastMessage(sMethodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string sMethodName, object pValue) { BroadcastMessage(sMethodName, pValue, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string sMethodName, SendMessageOptions eOptions) { BroadcastMessage(sMethodName, null, eOptions); }

		public void BroadcastMessage(string sMethodName, object pValue, SendMessageOptions eOptions)
		{
			bool bReceived = false;
			foreach (Transform t in m_pTransform.DescendantsAndSelf())
			{
				if (!t.m_pGameObject.activeInHierarchy) continue;
				bReceived |= EnginePlayer.SendMessageTo(t.m_pGameObject, sMethodName, pValue);
			}
			if (!bReceived && eOptions == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + sMethodName + " has no receiver!");
		}

		#endregion

		#region Static lookups

		/// <summary>
		/// First active object with that name, or at that path ("Root/Child").
		/// </summary>
		public static GameObject Find(string sName)
		{
			if (string.IsNullOrEmpty(sName)) return null;
			string sPath = sName.TrimStart('/');
			int iSlash = sPath.IndexOf('/');
			bool bRootOnly = sName.StartsWith("/");
			foreach (GameObject pObject in EnginePlayer.SceneObjects())
			{
				if (!pObject.m_bActiveInHierarchy) continue;
				if (iSlash < 0)
				{
					if (pObject.m_sName == sPath && (!bRootOnly || pObject.m_pTransform.m_pParent == null)) return pObject;
				}
				else if (pObject.m_pTransform.m_pParent == null && pObject.m_sName == sPath.Substring(0, iSlash))
				{
					Transform pFound = pObject.m_pTransform.Find(sPath.Substring(iSlash + 1));
					if (pFound != null && pFound.gameObject.m_bActiveInHierarchy) return pFound.gameObject;
				}
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives null in this stub, because the search simply finds no
		/// match, whereas Unity throws a UnityException for an undefined tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string sTag)
		{
			GameObject[] vFound = FindGameObjectsWithTag(sTag);
			return vFound.Length > 0 ? vFound[0] : null;
		}

		/// <summary>
		/// An undefined tag gives an empty array here, unlike Unity, which throws a UnityException.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string sTag)
		{
			List<GameObject> vFound = new List<GameObject>();
			foreach (GameObject pObject in EnginePlayer.SceneObjects())
				if (pObject.m_bActiveInHierarchy && pObject.tag == sTag) vFound.Add(pObject);
			return vFound.ToArray();
		}

		/// <summary>
		/// A new object with a mesh, a renderer and the collider of the shape.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType eType)
		{
			// The mesh filter gets a new empty Mesh, not the built-in geometry of the shape that
			// Unity assigns.
			GameObject pObject = new GameObject(eType.ToString());
			pObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			pObject.AddComponent<MeshRenderer>();
			switch (eType)
			{
				case PrimitiveType.Sphere: pObject.AddComponent<SphereCollider>(); break;
				case PrimitiveType.Capsule: pObject.AddComponent<CapsuleCollider>(); break;
				// Cylinder, Plane and Quad all get a BoxCollider in this stub, whereas Unity gives
				// the cylinder a CapsuleCollider and the plane and quad a MeshCollider.
				default: pObject.AddComponent<BoxCollider>(); break;
			}
			return pObject;
		}

		#endregion
	}
}
