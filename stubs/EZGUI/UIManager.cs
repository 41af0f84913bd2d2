// Stand-in for the EZ GUI asset (Above & Beyond Software): UIManager, the one object that owns
// the UI cameras and the input state: input locks (counted), whether a pointer hit the UI this
// frame, the drag threshold, and the keyboard opened on a text field (the game's
// RenrenorKeyboardBase). It makes itself on first use, as EZ GUI's does.
using UnityEngine;

public class UIManager : MonoBehaviour
{
	protected static UIManager s_pInstance = null;

	/// <summary>
	/// The cameras that see the UI; the first is the default.
	/// </summary>
	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];

	[SerializeField]
	protected Camera m_pRayCamera;

	/// <summary>
	/// Screen distance, in pixels, a finger must move before a touch counts as a drag.
	/// </summary>
	public float dragThreshold = 8f;

	protected int m_iInputLocks = 0;
	protected int m_iLastHitFrame = -1;
	protected static RenrenorKeyboardBase s_pKeyboard = null;

	#region Instance
	public static UIManager instance
	{
		get
		{
			if ( s_pInstance == null )
			{
				s_pInstance = (UIManager)FindObjectOfType( typeof( UIManager ) );
				if ( s_pInstance == null )
				{
					GameObject go = new GameObject( "UIManager" );
					s_pInstance = go.AddComponent<UIManager>();
				}
			}
			return s_pInstance;
		}
	}

	public static bool HasInstance()
	{
		return s_pInstance != null;
	}

	/// <summary>
	/// True when a UIManager is in the scene, without making one.
	/// </summary>
	public static bool Exists()
	{
		if ( s_pInstance == null )
		{
			s_pInstance = (UIManager)FindObjectOfType( typeof( UIManager ) );
		}
		return s_pInstance != null;
	}

	/// <summary>
	/// Forgets the instance and the keyboard (game restart).
	/// </summary>
	public static void Clear()
	{
		s_pInstance = null;
		s_pKeyboard = null;
	}

	protected virtual void Awake()
	{
		if ( s_pInstance == null )
		{
			s_pInstance = this;
		}
	}

	protected virtual void OnDestroy()
	{
		if ( s_pInstance == this )
		{
			s_pInstance = null;
		}
	}
	#endregion Instance

	#region Cameras
	/// <summary>
	/// The first UI camera. A UIManager set up without one takes the main camera; null when there
	/// is none either.
	/// </summary>
	public EZCameraSettings GetDefaultUICamera()
	{
		if ( uiCameras == null || uiCameras.Length == 0 )
		{
			Camera pMain = Camera.main;
			if ( pMain == null )
			{
				return null;
			}
			EZCameraSettings pSettings = new EZCameraSettings();
			pSettings.camera = pMain;
			uiCameras = new EZCameraSettings[] { pSettings };
		}
		return uiCameras[0];
	}

	/// <summary>
	/// Camera the pointer's rays are cast from: the default UI camera unless one was set.
	/// </summary>
	public Camera rayCamera
	{
		get
		{
			if ( m_pRayCamera == null )
			{
				EZCameraSettings pSettings = GetDefaultUICamera();
				if ( pSettings != null )
				{
					m_pRayCamera = pSettings.camera;
				}
			}
			return m_pRayCamera;
		}
		set { m_pRayCamera = value; }
	}
	#endregion Cameras

	#region Input
	public void LockInput()
	{
		m_iInputLocks++;
	}

	/// <summary>
	/// Takes one lock off; input is free when every lock is off.
	/// </summary>
	public void UnlockInput()
	{
		if ( m_iInputLocks > 0 )
		{
			m_iInputLocks--;
		}
	}

	public bool IsInputLocked()
	{
		return m_iInputLocks > 0;
	}

	/// <summary>
	/// Called by a control that takes pointer input.
	/// </summary>
	public void OnPointerHitUI()
	{
		m_iLastHitFrame = Time.frameCount;
	}

	/// <summary>
	/// True when a pointer reached a control in this frame.
	/// </summary>
	public bool DidAnyPointerHitUI()
	{
		return m_iLastHitFrame == Time.frameCount;
	}
	#endregion Input

	#region Keyboard
	/// <summary>
	/// Opens the game's keyboard on a text field.
	/// </summary>
	public void OpenKeyboard( UITextField field, string sText, int iMaxLength, bool bMultiline, bool bSecure )
	{
		s_pKeyboard = RenrenorKeyboardBase.Open( sText, field, iMaxLength, bMultiline, bSecure );
	}

	public static bool IsKeyboradOpen()
	{
		return s_pKeyboard != null && s_pKeyboard.active;
	}
	#endregion Keyboard
}
