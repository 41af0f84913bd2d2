// Stand-in for the EZ GUI asset (Above & Beyond Software, SpriteManager 2 part): SimpleSprite, a
// sprite showing one rectangle of a texture. It holds its texture (set directly or loaded from
// the game's resources), the texture's pixel size (pixelsPerUV) and the shown rectangle.
using UnityEngine;

public class SimpleSprite : SpriteRoot
{
	/// <summary>
	/// Lower left pixel of the shown rectangle in the texture.
	/// </summary>
	public Vector2 lowerLeftPixel = Vector2.zero;

	/// <summary>
	/// Pixel size of the texture: a UV distance of 1 is this many pixels.
	/// </summary>
	public Vector2 pixelsPerUV = Vector2.one;

	/// <summary>
	/// Shown rectangle in UV space.
	/// </summary>
	protected Rect m_UVRect = new Rect( 0f, 0f, 1f, 1f );

	protected Texture2D m_pTexture = null;

	/// <summary>
	/// True when m_pTexture was loaded from the resources by LoadAssetTexture.
	/// </summary>
	protected bool m_bAssetTexture = false;

	public override void Start()
	{
		base.Start();
		InitUVs();
		UpdateUVs();
	}

	#region Texture
	public Texture2D GetTexture()
	{
		return m_pTexture;
	}

	/// <summary>
	/// Shows the texture; the shown rectangle is worked out again for its size.
	/// </summary>
	public void SetTexture( Texture2D pTexture )
	{
		m_pTexture = pTexture;
		Renderer r = GetComponent<Renderer>();
		if ( r != null && r.material != null )
		{
			r.material.mainTexture = pTexture;
		}
		InitUVs();
		UpdateUVs();
	}

	/// <summary>
	/// Shows pTexture, or the texture at sPath in the game's resources when pTexture is null.
	/// With bPixelPerfect the sprite takes the texture's pixel size. False when there is no
	/// texture.
	/// </summary>
	public bool LoadAssetTexture( string sPath, Texture2D pTexture = null, bool bPixelPerfect = false )
	{
		bool bFromResources = false;
		if ( pTexture == null )
		{
			if ( string.IsNullOrEmpty( sPath ) )
			{
				return false;
			}
			pTexture = Resources.Load( sPath, typeof( Texture2D ) ) as Texture2D;
			bFromResources = true;
		}
		if ( pTexture == null )
		{
			return false;
		}
		UnloadAssetTexture();
		SetTexture( pTexture );
		m_bAssetTexture = bFromResources;
		if ( bPixelPerfect )
		{
			SetPixelDimensions( pixelsPerUV );
		}
		return true;
	}

	public bool LoadAssetTexture( string sPath, bool bPixelPerfect )
	{
		return LoadAssetTexture( sPath, null, bPixelPerfect );
	}

	/// <summary>
	/// Lets go of a texture that LoadAssetTexture loaded from the resources.
	/// </summary>
	public void UnloadAssetTexture()
	{
		if ( m_pTexture != null && m_bAssetTexture )
		{
			Texture2D pTexture = m_pTexture;
			m_pTexture = null;
			Resources.UnloadAsset( pTexture );
		}
		m_bAssetTexture = false;
	}
	#endregion Texture

	#region UVs
	/// <summary>
	/// Takes the texture's pixel size and works out the shown rectangle from lowerLeftPixel and
	/// pixelDimensions (the whole texture when no pixel size is set).
	/// </summary>
	public void InitUVs()
	{
		if ( m_pTexture != null )
		{
			pixelsPerUV = new Vector2( m_pTexture.width, m_pTexture.height );
		}
		if ( pixelsPerUV.x <= 0f || pixelsPerUV.y <= 0f )
		{
			pixelsPerUV = Vector2.one;
		}
		Vector2 vPixels = pixelDimensions;
		if ( vPixels.x <= 0f || vPixels.y <= 0f )
		{
			vPixels = pixelsPerUV;
		}
		m_UVRect = new Rect( lowerLeftPixel.x / pixelsPerUV.x, lowerLeftPixel.y / pixelsPerUV.y, vPixels.x / pixelsPerUV.x, vPixels.y / pixelsPerUV.y );
	}

	public void UpdateUVs()
	{
		spriteMesh.UpdateUVs();
	}

	public override Rect GetFrameUVs()
	{
		return m_UVRect;
	}

	public void SetOffset( Vector3 vOffset )
	{
		offset = vOffset;
		UpdateUVs();
	}
	#endregion UVs

	public override void Clear()
	{
		base.Clear();
		UnloadAssetTexture();
		m_pTexture = null;
	}
}
