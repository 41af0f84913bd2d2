/*
 * A pooled UI tile for a troop: a picture with a click button over it, a count label and a level
 * label. Setting TroopCount or TroopLevel stores the value and redraws its label at once, so the
 * properties and labels stay in step. SetImageTex swaps the texture only when the path changes,
 * then gives the sprite, the button and the button's BoxCollider the same size. The size and
 * alignment reported to the surrounding container come from the picture sprite, falling back to
 * zero and Center without one. OnSpawn hides the button on each reuse, and OnDestroy clears the
 * click delegate and unloads the texture.
 */
using UnityEngine;
public class DonationFloatMenuItem : MonoBehaviour, IContainerItem, IPoolObject
{
    [SerializeField]
    private SpriteText m_lblCount;
    [SerializeField]
    private AutoSpriteControlBase m_btnInput;
    [SerializeField]
    private SimpleSprite m_imgTroop;
    [SerializeField]
    private SpriteText m_lblLevelInfo;
    private int m_iTroopLevel;
    private int m_iTroopCount;
    private EnemyType m_eType;
    /// <summary>
    /// Path of the last texture loaded, compared by SetImageTex to skip reloading; it starts null,
    /// so the first call with a non-null path loads.
    /// </summary>
    private string m_sLastImg;
    /// <summary>
    /// Only stores the type; unlike TroopCount and TroopLevel it redraws nothing.
    /// </summary>
    public EnemyType TroopType
    {
        get
        {
            return this.m_eType;
        }
        set
        {
            this.m_eType = value;
        }
    }
    public int TroopCount
    {
        get
        {
            return this.m_iTroopCount;
        }
        set
        {
            this.m_iTroopCount = value;
            this.SetUnitCount(value);
        }
    }
    public int TroopLevel
    {
        get
        {
            return this.m_iTroopLevel;
        }
        set
        {
            this.m_iTroopLevel = value;
            this.SetUnitLevel(this.m_iTroopLevel);
        }
    }
    public IPool PoolOwner
    {
        get;
        set;
    }
    /// <summary>
    /// Explicit interface member that hands the container this component's own GameObject.
    /// </summary>
    GameObject IContainerItem.gameObject
    {
        get
        {
            return base.gameObject;
        }
    }
    /// <summary>
    /// Drops the click delegate and releases the loaded texture so neither outlives the destroyed
    /// tile.
    /// </summary>
    private void OnDestroy()
    {
        if (this.m_btnInput != null)
        {
            this.m_btnInput.SetInputDelegate(null);
        }
        if (this.m_imgTroop != null)
        {
            this.m_imgTroop.UnloadAssetTexture();
        }
    }
    public void SetDonationOnClickDel(EZInputDelegate del)
    {
        if (this.m_btnInput != null)
        {
            this.m_btnInput.SetInputDelegate(del);
        }
    }
    public void SetImageTex(string loadPath, Vector2 pixDim, Vector2 imgSize, Texture2D pTexture = null)
    {
        if (this.m_imgTroop != null)
        {
            // With an unchanged path nothing is reloaded or resized, so new pixDim, imgSize or
            // pTexture values passed with the same path are ignored.
            if (this.m_sLastImg == loadPath)
            {
                return;
            }
            this.m_sLastImg = loadPath;
            // The previous texture is unloaded before the new one loads so the sprite holds only
            // one at a time.
            this.m_imgTroop.UnloadAssetTexture();
            this.m_imgTroop.LoadAssetTexture(loadPath, pTexture, false);
            this.m_imgTroop.pixelDimensions = pixDim;
            this.m_imgTroop.SetSize(imgSize);
            // Button and collider take the image size so the clickable area matches the picture.
            if (this.m_btnInput != null)
            {
                this.m_btnInput.SetSize(imgSize);
                if (this.m_btnInput.GetComponent<BoxCollider>() != null)
                {
                    BoxCollider pCollider = this.m_btnInput.GetComponent<BoxCollider>();
                    pCollider.size = imgSize;
                }
            }
        }
    }
    public void SetUnitLevel(int iLevel)
    {
        if (this.m_lblLevelInfo != null)
        {
            // Level text is the localized label, a space, then the level formatted by
            // DorvenexUtility.
            this.m_lblLevelInfo.Text = Lokaki.GetText(421) + " " + DorvenexUtility.ToLevelFormat(iLevel, -1);
        }
    }
    public void SetUnitCount(int i)
    {
        if (this.m_lblCount == null)
        {
            return;
        }
        this.m_lblCount.Text = UtilityScript.ThousandFormat((long)i, false);
        // The style is set again on every call before an index is chosen: index 0 for a positive
        // count, index 1 for zero or below (a count of 0 uses index 1).
        this.m_lblCount.SetStyle("LabelUnits");
        if (i > 0)
        {
            this.m_lblCount.ApplyStyleIndex(0);
            return;
        }
        this.m_lblCount.ApplyStyleIndex(1);
    }
    /// <summary>
    /// The data is kept on the button itself rather than on this tile.
    /// </summary>
    public void SetData(object data)
    {
        if (this.m_btnInput != null)
        {
            this.m_btnInput.Data = data;
        }
    }
    /// <summary>
    /// Hiding also sets the image alpha to 0, and showing sets it back to 1; the labels are
    /// switched through their GameObjects' active state.
    /// </summary>
    public void SetVisible(bool bVisible)
    {
        if (this.m_imgTroop != null)
        {
            this.m_imgTroop.Hide(!bVisible);
            this.m_imgTroop.SetColorAlpha((!bVisible) ? 0f : 1f);
        }
        if (this.m_lblCount != null)
        {
            this.m_lblCount.gameObject.SetActive(bVisible);
        }
        if (this.m_lblLevelInfo != null)
        {
            this.m_lblLevelInfo.gameObject.SetActive(bVisible);
        }
    }
    public ContainerAlignment.Alignment_Type GetAlignment(int axis)
    {
        if (this.m_imgTroop != null)
        {
            return this.m_imgTroop.GetAlignment(axis);
        }
        return ContainerAlignment.Alignment_Type.Center;
    }
    public Vector3 GetSize()
    {
        if (this.m_imgTroop != null)
        {
            return this.m_imgTroop.GetSize();
        }
        return Vector3.zero;
    }
    /// <summary>
    /// Each spawn from the pool hides the button; nothing in this class unhides it.
    /// </summary>
    public void OnSpawn()
    {
        if (this.m_btnInput != null)
        {
            this.m_btnInput.Hide(true);
        }
    }
    /// <summary>
    /// Despawning does nothing, so texture, labels, data and delegate stay as they were until the
    /// next set call.
    /// </summary>
    public void OnDespawn()
    {
    }
    public void OnDespawnIn(float fTime)
    {
    }
}
