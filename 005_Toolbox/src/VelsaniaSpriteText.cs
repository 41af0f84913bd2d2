/*
 * Shows text through one child TextMesh cloned from a prefab, with Unity rich-text tags, word
 * wrapping to maxWidth, and either truncation or paging when maxHeight is exceeded. The Text
 * setter and Start both lead to ProcessString, which finds tags, strips them out, and builds a
 * TextMeshInfo. BuildString then applies that info to the mesh, and PositionSingleMesh wraps,
 * clips or paginates the text. The tags are then put back at positions that UpdateTagsIndex has
 * shifted for every inserted line break. Measuring always goes through renderer bounds, so text is
 * often written into the mesh only to be measured and then restored.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

[ExecuteInEditMode]
[Serializable]
public class VelsaniaSpriteText : SpriteTextBase
{
    /// <summary>
    /// Multiplier used only by CalcPixelPerfect to turn fontSize into characterSize.
    /// </summary>
    private const float MAGIC_SIZE_FACTOR = 0.6f;

    /// <summary>
    /// Written to TextMesh.fontSize in BuildString and passed to the font when glyphs are
    /// requested; when pixelPerfect is on it also drives characterSize.
    /// </summary>
    public int fontSize = 14;
    public bool parseStyleTags;
    /// <summary>
    /// Copied into every TextMeshInfo and used for glyph requests, so a change shows only after the
    /// text is processed again.
    /// </summary>
    public FontStyle m_fontStyle = FontStyle.Normal;
    [SerializeField]
    protected bool m_richText = true;
    [SerializeField]
    protected bool m_usePages;
    /// <summary>
    /// Page currently shown, kept within range by SetPage.
    /// </summary>
    protected int m_iPageCurrent;
    /// <summary>
    /// One end index into m_sPageSource per page, each either a '\n' position or the source length
    /// for the last page; null until paging has been computed.
    /// </summary>
    protected int[] m_vPageIndex;
    /// <summary>
    /// Wrapped text without tags from which GetPageContent cuts each page.
    /// </summary>
    protected string m_sPageSource;

    /// <summary>
    /// Its font also receives the glyph requests made in ProcessString.
    /// </summary>
    public TextMesh m_PrefabText; // prefab TextMesh to instantiate.

    [SerializeField] // Make sure Unity3D maintains reference to TextMeshes instead of instantiating them for every edit
    protected TextMesh m_pTextMesh;

    /// <summary>
    /// Returned by GetPlainText; ProcessString empties it.
    /// </summary>
    protected readonly StringBuilder m_PlainString = new StringBuilder(string.Empty);
    protected readonly List<string> m_lStringLines = new List<string>();

    /// <summary>
    /// Rebuilt by ProcessString, and BuildString needs it to be non-null.
    /// </summary>
    protected TextMeshInfo m_pTextMeshInfo; // buffered info before applied to TextMesh

    /// <summary>
    /// Tags found in the current text, sorted by begin index; their offsets are shifted as line
    /// breaks are inserted so they can be put back at the right spots.
    /// </summary>
    internal VelsaniaSpriteTextTagInfo[] m_vTags;

    /// <summary>
    /// Text with the tags removed; after BuildString it holds the mesh text as wrapped or
    /// truncated.
    /// </summary>
    protected string m_DisplayingString;
    protected int m_iCurrentLineCount;
    /// <summary>
    /// Renderer bounds size; a zero vector means not measured, which makes GetSize call RecalcSize.
    /// </summary>
    protected Vector3 m_size = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// m_topLeft and m_bottomRight come from world-space renderer bounds, while the unclipped
    /// corners are offsets from the anchor worked out in BuildString.
    /// </summary>
    protected Vector3 m_topLeft;
    protected Vector3 m_bottomRight;
    protected Vector3 m_unclippedTopLeft;
    protected Vector3 m_unclippedBottomRight;
    /// <summary>
    /// Width of truncateString as measured on the mesh; TruncateString subtracts it from the
    /// available width.
    /// </summary>
    protected float m_fTruncateStringSize;
    /// <summary>
    /// Ensures the body of Start runs once, even though the Text setter also calls Start.
    /// </summary>
    private bool m_started;

    /// <summary>
    /// Tag types that ProcessString scans for; each is built through its parameterless constructor.
    /// </summary>
    private static readonly Type[] m_vTagsToSearch = {
        typeof(VelsaniaUnityRichTextTag)  // Look for Unity supported rich text tags 
    };

    protected override void Awake()
    {
        base.Awake();
        // Both flags are forced off after the base setup, so the values set in the Inspector do
        // not survive Awake.
        parseColorTags = false;
        parseStyleTags = false;
    }

    public override void Start()
    {
        // m_started is set even in edit mode, where the rest of the setup is skipped, so a later
        // call will not redo it.
        if (m_started)
            return;

        m_started = true;

        base.Start();

        if (UnityEngine.Application.isPlaying)
        {
            // Must come before processing, because CreateTextMeshInfo copies characterSize into
            // the info.
            CalcPixelPerfect();

            // Measures the truncate string on the existing mesh; if there is no mesh yet and the
            // string is not empty, the old width is kept.
            SetTruncateString();

            if (useLokakiText)
            {
                UpdateText();
            }
            else
            {
                ProcessString(text);
            }
        }
    }

    public override Vector3 GetSize()
    {
        // Text whose bounds really are zero, such as empty text, is measured again on every call.
        if (m_size == Vector3.zero)
        {
            RecalcSize();
        }
        return m_size;
    }

    public override string Text
    {
        get { return text; }

        set
        {
            // Running Start first makes sure a value set before Unity's own Start still gets the
            // one-time setup.
            Start();

            text = value;

            // The field keeps a null value, but null is processed as an empty string.
            if (value != null)
            {
                ProcessString(value);
            }
            else
            {
                ProcessString(string.Empty);
            }
        }
    }

    public override string GetPlainText()
    {
        return m_PlainString.ToString();
    }

    public override string GetDisplayString()
    {
        return m_DisplayingString.ToString();
    }

    protected override void CalcPixelPerfect()
    {
        if (pixelPerfect)
        {
            // Example: fontSize 14 with worldUnitsPerScreenPixel 0.01 gives 14 × 0.01 × 0.6 =
            // 0.084; when pixelPerfect is off, characterSize is left as it was.
            characterSize = fontSize * worldUnitsPerScreenPixel * MAGIC_SIZE_FACTOR;
        }
    }

    public override void SetCharacterSize(float size)
    {
        // Turning pixelPerfect off stops a later CalcPixelPerfect from overwriting the size given
        // here.
        pixelPerfect = false;
        characterSize = size;
        BuildString();
    }

    public void SetTruncateString(string sNewTruncateString)
    {
        truncateString = sNewTruncateString;
        // An empty string costs no width; any other value is measured by putting it into the mesh
        // for a moment and restoring the previous text.
        if (truncateString == string.Empty)
        {
            m_fTruncateStringSize = 0.0f;
        }
        else if (m_pTextMesh != null)
        {
            TextMesh textMesh = m_pTextMesh;
            string sTempString = textMesh.text;
            textMesh.text = sNewTruncateString;
            m_fTruncateStringSize = textMesh.renderer.bounds.size.x;
            textMesh.text = sTempString;
        }
    }

    /// <summary>
    /// Measures the current truncateString again, for example once the mesh exists.
    /// </summary>
    public void SetTruncateString()
    {
        SetTruncateString(truncateString);
    }

    #region implementation for Control class

    // models IControl interface for unclipping support.
    // this class is SpriteText, not sprite, so a lot of methods don't have any realistic meaning.
    // do nothing here.
    public override Rect3D ClippingRect { get { return new Rect3D(); } set { } }
    public override bool Clipped { get { return false; } set { } }
    public override IControl Parent { get { return null; } set { } }
    public override Vector3 TopLeft { get { return m_topLeft; } }
    public override Vector3 BottomRight { get { return m_bottomRight; } }
    public override Vector3 UnclippedTopLeft { get { return m_unclippedTopLeft; } }
    public override Vector3 UnclippedBottomRight { get { return m_unclippedBottomRight; } }
    public override void Hide(bool tf) { gameObject.SetActive(!tf); }
    public override void Unclip() { }

    public override void Delete()
    {
    }

    public override float GetRealMaxWidth()
    {
        // Returned unchanged; a value of zero or less means PositionSingleMesh does no width-based
        // wrapping.
        return maxWidth;
    }

    public override void ApplyStyleIndex(int iIndex)
    {
        base.ApplyStyleIndex(iIndex);

        // Without a style name only the base class handles the style index.
        if (string.IsNullOrEmpty(m_sStyleName))
        {
            return;
        }

        SpriteStyle spriteStyle = GetSpriteStyle();
        if (spriteStyle != null)
        {
            if (spriteStyle.HasOffset(iIndex))
            {
                offset = spriteStyle.GetOffset(iIndex);

                if (m_pTextMesh != null)
                {
                    // The style offset moves the child mesh, and PositionSingleMesh applies the
                    // same offset again on each layout.
                    m_pTextMesh.transform.localPosition = new Vector3(offset.x, offset.y, 0.0f);
                    m_pTextMesh.offsetZ = offset.z;
                }
            }

            if (spriteStyle.HasColor(iIndex))
            {
                // Goes through the Color setter, so the mesh color is updated too.
                Color = spriteStyle.GetColor(iIndex);
            }
        }
    }

    public override void SetColorAlpha(float a)
    {
        // With rich text, the alpha also has to be written into the inline color tags, or tagged
        // runs would keep their own alpha.
        if (IsRichText())
        {
            SetColorAlpha(a, bMultiplyTags: true);
        }
        else
        {
            SetColorAlpha(a, bMultiplyTags: false);
        }
    }

    public override Color Color
    {
        get
        {
            return color;
        }
        set
        {
            // The mesh is updated at once if it exists; a mesh created later gets the color from
            // the TextMeshInfo instead.
            color = value;
            if (m_pTextMesh != null)
            {
                m_pTextMesh.color = value;
            }
        }
    }
    #endregion

    // Same as SetColorAlpha() but with an option to multiply the rich text color tags
    public void SetColorAlpha(float a, bool bMultiplyTags = false)
    {
        // The base alpha is always applied; the tag rewrite below changes only the mesh text,
        // never the stored text.
        Color c = Color;
        c.a = a;
        Color = c;

        if (bMultiplyTags && m_pTextMesh != null)
        {
            // Example: a = 0.25 gives RoundToInt(63.75) = 64, which is "40".
            string alphaHexString = Mathf.RoundToInt(a * 255).ToString("x2"); // Format to hex color alpha, 2 decimals

            string sTextValue = m_pTextMesh.text;
            StringBuilder strColorAlphaResult = new StringBuilder(sTextValue);
            int lastColorTagEndIndex = 0;

            int iInsertCount = 0;

            while (true)
            {
                // Tags are searched in the unmodified text, while edits go into the builder. Every
                // 2-char insertion shifts later tags in the builder, and iInsertCount tracks that shift.
                int tagStart = sTextValue.IndexOf("<color=#", lastColorTagEndIndex);

                if (tagStart == -1)
                {
                    break;
                }

                // "<color=#" is 8 characters, so a '>' at tagStart+14 means six hex digits and one
                // at tagStart+16 means eight.
                int iHexColorEndIndex = tagStart + 14;
                if (sTextValue[iHexColorEndIndex] != '>')
                {
                    // Expecting AARRGGBB (base:16) after our "<color=#" were AA = Alpha, RR = Red, GG = Green, BB = Blue
                    iHexColorEndIndex = tagStart + 16;
                    if (sTextValue[iHexColorEndIndex] != '>')
                    {
                        Debug.LogError("Invalid tag"); // Invalid tag
                        break;
                    }
                    // With eight digits the two characters just before '>' are overwritten in
                    // place, shifted by two for each earlier insertion into the builder.
                    iHexColorEndIndex += iInsertCount * 2;
                    strColorAlphaResult[iHexColorEndIndex - 2] = alphaHexString[0];
                    strColorAlphaResult[iHexColorEndIndex - 1] = alphaHexString[1];
                    // The next search starts just past this tag's '>' in the unmodified text.
                    lastColorTagEndIndex = tagStart + 17;
                }
                else
                {
                    // Example: "<color=#ff0000>" with a = 0.25 becomes "<color=#ff000040>".
                    strColorAlphaResult.Insert(iHexColorEndIndex + iInsertCount * 2, alphaHexString);
                    ++iInsertCount;
                    lastColorTagEndIndex = tagStart + 15;
                }
            }

            // The mesh text is written once, after all the tags have been handled.
            m_pTextMesh.text = strColorAlphaResult.ToString();
        }
    }

    public void SetRichText(bool bEnabled)
    {
        if (m_pTextMesh != null)
        {
            // Only the mesh flag changes here; tags already stripped or kept stay that way until
            // ProcessString runs again.
            m_pTextMesh.richText = bEnabled;
        }

        m_richText = bEnabled;
    }

    public bool IsRichText()
    {
        return m_richText;
    }

    public void RecalcSize()
    {
        // With no mesh, m_size keeps its previous value.
        if (m_pTextMesh != null)
        {
            Bounds bounds = m_pTextMesh.renderer.bounds;
            m_size = bounds.size;
        }
    }

    protected void ProcessString(string sText)
    {
        // All per-text state is reset, so paging and tags from the previous text never carry over.
        m_pTextMeshInfo = null;
        m_vTags = new VelsaniaSpriteTextTagInfo[0];
        m_iCurrentLineCount = 0;
        m_PlainString.Length = 0; // StringBuilder.Clear() not supported by Unity iPhone.
        m_iPageCurrent = 0;
        m_sPageSource = null;
        m_vPageIndex = null;

        // Remove weird characters
        sText = FilterString(sText);

        int iStartIndex = 0;

        int iIterations = 0;
        // iIterations is not reset per tag type, so this caps the total number of matches across all
        // tag types.
        int iMaxIterations = 91987;

        VelsaniaSpriteTextTagInfo pTag;

        List<VelsaniaSpriteTextTagInfo> vTagList = new List<VelsaniaSpriteTextTagInfo>();

        // Look for the tags, if they exist, store and clear them away.
        for (int i = 0; i < m_vTagsToSearch.Length; i++)
        {
            // Each tag type scans from the start of the text, and the shared counter below caps
            // the total work.
            iStartIndex = 0;
            while (iIterations++ < iMaxIterations)
            {
                // A new tag object is needed for each match because each one stores its own found
                // positions.
                pTag = InstantiateTag(m_vTagsToSearch[i]);
                // With rich text off, no tags are collected, so the markup stays in the displayed
                // text.
                if (!IsRichText() && pTag is VelsaniaUnityRichTextTag) break;

                if (pTag.Match(sText, iStartIndex))
                {
                    // The next search resumes where this match's end tag begins.
                    iStartIndex = pTag.GetFoundEndTagIndex();
                    vTagList.Add(pTag);
                }
                else
                {
                    break;
                }
            }
        }

        if (vTagList.Count > 0)
        {
            // CompareTo orders tags by ascending begin index; ClearStyle, InsertStyle and
            // UpdateTagsIndex all rely on that order.
            vTagList.Sort();
            m_vTags = vTagList.ToArray();
        }

        // Strip the tags away and produce a clean output string

        if (m_vTags.Length > 0)
        {
            m_DisplayingString = ClearStyle(sText);
            sText = m_DisplayingString;
        }
        else
        {
            m_DisplayingString = sText;
        }

        // Request for the number of characters to create required font info.
        // The font will automatically regenerates with more characters
        // assuming the font (returned by GetPrefabText()) is dynamic.
        GetPrefabText().font.RequestCharactersInTexture(sText, fontSize, m_fontStyle);

        // Must be created before BuildString, which applies it to the mesh.
        m_pTextMeshInfo = CreateTextMeshInfo();

        BuildString();

        // The displayed string now matches the wrapped mesh text, and the tag offsets have been
        // shifted to match it.
        m_DisplayingString = m_pTextMesh.text;

        // Paged sprites skip this step because GetPageContent puts the tags back page by page.
        if (m_vTags.Length > 0 && !IsPagedSprite())
        {
            // This is a display string with rich text inside
            m_pTextMesh.text = InsertStyle(m_pTextMesh.text);
        }

        // Rich text follow alpha of the text mesh, when calling SetAlpha() just recalculate to use the SetColorAlpha mod for rich text
        if (IsRichText())
        {
            // Tag alphas are rewritten only below 0.99, so at full alpha the tags keep their own
            // alpha values.
            if (Color.a < 0.99f)
            {
                SetColorAlpha(Color.a, true);
            }
        }
    }

    /// <summary>
    /// Copies the text between tags, skipping each tag from its begin index through the end of its
    /// end tag. Example: begin 3, end-tag start 9, end-tag length 1 keeps characters 0–2 and
    /// resumes at 10.
    /// </summary>
    protected string ClearStyle(string sText)
    {
        StringBuilder buffer = new StringBuilder(string.Empty);

        int iLastEnd = 0;

        for (int i = 0; i < m_vTags.Length; i++)
        {
            VelsaniaSpriteTextTagInfo pCurrentTag = m_vTags[i];

            if (pCurrentTag is VelsaniaUnityRichTextTag)
            {
                buffer.Append(sText.Substring(iLastEnd, pCurrentTag.GetFoundBeginTagIndex() - iLastEnd));
                iLastEnd = pCurrentTag.GetFoundEndTagIndex() + pCurrentTag.GetEndTagLength();
            }
        }
        buffer.Append(sText.Substring(iLastEnd));
        return buffer.ToString();
    }

    protected string InsertStyle(string sText)
    {
        return InsertStyle(sText, 0);
    }

    /// <summary>
    /// Begin indices were recorded in the original tagged text, so inserting tags in ascending
    /// order at those indices rebuilds the original layout. iOffset is where this piece starts in
    /// the source; tags that begin before it are stacked at the front, and limit grows by each
    /// tag's length to keep them in order. Example: iOffset 50 with a tag at 45 gives −5 &lt; 0, so
    /// the tag goes to 0.
    /// </summary>
    protected string InsertStyle(string sText, int iOffset)
    {
        StringBuilder buffer = new StringBuilder(sText);

        int limit = 0;
        int realLength = buffer.Length + iOffset;
        int i;

        for (i = 0; i < m_vTags.Length; i++)
        {
            VelsaniaSpriteTextTagInfo pCurrentTag = m_vTags[i];

            if (pCurrentTag is VelsaniaUnityRichTextTag)
            {
                int iInsertIndex = pCurrentTag.GetFoundBeginTagIndex();
                if (iInsertIndex - iOffset < limit)
                {
                    iInsertIndex = limit;
                    limit += pCurrentTag.GetFoundTag().Length;
                }
                else
                {
                    iInsertIndex -= iOffset;
                }

                if (iInsertIndex >= realLength)
                {
                    // Tags at or past the current end are appended rather than inserted.
                    buffer.Append(pCurrentTag.GetFoundTag());
                }
                else
                {
                    buffer.Insert(iInsertIndex, pCurrentTag.GetFoundTag());
                    realLength = buffer.Length + limit;
                }
            }
        }
        return buffer.ToString();
    }

    protected void BuildString()
    {
        // The mesh is made once and then reused, and it is kept serialized so edits do not create
        // a new one each time.
        if (m_pTextMesh == null)
        {
            m_pTextMesh = CreateTextMesh();
        }

        // Requires that ProcessString has already built m_pTextMeshInfo.
        ApplyTextMeshInfo(m_pTextMesh, m_pTextMeshInfo);

        m_pTextMesh.fontSize = fontSize;

        // Display the text if within limit or cut off.
        m_pTextMesh.text = GetDisplayString();

        // Sets m_size, which the anchor cases below use for the unclipped corners.
        PositionSingleMesh();

        // should only do these for dynamic text
        switch (anchor)
        {
            case Anchor_Pos.Upper_Center:
            case Anchor_Pos.Middle_Center:
            case Anchor_Pos.Lower_Center:
                // Example: width 2 with a center anchor gives x from −1 to 1.
                m_unclippedTopLeft.x = m_size.x * -0.5f;
                m_unclippedBottomRight.x = m_size.x * 0.5f;
                break;
            case Anchor_Pos.Upper_Left:
            case Anchor_Pos.Middle_Left:
            case Anchor_Pos.Lower_Left:
                m_unclippedTopLeft.x = 0;
                m_unclippedBottomRight.x = m_size.x;
                break;
            case Anchor_Pos.Upper_Right:
            case Anchor_Pos.Middle_Right:
            case Anchor_Pos.Lower_Right:
                m_unclippedTopLeft.x = -m_size.x;
                m_unclippedBottomRight.x = 0;
                break;
        }
        switch (anchor)
        {
            case Anchor_Pos.Lower_Left:
            case Anchor_Pos.Lower_Center:
            case Anchor_Pos.Lower_Right:
                // A lower anchor puts the baseline at 0, so the top is at +height.
                m_unclippedTopLeft.y = m_size.y;
                m_unclippedBottomRight.y = 0;
                break;
            case Anchor_Pos.Middle_Left:
            case Anchor_Pos.Middle_Center:
            case Anchor_Pos.Middle_Right:
                m_unclippedTopLeft.y = m_size.y * 0.5f;
                m_unclippedBottomRight.y = m_size.y * -0.5f;
                break;
            case Anchor_Pos.Upper_Left:
            case Anchor_Pos.Upper_Center:
            case Anchor_Pos.Upper_Right:
                m_unclippedTopLeft.y = 0;
                m_unclippedBottomRight.y = -m_size.y;
                break;
        }
    }

    protected virtual void PositionSingleMesh()
    {
        TextMesh textMesh = m_pTextMesh;
        Bounds textMeshBound = textMesh.renderer.bounds;

        // The deferred call also holds back m_size and the corners, which keep their old values
        // until it runs.
        if (textMesh.text != string.Empty && textMeshBound.size == Vector3.zero)
        {
            // the renderer has not been updated for size calculation. in this case do it on next frame
            Scheduler.Execute(new CommonDefs.SimpleCommand(PositionSingleMesh), null);
            return;
        }

        // pass throuth "offset" tag
        textMesh.transform.localPosition = new Vector3(offset.x, offset.y, 0.0f);
        textMesh.offsetZ = offset.z;

        // A maxHeight of zero or less means there is no height limit.
        bool bHasMaxHeight = maxHeight > 0.0f;

        // special formatting based on max width
        if (maxWidth > 0.0f)
        {
            // Layout work only happens when the text is too wide, or too tall when a height limit
            // is set.
            if (textMeshBound.size.x > maxWidth || (bHasMaxHeight && textMeshBound.size.y > maxHeight))
            {
                if (multiline) // this method reduces calculation time by calculating break lines by required chars rather than by all chars.
                {
                    // Starting at −1 makes the first search start at index 0.
                    int iLineBreakIndex = -1;
                    int iIterations = 0;
                    int iMaxIterations = 982;
                    // Holds the positions of the existing line breaks plus the text length as a
                    // final end marker. Example: "ab\ncd" gives [2, 5]. It is null when the text
                    // has no newline, and iLastFoundBreakLine indexes the current paragraph in it.
                    MatchCollection lineMatchCol = Regex.Matches(textMesh.text, "\n");
                    int[] vi32MatchIndices = null;

                    if (lineMatchCol.Count > 0)
                    {
                        vi32MatchIndices = new int[lineMatchCol.Count + 1];

                        for (int iMatch = lineMatchCol.Count - 1; iMatch >= 0; iMatch--)
                        {
                            vi32MatchIndices[iMatch] = lineMatchCol[iMatch].Index;
                        }
                        vi32MatchIndices[lineMatchCol.Count] = textMesh.text.Length;
                    }

                    int iLastFoundBreakLine = 0;

                    // Stops once the measured width is under maxWidth or the iteration cap is
                    // reached; each pass inserts at most one break.
                    while (iIterations++ < iMaxIterations && textMeshBound.size.x >= maxWidth)
                    {
                        iLineBreakIndex = FindBreakLineIndex(textMesh, maxWidth, iLineBreakIndex + 1, vi32MatchIndices != null ? vi32MatchIndices[iLastFoundBreakLine] : -1, ref iLastFoundBreakLine);

                        // if no string, done
                        if ((vi32MatchIndices == null && iLineBreakIndex <= 0) ||
                            (vi32MatchIndices != null && iLastFoundBreakLine >= vi32MatchIndices.Length))
                        {
                            break;
                        }

                        if (iLineBreakIndex < 0) // any word fit in the space will have index < 0. start from last string instead
                        {
                            continue;
                        }

                        // A space at the break is replaced by the newline rather than kept at the
                        // end of the line.
                        if (textMesh.text[iLineBreakIndex] == ' ')
                        {
                            textMesh.text = textMesh.text.Remove(iLineBreakIndex, 1);
                        }

                        textMesh.text = textMesh.text.Insert(iLineBreakIndex, "\n");
                        // Tags after the break move by one so InsertStyle still puts them in the
                        // right place.
                        UpdateTagsIndex(iLineBreakIndex, 1);

                        // Update match indices
                        if (vi32MatchIndices != null)
                        {
                            // Paragraph ends after the break shift so they stay aligned with the
                            // longer text.
                            for (int i = 0; i < vi32MatchIndices.Length; i++)
                            {
                                if (vi32MatchIndices[i] > iLineBreakIndex)
                                    vi32MatchIndices[i] += 1;
                            }

                            if (iLineBreakIndex > vi32MatchIndices[iLastFoundBreakLine])
                            {
                                // If we had inserted "\n" after a "\n" the we've ran off to the next paragraph
                                // so increment our last found line counter
                                iLastFoundBreakLine += 1;
                                if (vi32MatchIndices != null && iLastFoundBreakLine >= vi32MatchIndices.Length)
                                {
                                    break;
                                }
                            }
                        }

                        // update size
                        textMeshBound = textMesh.renderer.bounds;
                    }

                    if (bHasMaxHeight)
                    {
                        if (textMeshBound.size.y >= maxHeight)
                        {
                            // For normal sprite text, we won't be creating page-indexes because the sprite is not a paged sprite
                            if (!IsPagedSprite())
                            {
                                // Work with a string and only set the TextMesh at the end of calculations
                                string sTextMeshText = textMesh.text;
                                // bufferRollback collects the lines that fit, and bufferLine is
                                // their running text, which is measured on the mesh.
                                StringBuilder bufferRollback = new StringBuilder(textMesh.text.Length);
                                StringBuilder bufferLine = new StringBuilder(textMesh.text.Length);

                                // Remove lines until we reach the requried max height
                                int iStartIndex = 0;
                                // The mesh is emptied and refilled one line at a time to find the
                                // tallest prefix that still fits.
                                textMesh.text = string.Empty;

                                while (true)
                                {
                                    // Only lines ending in '\n' are added here; text after the
                                    // last newline is never measured in this loop.
                                    int iEndIndex = sTextMeshText.IndexOf('\n', iStartIndex);
                                    if (iEndIndex == -1)
                                    {
                                        break;
                                    }

                                    string sLine = sTextMeshText.Substring(iStartIndex, iEndIndex - iStartIndex);

                                    if (iStartIndex == -1)
                                    {
                                        break;
                                    }

                                    bufferLine.Append(sLine).Append('\n');
                                    textMesh.text = bufferLine.ToString();

                                    textMeshBound = textMesh.renderer.bounds;
                                    if (textMeshBound.size.y > maxHeight)
                                    {
                                        // This new text is too big, so chomp out what we don't need and set
                                        // the contents to what we have.
                                        iEndIndex += 1;

                                        int iNextEnd = sTextMeshText.IndexOf('\n', iEndIndex);
                                        if (iNextEnd != -1)
                                        {
                                            // add the next line because this line has too many character to break the line space only,
                                            // so adding the next line will help generate the rich text tag
                                            textMesh.text = sLine + sTextMeshText.Substring(iEndIndex, iNextEnd - iEndIndex);
                                        }
                                        else
                                        {
                                            textMesh.text = sLine;
                                        }
                                        break;
                                    }

                                    iStartIndex = iEndIndex + 1;
                                    bufferRollback.Append(sLine).Append('\n');
                                }

                                // Truncate/Clip the next line if it's larger than we needed should this match the width requirements
                                TruncateString(textMesh, maxWidth);

                                // Rebind the text by inserting the string that was previously removed
                                // In this case, content or offset or both will differ
                                textMesh.text = textMesh.text.Insert(0, bufferRollback.ToString());
                            }
                            else
                            {
                                // For paged sprites, we want to create a list of page indexes to be able to get the correct substring
                                // without the need to recalculate whether the string can fit or not.
                                m_sPageSource = textMesh.text;
                                // There is one more line than there are newline positions.
                                int[] vLineIndices = GetLineIndices(m_sPageSource);
                                int iLine = vLineIndices.Length + 1;

                                // by calculating the line heigth and the overall height, we can identify how much line can fit on a page
                                Vector3 textMeshSize = textMesh.renderer.bounds.size;
                                // Example: a height of 10 over 5 lines gives 2 per line; a
                                // maxHeight of 5 gives floor(2.5) = 2 lines per page and ceil(5/2)
                                // = 3 pages.
                                float fHeightPerChar = textMeshSize.y / iLine;
                                int iMaxLinePerPage = Mathf.FloorToInt(maxHeight / fHeightPerChar);
                                // At least one line per page, even when a single line is taller
                                // than maxHeight.
                                iMaxLinePerPage = Mathf.Max(1, iMaxLinePerPage);

                                // Calculate how much page is required to show the whole string
                                int iNumberOfPages = Mathf.CeilToInt((float)iLine / (float)iMaxLinePerPage);
                                m_vPageIndex = new int[iNumberOfPages];

                                for (int i = 0; i < m_vPageIndex.Length; i++)
                                {
                                    // With 2 lines per page, page 0 ends at newline 1 and page 1
                                    // at newline 3; page 2 would need newline 5 but only 4 exist,
                                    // so it ends at the source length.
                                    int iLineSeperator = (i + 1) * iMaxLinePerPage - 1;

                                    // if exceeded array size, store m_sPageSource.Length
                                    if (iLineSeperator >= vLineIndices.Length)
                                        m_vPageIndex[i] = m_sPageSource.Length;
                                    else
                                        m_vPageIndex[i] = vLineIndices[iLineSeperator];
                                }
                                // Apply the page before exiting
                                SetPage(0);
                            }
                        }
                    }
                }
                else
                {
                    // Clip/Truncate the end of the string if nothing else is matching
                    TruncateString(textMesh, maxWidth);
                }
            }
        }

        textMeshBound = textMesh.renderer.bounds;

        // Sizes come from world-space bounds, so parent scaling affects them.
        m_size = textMeshBound.size;

        m_topLeft.x = textMeshBound.min.x;
        m_topLeft.y = textMeshBound.max.y;
        m_bottomRight.x = textMeshBound.max.x;
        m_bottomRight.y = textMeshBound.min.y;
    }

    protected TextMesh CreateTextMesh()
    {
        // The clone is parented under this object on the same layer, with unit scale and zero
        // local position; null is returned if the clone has no TextMesh.
        GameObject pCopy = (GameObject)UnityEngine.Object.Instantiate(GetPrefabText().gameObject);
        if (pCopy == null)
        {
            return null;
        }
        TextMesh pTextMesh = pCopy.GetComponent<TextMesh>();
        if (pTextMesh == null)
        {
            return null;
        }
        Transform tCopy = pCopy.transform;
        pCopy.layer = base.gameObject.layer;
        tCopy.parent = base.gameObject.transform;
        tCopy.localScale = Vector3.one;
        tCopy.localPosition = Vector3.zero;
        return pTextMesh;
    }

    protected TextMesh GetPrefabText()
    {
        return m_PrefabText;
    }

    protected TextMeshInfo CreateTextMeshInfo(bool bAutoAdd = true)
    {
        // A snapshot of the current color, style, character size and text; later changes to these
        // fields do not reach it.
        TextMeshInfo info = new TextMeshInfo();
        info.m_cFontColor = color;
        info.m_fontStyle = m_fontStyle;
        info.m_fCharSize = characterSize;
        info.m_sTextValue = Text;
        return info;
    }
   	
    internal VelsaniaSpriteTextTagInfo InstantiateTag(Type type)
    {
		// Returns null when the type has no parameterless constructor or is not a tag type.
		ConstructorInfo constructorInfo = type.GetConstructor(Type.EmptyTypes);
		if (constructorInfo != null)
		{
			object pInstance = constructorInfo.Invoke(null);
			if (pInstance is VelsaniaSpriteTextTagInfo)
			{
				return (VelsaniaSpriteTextTagInfo)pInstance;
			}
		}
		return null;
    }

    protected void UpdateTagsIndex(int iIndex, int iOffset)
    {
        // iIndex is a position in the stripped text, while begin indices count the earlier tags
        // too; subtracting their lengths converts the two. Example: tags of length 3 at 0 and 4 at
        // 8, with a break at 2: the second tag gives 8−3 = 5 > 2, so it shifts.
        int iAccumulatedCharCount = 0;

        for (int i = 0; i < m_vTags.Length; i++)
        {
            VelsaniaSpriteTextTagInfo pCurrentTag = m_vTags[i];
            if (pCurrentTag.GetFoundBeginTagIndex() - iAccumulatedCharCount > iIndex)
            {
                pCurrentTag.SetOffset(pCurrentTag.GetOffset() + iOffset);
            }
            iAccumulatedCharCount += pCurrentTag.GetFoundTag().Length;
        }
    }

    protected void TruncateString(TextMesh textMesh, float fWidth)
    {
        string sOriginal = textMesh.text;

        // Only the last line is fitted; earlier lines are kept as they are.
        int iLastLineIndex = sOriginal.LastIndexOf('\n');
        string sString;

        if (iLastLineIndex != -1)
        {
            sString = sOriginal.Substring(iLastLineIndex + 1);
        }
        else
        {
            sString = sOriginal;
        }

        textMesh.text = sString;

        // Room for the visible characters is the width minus the truncate string's width.
        float fTruncateSize = fWidth - m_fTruncateStringSize;

        Vector3 worldSize = GetTextMeshSize(textMesh);
        if (worldSize.x < fTruncateSize)
        {
            // Fits already, don't need to do anything
            return;
        }

        textMesh.text = string.Empty;

        int i = 0;
        // Adds one character at a time and measures again until the limit is reached or the line
        // runs out.
        do
        {
            textMesh.text += sString[i];
            worldSize = GetTextMeshSize(textMesh);
            i++;
        } while (worldSize.x < fTruncateSize && i < sString.Length);

        // Truncate to i - 1 because the previous reports positive while the last one is already larger than
        // the required size.
        textMesh.text = sOriginal.Substring(0, iLastLineIndex + 1) + textMesh.text.Substring(0, i - 1) + truncateString;
    }

    /// <summary>
    /// Works on the mesh text: iMax is the current paragraph's end, or −1 when there are no
    /// paragraph markers, and reaching it advances iLineCount and returns −1. Otherwise it measures
    /// words, or single characters for an over-wide first word, to find where the line must break,
    /// and returns a negative value, starting from minus the text length, when the rest fits.
    /// </summary>
    protected int FindBreakLineIndex(TextMesh textMesh, float fWidth, int iStartIndex, int iMax, ref int iLineCount)
    {
        string sOriginal = textMesh.text; // original string from text mesh
        int index = 0;
        Vector3 worldSize;
        string sTestString; // string used for testing
        int iBreakLineIndex; // target index to return which is a position to break the line

        if (iMax == -1) {
            iBreakLineIndex = sOriginal.IndexOf('\n', iStartIndex);
        } else {
            // If we exceeded the limit set by "iMax" that means we can exit checking for the width requirement
            // continuations.
            if (iStartIndex >= iMax)
            {
                ++iLineCount;
                return -1;
            }
            iBreakLineIndex = sOriginal.IndexOf('\n', iStartIndex, iMax - iStartIndex);
        }

        if (iBreakLineIndex != -1)
        {
            // If this was the last line then break it off
            if (iBreakLineIndex + 1 == iMax)
            {
                ++iLineCount;
                return -1;
            }
            sTestString = sOriginal.Substring(iBreakLineIndex + 1);
        }
        else
        {
            sTestString = sOriginal.Substring(iStartIndex);
        }

        // find the end of the word
        index = sTestString.IndexOf(' ');

        // test whether the word will exceed the string
        textMesh.text = UtilityScript.GetFirstWord(sTestString);
        worldSize = GetTextMeshSize(textMesh);
        textMesh.text = string.Empty;

        // Taken when the remainder has no space, or when its first word alone already reaches the
        // width.
        if (index <= 0 || worldSize.x >= fWidth)
        {
            if (worldSize.x < fWidth)
            {
                index = -sOriginal.Length;
            }
            else
            {
                index = 0;
                // A word that is too wide is broken at the first character whose addition reaches
                // the width.
                for (; index < sTestString.Length; index++)
                {
                    textMesh.text += sTestString[index];
                    worldSize = GetTextMeshSize(textMesh);
                    if (worldSize.x >= fWidth)
                    {
                        break;
                    }
                }
            }
        }
        else if (index > 0)
        {
            int iCount = 0;
            string[] vWordArray = sTestString.Split(' ');

            do
            {
                // Words are added with trailing spaces until the width is reached.
                textMesh.text = textMesh.text + vWordArray[iCount] + ' ';

                worldSize = GetTextMeshSize(textMesh);

                iCount++;
            } while (worldSize.x < fWidth && iCount < vWordArray.Length);

            if (worldSize.x < fWidth)
            {
                index = -sOriginal.Length;
            }
            else
            {
                index = textMesh.text.Length - 1;
                // Example: with "aa bb cc", if "aa bb " reaches the width, the index is 5 − 2 = 3,
                // the start of "bb".
                index -= vWordArray[iCount - 1].Length; // must start from the last word to make a line break
            }

            index += iBreakLineIndex + 1; // because the part being tested is not form the start of the string, offset it.
        }

        index += iStartIndex;
        // The mesh text served as scratch space for measuring and is restored here.
        textMesh.text = sOriginal;

        return index;
    }

    protected Vector3 GetTextMeshSize(TextMesh textMesh)
    {
        // World-space renderer size, which depends on the transform's scale.
        return textMesh.renderer.bounds.size;
    }

    protected void ApplyTextMeshInfo(TextMesh textMesh, TextMeshInfo info)
    {
        textMesh.characterSize = info.m_fCharSize;
        textMesh.fontStyle = info.m_fontStyle;
        textMesh.color = info.m_cFontColor;
        // Rich text, anchor and alignment come from this object's current settings rather than
        // from the info.
        textMesh.richText = IsRichText();
        textMesh.anchor = ConvertAnchor(anchor);
        textMesh.alignment = ConvertAlignment(alignment);
    }

    protected class TextMeshInfo // small class to add data to textmesh
    {
        public string m_sTextValue;
        public Color m_cFontColor;
        public FontStyle m_fontStyle;
        public float m_fCharSize;

        /// <summary>
        /// Takes the text, color and size of the other info; a bold and italic pair in either order
        /// becomes BoldAndItalic, otherwise the other style wins.
        /// </summary>
        public void Merge(TextMeshInfo anotherInfo)
        {
            m_sTextValue += anotherInfo.m_sTextValue;
            m_cFontColor = anotherInfo.m_cFontColor;
            m_fCharSize = anotherInfo.m_fCharSize;

            if (m_fontStyle == FontStyle.Bold && anotherInfo.m_fontStyle == FontStyle.Italic ||
                m_fontStyle == FontStyle.Italic && anotherInfo.m_fontStyle == FontStyle.Bold)
            {
                m_fontStyle = FontStyle.BoldAndItalic;
            }
            else
            {
                m_fontStyle = anotherInfo.m_fontStyle;
            }
        }

        public bool HasSameStyle(TextMeshInfo anotherInfo)
        {
            if (anotherInfo == null)
                return false;
            if (m_fontStyle != anotherInfo.m_fontStyle)
                return false;
            if (m_cFontColor != anotherInfo.m_cFontColor)
                return false;
            // Character sizes must be exactly equal floats.
            if (m_fCharSize != anotherInfo.m_fCharSize)
                return false;
            return true;
        }
    }

    protected static TextAnchor ConvertAnchor(Anchor_Pos eAnchor)
    {
        switch (eAnchor)
        {
            case Anchor_Pos.Upper_Left:
                return TextAnchor.UpperLeft;
            case Anchor_Pos.Upper_Center:
                return TextAnchor.UpperCenter;
            case Anchor_Pos.Upper_Right:
                return TextAnchor.UpperRight;
            case Anchor_Pos.Middle_Left:
                return TextAnchor.MiddleLeft;
            case Anchor_Pos.Middle_Center:
                return TextAnchor.MiddleCenter;
            case Anchor_Pos.Middle_Right:
                return TextAnchor.MiddleRight;
            case Anchor_Pos.Lower_Left:
                return TextAnchor.LowerLeft;
            case Anchor_Pos.Lower_Center:
                return TextAnchor.LowerCenter;
            case Anchor_Pos.Lower_Right:
                return TextAnchor.LowerRight;
            default:
                // Any unmapped value falls back to the middle center.
                return TextAnchor.MiddleCenter;
        }
    }

    protected static TextAlignment ConvertAlignment(Alignment_Type eAlign)
    {
        switch (eAlign)
        {
            case Alignment_Type.Left:
                return TextAlignment.Left;
            case Alignment_Type.Center:
                return TextAlignment.Center;
            case Alignment_Type.Right:
                return TextAlignment.Right;
            default:
                // Any unmapped value falls back to centered alignment.
                return TextAlignment.Center;
        }
    }

    public override bool IsPagedSprite()
    {
        return m_usePages;
    }

    public override void SetPage(int iPage)
    {
        base.SetPage(iPage);

        // Does nothing unless paging is on and page indices exist.
        if (m_vPageIndex != null && IsPagedSprite())
        {
            m_iPageCurrent = Mathf.Clamp(iPage, 0, m_vPageIndex.Length - 1);
            // GetPageContent clamps too, so a page out of range shows the first or last page.
            m_pTextMesh.text = GetPageContent(iPage);
            // Rich text follow alpha of the text mesh, when calling SetAlpha() just recalculate to use the SetColorAlpha mod for rich text
            if (IsRichText())
            {
                // Tag alphas are reapplied because the new page text comes straight from the
                // source without them.
                if (Color.a < 0.99f)
                {
                    SetColorAlpha(Color.a, true);
                }
            }
        }
    }

    public override int GetPage()
    {
        return m_iPageCurrent;
    }

    public override int GetTotalPage()
    {
        if (m_vPageIndex != null)
        {
            return m_vPageIndex.Length;
        }
        return 0;
    }

    public bool SetPage(int iPage, float fAnimDuration, EZAnimation.Interpolator interpolation = null)
    {
        if (m_vPageIndex == null)
        {
            return false;
        }

        // Example: with 3 pages, a request for page 7 becomes page 2.
        iPage = Mathf.Clamp(iPage, 0, m_vPageIndex.Length - 1);

        if (interpolation == null)
        {
            interpolation = new EZAnimation.Interpolator(EZAnimation.linear);
        }

        if (iPage != GetPage())
        {
            float fStartAlpha = Color.a;

            // Set before the fade, so GetPage reports the new page at once and a repeated request
            // for it returns false.
            m_iPageCurrent = iPage;

            // Example: a duration of 1 fades to 0 over 0.5; the delegate passed here calls SetPage
            // and starts a second 0.5 fade back to the starting alpha.
            VelsaniaFade.DoAlpha(this, EZAnimation.ANIM_MODE.To, 0.0f, interpolation, fAnimDuration * 0.5f, 0.0f,
                            null,
                            delegate(EZAnimation anim)
                            {
                                SetPage(iPage);
                                VelsaniaFade.DoAlpha(this, EZAnimation.ANIM_MODE.To, fStartAlpha, interpolation, fAnimDuration * 0.5f, 0.0f, 
                                                null,
                                                null);
                            });
            return true;
        }

        return false;
    }

    protected string GetPageContent(int iPage)
    {
        if (m_vPageIndex == null)
        {
            return string.Empty;
        }

        iPage = Mathf.Clamp(iPage, 0, m_vPageIndex.Length - 1);

        int iStartIndex;

        if (iPage <= 0)
        {
            iStartIndex = 0;
        }
        else
        {
            // Pages start just after the newline that ended the previous page, and that newline is
            // left out.
            iStartIndex = m_vPageIndex[iPage - 1] + 1;
        }

        int iEndSeperator = m_vPageIndex[iPage];

        int iSubstringLength = iEndSeperator - iStartIndex;

        // Example: indices [3, 7, 12] make page 1 the 3 characters from 4 to 6.
        string sText = m_sPageSource.Substring(iStartIndex, iSubstringLength);

        // The page start becomes the offset, so tags are placed relative to this page.
        return InsertStyle(sText, iStartIndex);
    }

    protected int[] GetLineIndices(string sText)
    {
        List<int> vIndices = new List<int>(10);

        int iIndex = 0;
        // Collects every '\n' position in order; "a\nb\nc" gives [1, 3].
        while (iIndex != -1)
        {
            iIndex = sText.IndexOf('\n', iIndex);
            if (iIndex != -1)
            {
                vIndices.Add(iIndex);
                ++iIndex;
            }
        }

        return vIndices.ToArray();
    }
}
