// Stand-in for the EZ GUI asset (Above & Beyond Software, SpriteManager 2 part): the mesh data of
// a sprite. It keeps the four corner colours, the corners from the sprite's size and anchor, and
// the shown part of the texture from its truncation; nothing is uploaded or drawn.
using UnityEngine;

public class SpriteMesh
{
	protected SpriteRoot m_pSprite;

	/// <summary>
	/// Corner colours: upper left, lower left, lower right, upper right.
	/// </summary>
	public Color[] colors = new Color[] { Color.white, Color.white, Color.white, Color.white };

	/// <summary>
	/// Corners in local space, same order as the colours.
	/// </summary>
	public Vector3[] vertices = new Vector3[4];

	/// <summary>
	/// Shown part of the texture in UV space: the sprite's frame less its truncation.
	/// </summary>
	public Rect uvRect = new Rect( 0f, 0f, 1f, 1f );

	public SpriteMesh( SpriteRoot pSprite )
	{
		m_pSprite = pSprite;
	}

	public SpriteRoot sprite
	{
		get { return m_pSprite; }
	}

	public void UpdateColors( Color ul, Color ll, Color lr, Color ur )
	{
		colors[0] = ul;
		colors[1] = ll;
		colors[2] = lr;
		colors[3] = ur;
	}

	/// <summary>
	/// Rebuilds the corners and the shown part from the sprite's size, anchor and truncation.
	/// </summary>
	public void UpdateUVs()
	{
		if ( m_pSprite == null )
		{
			return;
		}
		float fLeft = 1f - m_pSprite.GetTruncation( 2 );
		float fRight = m_pSprite.GetTruncation( 3 );
		float fBottom = 1f - m_pSprite.GetTruncation( 1 );
		float fTop = m_pSprite.GetTruncation( 0 );
		Rect shown = new Rect( fLeft, fBottom, Mathf.Max( 0f, fRight - fLeft ), Mathf.Max( 0f, fTop - fBottom ) );
		Rect frame = m_pSprite.GetFrameUVs();
		uvRect = new Rect( frame.x + frame.width * shown.x, frame.y + frame.height * shown.y, frame.width * shown.width, frame.height * shown.height );

		float w = m_pSprite.width;
		float h = m_pSprite.height;
		float x0;
		float y0;
		switch ( m_pSprite.GetAlignment( 0 ) )
		{
			case ContainerAlignment.Alignment_Type.Left: x0 = 0f; break;
			case ContainerAlignment.Alignment_Type.Right: x0 = -w; break;
			default: x0 = -w * 0.5f; break;
		}
		switch ( m_pSprite.GetAlignment( 1 ) )
		{
			case ContainerAlignment.Alignment_Type.Upper: y0 = -h; break;
			case ContainerAlignment.Alignment_Type.Lower: y0 = 0f; break;
			default: y0 = -h * 0.5f; break;
		}
		x0 += m_pSprite.offset.x;
		y0 += m_pSprite.offset.y;
		float xl = x0 + w * shown.xMin;
		float xr = x0 + w * shown.xMax;
		float yb = y0 + h * shown.yMin;
		float yt = y0 + h * shown.yMax;
		vertices[0] = new Vector3( xl, yt, 0f );
		vertices[1] = new Vector3( xl, yb, 0f );
		vertices[2] = new Vector3( xr, yb, 0f );
		vertices[3] = new Vector3( xr, yt, 0f );
	}
}
