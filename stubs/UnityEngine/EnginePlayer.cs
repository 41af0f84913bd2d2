// Stand-in for the Unity engine (UnityEngine): the player's single-threaded frame loop and the object
// registry behind GameObject, MonoBehaviour, Destroy and Instantiate. EnginePlayer is the stand-in's own entry
// (not an engine type): the host and the tests call Step / Run / Reset on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EnginePlayer
	{
		#region Settings


		private static float s_fFrameTime = 1f / 30f;
		private static string s_sResourcesPath;
		private static string s_sPersistentDataPath;

		/// <summary>
		/// Simulated seconds per frame; Time advances by this times Time.timeScale each Step.
		/// </summary>
		public static float FrameTime
		{
			get { return s_fFrameTime; }
			set { s_fFrameTime = value; }
		}

		/// <summary>
		/// The game's resources folder (006_Solmevio/Resources); by default the first one found walking up
		/// from the program's folder and from the current folder.
		/// </summary>
		public static string ResourcesPath
		{
			get
			{
				if (s_sResourcesPath == null) s_sResourcesPath = FindResourcesFolder();
				return s_sResourcesPath;
			}
			set { s_sResourcesPath = value; }
		}

		/// <summary>
		/// What Application.persistentDataPath answers (PlayerPrefs live there); by default ~/.solmevio.
		/// </summary>
		public static string PersistentDataPath
		{
			get
			{
				if (s_sPersistentDataPath == null)
				{
					string sHome = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					s_sPersistentDataPath = string.IsNullOrEmpty(sHome) ? Path.Combine(Path.GetTempPath(), "solmevio") : Path.Combine(sHome, ".solmevio");
				}
				return s_sPersistentDataPath;
			}
			set { s_sPersistentDataPath = value; }
		}

		/// <summary>
		/// Scenes are not written: when Application.LoadLevel ends the old level, this (if set by the host)
		/// is called with the new level's name to create its objects, before OnLevelWasLoaded.
		/// </summary>
		public static Action<string> BuildLevel;

		/// <summary>
		/// The script a prefab carries where the prefab is not named after it (set by the host, as the
		/// project's prefabs hold it): prefab name to the script's type, for the blank placeholders.
		/// </summary>
		public static readonly Dictionary<string, Type> PrefabScripts = new Dictionary<string, Type>();

		/// <summary>
		/// The resources paths (no extension) the project does not hold where the game looks for one to
		/// learn it is not there (the end of a numbered series of sounds): Resources.Load gives null for
		/// them, as Unity does for what is missing, not a blank placeholder (set by the host).
		/// </summary>
		public static readonly HashSet<string> AbsentAssets = new HashSet<string>();

		/// <summary>
		/// When set, Run waits out each frame's time, so frames follow the real clock (the host's start).
		/// </summary>
		public static bool RealTime;

		private static string FindResourcesFolder()
		{
			string sRelative = Path.Combine("006_Solmevio", "Resources");
			foreach (string sStart in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo pDir = new DirectoryInfo(sStart); pDir != null; pDir = pDir.Parent)
				{
					string sCandidate = Path.Combine(pDir.FullName, sRelative);
					if (Directory.Exists(sCandidate)) return sCandidate;
				}
			}
			return Path.Combine(Directory.GetCurrentDirectory(), sRelative);
		}

		#endregion

		#region State

		private class InvokeEntry
		{
			public MonoBehaviour m_pOwner;
			public string m_sMethodName;
			public float m_fTime;
			public float m_fRepeatRate;
			public bool m_bCancelled;
		}

		private class PendingDestroy
		{
			public Object m_pObject;
			public float m_fTime;
		}

		private enum CoroutinePass
		{
			Fixed,
			Normal,
			EndOfFrame,
		}

		private static readonly List<GameObject> s_vObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_vScripts = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_vCoroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_vInvokes = new List<InvokeEntry>();
		private static readonly List<PendingDestroy> s_vPendingDestroys = new List<PendingDestroy>();
		private static readonly Dictionary<string, MethodInfo> s_vMethodCache = new Dictionary<string, MethodInfo>();
		private static readonly Dictionary<Type, List<FieldInfo>> s_vFieldCache = new Dictionary<Type, List<FieldInfo>>();
		private static readonly List<string> s_vLevelNames = new List<string>();
		private static bool s_bQuitNotified;

		/// <summary>
		/// The fingers on the device's touch screen this frame (Input.touches); empty unless a test puts
		/// one there, as a player's finger would be.
		/// </summary>
		public static Touch[] Touches = new Touch[0];

		internal static List<GameObject> SceneObjects() { return s_vObjects; }

		internal static void RegisterGameObject(GameObject pObject) { s_vObjects.Add(pObject); }

		#endregion

		#region Frame loop

		/// <summary>
		/// Runs one frame: time, Start of new scripts, FixedUpdate and the physics step's trigger messages, Update, coroutines, Invoke timers,
		/// animation events, LateUpdate, end-of-frame coroutines, a pending level load, then the deferred Destroys.
		/// </summary>
		public static void Step()
		{
			Time.BeginFrame(s_fFrameTime);
			RunStarts();
			while (Time.s_fFixedTime + Time.fixedDeltaTime <= Time.s_fTime && Time.fixedDeltaTime > 0f)
			{
				Time.s_fFixedTime += Time.fixedDeltaTime;
				Time.s_bInFixedStep = true;
				CallOnScripts("FixedUpdate");
				Physics.SendTriggers();
				ResumeCoroutines(CoroutinePass.Fixed);
				Time.s_bInFixedStep = false;
			}
			CallOnScripts("Update");
			ResumeCoroutines(CoroutinePass.Normal);
			RunInvokes();
			Animation.SendEvents();
			CallOnScripts("LateUpdate");
			ResumeCoroutines(CoroutinePass.EndOfFrame);
			LoadPendingLevel();
			RunPendingDestroys();
			s_vObjects.RemoveAll(o => o.m_bDestroyed);
			s_vScripts.RemoveAll(s => s.m_bDestroyed);
			s_vCoroutines.RemoveAll(c => c.m_bFinished);
			s_vInvokes.RemoveAll(i => i.m_bCancelled);
			PlayerPrefs.Flush();
		}

		/// <summary>
		/// Runs frames until Application.Quit was called or iMaxFrames frames ran; returns the frames run.
		/// </summary>
		public static int Run(int iMaxFrames)
		{
			int iFrames = 0;
			System.Diagnostics.Stopwatch pClock = System.Diagnostics.Stopwatch.StartNew();
			while (iFrames < iMaxFrames && !Application.s_bQuitRequested)
			{
				Step();
				iFrames++;
				// Paced frames keep the simulated clock beside the real one, as a device would.
				if (RealTime)
				{
					int iAhead = (int)(iFrames * s_fFrameTime * 1000f - pClock.ElapsedMilliseconds);
					if (iAhead > 0) System.Threading.Thread.Sleep(iAhead);
				}
			}
			if (Application.s_bQuitRequested && !s_bQuitNotified)
			{
				s_bQuitNotified = true;
				foreach (MonoBehaviour pScript in s_vScripts.ToArray())
				{
					if (!pScript.m_bDestroyed && pScript.isActiveAndEnabled) CallMessage(pScript, "OnApplicationQuit", null);
				}
			}
			PlayerPrefs.Flush();
			return iFrames;
		}

		/// <summary>
		/// Destroys every object and clears PlayerPrefs' cache, time, the quit flag and the loaded level.
		/// </summary>
		public static void Reset()
		{
			// A few passes, since OnDestroy may create objects again.
			for (int iPass = 0; iPass < 3 && s_vObjects.Exists(o => !o.m_bDestroyed); iPass++)
			{
				foreach (GameObject pObject in s_vObjects.ToArray())
					if (pObject.m_pTransform.m_pParent == null) DestroyGameObject(pObject);
				foreach (GameObject pObject in s_vObjects.ToArray()) DestroyGameObject(pObject);
			}
			s_vObjects.Clear();
			s_vScripts.Clear();
			s_vCoroutines.Clear();
			s_vInvokes.Clear();
			s_vPendingDestroys.Clear();
			s_vLevelNames.Clear();
			s_bQuitNotified = false;
			Touches = new Touch[0];
			Animation.ClearEvents();
			Physics.ClearTriggers();
			Resources.ClearCache();
			PlayerPrefs.ClearCache();
			Time.ResetTime();
			Application.ResetState();
		}

		private static void RunStarts()
		{
			foreach (MonoBehaviour pScript in s_vScripts.ToArray())
			{
				if (pScript.m_bDestroyed || !pScript.m_bAwoken || pScript.m_bStarted || !pScript.isActiveAndEnabled) continue;
				pScript.m_bStarted = true;
				CallMessage(pScript, "Start", null);
			}
		}

		private static void CallOnScripts(string sMessage)
		{
			foreach (MonoBehaviour pScript in s_vScripts.ToArray())
			{
				if (pScript.m_bDestroyed || !pScript.m_bStarted || !pScript.isActiveAndEnabled) continue;
				MethodInfo pMethod = FindMethod(pScript.GetType(), sMessage, null);
				if (pMethod != null && pMethod.GetParameters().Length == 0) Invoke(pScript, pMethod, null);
			}
		}

		#endregion

		#region Messages

		/// <summary>
		/// The method of that name on the type or a base type, any visibility: with one parameter that
		/// takes pArgument, or with none.
		/// </summary>
		internal static MethodInfo FindMethod(Type type, string sName, object pArgument)
		{
			string sKey = type.FullName + "|" + sName + "|" + (pArgument == null ? "" : pArgument.GetType().FullName);
			MethodInfo pFound;
			if (s_vMethodCache.TryGetValue(sKey, out pFound)) return pFound;
			MethodInfo pNoParameter = null, pOneParameter = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo pMethod in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (pMethod.Name != sName || pMethod.ContainsGenericParameters) continue;
					ParameterInfo[] vParameters = pMethod.GetParameters();
					if (vParameters.Length == 0 && pNoParameter == null) pNoParameter = pMethod;
					else if (vParameters.Length == 1 && pOneParameter == null)
					{
						Type parameterType = vParameters[0].ParameterType;
						bool bFits = pArgument == null ? !parameterType.IsValueType : parameterType.IsInstanceOfType(pArgument);
						if (bFits) pOneParameter = pMethod;
					}
				}
			}
			pFound = pArgument != null ? (pOneParameter ?? pNoParameter) : (pNoParameter ?? pOneParameter);
			s_vMethodCache[sKey] = pFound;
			return pFound;
		}

		/// <summary>
		/// Calls the method; an exception it throws is logged, as the engine does, and the loop goes on.
		/// </summary>
		internal static object Invoke(object pTarget, MethodInfo pMethod, object pArgument)
		{
			object[] vArguments = pMethod.GetParameters().Length == 0 ? null : new object[] { pArgument };
			try
			{
				return pMethod.Invoke(pTarget, vArguments);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		/// <summary>
		/// Calls an engine message on a script; one that returns IEnumerator runs as a coroutine.
		/// </summary>
		internal static bool CallMessage(MonoBehaviour pScript, string sMessage, object pArgument)
		{
			MethodInfo pMethod = FindMethod(pScript.GetType(), sMessage, pArgument);
			if (pMethod == null) return false;
			object pResult = Invoke(pScript, pMethod, pArgument);
			if (pResult is IEnumerator pRoutine && !pScript.m_bDestroyed && pScript.gameObject.activeInHierarchy) StartCoroutine(pScript, pRoutine, null);
			return true;
		}

		internal static bool SendMessageTo(GameObject pObject, string sMethodName, object pValue)
		{
			bool bReceived = false;
			foreach (Component pComponent in pObject.m_vComponents.ToArray())
			{
				if (pComponent is MonoBehaviour pScript && !pScript.m_bDestroyed)
					bReceived |= CallMessage(pScript, sMethodName, pValue);
			}
			return bReceived;
		}

		#endregion

		#region Life cycle

		internal static void ComponentAdded(Component pComponent)
		{
			GameObject pObject = pComponent.m_pGameObject;
			if (pObject.m_bIsAsset) return;
			MonoBehaviour pScript = pComponent as MonoBehaviour;
			if (pScript == null) return;
			s_vScripts.Add(pScript);
			if (pObject.m_bActiveInHierarchy) Activate(pScript);
		}

		private static void Activate(MonoBehaviour pScript)
		{
			if (!pScript.m_bAwoken)
			{
				pScript.m_bAwoken = true;
				CallMessage(pScript, "Awake", null);
			}
			if (pScript.m_bEnabled && !pScript.m_bDestroyed && pScript.m_pGameObject.m_bActiveInHierarchy) CallMessage(pScript, "OnEnable", null);
		}

		private static void Deactivate(MonoBehaviour pScript)
		{
			if (pScript.m_bAwoken && pScript.m_bEnabled) CallMessage(pScript, "OnDisable", null);
			StopAllCoroutines(pScript);
		}

		internal static void EnabledChanged(MonoBehaviour pScript)
		{
			GameObject pObject = pScript.m_pGameObject;
			if (pObject == null || pObject.m_bIsAsset || !pObject.m_bActiveInHierarchy || !pScript.m_bAwoken) return;
			CallMessage(pScript, pScript.m_bEnabled ? "OnEnable" : "OnDisable", null);
		}

		/// <summary>
		/// Brings the active state of pObject and its children up to date, calling Awake/OnEnable on the
		/// scripts that become active and OnDisable on those that stop being active.
		/// </summary>
		internal static void RefreshActive(GameObject pObject)
		{
			Transform pParent = pObject.m_pTransform.m_pParent;
			RefreshActive(pObject, pParent == null || pParent.m_pGameObject.m_bActiveInHierarchy);
		}

		private static void RefreshActive(GameObject pObject, bool bParentActive)
		{
			if (pObject.m_bIsAsset || pObject.m_bDestroyed) return;
			bool bActive = pObject.m_bActiveSelf && bParentActive;
			if (bActive == pObject.m_bActiveInHierarchy) return;
			pObject.m_bActiveInHierarchy = bActive;
			foreach (Component pComponent in pObject.m_vComponents.ToArray())
			{
				if (pObject.m_bActiveInHierarchy != bActive) break;
				if (!(pComponent is MonoBehaviour pScript) || pScript.m_bDestroyed) continue;
				if (bActive) Activate(pScript);
				else Deactivate(pScript);
			}
			foreach (Transform pChild in pObject.m_pTransform.m_vChildren.ToArray()) RefreshActive(pChild.m_pGameObject, pObject.m_bActiveInHierarchy);
		}

		/// <summary>
		/// Puts a tree built as a template (not in the scene) into the scene and wakes its scripts.
		/// </summary>
		private static void EnterScene(GameObject pRoot)
		{
			foreach (Transform t in pRoot.m_pTransform.DescendantsAndSelf())
			{
				GameObject pObject = t.m_pGameObject;
				pObject.m_bIsAsset = false;
				pObject.m_bActiveInHierarchy = false;
				s_vObjects.Add(pObject);
				foreach (Component pComponent in pObject.m_vComponents)
					if (pComponent is MonoBehaviour pScript) s_vScripts.Add(pScript);
			}
			RefreshActive(pRoot);
		}

		internal static void QueueDestroy(Object pObject, float fDelay)
		{
			PendingDestroy pPending = new PendingDestroy();
			pPending.m_pObject = pObject;
			pPending.m_fTime = Time.s_fTime + fDelay;
			s_vPendingDestroys.Add(pPending);
		}

		private static void RunPendingDestroys()
		{
			foreach (PendingDestroy pPending in s_vPendingDestroys.ToArray())
			{
				if (pPending.m_fTime > Time.s_fTime) continue;
				s_vPendingDestroys.Remove(pPending);
				DestroyNow(pPending.m_pObject);
			}
		}

		internal static void DestroyNow(Object pObject)
		{
			if (Object.IsNull(pObject)) return;
			if (pObject is GameObject pGameObject) DestroyGameObject(pGameObject);
			else if (pObject is Transform) Debug.LogError("Destroying the transform component is not allowed. Destroy its game object instead.");
			else if (pObject is Component pComponent) DestroyComponent(pComponent);
			else pObject.m_bDestroyed = true;
		}

		private static void DestroyComponent(Component pComponent)
		{
			GameObject pObject = pComponent.m_pGameObject;
			if (pComponent is MonoBehaviour pScript)
			{
				if (pScript.m_bAwoken && pScript.m_bEnabled && pObject.m_bActiveInHierarchy) CallMessage(pScript, "OnDisable", null);
				if (pScript.m_bAwoken) CallMessage(pScript, "OnDestroy", null);
				StopAllCoroutines(pScript);
				CancelInvoke(pScript, null);
			}
			pObject.m_vComponents.Remove(pComponent);
			pComponent.m_bDestroyed = true;
		}

		/// <summary>
		/// Destroys the object and all below it: OnDisable, then OnDestroy, then they compare equal to null.
		/// </summary>
		private static void DestroyGameObject(GameObject pRoot)
		{
			if (pRoot.m_bDestroyed || pRoot.m_bBeingDestroyed) return;
			List<Transform> vAll = pRoot.m_pTransform.DescendantsAndSelf();
			foreach (Transform t in vAll) t.m_pGameObject.m_bBeingDestroyed = true;
			foreach (Transform t in vAll)
			{
				GameObject pObject = t.m_pGameObject;
				foreach (Component pComponent in pObject.m_vComponents.ToArray())
				{
					if (pComponent is MonoBehaviour pScript && !pScript.m_bDestroyed && pScript.m_bAwoken && pScript.m_bEnabled && pObject.m_bActiveInHierarchy)
						CallMessage(pScript, "OnDisable", null);
				}
			}
			foreach (Transform t in vAll)
			{
				foreach (Component pComponent in t.m_pGameObject.m_vComponents.ToArray())
				{
					if (pComponent is MonoBehaviour pScript && !pScript.m_bDestroyed && pScript.m_bAwoken) CallMessage(pScript, "OnDestroy", null);
				}
			}
			Transform pParent = pRoot.m_pTransform.m_pParent;
			if (pParent != null)
			{
				pParent.m_vChildren.Remove(pRoot.m_pTransform);
				pRoot.m_pTransform.m_pParent = null;
			}
			foreach (Transform t in vAll)
			{
				GameObject pObject = t.m_pGameObject;
				foreach (Component pComponent in pObject.m_vComponents)
				{
					if (pComponent is MonoBehaviour pScript)
					{
						StopAllCoroutines(pScript);
						CancelInvoke(pScript, null);
					}
					pComponent.m_bDestroyed = true;
				}
				pObject.m_bActiveInHierarchy = false;
				pObject.m_bDestroyed = true;
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour pOwner, IEnumerator pRoutine, string sMethodName)
		{
			if (pRoutine == null) return null;
			if (pOwner.m_pGameObject == null || !pOwner.m_pGameObject.activeInHierarchy || pOwner.m_pGameObject.m_bIsAsset)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + pOwner.name + "' is inactive!");
				return null;
			}
			Coroutine pCoroutine = new Coroutine();
			pCoroutine.m_pOwner = pOwner;
			pCoroutine.m_pRoutine = pRoutine;
			pCoroutine.m_sMethodName = sMethodName;
			pCoroutine.m_vStack.Push(pRoutine);
			s_vCoroutines.Add(pCoroutine);
			Advance(pCoroutine);
			return pCoroutine;
		}

		/// <summary>
		/// Runs the coroutine to its next yield; a yielded IEnumerator runs nested in it.
		/// </summary>
		private static void Advance(Coroutine pCoroutine)
		{
			while (!pCoroutine.m_bFinished && pCoroutine.m_vStack.Count > 0)
			{
				IEnumerator pTop = pCoroutine.m_vStack.Peek();
				bool bMoved;
				try
				{
					bMoved = pTop.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(pCoroutine);
					return;
				}
				if (pCoroutine.m_bFinished) return;
				if (!bMoved)
				{
					pCoroutine.m_vStack.Pop();
					continue;
				}
				object pYielded = pTop.Current;
				if (pYielded is IEnumerator pNested)
				{
					pCoroutine.m_vStack.Push(pNested);
					continue;
				}
				// Waiting on a coroutine that has already ended is a wait of one frame.
				if (pYielded is Coroutine pOther && pOther.m_bFinished) pYielded = null;
				pCoroutine.m_pWaitingFor = pYielded;
				pCoroutine.m_iYieldFrame = Time.s_iFrameCount;
				if (pYielded is WaitForSeconds pWait) pCoroutine.m_fResumeTime = Time.s_fTime + pWait.m_fSeconds;
				return;
			}
			Finish(pCoroutine);
		}

		private static void Finish(Coroutine pCoroutine)
		{
			pCoroutine.m_bFinished = true;
			pCoroutine.m_vStack.Clear();
			pCoroutine.m_pWaitingFor = null;
		}

		private static bool IsReady(Coroutine pCoroutine, CoroutinePass ePass)
		{
			object pWaiting = pCoroutine.m_pWaitingFor;
			if (pWaiting is WaitForFixedUpdate) return ePass == CoroutinePass.Fixed;
			if (pWaiting is WaitForEndOfFrame) return ePass == CoroutinePass.EndOfFrame;
			if (ePass != CoroutinePass.Normal) return false;
			if (pWaiting is WaitForSeconds) return Time.s_fTime >= pCoroutine.m_fResumeTime && Time.s_iFrameCount > pCoroutine.m_iYieldFrame;
			if (pWaiting is WWW pWWW) return pWWW.isDone;
			if (pWaiting is AsyncOperation pOperation) return pOperation.isDone;
			if (pWaiting is Coroutine pOther) return pOther.m_bFinished;
			return Time.s_iFrameCount > pCoroutine.m_iYieldFrame;
		}

		private static void ResumeCoroutines(CoroutinePass ePass)
		{
			foreach (Coroutine pCoroutine in s_vCoroutines.ToArray())
			{
				if (pCoroutine.m_bFinished) continue;
				MonoBehaviour pOwner = pCoroutine.m_pOwner;
				if (pOwner.m_bDestroyed)
				{
					Finish(pCoroutine);
					continue;
				}
				if (!pOwner.m_pGameObject.m_bActiveInHierarchy) continue;
				if (IsReady(pCoroutine, ePass)) Advance(pCoroutine);
			}
			if (ePass == CoroutinePass.Normal) ResumeWaitersOfFinished();
		}

		/// <summary>
		/// A coroutine waiting on another goes on in the same frame the other one ends.
		/// </summary>
		private static void ResumeWaitersOfFinished()
		{
			bool bResumed = true;
			while (bResumed)
			{
				bResumed = false;
				foreach (Coroutine pCoroutine in s_vCoroutines.ToArray())
				{
					if (pCoroutine.m_bFinished || pCoroutine.m_pOwner.m_bDestroyed || !pCoroutine.m_pOwner.m_pGameObject.m_bActiveInHierarchy) continue;
					if (pCoroutine.m_pWaitingFor is Coroutine pOther && pOther.m_bFinished)
					{
						Advance(pCoroutine);
						bResumed = true;
					}
				}
			}
		}

		internal static void StopCoroutines(MonoBehaviour pOwner, string sMethodName, IEnumerator pRoutine, Coroutine pHandle)
		{
			foreach (Coroutine pCoroutine in s_vCoroutines.ToArray())
			{
				if (pCoroutine.m_bFinished || !ReferenceEquals(pCoroutine.m_pOwner, pOwner)) continue;
				bool bMatch = (sMethodName != null && pCoroutine.m_sMethodName == sMethodName)
					|| (pRoutine != null && ReferenceEquals(pCoroutine.m_pRoutine, pRoutine))
					|| (pHandle != null && ReferenceEquals(pCoroutine, pHandle));
				if (bMatch) Finish(pCoroutine);
			}
		}

		internal static void StopAllCoroutines(MonoBehaviour pOwner)
		{
			foreach (Coroutine pCoroutine in s_vCoroutines.ToArray())
				if (ReferenceEquals(pCoroutine.m_pOwner, pOwner)) Finish(pCoroutine);
		}

		#endregion

		#region Invoke

		internal static void AddInvoke(MonoBehaviour pOwner, string sMethodName, float fDelay, float fRepeatRate)
		{
			InvokeEntry pEntry = new InvokeEntry();
			pEntry.m_pOwner = pOwner;
			pEntry.m_sMethodName = sMethodName;
			pEntry.m_fTime = Time.s_fTime + fDelay;
			pEntry.m_fRepeatRate = fRepeatRate;
			s_vInvokes.Add(pEntry);
		}

		internal static void CancelInvoke(MonoBehaviour pOwner, string sMethodName)
		{
			foreach (InvokeEntry pEntry in s_vInvokes)
				if (ReferenceEquals(pEntry.m_pOwner, pOwner) && (sMethodName == null || pEntry.m_sMethodName == sMethodName)) pEntry.m_bCancelled = true;
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry pEntry in s_vInvokes.ToArray())
			{
				if (pEntry.m_bCancelled) continue;
				MonoBehaviour pOwner = pEntry.m_pOwner;
				if (pOwner.m_bDestroyed)
				{
					pEntry.m_bCancelled = true;
					continue;
				}
				if (pEntry.m_fTime > Time.s_fTime || !pOwner.m_pGameObject.m_bActiveInHierarchy) continue;
				if (pEntry.m_fRepeatRate < 0f) pEntry.m_bCancelled = true;
				else pEntry.m_fTime = Math.Max(pEntry.m_fTime + pEntry.m_fRepeatRate, pEntry.m_fRepeatRate > 0f ? pEntry.m_fTime : Time.s_fTime + 1E-06f);
				MethodInfo pMethod = FindMethod(pOwner.GetType(), pEntry.m_sMethodName, null);
				if (pMethod == null)
				{
					Debug.LogError("Trying to Invoke method: " + pOwner.GetType().Name + "." + pEntry.m_sMethodName + " couldn't be called.");
					pEntry.m_bCancelled = true;
					continue;
				}
				Invoke(pOwner, pMethod, null);
			}
		}

		#endregion

		#region Levels

		internal static int LevelIndex(string sName)
		{
			int iIndex = s_vLevelNames.IndexOf(sName);
			if (iIndex < 0)
			{
				s_vLevelNames.Add(sName);
				iIndex = s_vLevelNames.Count - 1;
			}
			return iIndex;
		}

		internal static string LevelName(int iIndex)
		{
			while (s_vLevelNames.Count <= iIndex) s_vLevelNames.Add("Level" + s_vLevelNames.Count);
			return s_vLevelNames[iIndex];
		}

		/// <summary>
		/// Ends the objects of the old level that were not kept, then (after BuildLevel) OnLevelWasLoaded.
		/// </summary>
		private static void LoadPendingLevel()
		{
			string sLevel = Application.s_sPendingLevel;
			if (sLevel == null) return;
			AsyncOperation pOperation = Application.s_pPendingOperation;
			Application.s_sPendingLevel = null;
			Application.s_pPendingOperation = null;
			foreach (GameObject pObject in s_vObjects.ToArray())
			{
				if (pObject.m_bDestroyed || pObject.m_pTransform.m_pParent != null || pObject.m_bDontDestroyOnLoad) continue;
				DestroyGameObject(pObject);
			}
			int iIndex = LevelIndex(sLevel);
			Application.s_sLoadedLevelName = sLevel;
			Application.s_iLoadedLevel = iIndex;
			Time.s_fLevelLoadTime = Time.s_fTime;
			if (BuildLevel != null) BuildLevel(sLevel);
			foreach (MonoBehaviour pScript in s_vScripts.ToArray())
			{
				if (!pScript.m_bDestroyed && pScript.isActiveAndEnabled) CallMessage(pScript, "OnLevelWasLoaded", iIndex);
			}
			if (pOperation != null) pOperation.Complete();
		}

		#endregion

		#region Instantiate

		/// <summary>
		/// Engine-side rule for abstract component types asked for by AddComponent or a placeholder.
		/// </summary>
		internal static Type ConcreteComponentType(Type type)
		{
			if (type == typeof(Renderer)) return typeof(MeshRenderer);
			if (type == typeof(Collider)) return typeof(BoxCollider);
			// An abstract "XBase" (the game's SpriteTextBase) is held in prefabs by its class "X".
			if (type.IsAbstract && type.Name.EndsWith("Base"))
			{
				Type derived = type.Assembly.GetType(type.Name.Substring(0, type.Name.Length - 4), false);
				if (derived != null && !derived.IsAbstract && type.IsAssignableFrom(derived)) return derived;
			}
			if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters || !typeof(Component).IsAssignableFrom(type)) return null;
			return type;
		}

		/// <summary>
		/// Copies an object: a game object (or a component's game object) with its children, components and
		/// their serialized fields, references inside the copy pointing at the copy; other objects shallowly.
		/// </summary>
		internal static Object Clone(Object pOriginal, bool bPlace, Vector3 vPosition, Quaternion qRotation)
		{
			if (Object.IsNull(pOriginal)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject pSource = pOriginal as GameObject;
			if (pSource == null && pOriginal is Component pComponent) pSource = pComponent.m_pGameObject;
			if (pSource == null)
			{
				Object pCopy = pOriginal.CloneShallow();
				pCopy.name = pOriginal.name + "(Clone)";
				return pCopy;
			}
			Dictionary<Object, Object> vMap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject pRoot = CloneTree(pSource, null, vMap);
			pRoot.name = pSource.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pPair in vMap)
			{
				if (pPair.Key is MonoBehaviour) CopySerializedFields(pPair.Key, pPair.Value, pPair.Key.GetType(), vMap, 0);
			}
			if (bPlace)
			{
				pRoot.m_pTransform.localPosition = vPosition;
				pRoot.m_pTransform.localRotation = qRotation;
			}
			else
			{
				pRoot.m_pTransform.localPosition = pSource.m_pTransform.position;
				pRoot.m_pTransform.localRotation = pSource.m_pTransform.rotation;
			}
			EnterScene(pRoot);
			return pOriginal is Component ? vMap[pOriginal] : pRoot;
		}

		private static GameObject CloneTree(GameObject pSource, GameObject pParent, Dictionary<Object, Object> vMap)
		{
			GameObject pCopy = new GameObject(pSource.name, true);
			pCopy.m_bActiveSelf = pSource.m_bActiveSelf;
			pCopy.layer = pSource.layer;
			pCopy.tag = pSource.tag;
			pCopy.m_pTransform.CopyLocalFrom(pSource.m_pTransform);
			vMap[pSource] = pCopy;
			vMap[pSource.m_pTransform] = pCopy.m_pTransform;
			if (pParent != null)
			{
				pCopy.m_pTransform.m_pParent = pParent.m_pTransform;
				pParent.m_pTransform.m_vChildren.Add(pCopy.m_pTransform);
			}
			foreach (Component pComponent in pSource.m_vComponents)
			{
				if (pComponent is Transform || pComponent.m_bDestroyed) continue;
				Component pComponentCopy;
				if (pComponent is MonoBehaviour pScript)
				{
					MonoBehaviour pScriptCopy = (MonoBehaviour)Activator.CreateInstance(pScript.GetType(), true);
					pScriptCopy.m_bEnabled = pScript.m_bEnabled;
					pComponentCopy = pScriptCopy;
				}
				else
				{
					pComponentCopy = (Component)pComponent.CloneShallow();
				}
				pComponentCopy.m_pGameObject = pCopy;
				pCopy.m_vComponents.Add(pComponentCopy);
				vMap[pComponent] = pComponentCopy;
			}
			foreach (Transform pChild in pSource.m_pTransform.m_vChildren)
			{
				if (!pChild.m_pGameObject.m_bDestroyed) CloneTree(pChild.m_pGameObject, pCopy, vMap);
			}
			return pCopy;
		}

		/// <summary>
		/// The fields the engine serializes: public or [SerializeField], not static, readonly, const or
		/// [NonSerialized], of a type the engine can store.
		/// </summary>
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> vFields;
			if (s_vFieldCache.TryGetValue(type, out vFields)) return vFields;
			vFields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo pField in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (pField.IsInitOnly || pField.IsLiteral || pField.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!pField.IsPublic && !pField.IsDefined(typeof(SerializeField), true)) continue;
					if (!IsSerializableType(pField.FieldType, 0)) continue;
					vFields.Add(pField);
				}
			}
			s_vFieldCache[type] = vFields;
			return vFields;
		}

		private static bool IsSerializableType(Type type, int iDepth)
		{
			if (iDepth > 1) return false;
			if (type.IsPrimitive || type.IsEnum || type == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(type)) return true;
			if (type.IsArray) return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), iDepth + 1);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(type.GetGenericArguments()[0], iDepth + 1);
			if (type.IsValueType && type.Namespace == "UnityEngine") return true;
			if (type.IsGenericType || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return false;
			return type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly == typeof(Object).Assembly;
		}

		private static void CopySerializedFields(object pSource, object pTarget, Type type, Dictionary<Object, Object> vMap, int iDepth)
		{
			foreach (FieldInfo pField in SerializedFields(type))
			{
				pField.SetValue(pTarget, CopyValue(pField.GetValue(pSource), pField.FieldType, vMap, iDepth));
			}
		}

		private static object CopyValue(object pValue, Type type, Dictionary<Object, Object> vMap, int iDepth)
		{
			if (pValue == null) return null;
			if (pValue is Object pObject)
			{
				Object pMapped;
				return vMap.TryGetValue(pObject, out pMapped) ? pMapped : pObject;
			}
			if (type.IsValueType || type == typeof(string)) return pValue;
			if (type.IsArray)
			{
				Array vSource = (Array)pValue;
				Type elementType = type.GetElementType();
				Array vCopy = Array.CreateInstance(elementType, vSource.Length);
				for (int i = 0; i < vSource.Length; i++) vCopy.SetValue(CopyValue(vSource.GetValue(i), elementType, vMap, iDepth), i);
				return vCopy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elementType = type.GetGenericArguments()[0];
				IList vCopy = (IList)Activator.CreateInstance(type);
				foreach (object pItem in (IList)pValue) vCopy.Add(CopyValue(pItem, elementType, vMap, iDepth));
				return vCopy;
			}
			if (iDepth >= 7) return null;
			object pCopy = NewSerializable(type);
			foreach (FieldInfo pField in SerializableClassFields(type))
				pField.SetValue(pCopy, CopyValue(pField.GetValue(pValue), pField.FieldType, vMap, iDepth + 1));
			return pCopy;
		}

		/// <summary>
		/// A serializable class's object as the engine makes it: by its parameterless constructor, or
		/// with no constructor run when it has none.
		/// </summary>
		private static object NewSerializable(Type type)
		{
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(type, true);
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		private static List<FieldInfo> SerializableClassFields(Type type)
		{
			List<FieldInfo> vFields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo pField in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (pField.IsInitOnly || pField.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!pField.IsPublic && !pField.IsDefined(typeof(SerializeField), true)) continue;
					if (IsSerializableType(pField.FieldType, 0)) vFields.Add(pField);
				}
			}
			return vFields;
		}

		#endregion

		#region Placeholders

		/// <summary>
		/// What a prefab holds, by the prefab's name, where it is not the blank one below: the prefabs are
		/// not here, so the host puts on the blank template the components its scenes' prefabs carry.
		/// </summary>
		public static readonly Dictionary<string, Action<GameObject>> PrefabBuilders = new Dictionary<string, Action<GameObject>>();

		/// <summary>
		/// A blank prefab: a template object (not in the scene) named sName, made by its PrefabBuilders
		/// entry if it has one, else carrying the game's script of that name if there is one (or the one
		/// PrefabScripts gives), its empty serialized references filled with blank children.
		/// </summary>
		internal static GameObject MakePlaceholderPrefab(string sName)
		{
			GameObject pPrefab = new GameObject(sName, true);
			Action<GameObject> delBuild;
			if (PrefabBuilders.TryGetValue(sName, out delBuild))
			{
				delBuild(pPrefab);
				return pPrefab;
			}
			Type scriptType;
			if (!PrefabScripts.TryGetValue(sName, out scriptType)) scriptType = typeof(GameObject).Assembly.GetType(sName, false);
			if (scriptType != null && typeof(MonoBehaviour).IsAssignableFrom(scriptType) && !scriptType.IsAbstract && !scriptType.ContainsGenericParameters)
			{
				Component pScript = pPrefab.AddComponent(scriptType);
				if (pScript != null) FillPlaceholderFields(pScript, PLACEHOLDER_LEVELS);
			}
			else
			{
				// A prefab with no script of its name is art: a blank model (mesh and renderer).
				MakeBlankModel(pPrefab);
			}
			return pPrefab;
		}

		private static void MakeBlankModel(GameObject pObject)
		{
			((MeshFilter)pObject.AddComponent(typeof(MeshFilter))).sharedMesh = new Mesh();
			((MeshRenderer)pObject.AddComponent(typeof(MeshRenderer))).sharedMaterial = new Material(pObject.name);
		}

		/// <summary>
		/// The game's script of the asked type whose name is the longest start of sName (a prefab's
		/// variant, "TrainPopupItemMini" of "TrainPopupItem"), or null.
		/// </summary>
		internal static Type VariantScriptType(string sName, Type type)
		{
			Type pBest = null;
			foreach (Type candidate in typeof(GameObject).Assembly.GetTypes())
			{
				if (candidate.IsAbstract || candidate.ContainsGenericParameters || !typeof(MonoBehaviour).IsAssignableFrom(candidate) || !type.IsAssignableFrom(candidate)) continue;
				if (candidate.Namespace != null || !sName.StartsWith(candidate.Name, StringComparison.Ordinal) || candidate.Name == sName) continue;
				if (pBest == null || candidate.Name.Length > pBest.Name.Length) pBest = candidate;
			}
			return pBest;
		}

		/// <summary>
		/// Adds the script to a blank prefab, its serialized references filled as MakePlaceholderPrefab does.
		/// </summary>
		internal static Component AddPlaceholderScript(GameObject pPrefab, Type scriptType)
		{
			Component pScript = pPrefab.AddComponent(scriptType);
			if (pScript != null) FillPlaceholderFields(pScript, PLACEHOLDER_LEVELS);
			return pScript;
		}

		/// <summary>
		/// Fills the script's null serialized fields as a stored prefab has them: strings empty, lists and
		/// arrays of values empty, art blank, and (iLevels above 0) game objects and components as blank
		/// children, an array of components as PLACEHOLDER_ARRAY_PARTS of them, whose own scripts are
		/// filled alike with one level less.
		/// </summary>
		public static void FillPlaceholderFields(Component pScript, int iLevels)
		{
			FillPlaceholderFields(pScript, SerializedFields(pScript.GetType()), pScript, iLevels, 0);
		}

		/// <summary>
		/// How deep a placeholder prefab's blank children go at most: the prefab's script's
		/// references, theirs (a prefab's button and the labels the button holds), and so on.
		/// </summary>
		public const int PLACEHOLDER_LEVELS = 6;

		/// <summary>
		/// How many parts a blank prefab's array of parts holds: four, as the sets the screens walk
		/// beside the game's own (a hero's four skills and their rows) hold.
		/// </summary>
		private const int PLACEHOLDER_ARRAY_PARTS = 4;

		private static void FillPlaceholderFields(object pTarget, List<FieldInfo> vFields, Component pScript, int iLevels, int iDepth)
		{
			bool bWithChildren = iLevels > 0;
			foreach (FieldInfo pField in vFields)
			{
				if (pField.GetValue(pTarget) != null) continue;
				Type type = pField.FieldType;
				object pValue = null;
				if (type == typeof(string)) pValue = "";
				else if (type.IsArray && bWithChildren && typeof(Component).IsAssignableFrom(type.GetElementType()) && PlaceholderPartType(type.GetElementType()) != null)
				{
					Array vArray = Array.CreateInstance(type.GetElementType(), PLACEHOLDER_ARRAY_PARTS);
					for (int i = 0; i < PLACEHOLDER_ARRAY_PARTS; i++)
						vArray.SetValue(MakePlaceholderChild(pScript, pField.Name + i, PlaceholderPartType(type.GetElementType()), iLevels - 1), i);
					pValue = vArray;
				}
				else if (type.IsArray) pValue = Array.CreateInstance(type.GetElementType(), 0);
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) pValue = Activator.CreateInstance(type);
				else if (type == typeof(Texture2D) || type == typeof(Texture)) pValue = Texture2D.Blank(pField.Name);
				else if (type == typeof(Material)) pValue = new Material(pField.Name);
				else if (type == typeof(AudioClip)) pValue = AudioClip.Blank(pField.Name);
				else if (bWithChildren && type == typeof(GameObject)) pValue = MakePlaceholderChild(pScript, pField.Name, null);
				else if (bWithChildren && typeof(MonoBehaviour).IsAssignableFrom(type) && OwnerScript(pScript, type) != null)
				{
					// A reference to a script its owners carry is to that owner (a unit's parts
					// point back at the unit).
					pValue = OwnerScript(pScript, type);
				}
				else if (bWithChildren && typeof(Component).IsAssignableFrom(type))
				{
					Type concrete = PlaceholderPartType(type);
					if (concrete != null) pValue = MakePlaceholderChild(pScript, pField.Name, concrete, iLevels - 1);
				}
				else if (type.IsClass && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false) && iDepth < 3)
				{
					// The engine always makes a serializable class field's object, its own fields filled alike.
					pValue = NewSerializable(type);
					FillPlaceholderFields(pValue, SerializableClassFields(type), pScript, iLevels, iDepth + 1);
				}
				if (pValue != null) pField.SetValue(pTarget, pValue);
			}
		}

		/// <summary>
		/// The nearest script of the type on the parents of the script's object.
		/// </summary>
		private static Component OwnerScript(Component pScript, Type type)
		{
			for (Transform t = pScript.transform.m_pParent; t != null; t = t.m_pParent)
			{
				Component pFound = t.GetComponent(type);
				if (pFound != null) return pFound;
			}
			return null;
		}

		/// <summary>
		/// The component a blank prefab holds as a part for a field of the type; none for a popup or a
		/// menu panel, which are prefabs of their own that a field only links to once they are open.
		/// </summary>
		private static Type PlaceholderPartType(Type type)
		{
			Type concrete = ConcreteComponentType(type);
			if (concrete == null || typeof(UIPopup).IsAssignableFrom(concrete) || typeof(PanelControllerBase).IsAssignableFrom(concrete)) return null;
			return concrete;
		}

		/// <summary>
		/// A blank child of a prefab being built (for PrefabBuilders).
		/// </summary>
		public static GameObject AddPrefabChild(GameObject pPrefab, string sName)
		{
			return (GameObject)MakePlaceholderChild(pPrefab.transform, sName, null);
		}

		private static object MakePlaceholderChild(Component pOwner, string sName, Type componentType, int iLevels = 0)
		{
			GameObject pChild = new GameObject(sName, true);
			pChild.m_pTransform.m_pParent = pOwner.transform;
			pOwner.transform.m_vChildren.Add(pChild.m_pTransform);
			if (componentType == null)
			{
				// A game object a script holds with no script of its own is art, as above.
				MakeBlankModel(pChild);
				return pChild;
			}
			if (componentType == typeof(Transform)) return pChild.m_pTransform;
			Component pComponent = pChild.AddComponent(componentType);
			if (pComponent is MonoBehaviour) FillPlaceholderFields(pComponent, iLevels);
			// A prefab's text mesh has its font.
			if (pComponent is TextMesh pText) pText.font = new Font();
			return pComponent;
		}

		#endregion
	}
}
