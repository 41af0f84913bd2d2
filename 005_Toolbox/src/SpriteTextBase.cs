using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// Base for Sprite Text and Paged Sprite Text.
/// </summary>
[ExecuteInEditMode]
public abstract class SpriteTextBase : MonoBehaviour, IPagedSpriteText, IContainerItem, IColorable, ILokakiText, IUseCamera, IStyledSprite
{
    public enum Anchor_Pos
    {
        Upper_Left,
        Upper_Center,
        Upper_Right,
        Middle_Left,
        Middle_Center,
        Middle_Right,
        Lower_Left,
        Lower_Center,
        Lower_Right
    }

    public enum Alignment_Type
    {
        Left,
        Center,
        Right
    }

    public enum CASE
    {
        None,
        Upper,
        Lower,
        Capital
    }

    #region ColorTags
    [HideInInspector]
    public const string colorTag = "[#";
    protected static readonly string[] colDel = { "RGBA(", "[#", ")", "]" };
    /// <summary>
    /// Two pairs: opener i closes with the first char of colDel[i + 2], so "RGBA(" ends at ')' and
    /// "[#" ends at ']'. The result is 4 / 2 = 2.
    /// </summary>
    protected static readonly int COL_DELIMITOR_AMOUNT = colDel.Length / 2;
    protected static readonly char[] newLineDelimiter = new char[] { '\n' };
    protected static readonly char[] commaDelimiter = new char[] { ',' };
    protected static readonly string[] vUnderLineTag = new string[] { "<u>", "</u>" };
    protected static readonly string[] vItalicTag = new string[] { "<i>", "</i>" };

    /// <summary>
    /// Uses a Tag following the pattern: [#RRGGBBAA]. With respect for Europe: RRGGBBAA meaning: Red, Green, Blue, and Alpha (Transparency).
    /// Additionally supports: RGBA(R, G, B, A).
    /// </summary>
    public string text = "Remember to use Lokaki, don't commit hard coded texts. This field is only for tests in Editor!";

    /// <summary>
    /// Base Character size.
    /// </summary>
    public float characterSize = 1.0f;

    /// <summary>
    /// Font Size, for GUI font it does also override the GUIText.fontSize property.
    /// </summary>
    public float characterScale = 1.0f;

    /// <summary>
    /// Increasement of lineSpacing in new lines.
    /// </summary>
    public float lineSpacing = 1.1f;

    /// <summary>
    /// Space characters per Tab.
    /// </summary>
    public int tabSize = 4;

    /// <summary>
    /// Tab as string.
    /// </summary>
    protected string tabSpaces = "    ";

    public Vector3 offset;

    /// <summary>
    /// Size of a Space and a new line symbol '\n'.
    /// </summary>
    protected float lineSpaceSize;

    /// <summary>
    /// Alignment relative to its transform position.
    /// </summary>
    public Anchor_Pos anchor = Anchor_Pos.Upper_Left;

    /// <summary>
    /// Alignment for multiple lines.
    /// </summary>
    public Alignment_Type alignment = Alignment_Type.Left;

    public Color color = Color.white;

    public CASE   m_TextCase = CASE.None;

    /// <summary>
    /// Generate pixel perfect sprite.
    /// </summary>
    public bool pixelPerfect = false;

    /// <summary>
    /// Camera for calculating pixel perfect mesh.
    /// Mesh sizes of neighbouring sprite texts in a container differ if their sprite images are of different size.
    /// This is because the distance of the sprite to the camera is evaluated.
    /// </summary>
    public Camera renderCamera;

    /// <summary>
    /// Minimum unscaled Character size.
    /// </summary>
    public float minCharacterSize = -1.0f;

    /// <summary>
    /// Maximum unscaled Character size.
    /// </summary>
    public float maxCharacterSize = -1.0f;

    /// <summary>
    /// Maximum texture space for characters. Limits the unscaled(!) width of text in lines.
    /// If maxWidthInPixels is true it is relative to the screen space.
    /// </summary>
    public float maxWidth = 0.0f;

    /// <summary>
    /// Maximum texture space for characters measured in Pixels (MaxWidth) relative to the screen space.
    /// </summary>
    public bool maxWidthInPixels = false;

    /// <summary>
    /// Maximum texture space for characters. Limits the unscaled height of text.
    /// </summary>
    public float maxHeight = 0.0f;

    /// <summary>
    /// If there is more space available than is needed to align text as specified, redistributes the space between the characters if this is set to True.
    /// </summary>
    public bool multiline = true;

    /// <summary>
    /// Recognizes Color Tags.
    /// </summary>
    public bool parseColorTags = false;
    
    /// <summary>
    /// Adds some truncation hints like "..." at the end (or front) of truncated strings.
    /// </summary>
    public string       truncateString    = string.Empty;

    /// <summary>
    /// Replaces every character with the same masking character.
    /// </summary>
    public bool         password          = false;

    /// <summary>
    /// This character is used to mask the text if password is set to true.
    /// </summary>
    public string maskingCharacter = "*";

    /// <summary>
    /// Using Lokaki Texts? If activaded, text will be updated every time the language changes.
    /// </summary>
    public bool        useLokakiText    = false;

    /// <summary>
    /// ID of Lokaki text.
    /// </summary>
    public int         lokakiTextId     = 0;

    /// <summary>
    /// Character indices of colour tag openers, filled by FindColorTags.
    /// </summary>
    protected readonly List<int> colorTags = new List<int>();

    /// <summary>
    /// Style name.
    /// </summary>
    [SerializeField]
    protected string m_sStyleName;
    #endregion ColorTags

    /// <summary>
    /// static for all sprite texts
    /// </summary>
    private static float _GlobalCharacterExtraSize = 0.0f;

    private static float _GlobalCharacterFactorSize = 1.0f;

    /// <summary>
    /// Sets the extra size of all characters. This is like adding dynamically additional extra scale. 
    /// </summary>
    public static float GlobalCharacterExtraSize
    {
        // Writes through the setter also persist to PlayerPrefs. Texts already built do not pick
        // up the new value by themselves.
        get
        {
            return SpriteTextBase._GlobalCharacterExtraSize;
        }
        set
        {
            SpriteTextBase._GlobalCharacterExtraSize = value;
            PlayerPrefs.SetFloat( "SpriteTextBase_GlobalCharacterExtraSize", GlobalCharacterExtraSize );
        }
    }

    /// <summary>
    /// Sets the factor of all character sizes. This is like multiplying all characterSize with the factor. 
    /// </summary>
    public static float GlobalCharacterFactorSize
    {
        get
        {
            return SpriteTextBase._GlobalCharacterFactorSize;
        }
        set
        {
            SpriteTextBase._GlobalCharacterFactorSize = value;
            PlayerPrefs.SetFloat( "SpriteTextBase_GlobalCharacterFactorSize", GlobalCharacterFactorSize );
        }
    }

    /// <summary>
    /// Call this once after all sprite text would liked to be updated.
    /// </summary>
    public static void UpdateGlobalCharacterSize()
    {
        GlobalCharacterFactorSize = PlayerPrefs.GetFloat( "SpriteTextBase_GlobalCharacterFactorSize", 1.0f );
        GlobalCharacterExtraSize = PlayerPrefs.GetFloat( "SpriteTextBase_GlobalCharacterExtraSize", 0.0f );
    }

    #region Internal Variables
    /// <summary>
    /// Last index passed to ApplyStyleIndex. SetStyle reapplies the new style at this index, so the
    /// current state is kept.
    /// </summary>
    protected int m_iLatestState = 0;

    /// <summary>
    /// The size of a screen pixel on a plane corresponding to the distance of the text to the camera. 
    /// </summary>
    protected float worldUnitsPerScreenPixel;

    public bool persistent = false;


    [SerializeField]
    [HideInInspector]
    private LanguageException[] m_vLanguageException = null;

    [System.Serializable]
    public class LanguageException
    {
        [SerializeField]
        protected Lokaki.LANGUAGES  m_eLanguage;

        [SerializeField]
        protected float             m_fBonusScale;

        public LanguageException()
        {

        }

        public LanguageException( Lokaki.LANGUAGES eLanguage, float fBonusScale )
        {
            this.m_eLanguage    = eLanguage;
            this.m_fBonusScale  = fBonusScale;
        }

        public void SetLanguage( Lokaki.LANGUAGES eLanguage )
        {
            this.m_eLanguage = eLanguage;
        }

        public Lokaki.LANGUAGES GetLanguage()
        {
            return m_eLanguage;
        }

        public void SetBonusScale( float fBonusScale )
        {
            this.m_fBonusScale = fBonusScale;
        }

        public float GetBonusScale()
        {
            return m_fBonusScale;
        }
    }
    #endregion Internal Variables

    /// <summary>
    /// Returns the full size of the bounding box.
    /// </summary>
    public abstract Vector3 GetSize();

    #region Color
    public abstract void SetColorAlpha( float a );

    /// <summary>
    /// Set color for sprite text.
    /// </summary>
    public abstract Color Color
    {
        set;
        get;
    }
    #endregion Color

    #region Text Properties
    /// <summary>
    /// Set text directly.
    /// </summary>
    public abstract string Text
    {
        set;
        get;
    }

    public abstract string GetPlainText();

    /// <summary>
    /// Returns the text that the user can see so that patterns can be extracted as they were applied, e.g. to calc the real size ignoring color tags.
    /// </summary>
    public abstract string GetDisplayString();
    #endregion Text Properties

    /// <summary>
    /// Calculates sprite text scaling so that when its displayed it covers exactly the same space, no matter what size the images have.
    /// </summary>
    protected abstract void CalcPixelPerfect();

    /// <summary>
    /// Sets the character scale considering clamping to range.
    /// </summary>
    public abstract void SetCharacterSize( float size );

    #region Container Methods

    public abstract Rect3D ClippingRect
    {
        set;
        get;
    }

    public abstract bool Clipped
    {
        set;
        get;
    }

    public abstract IControl Parent
    {
        set;
        get;
    }

    public abstract Vector3 TopLeft
    {
        get;
    }

    public abstract Vector3 BottomRight
    {
        get;
    }

    public abstract Vector3 UnclippedTopLeft				
    {
        get;
    }

    public abstract Vector3 UnclippedBottomRight
    {
        get;
    }

    public abstract void Hide( bool tf );

    public abstract void Unclip();

    public abstract void Delete();
    #endregion Container Methods

#region U
    protected virtual void Update()
    {
        // don't reapply style all the times in runtime: that breaks stuff
        if ( !Application.isPlaying )
        {
            ApplyStyleIndex( 0 );
        }
    }
#endregion U

    protected virtual void Awake()
    {
        // always apply the default style (the custom changes are saved in the instance fields)
        ApplyStyleIndex( 0 );

        InitStartValues();
    }

    /// <summary>
    /// Camera fallback order: the UIManager default UI camera when any UI camera exists, otherwise
    /// Camera.mainCamera. Registration with Lokaki depends on useLokakiText at Start only.
    /// OnDestroy always unregisters.
    /// </summary>
    public virtual void Start()
    {
        if ( renderCamera == null )
        {
            if ( UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 )
            {
                renderCamera = UIManager.instance.GetDefaultUICamera().camera;
            }
            else
            {
                renderCamera = Camera.mainCamera;
            }
        }
        SetCamera( renderCamera );

        if ( useLokakiText )
            Lokaki.AddText( this );
    }

    public virtual void OnDestroy()
    {
        RemoveInstance();
    }

    public void SetCamera()
    {
        SetCamera( renderCamera );
    }

    /// <summary>
    /// A null camera returns early and keeps the previous worldUnitsPerScreenPixel. The value
    /// depends on the text's distance to the camera, so call UpdateCamera after either one moves.
    /// </summary>
    public virtual void SetCamera( Camera c )
    {
        if ( c == null )
            return;
        renderCamera = c;

        // calc size of a pixel (changes with distance) so that we can scale the size of the background tex in pixel perfect and pixel respecting mode
        Plane hPlane = new Plane( c.transform.forward, c.transform.position );
        float planeDist = hPlane.GetDistanceToPoint( transform.position );
        // Screen points (0,0) and (0,1) unprojected at that depth are one pixel apart vertically.
        // Their world distance is the size of one pixel at the text's depth.
        Vector3 secondPixel = c.ScreenToWorldPoint( new Vector3( 0.0f, 1.0f, planeDist ) );
        Vector3 firstPixel = c.ScreenToWorldPoint( new Vector3( 0.0f, 0.0f, planeDist ) );
        worldUnitsPerScreenPixel = Vector3.Distance( secondPixel, firstPixel );
    }

    public Camera RenderCamera
    {
        get
        {
            return renderCamera;
        }
        set
        {
            renderCamera = value;
            SetCamera( value );
        }
    }

    public virtual void UpdateCamera()
    {
        SetCamera( renderCamera );
    }

    public virtual void UpdateText()
    {
        if ( useLokakiText )
            Text = Lokaki.GetText( lokakiTextId );
    }

    public void RemoveInstance()
    {
        Lokaki.RemoveText( this );
    }

    public ContainerAlignment.Alignment_Type GetAlignment( int axis )
    {
        switch ( axis )
        {
            case 0:
                switch ( anchor )
                {
                    case Anchor_Pos.Upper_Left:
                    case Anchor_Pos.Middle_Left:
                    case Anchor_Pos.Lower_Left:
                        return ContainerAlignment.Alignment_Type.Left;

                    case Anchor_Pos.Upper_Right:
                    case Anchor_Pos.Middle_Right:
                    case Anchor_Pos.Lower_Right:
                        return ContainerAlignment.Alignment_Type.Right;

                    default: return ContainerAlignment.Alignment_Type.Center;
                }

            case 1:
                switch ( anchor )
                {
                    case Anchor_Pos.Lower_Left:
                    case Anchor_Pos.Lower_Center:
                    case Anchor_Pos.Lower_Right:
                        return ContainerAlignment.Alignment_Type.Lower;

                    case Anchor_Pos.Upper_Left:
                    case Anchor_Pos.Upper_Center:
                    case Anchor_Pos.Upper_Right:
                        return ContainerAlignment.Alignment_Type.Upper;

                    default: return ContainerAlignment.Alignment_Type.Center;
                }
        }

        return ContainerAlignment.Alignment_Type.Center;
    }

    #region IStyledSprite
    public string GetStyleName()
    {
        return m_sStyleName;
    }

    public void SetStyle( string sName )
    {
        m_sStyleName = sName;
        ApplyStyleIndex( m_iLatestState );
    }
    #endregion IStyledSprite

    #region IPagedSprite
    public virtual bool IsPagedSprite()
    {
        return false;
    }

    public virtual void SetPage( int iPage )
    {

    }

    public virtual int GetPage()
    {
        return 0;
    }

    public virtual int GetTotalPage()
    {
        return 0;
    }
    #endregion IPagedSprite

    #region Apply Style
    /// <summary>
    /// Returns null when no SpriteStyleManager instance exists.
    /// </summary>
    protected SpriteStyle GetSpriteStyle()
    {
        if ( SpriteStyleManager.HasInstance() )
        {
            return SpriteStyleManager.GetInstance().GetStyle( m_sStyleName );
        }

        return null;
    }

    /// <summary>
    /// The base only records the index. Overrides are expected to do the styling and keep this
    /// call.
    /// </summary>
    public virtual void ApplyStyleIndex( int iIndex )
    {
        m_iLatestState = iIndex;
    }
    #endregion Apply Style

    /// <summary>
    /// Null or empty input returns string.Empty. Capital lowercases everything and then uppercases
    /// the first character only, so "hELLO wORLD" becomes "Hello world". ToUpper and ToLower use
    /// the current culture.
    /// </summary>
    protected virtual string FilterString( string str )
    {
        if ( str == null || str == string.Empty )
        {
            return string.Empty;
        }

        switch ( m_TextCase )
        {
            case CASE.Upper:
                str = str.ToUpper();
                break;
            case CASE.Lower:
                str = str.ToLower();
                break;
            case CASE.Capital:
                str = str.ToLower();
                str = str.Substring( 0, 1 ).ToUpper() + str.Substring( 1, str.Length - 1 );
                break;
        }
        return str;
    }

    public virtual void Copy( SpriteTextBase s )
    {
        
    }

    #region Color Tag Methods
    public virtual bool Persistent
    {
        get
        {
            return persistent;
        }

        // Only true is acted on. Assigning false leaves the flag and DontDestroyOnLoad as they
        // are.
        set
        {
            if ( value )
            {
                DontDestroyOnLoad( this );
                persistent = value;
            }
        }
    }
    
    /// <summary>
    /// Appends to colorTags without clearing it. All "RGBA(" positions come first, then all "[#"
    /// positions, so the list is not in string order. Searching from i + 1 finds every occurrence.
    /// A null string throws when parsing is on.
    /// </summary>
    protected virtual void FindColorTags( string str )
    {
        if ( parseColorTags )
        {
            int i = 0;
            do
            {
                i = str.IndexOf( colDel[0], i );
                if ( i != -1 )
                {
                    colorTags.Add( i );
                    i++;
                }
            } while ( i != -1 );
            i = 0;
            do
            {
                i = str.IndexOf( colDel[1], i );
                if ( i != -1 )
                {
                    colorTags.Add( i );
                    i++;
                }
            } while ( i != -1 );
        }
    }

    /// <summary>
    /// On a match, the colour is parsed and iStrIndex moves just past the closing character.
    /// Example: "[#FF0000FF]ab" at 0 moves to 2, finds ']' 8 chars later, parses "FF0000FF" and
    /// ends at 11, the 'a'. On no match, iStrIndex is unchanged and cColor is this.color.
    /// </summary>
    protected bool TryFindColorIndex( string str, ref int iStrIndex, out Color cColor )
    {
        int substrLen = 0;
        bool result;

        if ( string.Compare( str, iStrIndex, colDel[0], 0, colDel[0].Length ) == 0 )
        {
            iStrIndex += colDel[0].Length;
            substrLen = str.IndexOf( colDel[2][0], iStrIndex ) - iStrIndex;
            // Without a closing character the rest of the string is taken, and the index ends one
            // past the string length.
            if ( substrLen < 0 )
            {
                substrLen = str.Length - iStrIndex;
            }
            cColor = ParseColor( str.Substring( iStrIndex, substrLen ) );
            result = true;
        }
        else if ( string.Compare( str, iStrIndex, colDel[1], 0, colDel[1].Length ) == 0 )
        {
            iStrIndex += colDel[1].Length;
            substrLen = str.IndexOf( colDel[3][0], iStrIndex ) - iStrIndex;
            if ( substrLen < 0 )
            {
                substrLen = str.Length - iStrIndex;
            }
            cColor = ParseHexColor( str.Substring( iStrIndex, substrLen ) );
            result = true;
        }
        else
        {
            result = false;
            cColor = this.color;
        }

        if ( result )
        {
            iStrIndex += substrLen + 1;
        }

        return result;
    }

    /// <summary>
    /// Needs exactly four comma-separated components, otherwise the text's own colour is returned.
    /// Each component is read with ToFloat and a 0.0f fallback argument, so values are 0 to 1
    /// rather than 0 to 255.
    /// </summary>
    protected virtual Color ParseColor( string str )
    {
        string[] vStrCols = str.Split( commaDelimiter );
        if ( vStrCols.Length != 4 )
        {
            return this.color;
        }

        Color newColor = new Color( vStrCols[0].ToFloat( 0.0f ), vStrCols[1].ToFloat( 0.0f ), vStrCols[2].ToFloat( 0.0f ), vStrCols[3].ToFloat( 0.0f ) );
        // Tag alpha is scaled by the text alpha. For example, 0.5 in the tag on a text of alpha
        // 0.8 gives 0.4.
        newColor.a *= this.color.a;
        return newColor;
    }

    protected virtual Color ParseHexColor( string str )
    {
        // Six hex digits give opaque RGB. Alpha is read only when the length is exactly 8, so a
        // seventh digit or anything past eight is ignored. Non-hex digits throw inside the try and
        // fall back to this.color. Example: "FF8000" gives (1, 128/255 ≈ 0.502, 0, 1).
        if ( str.Length < 6 )
        {
            return this.color;
        }

        try
        {
            Int32 hexR = Int32.Parse( str.Substring( 0, 2 ), NumberStyles.AllowHexSpecifier );
            Int32 hexG = Int32.Parse( str.Substring( 2, 2 ), NumberStyles.AllowHexSpecifier );
            Int32 hexB = Int32.Parse( str.Substring( 4, 2 ), NumberStyles.AllowHexSpecifier );
            Int32 hexA = 255;
            if ( str.Length == 8 )
            {
                hexA = Int32.Parse( str.Substring( 6, 2 ), NumberStyles.AllowHexSpecifier );
            }

            Color cParsed = new Color( (float)hexR / 255.0f, (float)hexG / 255.0f, (float)hexB / 255.0f, (float)hexA / 255.0f );
            cParsed.a *= this.color.a;
            return cParsed;
        }
        catch
        {
            return this.color;
        }
    }
    #endregion Color Tag Methods

	/// <summary>
	/// ((characterSize + extra) * factor) * characterScale, then the language bonus is added as a
	/// fraction. Example: size 1, extra 0.2, factor 1.5 and scale 2 give 3.6. A bonus of 0.1 adds
	/// 0.36, giving 3.96. A bonus of 0 leaves the size unchanged.
	/// </summary>
	public float GetRealCharacterSize()
	{
		float fCharScale = ((characterSize + GlobalCharacterExtraSize) * GlobalCharacterFactorSize) * characterScale;
		LanguageException pException = GetLanguageException( Lokaki.GetUsingLanguage() );
		if ( pException != null )
		{
			fCharScale += fCharScale * pException.GetBonusScale();
		}
		return fCharScale;
	}

    #region Language Exceptions

    /// <summary>
    /// Appends without checking for duplicates. Lookup returns the first entry with a matching
    /// language, so a later duplicate has no effect.
    /// </summary>
    public void AddLanguageException( LanguageException pException )
    {
        if ( this.m_vLanguageException == null || this.m_vLanguageException.Length == 0 )
        {
            this.m_vLanguageException = new LanguageException[] { pException };
        }
        else
        {
            this.m_vLanguageException = UtilityScript.Merge<LanguageException>( new LanguageException[][]{ this.m_vLanguageException, new LanguageException[]{ pException } } );
        }
    }

    /// <summary>
    /// Matches by reference, not by language. Null or an entry not in the array returns false.
    /// </summary>
    public bool RemoveLanguageException( LanguageException pException )
    {
        if ( this.m_vLanguageException == null || this.m_vLanguageException.Length == 0 )
            return false;
        if ( pException == null )
            return false;

        for ( int i = 0; i < m_vLanguageException.Length; i++ )
        {
            if ( m_vLanguageException[i] == pException )
            {
                return this.RemoveLanguageException( i );
            }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the array one shorter without the given index. Out-of-range indices return false
    /// and leave the array untouched.
    /// </summary>
    public bool RemoveLanguageException( int iIndex )
    {
        if ( this.m_vLanguageException == null || this.m_vLanguageException.Length == 0 )
            return false;
        if ( iIndex < 0 || iIndex >= m_vLanguageException.Length )
            return false;

        LanguageException[] vTemp = new LanguageException[ m_vLanguageException.Length - 1 ];
        bool bRemoved = false;
        int iNext = 0;

        for ( int i = 0; i < m_vLanguageException.Length; i++ )
        {
            if ( i == iIndex )
            {
                bRemoved = true;
                continue;
            }

            vTemp[ iNext++ ] = m_vLanguageException[i];
        }

        this.m_vLanguageException = vTemp;
        return bRemoved;
    }

    public LanguageException[] GetLanguageException()
    {
        return this.m_vLanguageException;
    }

    /// <summary>
    /// Null when there are no exceptions or none for that language.
    /// </summary>
    public LanguageException GetLanguageException( Lokaki.LANGUAGES eLanguage )
    {
        if ( this.m_vLanguageException == null || this.m_vLanguageException.Length == 0 )
            return null;

        for ( int i = 0; i < m_vLanguageException.Length; i++ )
        {
            if ( m_vLanguageException[i].GetLanguage() == eLanguage )
                return m_vLanguageException[i];
        }

        return null;
    }
    #endregion Language Exceptions

    #region Lokaki name updating
    protected const string m_sLokakiNameSuffix = " (Lokaki id: ";

    /// <summary>
    /// Strips everything from the first " (Lokaki id: " onward, then re-adds the suffix with the
    /// current id when Lokaki is used. "Label (Lokaki id: 12)" with id 15 becomes "Label (Lokaki
    /// id: 15)". Turning Lokaki off leaves "Label". The name is assigned only when it changes.
    /// </summary>
    protected void UpdateLokakiName()
    {
        string sName = this.name;
        if ( this.name.Contains( m_sLokakiNameSuffix ) )
        {
            sName = this.name.Substring( 0, this.name.IndexOf( m_sLokakiNameSuffix ) );
        }

        if ( this.useLokakiText )
        {
            string sNewName = sName;
            sNewName += m_sLokakiNameSuffix + this.lokakiTextId + ")";
            sName = sNewName;
        }

        if ( sName != this.name )
            this.name = sName;
    }
    #endregion Lokaki name updating

    #region Gizmos
    /// <summary>
    /// Nothing is drawn unless GetRealMaxWidth is positive. The factors split width and height
    /// around the transform position by anchor. A left anchor puts the whole width to the right,
    /// and a lower anchor puts the whole height above.
    /// </summary>
    public virtual void OnDrawGizmosSelected()
    {
        // boundaries
        if ( this.GetRealMaxWidth() > 0.0f )
        {
            float fWidthFactorRight = 0.5f;
            float fWidthFactorLeft = 0.5f;
            float fHeightFactorUpper = 0.5f;
            float fHeightFactorLower = 0.5f;

            switch ( GetAlignment( 0 ) )
            {
                case ContainerAlignment.Alignment_Type.Left:
                    {
                        fWidthFactorRight = 1.0f;
                        fWidthFactorLeft = 0.0f;
                    } break;

                case ContainerAlignment.Alignment_Type.Right:
                    {
                        fWidthFactorRight = 0.0f;
                        fWidthFactorLeft = 1.0f;
                    } break;
            }

            switch ( GetAlignment( 1 ) )
            {
                case ContainerAlignment.Alignment_Type.Lower:
                    {
                        fHeightFactorUpper = 1.0f;
                        fHeightFactorLower = 0.0f;
                    } break;

                case ContainerAlignment.Alignment_Type.Upper:
                    {
                        fHeightFactorUpper = 0.0f;
                        fHeightFactorLower = 1.0f;
                    } break;
            }

            float fHeight = this.maxHeight;
            // Without maxHeight a placeholder height of 15 is used. Only the side edges are drawn,
            // plus a middle line instead of top and bottom, to show that height is unbounded.
            bool bNoMaxHeight = fHeight <= 0.0f;
            if ( fHeight <= 0.0f )
            {
                fHeight = 15.0f; // arbitrary number 
            }

            Vector3 ul = new Vector3();
            Vector3 ll = new Vector3();
            Vector3 lr = new Vector3();
            Vector3 ur = new Vector3();

            this.CalcGizmos( ref ul, ref ll, ref lr, ref ur, fWidthFactorRight, fWidthFactorLeft, fHeightFactorUpper, fHeightFactorLower, fHeight );
            // The offset is added in world space after rotation and scaling, so it is not rotated
            // or scaled by the transform.
            ul += this.offset;
            ll += this.offset;
            lr += this.offset;
            ur += this.offset;

            Gizmos.color = new Color( 1.0f, 0.5f, 0.5f, 1.0f );

            Gizmos.DrawLine( ul , ll );
            Gizmos.DrawLine( lr , ur );
            if ( !bNoMaxHeight )
            {
                Gizmos.DrawLine( ll , lr );
                Gizmos.DrawLine( ur , ul );
            }
            else
            {
                float fMid = ul.y - ( ( ul.y - ll.y ) * 0.5f );
                Gizmos.DrawLine( new Vector3( ul.x, fMid, ul.z ) , new Vector3( ur.x, fMid, ul.z ) );
            }
        }
    }

    /// <summary>
    /// Corners are scaled by lossyScale and rotated into the transform's orientation. The height
    /// factors weight the up axis and the width factors weight the right axis.
    /// </summary>
    protected virtual void CalcGizmos( ref Vector3 ul, ref Vector3 ll, ref Vector3 lr, ref Vector3 ur, float fWidthFactorRight, float fWidthFactorLeft, float fHeightFactorUpper, float fHeightFactorLower, float height )
    {
        ul = this.transform.position
            - this.transform.TransformDirection( Vector3.right * this.GetRealMaxWidth() * fWidthFactorLeft * this.transform.lossyScale.x )
            + this.transform.TransformDirection( Vector3.up * height * fHeightFactorUpper * this.transform.lossyScale.y );
        ll = this.transform.position
            - this.transform.TransformDirection( Vector3.right * this.GetRealMaxWidth() * fWidthFactorLeft * this.transform.lossyScale.x )
            - this.transform.TransformDirection( Vector3.up * height * fHeightFactorLower * this.transform.lossyScale.y );
        lr = this.transform.position
            + this.transform.TransformDirection( Vector3.right * this.GetRealMaxWidth() * fWidthFactorRight * this.transform.lossyScale.x )
            - this.transform.TransformDirection( Vector3.up * height * fHeightFactorLower * this.transform.lossyScale.y );
        ur = this.transform.position
            + this.transform.TransformDirection( Vector3.right * this.GetRealMaxWidth() * fWidthFactorRight * this.transform.lossyScale.x )
            + this.transform.TransformDirection( Vector3.up * height * fHeightFactorUpper * this.transform.lossyScale.y );
    }
    #endregion Gizmos

    public abstract float GetRealMaxWidth();

    #region Resource Tracking
    protected Vector3? m_vStartPosition = null;

    /// <summary>
    /// Captured only once. Later calls keep the first local position even after the object moves.
    /// </summary>
    protected virtual void InitStartValues()
    {
        if ( !m_vStartPosition.HasValue )
        {
            m_vStartPosition = this.GetTransform().localPosition;
        }
    }

    /// <summary>
    /// Returns the local transform.
    /// </summary>
    protected Transform m_tTransform = null;
    /// <summary>
    /// Caches the transform on first use.
    /// </summary>
    public Transform GetTransform()
    {
        if ( m_tTransform == null )
        {
            m_tTransform = this.transform;
        }
        return this.m_tTransform;
    }

    /// <summary>
    /// Returns the local position of construction.
    /// </summary>
    public Vector3 GetStartPosition()
    {
        this.InitStartValues();
        return this.m_vStartPosition.Value;
    }
    #endregion Resource Tracking

    /// <summary>
    /// Explicit implementation that exposes the component's GameObject to containers.
    /// </summary>
    GameObject IContainerItem.gameObject
    {
        get { return this.gameObject; }
    }
}
