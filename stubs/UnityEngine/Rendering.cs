// Stand-in for the Unity engine (UnityEngine): the rendering side (materials, shaders, meshes, renderers,
// cameras, lights, text meshes, screen, device and quality settings). Nothing is drawn: each part holds what is
// set on it; the camera does the projection math so screen and world points convert.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	#region Materials

	/// <summary>
	/// Components and assets here keep whatever is set on them and draw nothing. The camera's
	/// screen, world and ray conversions come from its transform, its field of view or orthographic
	/// size, and the fixed Screen size. Renderer bounds are the mesh box, or the estimated text
	/// box, carried into the world through the transform.
	/// </summary>
	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_vShaders = new Dictionary<string, Shader>();

		/// <summary>
		/// The shader of that name (one object per name).
		/// </summary>
		public static Shader Find(string sName)
		{
			Shader pShader;
			// Unity's Shader.Find gives null for a name that matches no shader, but here any name
			// makes and keeps a new shader.
			if (!s_vShaders.TryGetValue(sName, out pShader) || pShader == null)
			{
				pShader = new Shader();
				pShader.name = sName;
				s_vShaders[sName] = pShader;
			}
			return pShader;
		}
	}

	public class Material : Object
	{
		private Dictionary<string, Texture> m_vTextures = new Dictionary<string, Texture>();
		private Dictionary<string, Vector2> m_vOffsets = new Dictionary<string, Vector2>();
		private Dictionary<string, Vector2> m_vScales = new Dictionary<string, Vector2>();
		private Dictionary<string, Color> m_vColors = new Dictionary<string, Color>();
		private Dictionary<string, float> m_vFloats = new Dictionary<string, float>();
		private List<string> m_vKeywords = new List<string>();

		public Material(Shader pShader)
		{
			shader = pShader;
			name = pShader == null ? "" : pShader.name;
		}

		public Material(Material pSource)
		{
			name = pSource.name;
			shader = pSource.shader;
			renderQueue = pSource.renderQueue;
			m_vTextures = new Dictionary<string, Texture>(pSource.m_vTextures);
			m_vOffsets = new Dictionary<string, Vector2>(pSource.m_vOffsets);
			m_vScales = new Dictionary<string, Vector2>(pSource.m_vScales);
			m_vColors = new Dictionary<string, Color>(pSource.m_vColors);
			m_vFloats = new Dictionary<string, float>(pSource.m_vFloats);
			m_vKeywords = new List<string>(pSource.m_vKeywords);
		}

		/// <summary>
		/// The blank material that stands for missing art.
		/// </summary>
		internal Material(string sName)
		{
			name = sName;
			shader = Shader.Find("Diffuse");
		}

		internal override void AfterShallowCopy()
		{
			m_vTextures = new Dictionary<string, Texture>(m_vTextures);
			m_vOffsets = new Dictionary<string, Vector2>(m_vOffsets);
			m_vScales = new Dictionary<string, Vector2>(m_vScales);
			m_vColors = new Dictionary<string, Color>(m_vColors);
			m_vFloats = new Dictionary<string, float>(m_vFloats);
			m_vKeywords = new List<string>(m_vKeywords);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public string[] shaderKeywords
		{
			get { return m_vKeywords.ToArray(); }
			set { m_vKeywords = new List<string>(value ?? new string[0]); }
		}

		public void SetTexture(string sProperty, Texture pTexture) { m_vTextures[sProperty] = pTexture; }
		public Texture GetTexture(string sProperty) { Texture pTexture; return m_vTextures.TryGetValue(sProperty, out pTexture) ? pTexture : null; }
		public void SetTextureOffset(string sProperty, Vector2 vOffset) { m_vOffsets[sProperty] = vOffset; }
		public void SetColor(string sProperty, Color color) { m_vColors[sProperty] = color; }
		public Color GetColor(string sProperty) { Color c; return m_vColors.TryGetValue(sProperty, out c) ? c : Color.white; }
		public void SetFloat(string sProperty, float fValue) { m_vFloats[sProperty] = fValue; }
		public float GetFloat(string sProperty) { float f; return m_vFloats.TryGetValue(sProperty, out f) ? f : 0f; }

		public bool HasProperty(string sProperty)
		{
			// Unity answers from the shader's declared properties. Here the answer is true only
			// for textures, colors or floats already set, and always for "_Color" and "_MainTex".
			return m_vTextures.ContainsKey(sProperty) || m_vColors.ContainsKey(sProperty) || m_vFloats.ContainsKey(sProperty) || sProperty == "_Color" || sProperty == "_MainTex";
		}

		public void EnableKeyword(string sKeyword) { if (!m_vKeywords.Contains(sKeyword)) m_vKeywords.Add(sKeyword); }
		public void DisableKeyword(string sKeyword) { m_vKeywords.Remove(sKeyword); }
	}

	#endregion

	#region Meshes

	public sealed class Mesh : Object
	{
		private Vector3[] m_vVertices = new Vector3[0];
		private Vector3[] m_vNormals = new Vector3[0];
		private Vector2[] m_vUv = new Vector2[0];
		private Color[] m_vColors = new Color[0];
		private int[] m_vTriangles = new int[0];
		private Bounds m_pBounds;

		internal override void AfterShallowCopy()
		{
			m_vVertices = (Vector3[])m_vVertices.Clone();
			m_vNormals = (Vector3[])m_vNormals.Clone();
			m_vUv = (Vector2[])m_vUv.Clone();
			m_vColors = (Color[])m_vColors.Clone();
			m_vTriangles = (int[])m_vTriangles.Clone();
		}

		/// <summary>
		/// Setting the vertices updates the bounds, as the engine does.
		/// </summary>
		public Vector3[] vertices
		{
			get { return (Vector3[])m_vVertices.Clone(); }
			set { m_vVertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
		}

		public Vector3[] normals { get { return (Vector3[])m_vNormals.Clone(); } set { m_vNormals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_vUv.Clone(); } set { m_vUv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_vColors.Clone(); } set { m_vColors = value == null ? new Color[0] : (Color[])value.Clone(); } }
		public int[] triangles { get { return (int[])m_vTriangles.Clone(); } set { m_vTriangles = value == null ? new int[0] : (int[])value.Clone(); } }
		public Bounds bounds { get { return m_pBounds; } set { m_pBounds = value; } }

		public void Clear()
		{
			m_vVertices = new Vector3[0];
			m_vNormals = new Vector3[0];
			m_vUv = new Vector2[0];
			m_vColors = new Color[0];
			m_vTriangles = new int[0];
			m_pBounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_vVertices.Length == 0) { m_pBounds = new Bounds(); return; }
			Bounds pBounds = new Bounds(m_vVertices[0], Vector3.zero);
			foreach (Vector3 v in m_vVertices) pBounds.Encapsulate(v);
			m_pBounds = pBounds;
		}

		/// <summary>
		/// Vertex normals as the normalized sum of the normals of the triangles around each vertex.
		/// </summary>
		public void RecalculateNormals()
		{
			Vector3[] vNormals = new Vector3[m_vVertices.Length];
			for (int i = 0; i + 2 < m_vTriangles.Length; i += 3)
			{
				int a = m_vTriangles[i], b = m_vTriangles[i + 1], c = m_vTriangles[i + 2];
				if (a >= vNormals.Length || b >= vNormals.Length || c >= vNormals.Length) continue;
				Vector3 vNormal = Vector3.Cross(m_vVertices[b] - m_vVertices[a], m_vVertices[c] - m_vVertices[a]);
				vNormals[a] += vNormal;
				vNormals[b] += vNormal;
				vNormals[c] += vNormal;
			}
			for (int i = 0; i < vNormals.Length; i++) vNormals[i] = vNormals[i].normalized;
			m_vNormals = vNormals;
		}

		public void CombineMeshes(CombineInstance[] vCombine) { CombineMeshes(vCombine, true, true); }
		public void CombineMeshes(CombineInstance[] vCombine, bool bMergeSubMeshes) { CombineMeshes(vCombine, bMergeSubMeshes, true); }

		/// <summary>
		/// This mesh becomes the given meshes put together (their vertices moved by their matrices).
		/// </summary>
		public void CombineMeshes(CombineInstance[] vCombine, bool bMergeSubMeshes, bool bUseMatrices)
		{
			// Unlike Unity, this stub ignores bMergeSubMeshes because its meshes hold no
			// submeshes, and the combined mesh always has an empty color array.
			List<Vector3> vVertices = new List<Vector3>();
			List<Vector3> vNormals = new List<Vector3>();
			List<Vector2> vUv = new List<Vector2>();
			List<int> vTriangles = new List<int>();
			foreach (CombineInstance pPart in vCombine)
			{
				if (pPart.mesh == null) continue;
				int iOffset = vVertices.Count;
				Mesh pMesh = pPart.mesh;
				for (int i = 0; i < pMesh.m_vVertices.Length; i++)
				{
					vVertices.Add(bUseMatrices ? pPart.transform.MultiplyPoint3x4(pMesh.m_vVertices[i]) : pMesh.m_vVertices[i]);
					Vector3 vNormal = i < pMesh.m_vNormals.Length ? pMesh.m_vNormals[i] : Vector3.zero;
					vNormals.Add(bUseMatrices ? pPart.transform.MultiplyVector(vNormal).normalized : vNormal);
					vUv.Add(i < pMesh.m_vUv.Length ? pMesh.m_vUv[i] : Vector2.zero);
				}
				foreach (int iIndex in pMesh.m_vTriangles) vTriangles.Add(iIndex + iOffset);
			}
			m_vVertices = vVertices.ToArray();
			m_vNormals = vNormals.ToArray();
			m_vUv = vUv.ToArray();
			m_vColors = new Color[0];
			m_vTriangles = vTriangles.ToArray();
			RecalculateBounds();
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class MeshFilter : Component
	{
		private Mesh m_pMesh;

		public Mesh sharedMesh { get { return m_pMesh; } set { m_pMesh = value; } }

		public Mesh mesh
		{
			get
			{
				// Unity's mesh getter gives the filter its own copy of the shared mesh on first
				// access. Here it returns the same object as sharedMesh, and makes a new mesh only
				// when there is none.
				if (m_pMesh == null) m_pMesh = new Mesh();
				return m_pMesh;
			}
			set { m_pMesh = value; }
		}
	}

	/// <summary>
	/// Static batching merges meshes for drawing; nothing is drawn here.
	/// </summary>
	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject pStaticBatchRoot) { }
		public static void Combine(GameObject[] vObjects, GameObject pStaticBatchRoot) { }
	}

	#endregion

	#region Renderers

	public class Renderer : Component
	{
		private Material[] m_vMaterials = new Material[0];
		private bool m_bMaterialsInstanced;

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public bool useLightProbes { get; set; }
		/// <summary>
		/// Always false in this stub, unlike Unity, where it is true while any camera sees the
		/// renderer.
		/// </summary>
		public bool isVisible { get { return false; } }

		internal override void AfterShallowCopy()
		{
			m_vMaterials = (Material[])m_vMaterials.Clone();
			m_bMaterialsInstanced = false;
		}

		public Material sharedMaterial
		{
			get { return m_vMaterials.Length > 0 ? m_vMaterials[0] : null; }
			set { SetFirst(value); }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_vMaterials.Clone(); }
			set { m_vMaterials = value == null ? new Material[0] : (Material[])value.Clone(); m_bMaterialsInstanced = false; }
		}

		/// <summary>
		/// This renderer's own copy of its material (made on first use, as the engine does).
		/// </summary>
		public Material material
		{
			get { InstanceMaterials(); return sharedMaterial; }
			set { SetFirst(value); m_bMaterialsInstanced = true; }
		}

		public Material[] materials
		{
			get { InstanceMaterials(); return (Material[])m_vMaterials.Clone(); }
			set { sharedMaterials = value; m_bMaterialsInstanced = true; }
		}

		private void SetFirst(Material pMaterial)
		{
			if (m_vMaterials.Length == 0) m_vMaterials = new Material[1];
			m_vMaterials[0] = pMaterial;
		}

		private void InstanceMaterials()
		{
			if (m_bMaterialsInstanced) return;
			m_bMaterialsInstanced = true;
			if (m_vMaterials.Length == 0) m_vMaterials = new Material[] { new Material("Default-Diffuse") };
			for (int i = 0; i < m_vMaterials.Length; i++)
			{
				if (m_vMaterials[i] == null) continue;
				Material pCopy = new Material(m_vMaterials[i]);
				pCopy.name = m_vMaterials[i].name + " (Instance)";
				m_vMaterials[i] = pCopy;
			}
		}

		/// <summary>
		/// World box of what is drawn: the mesh's box moved into the world, or a point at the object.
		/// </summary>
		public virtual Bounds bounds
		{
			get
			{
				MeshFilter pFilter = GetComponent<MeshFilter>();
				Mesh pMesh = pFilter == null ? null : pFilter.sharedMesh;
				if (pMesh == null) return new Bounds(transform.position, Vector3.zero);
				return WorldBounds(pMesh.bounds);
			}
		}

		internal Bounds WorldBounds(Bounds pLocal)
		{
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

	public class MeshRenderer : Renderer
	{
		/// <summary>
		/// A text mesh is measured from its text (a plain estimate: half-square characters of the line
		/// height), since no font is laid out here.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				TextMesh pText = GetComponent<TextMesh>();
				if (pText == null) return base.bounds;
				return WorldBounds(pText.LocalBounds());
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public override Bounds bounds
		{
			get { return sharedMesh == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(sharedMesh.bounds); }
		}
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
	}

	public class ParticleRenderer : Renderer
	{
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	#endregion

	#region Camera and light

	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }

		/// <summary>
		/// Old name of farClipPlane.
		/// </summary>
		public float far { get { return farClipPlane; } set { farClipPlane = value; } }

		/// <summary>
		/// Unlike Unity, aspect cannot be set here and always follows the fixed screen, giving 1280
		/// / 720 ≈ 1.78. The pixelRect setter ignores its value, so the rect stays the full screen.
		/// </summary>
		public float aspect { get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; } }
		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } set { } }

		public float GetScreenWidth() { return Screen.width; }
		public float GetScreenHeight() { return Screen.height; }

		/// <summary>
		/// The first enabled camera tagged "MainCamera".
		/// </summary>
		public static Camera main
		{
			get
			{
				foreach (Camera pCamera in allCameras)
					if (pCamera.tag == "MainCamera") return pCamera;
				return null;
			}
		}

		public static Camera mainCamera { get { return main; } }

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> vCameras = new List<Camera>();
				foreach (Camera pCamera in Object.FindObjectsOfType<Camera>())
					if (pCamera.enabled) vCameras.Add(pCamera);
				return vCameras.ToArray();
			}
		}

		#region Projection

		/// <summary>
		/// Half the view's width and height at one unit of distance (perspective) or in total (orthographic).
		/// </summary>
		private Vector2 HalfExtents()
		{
			float fHalfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(fHalfHeight * aspect, fHalfHeight);
		}

		private Vector2 ToViewport(Vector3 vScreen)
		{
			return new Vector2(Screen.width == 0 ? 0f : 2f * vScreen.x / Screen.width - 1f, Screen.height == 0 ? 0f : 2f * vScreen.y / Screen.height - 1f);
		}

		/// <summary>
		/// The world point at the screen position (x, y in pixels) and z units in front of the camera.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 vScreen)
		{
			Vector2 vView = ToViewport(vScreen);
			Vector2 vHalf = HalfExtents();
			Vector3 vLocal = orthographic
				? new Vector3(vView.x * vHalf.x, vView.y * vHalf.y, vScreen.z)
				: new Vector3(vView.x * vHalf.x * vScreen.z, vView.y * vHalf.y * vScreen.z, vScreen.z);
			return transform.position + transform.rotation * vLocal;
		}

		/// <summary>
		/// The screen position (pixels) of a world point; z is its distance in front of the camera.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 vWorld)
		{
			Vector3 vLocal = Quaternion.Inverse(transform.rotation) * (vWorld - transform.position);
			Vector2 vHalf = HalfExtents();
			float fX, fY;
			if (orthographic || vLocal.z == 0f)
			{
				fX = vHalf.x == 0f ? 0f : vLocal.x / vHalf.x;
				fY = vHalf.y == 0f ? 0f : vLocal.y / vHalf.y;
			}
			else
			{
				fX = vLocal.x / (vLocal.z * vHalf.x);
				fY = vLocal.y / (vLocal.z * vHalf.y);
			}
			return new Vector3((fX + 1f) * 0.5f * Screen.width, (fY + 1f) * 0.5f * Screen.height, vLocal.z);
		}

		/// <summary>
		/// The ray from the near plane through the screen position.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 vScreen)
		{
			Vector2 vView = ToViewport(vScreen);
			Vector2 vHalf = HalfExtents();
			if (orthographic)
			{
				Vector3 vOrigin = transform.position + transform.rotation * new Vector3(vView.x * vHalf.x, vView.y * vHalf.y, nearClipPlane);
				return new Ray(vOrigin, transform.forward);
			}
			Vector3 vDirection = transform.rotation * new Vector3(vView.x * vHalf.x, vView.y * vHalf.y, 1f);
			return new Ray(transform.position + vDirection * nearClipPlane, vDirection);
		}

		#endregion
	}

	public sealed class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
	}

	#endregion

	#region Text

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum TextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	public sealed class Font : Object
	{
		public Material material { get; set; }

		/// <summary>
		/// Puts glyphs in the font texture for drawing; nothing is drawn here.
		/// </summary>
		public void RequestCharactersInTexture(string sCharacters, int iSize, FontStyle eStyle) { }
	}

	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		private const int DEFAULT_FONT_SIZE = 16;

		public string text { get; set; } = "Hello World";
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public float offsetZ { get; set; }
		public TextAlignment alignment { get; set; }
		public TextAnchor anchor { get; set; }
		public float characterSize { get; set; } = 1f;
		public float lineSpacing { get; set; } = 1f;
		public float tabSize { get; set; } = 4f;
		public bool richText { get; set; } = true;
		public Color color { get; set; } = Color.white;

		/// <summary>
		/// The text's box in local space placed by the anchor; lines are a tenth of the font size times the
		/// character size high and characters half as wide.
		/// </summary>
		internal Bounds LocalBounds()
		{
			string sText = text ?? "";
			if (richText) sText = System.Text.RegularExpressions.Regex.Replace(sText, "<[^>]*>", "");
			if (sText.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
			string[] vLines = sText.Split('\n');
			int iLongest = 0;
			foreach (string sLine in vLines) iLongest = Math.Max(iLongest, sLine.Length);
			float fLineHeight = characterSize * (fontSize > 0 ? fontSize : DEFAULT_FONT_SIZE) * 0.1f;
			float fWidth = iLongest * fLineHeight * 0.5f;
			float fHeight = vLines.Length * fLineHeight * lineSpacing;
			int iAnchor = (int)anchor;
			float fX = iAnchor % 3 == 0 ? fWidth * 0.5f : (iAnchor % 3 == 1 ? 0f : -fWidth * 0.5f);
			float fY = iAnchor / 3 == 0 ? -fHeight * 0.5f : (iAnchor / 3 == 1 ? 0f : fHeight * 0.5f);
			return new Bounds(new Vector3(fX, fY, 0f), new Vector3(fWidth, fHeight, 0f));
		}
	}

	#endregion

	#region Screen, device and quality

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	/// <summary>
	/// A fixed landscape phone screen.
	/// </summary>
	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }

		public static Resolution currentResolution
		{
			get
			{
				Resolution pResolution = new Resolution();
				pResolution.width = width;
				pResolution.height = height;
				return pResolution;
			}
		}
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3,
	}

	/// <summary>
	/// Fixed values of the stand-in device; the unique identifier is made once and kept in the data folder.
	/// </summary>
	public static class SystemInfo
	{
		private const string DEVICE_ID_FILE = "device-id.txt";

		public static string deviceName { get { return "Stand-in device"; } }
		public static string deviceModel { get { return "Stand-in model"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS 4.4"; } }
		public static string processorType { get { return "ARMv7 VFPv3 NEON"; } }
		public static int processorCount { get { return 4; } }
		public static int systemMemorySize { get { return 2048; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static string graphicsDeviceVersion { get { return "OpenGL ES 2.0"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static int graphicsPixelFillrate { get { return -1; } }

		public static string deviceUniqueIdentifier
		{
			get
			{
				string sFile = Path.Combine(Application.persistentDataPath, DEVICE_ID_FILE);
				if (File.Exists(sFile)) return File.ReadAllText(sFile).Trim();
				string sId = Guid.NewGuid().ToString("N");
				File.WriteAllText(sFile, sId);
				return sId;
			}
		}
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2,
	}

	public enum BlendWeights
	{
		OneBone = 1,
		TwoBones = 2,
		FourBones = 4,
	}

	public enum ShadowProjection
	{
		CloseFit = 0,
		StableFit = 1,
	}

	/// <summary>
	/// Quality settings: held as set.
	/// </summary>
	public static class QualitySettings
	{
		private static int s_iLevel = 3;

		public static int GetQualityLevel() { return s_iLevel; }
		/// <summary>
		/// Only the index changes here. Unity also applies that level's settings, but in this stub
		/// the properties below keep their own values.
		/// </summary>
		public static void SetQualityLevel(int iIndex) { s_iLevel = iIndex; }
		public static void SetQualityLevel(int iIndex, bool bApplyExpensiveChanges) { s_iLevel = iIndex; }

		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static int antiAliasing { get; set; }
		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
		public static float lodBias { get; set; } = 1f;
		public static int masterTextureLimit { get; set; }
		public static int maximumLODLevel { get; set; }
		public static int particleRaycastBudget { get; set; } = 256;
		public static int pixelLightCount { get; set; } = 2;
		public static int shadowCascades { get; set; } = 1;
		public static float shadowDistance { get; set; } = 40f;
		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
		public static int vSyncCount { get; set; } = 1;
	}

	#endregion
}
