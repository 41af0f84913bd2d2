// Stand-in for the Unity engine (UnityEngine): Component (a part of a GameObject) and Behaviour (a component
// that can be enabled and disabled).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_pGameObject;

		#region Owner

		public GameObject gameObject { get { return m_pGameObject; } }
		public Transform transform { get { return m_pGameObject == null ? null : m_pGameObject.m_pTransform; } }

		public string tag
		{
			get { return m_pGameObject.tag; }
			set { m_pGameObject.tag = value; }
		}

		internal override string GetName() { return m_pGameObject == null ? "" : m_pGameObject.name; }
		internal override void SetName(string sName) { if (m_pGameObject != null) m_pGameObject.name = sName; }


		#endregion

		#region Components of the owner

		public T GetComponent<T>() { return m_pGameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_pGameObject.GetComponent(type); }
		public Component GetComponent(string sType) { return m_pGameObject.GetComponent(sType); }
		public Component[] GetComponents(Type type) { return m_pGameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return m_pGameObject.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return m_pGameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return m_pGameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool bIncludeInactive) { return m_pGameObject.GetComponentsInChildren<T>(bIncludeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return m_pGameObject.GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool bIncludeInactive) { return m_pGameObject.GetComponentsInChildren(type, bIncludeInactive); }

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

		public void SendMessage(string sMethodName) { m_pGameObject.SendMessage(sMethodName); }
		public void SendMessage(string sMethodName, object pValue) { m_pGameObject.SendMessage(sMethodName, pValue); }
		public void SendMessage(string sMethodName, SendMessageOptions eOptions) { m_pGameObject.SendMessage(sMethodName, eOptions); }
		public void SendMessage(string sMethodName, object pValue, SendMessageOptions eOptions) { m_pGameObject.SendMessage(sMethodName, pValue, eOptions); }
		public void BroadcastMessage(string sMethodName) { m_pGameObject.BroadcastMessage(sMethodName); }
		public void BroadcastMessage(string sMethodName, object pValue) { m_pGameObject.BroadcastMessage(sMethodName, pValue); }
		public void BroadcastMessage(string sMethodName, SendMessageOptions eOptions) { m_pGameObject.BroadcastMessage(sMethodName, eOptions); }
		public void BroadcastMessage(string sMethodName, object pValue, SendMessageOptions eOptions) { m_pGameObject.BroadcastMessage(sMethodName, pValue, eOptions); }

		#endregion
	}

	public class Behaviour : Component
	{
		internal bool m_bEnabled = true;

		/// <summary>
		/// A script gets OnEnable/OnDisable when this changes while its object is active.
		/// </summary>
		public bool enabled
		{
			get { return m_bEnabled; }
			set
			{
				if (m_bEnabled == value) return;
				m_bEnabled = value;
				// In this stub only a MonoBehaviour reacts to the change, getting OnEnable or
				// OnDisable through EnginePlayer.EnabledChanged. Any other Behaviour, such as an
				// AudioSource, just stores the flag, whereas in Unity disabling it stops that
				// component's work.
				if (this is MonoBehaviour pScript) EnginePlayer.EnabledChanged(pScript);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_bEnabled && m_pGameObject != null && m_pGameObject.activeInHierarchy; }
		}
	}
}
