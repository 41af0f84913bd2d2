using UnityEngine;

public class BuildUpgradeUnlockItem : UIListItemContainer, IPoolObject
{
	[SerializeField]
	private SimpleSprite m_imgItemImage;
	[SerializeField]
	private SpriteText m_lblQuantity;
	[SerializeField]
	private SpriteRoot m_spriteBackground;
	[SerializeField]
	private SpriteText m_lblUnitInfo;
	
    override public void OnDestroy()
    {
        base.OnDestroy();
        m_lblQuantity = null;
        m_imgItemImage = null;
    }
	

	/// <summary>
	/// Name passed to the last LoadImage call. A repeat call with the same name returns early after
	/// re-showing the background and resetting colours, so nothing reloads. It starts null, so a
	/// first LoadImage(null) also returns early without unloading.
	/// </summary>
	private string m_sLatestLoadedImageName = null;

	public void SetQuantity(int iQuant)
	{
		// Counts of zero or below clear the text. Only the positive branch restores full alpha.
		if(iQuant > 0)
		{
			m_lblQuantity.Text = "x" + UtilityScript.ThousandFormat(iQuant, false);
			m_lblQuantity.SetColorAlpha(1f);
		}
		else
		{
			m_lblQuantity.Text = string.Empty;
		}
	}

	public void SetSizeScale(float x, float y)
	{
		// The scale is taken from the start size scale each time, so calls don't compound:
		// SetSizeScale(2, 2) followed by SetSizeScale(1, 1) restores the original size.
		m_imgItemImage.m_SizeScale = new Vector2( m_imgItemImage.GetStartSizeScale().x * x, m_imgItemImage.GetStartSizeScale().y * y );		
	}
	
	public void LoadImage(string sImage, Texture2D pTex2d = null)
	{
		SetBackGroundVisible(true);
		
		m_imgItemImage.Start();
		m_spriteBackground.Start();
		
		m_imgItemImage.Color = Color.white;
		m_spriteBackground.Color = Color.white;
		
		if(sImage == m_sLatestLoadedImageName)
			return;
		
		m_sLatestLoadedImageName = sImage;
		
		// A null name unloads the current texture and hides the image object.
		if(sImage == null)
		{
			Resources.UnloadAsset(m_imgItemImage.GetTexture() );
			m_imgItemImage.SetTexture( null );
			m_imgItemImage.gameObject.SetActive(false);
		}
		else
		{
			string sImageName = sImage;
			// When no texture is supplied, it looks the name up in Resources.
			if(pTex2d == null)
			{
				pTex2d = Resources.Load(sImageName, typeof(Texture2D)) as Texture2D;
				UnityEngine.Debug.LogError("---> not loading from AssetBundles: " + sImageName);
			}
			
			// A missing texture retries with "NotFound". If that also fails, the nested call
			// matches the stored name and returns early, so there is only one retry.
			if(pTex2d == null)
			{
				Debug.LogWarning("Resource image does not exists: " + sImageName, gameObject);
				LoadImage("NotFound");
				return;
			}
			
			m_imgItemImage.Color = Color.white;
			m_spriteBackground.Color = Color.white;
			
			m_imgItemImage.SetTexture( pTex2d );
			m_imgItemImage.gameObject.SetActive(true);
			m_imgItemImage.UpdateUVs();
		}
	}
	
	public void SetBackGroundVisible(bool bVisible)
	{
		m_spriteBackground.gameObject.SetActive(bVisible);
	}
	
	public void SetLabelInfo(string sInfo)
	{
		if(m_lblUnitInfo != null)
		{
			// An empty string hides the label.
			if(sInfo != string.Empty)
			{
				m_lblUnitInfo.gameObject.SetActive(true);
				m_lblUnitInfo.Text = sInfo;
			}
			else
			{
				m_lblUnitInfo.Text = string.Empty;
				m_lblUnitInfo.gameObject.SetActive(false);
			}
		}
	}

	public void SetImagePixelSize(float x, float y)
	{
		m_imgItemImage.PixelSize = new Vector2(x, y);
	}

	public void SetImageTex(Texture2D pTex)
	{
		if(m_imgItemImage != null)
		{
			m_imgItemImage.SetTexture( pTex );
		}
	}

	public virtual void OnSpawn()
	{
	}
	
	public virtual void OnDespawn()
	{
	}
	
	public virtual void OnDespawnIn(float fTime)
	{
	}
	
	/// <summary>
	/// Pool this item belongs to, exposed through PoolOwner.
	/// </summary>
	private IPool m_pool;
	public IPool PoolOwner { get { return m_pool; } set { m_pool = value; } }
}
