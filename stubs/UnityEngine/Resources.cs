// Stand-in for the Unity engine (UnityEngine): Resources (loading from the game's resources folder,
// EnginePlayer.ResourcesPath, paths without extension), TextAsset, AssetBundle and Caching. What the folder
// does not hold is a blank placeholder: art is blank, a prefab is a blank template object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] m_vBytes;

		internal TextAsset(string sName, byte[] vBytes)
		{
			name = sName;
			m_vBytes = vBytes;
		}

		public byte[] bytes { get { return m_vBytes; } }

		/// <summary>
		/// The file as UTF-8 text (a byte order mark is skipped).
		/// </summary>
		public string text
		{
			get
			{
				bool bBom = m_vBytes.Length >= 3 && m_vBytes[0] == 0xEF && m_vBytes[1] == 0xBB && m_vBytes[2] == 0xBF;
				return bBom ? Encoding.UTF8.GetString(m_vBytes, 3, m_vBytes.Length - 3) : Encoding.UTF8.GetString(m_vBytes);
			}
		}

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		private static readonly string[] TEXT_EXTENSIONS = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml" };
		private static readonly string[] IMAGE_EXTENSIONS = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".gif", ".psd" };
		private static readonly string[] AUDIO_EXTENSIONS = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

		private static readonly Dictionary<string, Object> s_vCache = new Dictionary<string, Object>();

		public static Object Load(string sPath) { return Load(sPath, null); }

		public static T Load<T>(string sPath) where T : Object
		{
			return Load(sPath, typeof(T)) as T;
		}

		/// <summary>
		/// The asset at sPath (no extension) under the resources folder: text files give a TextAsset,
		/// images a Texture2D, sounds an AudioClip; a prefab (asked for as a GameObject or a component, or
		/// by a plain Load with no file) is a blank template; missing art is blank; a missing text is null.
		/// </summary>
		public static Object Load(string sPath, Type type)
		{
			if (sPath == null) return null;
			string sKey = sPath + "|" + (type == null ? "" : type.FullName);
			Object pCached;
			if (s_vCache.TryGetValue(sKey, out pCached) && pCached != null) return pCached;
			Object pLoaded = LoadUncached(sPath.Replace('\\', '/').Trim('/'), type);
			if (pLoaded != null) s_vCache[sKey] = pLoaded;
			return pLoaded;
		}

		private static Object LoadUncached(string sPath, Type type)
		{
			string sName = sPath.Substring(sPath.LastIndexOf('/') + 1);
			bool bWantsPrefab = type != null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type));
			if (bWantsPrefab) return PrefabAs(sPath, sName, type);

			bool bAny = type == null || type == typeof(Object);
			string sFile = FindFile(sPath, bAny || type == typeof(TextAsset) ? TEXT_EXTENSIONS : null)
				?? FindFile(sPath, bAny || typeof(Texture).IsAssignableFrom(type) ? IMAGE_EXTENSIONS : null)
				?? FindFile(sPath, bAny || type == typeof(AudioClip) ? AUDIO_EXTENSIONS : null);
			if (sFile != null)
			{
				string sExtension = Path.GetExtension(sFile).ToLowerInvariant();
				byte[] vBytes = File.ReadAllBytes(sFile);
				if (Array.IndexOf(TEXT_EXTENSIONS, sExtension) >= 0) return new TextAsset(sName, vBytes);
				if (Array.IndexOf(IMAGE_EXTENSIONS, sExtension) >= 0)
				{
					Texture2D pTexture = new Texture2D(2, 2);
					pTexture.name = sName;
					pTexture.LoadImage(vBytes);
					return pTexture;
				}
				return AudioClip.FromFile(sName, vBytes);
			}
			if (EnginePlayer.AbsentAssets.Contains(sPath)) return null;

			if (bAny)
			{
				// A plain Load gives the asset the path holds: blank art where the folder holds art
				// (the game's "Materials" and "Textures" folders), else a prefab.
				string sFolder = "/" + sPath.Substring(0, sPath.Length - sName.Length);
				if (sFolder.Contains("/Materials/")) return new Material(sName);
				if (sFolder.Contains("/Textures/")) return Texture2D.Blank(sName);
				return PrefabAs(sPath, sName, typeof(GameObject));
			}
			if (type == typeof(Texture2D) || type == typeof(Texture)) return Texture2D.Blank(sName);
			if (type == typeof(AudioClip)) return AudioClip.Blank(sName);
			if (type == typeof(Material)) return new Material(sName);
			return null;
		}

		/// <summary>
		/// The blank template of the prefab, or its component of the asked type.
		/// </summary>
		private static Object PrefabAs(string sPath, string sName, Type type)
		{
			string sKey = sPath + "|" + typeof(GameObject).FullName;
			Object pCached;
			GameObject pPrefab;
			if (s_vCache.TryGetValue(sKey, out pCached) && pCached != null) pPrefab = (GameObject)pCached;
			else
			{
				pPrefab = EnginePlayer.MakePlaceholderPrefab(sName);
				s_vCache[sKey] = pPrefab;
			}
			if (type == typeof(GameObject)) return pPrefab;
			Component pComponent = pPrefab.GetComponent(type);
			if (pComponent == null)
			{
				// A variant prefab ("TrainPopupItemMini") carries the game's script its name starts with,
				// where that script is of the asked type.
				Type variant = EnginePlayer.VariantScriptType(sName, type);
				if (variant != null) return EnginePlayer.AddPlaceholderScript(pPrefab, variant);
				Type concrete = EnginePlayer.ConcreteComponentType(type);
				if (concrete != null) pComponent = pPrefab.AddComponent(concrete);
			}
			return pComponent;
		}

		/// <summary>
		/// The file at sPath with one of the extensions (names compared without case), or null.
		/// </summary>
		private static string FindFile(string sPath, string[] vExtensions)
		{
			if (vExtensions == null) return null;
			string sDirectory = Path.Combine(EnginePlayer.ResourcesPath, Path.GetDirectoryName(sPath) ?? "");
			if (!Directory.Exists(sDirectory)) return null;
			string sName = Path.GetFileName(sPath);
			foreach (string sFile in Directory.GetFiles(sDirectory))
			{
				if (!string.Equals(Path.GetFileNameWithoutExtension(sFile), sName, StringComparison.OrdinalIgnoreCase)) continue;
				if (Array.IndexOf(vExtensions, Path.GetExtension(sFile).ToLowerInvariant()) >= 0) return sFile;
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			AsyncOperation pOperation = new AsyncOperation();
			pOperation.Complete();
			return pOperation;
		}

		/// <summary>
		/// Forgets the loaded asset; the next Load reads it again.
		/// </summary>
		public static void UnloadAsset(Object pAsset)
		{
			List<string> vKeys = new List<string>();
			foreach (KeyValuePair<string, Object> pPair in s_vCache)
				if (ReferenceEquals(pPair.Value, pAsset)) vKeys.Add(pPair.Key);
			foreach (string sKey in vKeys) s_vCache.Remove(sKey);
		}

		internal static void ClearCache() { s_vCache.Clear(); }
	}

	/// <summary>
	/// A downloaded bundle. Its stored format is the engine's own and is not read here: an asset asked
	/// for is looked up like Resources.Load by its name (so it is the game's resource or a placeholder).
	/// </summary>
	public class AssetBundle : Object
	{
		private bool m_bUnloaded;

		public Object Load(string sName) { return m_bUnloaded ? null : Resources.Load(sName); }
		public Object Load(string sName, Type type) { return m_bUnloaded ? null : Resources.Load(sName, type); }
		public void Unload(bool bUnloadAllLoadedObjects) { m_bUnloaded = true; }
	}

	/// <summary>
	/// The download cache of LoadFromCacheOrDownload: remembers which url and version were downloaded.
	/// </summary>
	public static class Caching
	{
		private static readonly HashSet<string> s_vCached = new HashSet<string>();

		public static bool enabled { get; set; } = true;
		public static bool ready { get { return true; } }
		public static int expirationDelay { get; set; } = 150 * 24 * 3600;
		public static long maximumAvailableDiskSpace { get; set; } = 4L * 1024 * 1024 * 1024;
		public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }
		public static long spaceOccupied { get; internal set; }

		public static bool IsVersionCached(string sUrl, int iVersion) { return s_vCached.Contains(sUrl + "#" + iVersion); }
		public static bool MarkAsUsed(string sUrl, int iVersion) { return IsVersionCached(sUrl, iVersion); }

		public static bool CleanCache()
		{
			s_vCached.Clear();
			spaceOccupied = 0;
			return true;
		}

		internal static void Store(string sUrl, int iVersion, int iBytes)
		{
			if (s_vCached.Add(sUrl + "#" + iVersion)) spaceOccupied += iBytes;
		}
	}
}
