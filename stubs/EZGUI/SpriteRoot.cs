// Stand-in for the EZ GUI asset (Above & Beyond Software, SpriteManager 2 part): SpriteRoot, the
// base of every sprite. It holds what a sprite shows (size, anchor, colour, pixel size, size
// scale, truncation, hidden state, camera) and keeps its SpriteMesh in step; nothing is drawn.
using UnityEngine;

/// <summary>
/// A sprite is drawn by the mesh renderer on its object (hidden by turning it off).
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SpriteRoot : MonoBehaviour, IColorable, IContainerItem, IUseCamera
{
	/// <summary>
	/// Where the transform position sits on the sprite.
	/// </summary>
	public enum ANCHOR_METHOD
	{
		UPPER_LEFT,
		UPPER_CENTER,
		UPPER_RIGHT,
		MIDDLE_LEFT,
		MIDDLE_CENTER,
		MIDDLE_RIGHT,
		BOTTOM_LEFT,
		BOTTOM_CENTER,
		BOTTOM_RIGHT,
		TEXTURE_OFFSET
	}

	#region Fields
	/// <summary>
	/// Size in local units.
	/// </summary>
	public float width = 0f;
	public float height = 0f;

	public ANCHOR_METHOD anchor = ANCHOR_METHOD.MIDDLE_CENTER;

	public Vector3 offset = Vector3.zero;

	public Color color = Color.white;

	/// <summary>
	/// When set, the size follows the pixel size on screen through the render camera.
	/// </summary>
	public bool pixelPerfect = false;

	/// <summary>
	/// Size on screen, in pixels.
	/// </summary>
	public Vector2 pixelDimensions = Vector2.zero;

	/// <summary>
	/// Factor on the size; the size at factor 1 is kept apart.
	/// </summary>
	public Vector2 m_SizeScale = Vector2.one;

	public Camera renderCamera;

	public bool ignoreClipping = false;

	protected bool m_bHidden = false;
	protected bool m_started = false;
	protected Vector2 m_vUnscaledSize;
	protected Vector2? m_vStartSizeScale = null;
	protected Vector3? m_vStartPosition = null;
	protected float m_fWorldUnitsPerScreenPixel = 1f;

	/// <summary>
	/// Shown share of each side, 1 when not truncated.
	/// </summary>
	protected float m_fTruncateTop = 1f;
	protected float m_fTruncateBottom = 1f;
	protected float m_fTruncateLeft = 1f;
	protected float m_fTruncateRight = 1f;

	protected Rect3D m_ClippingRect;
	protected bool m_bClipped = false;

	protected SpriteMesh m_pSpriteMesh;
	protected Transform m_tTransform;
	#endregion Fields

	#region Life cycle
	protected virtual void Awake()
	{
		m_vUnscaledSize = new Vector2( SafeDivide( width, m_SizeScale.x ), SafeDivide( height, m_SizeScale.y ) );
		if ( !m_vStartSizeScale.HasValue )
		{
			m_vStartSizeScale = m_SizeScale;
		}
		GetStartPosition();
		spriteMesh.UpdateColors( color, color, color, color );
	}

	public virtual void Start()
	{
		if ( m_started )
		{
			return;
		}
		m_started = true;

		if ( renderCamera == null && UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 )
		{
			renderCamera = UIManager.instance.GetDefaultUICamera().camera;
		}
		SetCamera( renderCamera );

	}

	public virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Puts the sprite back to an empty state.
	/// </summary>
	public virtual void Clear()
	{
		SetColor( Color.white );
		m_fTruncateTop = m_fTruncateBottom = m_fTruncateLeft = m_fTruncateRight = 1f;
		spriteMesh.UpdateUVs();
	}

	/// <summary>
	/// Releases what the sprite holds before it is destroyed.
	/// </summary>
	public virtual void Delete()
	{
		m_pSpriteMesh = null;
	}
	#endregion Life cycle

	#region Transform
	public Transform GetTransform()
	{
		if ( m_tTransform == null )
		{
			m_tTransform = transform;
		}
		return m_tTransform;
	}

	/// <summary>
	/// Local position the sprite had when it woke; later moves do not change it.
	/// </summary>
	public Vector3 GetStartPosition()
	{
		if ( !m_vStartPosition.HasValue )
		{
			m_vStartPosition = GetTransform().localPosition;
		}
		return m_vStartPosition.Value;
	}
	#endregion Transform

	#region Mesh
	public SpriteMesh spriteMesh
	{
		get
		{
			if ( m_pSpriteMesh == null )
			{
				m_pSpriteMesh = new SpriteMesh( this );
			}
			return m_pSpriteMesh;
		}
	}

	/// <summary>
	/// Part of the texture the sprite's frame covers, in UV space.
	/// </summary>
	public virtual Rect GetFrameUVs()
	{
		return new Rect( 0f, 0f, 1f, 1f );
	}
	#endregion Mesh

	#region Color
	public Color Color
	{
		get { return color; }
		set { SetColor( value ); }
	}

	public virtual void SetColor( Color c )
	{
		color = c;
		spriteMesh.UpdateColors( color, color, color, color );
	}

	public virtual void SetColorAlpha( float a )
	{
		Color c = color;
		c.a = a;
		SetColor( c );
	}

	/// <summary>
	/// Takes the RGB of c and keeps the sprite's alpha.
	/// </summary>
	public virtual void SetColorRGB( Color c )
	{
		c.a = color.a;
		SetColor( c );
	}
	#endregion Color

	#region Size
	public virtual void SetSize( float w, float h )
	{
		width = w;
		height = h;
		m_vUnscaledSize = new Vector2( SafeDivide( w, m_SizeScale.x ), SafeDivide( h, m_SizeScale.y ) );
		spriteMesh.UpdateUVs();
	}

	public void SetSize( Vector2 vSize )
	{
		SetSize( vSize.x, vSize.y );
	}

	/// <summary>
	/// Width and height in local units; z is 0.
	/// </summary>
	public virtual Vector3 GetSize()
	{
		return new Vector3( width, height, 0f );
	}

	public float GetWidth()
	{
		return width;
	}

	public float GetHeight()
	{
		return height;
	}

	/// <summary>
	/// Pixel size on screen. Setting it resizes the sprite to cover that many pixels.
	/// </summary>
	public Vector2 PixelSize
	{
		get { return pixelDimensions; }
		set { SetPixelDimensions( value ); }
	}

	public virtual void SetPixelDimensions( Vector2 vPixels )
	{
		pixelDimensions = vPixels;
		CalcSizeFromPixels();
	}

	/// <summary>
	/// Unscaled size from the pixel size and the size of a screen pixel at the sprite's depth.
	/// </summary>
	protected void CalcSizeFromPixels()
	{
		m_vUnscaledSize = new Vector2( pixelDimensions.x * m_fWorldUnitsPerScreenPixel, pixelDimensions.y * m_fWorldUnitsPerScreenPixel );
		width = m_vUnscaledSize.x * m_SizeScale.x;
		height = m_vUnscaledSize.y * m_SizeScale.y;
		spriteMesh.UpdateUVs();
	}

	public virtual void SetSizeScale( Vector2 vScale )
	{
		if ( !m_vStartSizeScale.HasValue )
		{
			m_vStartSizeScale = m_SizeScale;
		}
		m_SizeScale = vScale;
		width = m_vUnscaledSize.x * vScale.x;
		height = m_vUnscaledSize.y * vScale.y;
		spriteMesh.UpdateUVs();
	}

	public void SetSizeScale( float x, float y )
	{
		SetSizeScale( new Vector2( x, y ) );
	}

	public Vector2 GetSizeScale()
	{
		return m_SizeScale;
	}

	/// <summary>
	/// The size scale the sprite had when it was loaded.
	/// </summary>
	public Vector2 GetStartSizeScale()
	{
		if ( !m_vStartSizeScale.HasValue )
		{
			m_vStartSizeScale = m_SizeScale;
		}
		return m_vStartSizeScale.Value;
	}

	protected static float SafeDivide( float a, float b )
	{
		return b == 0f ? a : a / b;
	}
	#endregion Size

	#region Truncation
	/// <summary>
	/// Shows only the given share (0 to 1) of the sprite, cut from the top.
	/// </summary>
	public void TruncateTop( float fPercent )
	{
		m_fTruncateTop = Mathf.Clamp01( fPercent );
		spriteMesh.UpdateUVs();
	}

	public void TruncateBottom( float fPercent )
	{
		m_fTruncateBottom = Mathf.Clamp01( fPercent );
		spriteMesh.UpdateUVs();
	}

	public void TruncateRight( float fPercent )
	{
		m_fTruncateRight = Mathf.Clamp01( fPercent );
		spriteMesh.UpdateUVs();
	}

	/// <summary>
	/// Shown share of a side: 0 top, 1 bottom, 2 left, 3 right.
	/// </summary>
	public float GetTruncation( int iSide )
	{
		switch ( iSide )
		{
			case 0: return m_fTruncateTop;
			case 1: return m_fTruncateBottom;
			case 2: return m_fTruncateLeft;
			default: return m_fTruncateRight;
		}
	}

	#endregion Truncation

	#region Clipping
	public virtual Rect3D ClippingRect
	{
		get { return m_ClippingRect; }
		set
		{
			if ( ignoreClipping )
			{
				return;
			}
			m_ClippingRect = value;
			m_bClipped = true;
		}
	}

	public virtual bool Clipped
	{
		get { return m_bClipped; }
		set
		{
			if ( ignoreClipping && value )
			{
				return;
			}
			m_bClipped = value;
		}
	}

	public virtual void Unclip()
	{
		m_bClipped = false;
	}
	#endregion Clipping

	#region Visibility
	/// <summary>
	/// Hides or shows the sprite's renderer; the object stays active.
	/// </summary>
	public virtual void Hide( bool bHide )
	{
		m_bHidden = bHide;
		Renderer r = GetComponent<Renderer>();
		if ( r != null )
		{
			r.enabled = !bHide;
		}
	}

	public bool IsHidden()
	{
		return m_bHidden;
	}
	#endregion Visibility

	#region Camera
	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { SetCamera( value ); }
	}

	/// <summary>
	/// Measures a screen pixel at the sprite's depth; a pixel-perfect sprite is resized.
	/// </summary>
	public virtual void SetCamera( Camera c )
	{
		if ( c == null )
		{
			return;
		}
		renderCamera = c;
		Plane hPlane = new Plane( c.transform.forward, c.transform.position );
		float fDist = hPlane.GetDistanceToPoint( transform.position );
		float fUnits = Vector3.Distance( c.ScreenToWorldPoint( new Vector3( 0f, 1f, fDist ) ), c.ScreenToWorldPoint( new Vector3( 0f, 0f, fDist ) ) );
		if ( fUnits > 0f && !float.IsNaN( fUnits ) && !float.IsInfinity( fUnits ) )
		{
			m_fWorldUnitsPerScreenPixel = fUnits;
		}
		if ( pixelPerfect )
		{
			CalcSizeFromPixels();
		}
	}

	public virtual void UpdateCamera()
	{
		SetCamera( renderCamera );
	}
	#endregion Camera

	#region Alignment
	public ContainerAlignment.Alignment_Type GetAlignment( int axis )
	{
		if ( axis == 0 )
		{
			switch ( anchor )
			{
				case ANCHOR_METHOD.UPPER_LEFT:
				case ANCHOR_METHOD.MIDDLE_LEFT:
				case ANCHOR_METHOD.BOTTOM_LEFT:
					return ContainerAlignment.Alignment_Type.Left;
				case ANCHOR_METHOD.UPPER_RIGHT:
				case ANCHOR_METHOD.MIDDLE_RIGHT:
				case ANCHOR_METHOD.BOTTOM_RIGHT:
					return ContainerAlignment.Alignment_Type.Right;
			}
		}
		else if ( axis == 1 )
		{
			switch ( anchor )
			{
				case ANCHOR_METHOD.UPPER_LEFT:
				case ANCHOR_METHOD.UPPER_CENTER:
				case ANCHOR_METHOD.UPPER_RIGHT:
					return ContainerAlignment.Alignment_Type.Upper;
				case ANCHOR_METHOD.BOTTOM_LEFT:
				case ANCHOR_METHOD.BOTTOM_CENTER:
				case ANCHOR_METHOD.BOTTOM_RIGHT:
					return ContainerAlignment.Alignment_Type.Lower;
			}
		}
		return ContainerAlignment.Alignment_Type.Center;
	}
	#endregion Alignment

	GameObject IContainerItem.gameObject
	{
		get { return gameObject; }
	}
}
