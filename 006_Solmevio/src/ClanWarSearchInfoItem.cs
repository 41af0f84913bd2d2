/*
 * A pooled list row that shows one clan's name, rank, sugar and thorium values, icon and war
 * button, or a loading placeholder in place of that data. The owning popup fills it through the
 * setters, gives it input delegates for the war button and the row button, and reads the clan id
 * back when a button is pressed. A one-shot callback set through SetOnEnable runs the next time
 * the object is enabled. OnDespawn drops that callback, so a row recycled by the pool never fires
 * a callback meant for its earlier use.
 */
using UnityEngine;

public class ClanWarSearchInfoItem : UIListItemContainer, IPoolObject 
{
	[SerializeField] private SimpleSprite m_spriteClanIcon;
	
	[SerializeField] private UISimpleSprite m_spriteWarStamp; 
	
	[SerializeField] private SpriteText m_lblClanSugarValue;
	[SerializeField] private SpriteText m_lblClanThorium;
	[SerializeField] private SpriteText m_lblClanName;
	[SerializeField] private SpriteText m_lblClanRanking;
	[SerializeField] private SpriteText m_lblRequestInfo;
	
	[SerializeField] private UIButton m_btnWar;
	[SerializeField] private UIButton m_btnClanSelect;
	
	[SerializeField] private GameObject m_ClanDataObjs;
	[SerializeField] private GameObject m_LoadingDataObjs;
	
	
	[SerializeField] private UISimpleSprite m_spriteSelector;
	[SerializeField] private UISimpleSprite m_spriteBackground;
	
	/// <summary>
	/// One-shot callback: OnEnable invokes it and then clears it, and OnDespawn clears it too.
	/// </summary>
	private CommonDefs.SimpleCommand m_delOnEnable;
	
	private int m_iClanId;
	
	/// <summary>
	/// Icon spawned by SetClanIcon; the previous one is despawned before a new one is created, so
	/// re-filling a recycled row does not stack icons.
	/// </summary>
	private ClanIcon m_pClanIcon;
	private IPool m_pool;
	
	public void OnSpawn()
    {
    }
	
	public void OnDespawn()
    {
		m_delOnEnable=null;
    }

	public void OnDespawnIn(float fTime)
    {}
	
	public IPool PoolOwner
    {
        get { return m_pool; }
        set{ m_pool = value; }
    }
	
	
	void Start()
	{
		m_spriteSelector.Start();
	}
	
	void OnEnable()
	{
		if(m_delOnEnable!=null)
		{
			m_delOnEnable();
			m_delOnEnable=null;
		}
	}
	
	#region Public Methods
	
	public void SetClanName(string sClanName)
	{
		m_lblClanName.Text=sClanName;
	}
	
	public void SetClanRanking(int iRank)
	{
		m_lblClanRanking.Text= UtilityScript.ThousandFormat(iRank);
	}
	
	public void SetInputDelegate(EZInputDelegate delOnAction,EZInputDelegate delOnItemSelect)
	{
		// Both buttons carry this row as Data, so shared handlers can cast ptr.targetObj.Data back
		// to the row and read its clan id.
		m_btnWar.Data=this;
		m_btnClanSelect.Data=this;
		
		m_btnWar.SetInputDelegate(delOnAction);
		m_btnClanSelect.SetInputDelegate(delOnItemSelect);
	}
	
	public void SetClanId(int iId)
	{
		m_iClanId=iId;
	}
	
	public int GetClanId()
	{
		 return m_iClanId;
	}
	
	public void SetOnEnable(CommonDefs.SimpleCommand delOnEnable)
	{
		m_delOnEnable=delOnEnable;
	}
	
	/// <summary>
	/// The loading look hides the whole clan data group; SetClanData reverses it.
	/// </summary>
	public void SetLoadingItem()
	{
		m_ClanDataObjs.SetActive(false);
		m_LoadingDataObjs.SetActive(true);
	}
	
	/// <summary>
	/// Also shows the war button and hides the request label, so a recycled row that was in the
	/// sent state starts with its button back.
	/// </summary>
	public void SetClanData()
	{
		m_ClanDataObjs.SetActive(true);
		m_btnWar.gameObject.SetActive(true);
		m_lblRequestInfo.gameObject.SetActive(false);
		m_LoadingDataObjs.SetActive(false);
	}
	
	public void SetClanThorium(int iThorium)
	{
		m_lblClanThorium.Text= UtilityScript.ThousandFormat(iThorium);
	}
	
	public void SetClanSugar(int iSugar)
	{
		m_lblClanSugarValue.Text= UtilityScript.ThousandFormat(iSugar);
	}
	
	/// <summary>
	/// SetRequestSent and SetRequestButton swap between the war button and the request label, and
	/// only one is visible at a time.
	/// </summary>
	public void SetRequestSent()
	{
		m_btnWar.gameObject.SetActive(false);
		m_lblRequestInfo.gameObject.SetActive(true);
	}

	public void SetRequestButton()
	{
		m_btnWar.gameObject.SetActive(true);
		m_lblRequestInfo.gameObject.SetActive(false);
	}
	
	public void SetSelected(bool bSelected)
	{
		// After toggling the selector, its camera and mesh UVs are refreshed so the change is
		// drawn.
		m_spriteSelector.gameObject.SetActive(bSelected);
		m_spriteSelector.UpdateCamera();
		m_spriteSelector.spriteMesh.UpdateUVs();
	}
	
	public void SetFrameColor(Color pColor)
	{
		m_spriteBackground.SetColor(pColor);
	}
	
	/// <summary>
	/// Two steps run one after the other. A factory icon of type 1 takes the placeholder sprite's
	/// parent, position and size, then the placeholder is hidden and the icon is made a child.
	/// Separately, sPath is loaded as a Resources texture onto the placeholder, with the default
	/// badge as fallback; if both loads fail, the sprite keeps its old texture.
	/// </summary>
	public void SetClanIcon(string sPath)
	{
		if(m_pClanIcon!=null)
		{
			m_pClanIcon.Despawn();
		}
		
		m_pClanIcon=ClanIconFactory.GetInstance().SpawnClanIcon(1,sPath);
            
        if (m_pClanIcon != null)
		{
			m_pClanIcon.Start();
			m_spriteClanIcon.gameObject.SetActive(true);
			
            m_pClanIcon.transform.parent = m_spriteClanIcon.transform.parent;
            m_pClanIcon.transform.localScale = Vector3.one;
			m_pClanIcon.transform.localPosition = m_spriteClanIcon.transform.localPosition;
            m_pClanIcon.SetSize(m_spriteClanIcon.GetSize());
			
			m_spriteClanIcon.gameObject.SetActive(false);
			base.MakeChild(m_pClanIcon.gameObject);
        }

        
        Texture2D pTexture = Resources.Load(sPath) as Texture2D;
		if(pTexture!=null)
		{
			 m_spriteClanIcon.SetTexture(pTexture);
		}
		else
		{
			pTexture = Resources.Load("Textures/GUI/ClanBadge/tex128/clan_icon01") as Texture2D;
			if(pTexture!=null)
			{
				m_spriteClanIcon.SetTexture(pTexture);
			}
		}
	}
	
	public void SetWarButtonEnabled(bool bEnable)
	{
		// Disabled shows gray and blocks presses; enabled restores the normal state and the purple
		// button colour.
		if(!bEnable)
		{
			m_btnWar.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_btnWar.Color=Color.gray;
		}
		else
		{
			m_btnWar.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			m_btnWar.Color=Defs.GUI_BUTTON_PURPLE;
		}
	}
	#endregion
	
	#region Private Methods
	void OnDestroy()
	{
	}
	#endregion
}
