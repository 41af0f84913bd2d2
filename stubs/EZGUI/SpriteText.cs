// Stand-in for the EZ GUI asset (Above & Beyond Software): SpriteText, a text drawn from font
// sprites, on the game's SpriteTextBase. It lays its text out for real (case, password mask,
// colour tags, word wrap at the maximum width, truncation, the maximum height) with a fixed
// advance of half the character size per character, keeps four colours per character as its mesh
// would, and reports its size; nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A text is drawn by the mesh renderer on its object (hidden by turning it off).
/// </summary>
[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class SpriteText : SpriteTextBase
{
	/// <summary>
	/// Advance of a character as a share of its size.
	/// </summary>
	protected const float CHAR_ADVANCE = 0.5f;

	/// <summary>
	/// Colours per character: upper left, lower left, lower right, upper right.
	/// </summary>
	protected const int COLORS_PER_CHARACTER = 4;

	#region Fields
	protected string m_sDisplayString = string.Empty;
	protected StringBuilder m_sbDisplay = new StringBuilder();

	/// <summary>
	/// Colour of each character of the text once its tags are taken out, null when no tag.
	/// </summary>
	protected List<Color?> m_vTagColors = new List<Color?>();

	/// <summary>
	/// Tag colour of each character of the display string.
	/// </summary>
	protected List<Color?> m_vDisplayTagColors = new List<Color?>();

	protected Color[] m_vMeshColors = new Color[0];
	protected Color? m_cSubColor = null;
	protected float m_fTotalWidth = 0f;
	protected float m_fTotalHeight = 0f;
	protected int m_iLineCount = 0;
	protected bool m_bHidden = false;
	protected bool m_bClipped = false;
	protected Rect3D m_ClippingRect;
	protected IControl m_pParent;
	protected SpriteTextMirror m_pMirror;
	protected bool m_bLayingOut = false;

	/// <summary>
	/// Index in the wrapped text of the next string given to AppendToDisplay.
	/// </summary>
	protected int m_iWrappedSourceIndex = 0;

	/// <summary>
	/// Maps each character of the wrapped text to its character in the text without tags.
	/// </summary>
	protected List<int> m_vWrapSource = new List<int>();
	#endregion Fields

	#region Life cycle
	protected override void Awake()
	{
		base.Awake();
		LayoutText();
	}

	public override void Start()
	{
		base.Start();
		if ( useLokakiText )
		{
			UpdateText();
		}
		LayoutText();
	}

	/// <summary>
	/// Lays the text out again when one of its fields was changed directly.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		if ( m_pMirror == null )
		{
			m_pMirror = GetSpriteTextMirror();
			m_pMirror.Mirror( this );
			return;
		}
		if ( m_pMirror.DidChange( this ) )
		{
			LayoutText();
			m_pMirror.Mirror( this );
		}
	}

	protected virtual SpriteTextMirror GetSpriteTextMirror()
	{
		return new SpriteTextMirror();
	}
	#endregion Life cycle

	#region Text
	public override string Text
	{
		get { return text; }
		set
		{
			text = value ?? string.Empty;
			LayoutText();
		}
	}

	/// <summary>
	/// The text without colour tags.
	/// </summary>
	public override string GetPlainText()
	{
		List<Color?> vColors = new List<Color?>();
		return StripColorTags( FilterString( text ), vColors );
	}

	public override string GetDisplayString()
	{
		return m_sDisplayString;
	}

	/// <summary>
	/// The text as laid out: tags taken out, wrapped and truncated.
	/// </summary>
	public string DisplayString
	{
		get { return m_sDisplayString; }
	}
	#endregion Text

	#region Layout
	/// <summary>
	/// Height of one line.
	/// </summary>
	public float BaseHeight
	{
		get { return GetRealCharacterSize(); }
	}

	/// <summary>
	/// Width of the widest line.
	/// </summary>
	public float TotalWidth
	{
		get { return m_fTotalWidth; }
	}

	public Anchor_Pos Anchor
	{
		get { return anchor; }
		set
		{
			anchor = value;
			LayoutText();
		}
	}

	public override Vector3 GetSize()
	{
		return new Vector3( m_fTotalWidth, m_fTotalHeight, 0f );
	}

	public override float GetRealMaxWidth()
	{
		if ( maxWidthInPixels )
		{
			return maxWidth * worldUnitsPerScreenPixel;
		}
		return maxWidth;
	}

	/// <summary>
	/// Width lines are wrapped and truncated at.
	/// </summary>
	protected virtual float GetTruncationMaxWidth()
	{
		return GetRealMaxWidth();
	}

	public float GetCharWidth( char c )
	{
		if ( c == '\n' )
		{
			return 0f;
		}
		float fAdvance = GetRealCharacterSize() * CHAR_ADVANCE;
		if ( c == '\t' )
		{
			return fAdvance * tabSize;
		}
		return fAdvance;
	}

	/// <summary>
	/// Width of a string on one line.
	/// </summary>
	public float GetCharWidth( string s )
	{
		if ( string.IsNullOrEmpty( s ) )
		{
			return 0f;
		}
		float fWidth = 0f;
		for ( int i = 0; i < s.Length; i++ )
		{
			fWidth += GetCharWidth( s[i] );
		}
		return fWidth;
	}

	/// <summary>
	/// Builds the display string from the text: case, mask, colour tags, wrap and limits.
	/// </summary>
	public void LayoutText()
	{
		if ( m_bLayingOut )
		{
			return;
		}
		m_bLayingOut = true;

		m_sbDisplay.Length = 0;
		m_vDisplayTagColors.Clear();

		string sText = FilterString( text );
		m_vTagColors.Clear();
		sText = StripColorTags( sText, m_vTagColors );
		if ( password )
		{
			sText = new string( string.IsNullOrEmpty( maskingCharacter ) ? '*' : maskingCharacter[0], sText.Length );
		}
		sText = sText.Replace( "\t", tabSpaces );

		string sWrapped = Wrap( sText );

		// Lines are added while they fit the maximum height. When one does not, the last line that
		// fits is taken back and OnTextLimit writes the end of the display from its start.
		float fLineHeight = GetRealCharacterSize() * lineSpacing;
		int iLineStart = 0;
		int iLine = 0;
		int iPrevLineStart = 0;
		int iPrevDisplayLength = 0;
		while ( true )
		{
			int iEnd = sWrapped.IndexOf( '\n', iLineStart );
			float fHeight = GetRealCharacterSize() + iLine * fLineHeight;
			if ( maxHeight > 0f && fHeight > maxHeight )
			{
				int iLastLineStart = 0;
				if ( iLine > 0 )
				{
					iLastLineStart = iPrevLineStart;
					m_sbDisplay.Length = iPrevDisplayLength;
					m_vDisplayTagColors.RemoveRange( iPrevDisplayLength, m_vDisplayTagColors.Count - iPrevDisplayLength );
				}
				m_iWrappedSourceIndex = iLastLineStart;
				OnTextLimit( sWrapped, iLastLineStart );
				break;
			}
			if ( iLine > 0 )
			{
				m_iWrappedSourceIndex = iLineStart - 1;
				AppendToDisplay( "\n" );
			}
			iPrevLineStart = iLineStart;
			iPrevDisplayLength = m_sbDisplay.Length;
			string sLine = iEnd < 0 ? sWrapped.Substring( iLineStart ) : sWrapped.Substring( iLineStart, iEnd - iLineStart );
			m_iWrappedSourceIndex = iLineStart;
			AppendToDisplay( sLine );
			iLine++;
			if ( iEnd < 0 )
			{
				break;
			}
			iLineStart = iEnd + 1;
		}

		m_sDisplayString = m_sbDisplay.ToString();
		MeasureDisplay();
		BuildMeshColors();
		m_bLayingOut = false;
	}

	/// <summary>
	/// Breaks lines at spaces so none is wider than the truncation width (when multiline); a
	/// single line is truncated instead.
	/// </summary>
	protected string Wrap( string sText )
	{
		m_vWrapSource.Clear();
		float fMax = GetTruncationMaxWidth();
		StringBuilder sb = new StringBuilder();
		string[] vLines = sText.Split( newLineDelimiter );
		int iSource = 0;
		for ( int l = 0; l < vLines.Length; l++ )
		{
			if ( l > 0 )
			{
				sb.Append( '\n' );
				m_vWrapSource.Add( iSource - 1 );
			}
			string sLine = vLines[l];
			if ( fMax <= 0f || GetCharWidth( sLine ) <= fMax )
			{
				AppendWrapped( sb, sLine, iSource );
			}
			else if ( !multiline )
			{
				AppendWrapped( sb, CalculateTruncation( sLine ), iSource );
			}
			else
			{
				int iStart = 0;
				while ( iStart < sLine.Length )
				{
					int iEnd = iStart;
					int iLastSpace = -1;
					float fWidth = 0f;
					while ( iEnd < sLine.Length && ( fWidth + GetCharWidth( sLine[iEnd] ) <= fMax || iEnd == iStart ) )
					{
						if ( sLine[iEnd] == ' ' )
						{
							iLastSpace = iEnd;
						}
						fWidth += GetCharWidth( sLine[iEnd] );
						iEnd++;
					}
					if ( iEnd < sLine.Length && iLastSpace > iStart )
					{
						iEnd = iLastSpace;
					}
					AppendWrapped( sb, sLine.Substring( iStart, iEnd - iStart ), iSource + iStart );
					while ( iEnd < sLine.Length && sLine[iEnd] == ' ' )
					{
						iEnd++;
					}
					if ( iEnd < sLine.Length )
					{
						sb.Append( '\n' );
						m_vWrapSource.Add( iSource + iEnd - 1 );
					}
					iStart = iEnd;
				}
			}
			iSource += sLine.Length + 1;
		}
		return sb.ToString();
	}

	protected void AppendWrapped( StringBuilder sb, string s, int iSource )
	{
		sb.Append( s );
		for ( int i = 0; i < s.Length; i++ )
		{
			m_vWrapSource.Add( iSource + i );
		}
	}

	/// <summary>
	/// Called when the text goes past the maximum height: writes the last line, which starts at
	/// iLastLineStart, cut to the width with truncateString when more text follows.
	/// </summary>
	protected virtual void OnTextLimit( string fullString, int iLastLineStart )
	{
		string sLine = fullString.Substring( iLastLineStart );
		int iEnd = sLine.IndexOf( '\n' );
		if ( iEnd >= 0 )
		{
			sLine = CutWithHint( sLine.Substring( 0, iEnd ) );
		}
		else
		{
			sLine = CalculateTruncation( sLine );
		}
		AppendToDisplay( sLine );
	}

	/// <summary>
	/// The line cut to the truncation width with truncateString at its end, or the line itself
	/// when it fits.
	/// </summary>
	protected string CalculateTruncation( string sLine )
	{
		float fMax = GetTruncationMaxWidth();
		if ( fMax <= 0f || GetCharWidth( sLine ) <= fMax )
		{
			return sLine;
		}
		return CutWithHint( sLine );
	}

	/// <summary>
	/// The line with truncateString at its end, as many characters cut as the width needs.
	/// </summary>
	protected string CutWithHint( string sLine )
	{
		float fMax = GetTruncationMaxWidth();
		string sEnd = truncateString ?? string.Empty;
		if ( fMax <= 0f )
		{
			return sLine + sEnd;
		}
		float fEnd = GetCharWidth( sEnd );
		int iLength = sLine.Length;
		while ( iLength > 0 && GetCharWidth( sLine.Substring( 0, iLength ) ) + fEnd > fMax )
		{
			iLength--;
		}
		return sLine.Substring( 0, iLength ) + sEnd;
	}

	/// <summary>
	/// Adds a piece of a line to the display string.
	/// </summary>
	protected void AppendToDisplay( string s )
	{
		if ( string.IsNullOrEmpty( s ) )
		{
			return;
		}
		for ( int i = 0; i < s.Length; i++ )
		{
			int iWrapped = m_iWrappedSourceIndex + i;
			Color? c = null;
			if ( iWrapped >= 0 && iWrapped < m_vWrapSource.Count )
			{
				int iSource = m_vWrapSource[iWrapped];
				if ( iSource >= 0 && iSource < m_vTagColors.Count )
				{
					c = m_vTagColors[iSource];
				}
			}
			m_vDisplayTagColors.Add( c );
		}
		m_sbDisplay.Append( s );
		m_iWrappedSourceIndex += s.Length;
	}

	/// <summary>
	/// Takes the colour tags out of str; vColors gets the tag colour of each character left.
	/// </summary>
	protected string StripColorTags( string str, List<Color?> vColors )
	{
		if ( !parseColorTags || string.IsNullOrEmpty( str ) )
		{
			for ( int i = 0; str != null && i < str.Length; i++ )
			{
				vColors.Add( null );
			}
			return str ?? string.Empty;
		}
		StringBuilder sb = new StringBuilder();
		Color? cCurrent = null;
		int iIndex = 0;
		while ( iIndex < str.Length )
		{
			Color cTag;
			int iBefore = iIndex;
			if ( TryFindColorIndex( str, ref iIndex, out cTag ) )
			{
				cCurrent = cTag;
				continue;
			}
			iIndex = iBefore;
			sb.Append( str[iIndex] );
			vColors.Add( cCurrent );
			iIndex++;
		}
		return sb.ToString();
	}

	/// <summary>
	/// Width of the widest line and height of all lines of the display string.
	/// </summary>
	protected void MeasureDisplay()
	{
		string[] vLines = m_sDisplayString.Split( newLineDelimiter );
		m_iLineCount = m_sDisplayString.Length > 0 ? vLines.Length : 0;
		m_fTotalWidth = 0f;
		for ( int i = 0; i < vLines.Length; i++ )
		{
			m_fTotalWidth = Mathf.Max( m_fTotalWidth, GetCharWidth( vLines[i] ) );
		}
		m_fTotalHeight = m_iLineCount == 0 ? 0f : GetRealCharacterSize() + ( m_iLineCount - 1 ) * GetRealCharacterSize() * lineSpacing;
	}

	protected override void CalcPixelPerfect()
	{
		if ( pixelPerfect && worldUnitsPerScreenPixel > 0f && characterSize > 0f )
		{
			// A pixel-perfect text is as many pixels high as its size is in units.
			characterScale = worldUnitsPerScreenPixel;
		}
	}

	public override void SetCamera( Camera c )
	{
		base.SetCamera( c );
		CalcPixelPerfect();
		LayoutText();
	}

	/// <summary>
	/// Sets the character size within minCharacterSize and maxCharacterSize.
	/// </summary>
	public override void SetCharacterSize( float size )
	{
		if ( minCharacterSize > 0f )
		{
			size = Mathf.Max( size, minCharacterSize );
		}
		if ( maxCharacterSize > 0f )
		{
			size = Mathf.Min( size, maxCharacterSize );
		}
		characterSize = size;
		LayoutText();
	}

	/// <summary>
	/// Sets the character scale; with bIgnoreUpdate the text is not laid out again.
	/// </summary>
	public void SetCharacterScale( float fScale, bool bIgnoreUpdate = false )
	{
		characterScale = fScale;
		if ( !bIgnoreUpdate )
		{
			LayoutText();
		}
	}
	#endregion Layout

	#region Color
	public override Color Color
	{
		get { return color; }
		set { SetColor( value ); }
	}

	public void SetColor( Color c )
	{
		SetColor( c, false );
	}

	/// <summary>
	/// Sets the colour; with bIgnoreUpdate the character colours are left for the next layout.
	/// </summary>
	public void SetColor( Color c, bool bIgnoreUpdate )
	{
		color = c;
		if ( !bIgnoreUpdate )
		{
			BuildMeshColors();
		}
	}

	public override void SetColorAlpha( float a )
	{
		Color c = color;
		c.a = a;
		SetColor( c );
	}

	/// <summary>
	/// Takes the RGB of c and keeps the alpha.
	/// </summary>
	public void SetColorRGB( Color c )
	{
		c.a = color.a;
		SetColor( c );
	}

	/// <summary>
	/// Colour of the lower edge of the characters: the text goes from its colour at the top to
	/// this colour at the bottom.
	/// </summary>
	public void SetSubColor( Color c )
	{
		m_cSubColor = c;
		BuildMeshColors();
	}

	/// <summary>
	/// Colours of the characters' quads from the text colour, the tag colours and the sub colour.
	/// </summary>
	protected void BuildMeshColors()
	{
		int iCount = GetCharacterMeshCount();
		if ( m_vMeshColors.Length != iCount * COLORS_PER_CHARACTER )
		{
			m_vMeshColors = new Color[iCount * COLORS_PER_CHARACTER];
		}
		int iChar = 0;
		for ( int i = 0; i < m_sDisplayString.Length; i++ )
		{
			if ( m_sDisplayString[i] == '\n' )
			{
				continue;
			}
			Color? cTag = i < m_vDisplayTagColors.Count ? m_vDisplayTagColors[i] : null;
			Color cTop = cTag ?? color;
			Color cBottom = cTop;
			if ( m_cSubColor.HasValue && !cTag.HasValue )
			{
				cBottom = m_cSubColor.Value;
				cBottom.a *= color.a;
			}
			int iBase = iChar * COLORS_PER_CHARACTER;
			m_vMeshColors[iBase] = cTop;
			m_vMeshColors[iBase + 1] = cBottom;
			m_vMeshColors[iBase + 2] = cBottom;
			m_vMeshColors[iBase + 3] = cTop;
			iChar++;
		}
	}

	/// <summary>
	/// Characters that have a quad: the display string without line breaks.
	/// </summary>
	public int GetCharacterMeshCount()
	{
		int iCount = 0;
		for ( int i = 0; i < m_sDisplayString.Length; i++ )
		{
			if ( m_sDisplayString[i] != '\n' )
			{
				iCount++;
			}
		}
		return iCount;
	}

	/// <summary>
	/// A copy of the characters' colours, four per character.
	/// </summary>
	public Color[] GetMeshColors()
	{
		return (Color[])m_vMeshColors.Clone();
	}

	public void SetMeshColors( Color[] vColors )
	{
		if ( vColors == null )
		{
			return;
		}
		int iCount = Mathf.Min( vColors.Length, m_vMeshColors.Length );
		for ( int i = 0; i < iCount; i++ )
		{
			m_vMeshColors[i] = vColors[i];
		}
	}
	#endregion Color

	#region Style
	public bool HasStyleName()
	{
		return !string.IsNullOrEmpty( m_sStyleName );
	}

	/// <summary>
	/// Takes the colour and offset the style gives the state.
	/// </summary>
	public override void ApplyStyleIndex( int iIndex )
	{
		base.ApplyStyleIndex( iIndex );
		if ( !HasStyleName() )
		{
			return;
		}
		SpriteStyle pStyle = GetSpriteStyle();
		if ( pStyle == null )
		{
			return;
		}
		if ( pStyle.HasOffset( iIndex ) )
		{
			offset = pStyle.GetOffset( iIndex );
		}
		if ( pStyle.HasColor( iIndex ) )
		{
			SetColor( pStyle.GetColor( iIndex ) );
		}
	}
	#endregion Style

	#region Container Methods
	public override Rect3D ClippingRect
	{
		get { return m_ClippingRect; }
		set
		{
			m_ClippingRect = value;
			m_bClipped = true;
		}
	}

	public override bool Clipped
	{
		get { return m_bClipped; }
		set { m_bClipped = value; }
	}

	public override IControl Parent
	{
		get { return m_pParent; }
		set { m_pParent = value; }
	}

	/// <summary>
	/// Upper left corner of the text in local space, from its anchor and size.
	/// </summary>
	public override Vector3 UnclippedTopLeft
	{
		get
		{
			float x;
			float y;
			switch ( GetAlignment( 0 ) )
			{
				case ContainerAlignment.Alignment_Type.Left: x = 0f; break;
				case ContainerAlignment.Alignment_Type.Right: x = -m_fTotalWidth; break;
				default: x = -m_fTotalWidth * 0.5f; break;
			}
			switch ( GetAlignment( 1 ) )
			{
				case ContainerAlignment.Alignment_Type.Upper: y = 0f; break;
				case ContainerAlignment.Alignment_Type.Lower: y = m_fTotalHeight; break;
				default: y = m_fTotalHeight * 0.5f; break;
			}
			return new Vector3( x, y, 0f ) + offset;
		}
	}

	public override Vector3 UnclippedBottomRight
	{
		get { return UnclippedTopLeft + new Vector3( m_fTotalWidth, -m_fTotalHeight, 0f ); }
	}

	/// <summary>
	/// Upper left corner inside the clipping rectangle (when clipped).
	/// </summary>
	public override Vector3 TopLeft
	{
		get
		{
			Vector3 v = UnclippedTopLeft;
			if ( m_bClipped )
			{
				v.x = Mathf.Max( v.x, m_ClippingRect.topLeft.x );
				v.y = Mathf.Min( v.y, m_ClippingRect.topLeft.y );
			}
			return v;
		}
	}

	public override Vector3 BottomRight
	{
		get
		{
			Vector3 v = UnclippedBottomRight;
			if ( m_bClipped )
			{
				v.x = Mathf.Min( v.x, m_ClippingRect.bottomRight.x );
				v.y = Mathf.Max( v.y, m_ClippingRect.bottomRight.y );
			}
			return v;
		}
	}

	/// <summary>
	/// Hides or shows the text's renderer; the object stays active.
	/// </summary>
	public override void Hide( bool tf )
	{
		m_bHidden = tf;
		Renderer r = GetComponent<Renderer>();
		if ( r != null )
		{
			r.enabled = !tf;
		}
	}

	public bool IsHidden()
	{
		return m_bHidden;
	}

	public override void Unclip()
	{
		m_bClipped = false;
	}

	/// <summary>
	/// Lets go of the laid out text before the object is destroyed.
	/// </summary>
	public override void Delete()
	{
		m_sDisplayString = string.Empty;
		m_vMeshColors = new Color[0];
		m_vDisplayTagColors.Clear();
	}
	#endregion Container Methods
}
