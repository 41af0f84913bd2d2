/*
 * One row of the clan join list, shown either as clan data or as a loading placeholder. SetItem
 * fills every field from one clan's JSON. SetInputDelegate points both buttons at this row, so
 * handlers can cast the sender's Data back to it. The join button is disabled when the clan's
 * required value exceeds the player's trophies. A one-shot callback fires the next time the row is
 * enabled.
 */
using UnityEngine;

public class ClanSearchInfoItem : UIListItemContainer, IPoolObject
{
	[SerializeField] SimpleSprite m_spriteClanIcon;
	[SerializeField] UISimpleSprite m_spriteWarStamp;
	[SerializeField] SpriteText m_lblClanSugarValue;
	[SerializeField] SpriteText m_lblClanMinumSugarValue;
	[SerializeField] SpriteText m_lblClanName;
	[SerializeField] SpriteText m_lblClanRanking;
	[SerializeField] SpriteText m_lblRequestInfo;
	[SerializeField] SpriteText m_lblAction;
	[SerializeField] UIButton m_btnAction;
	[SerializeField] UIButton m_btnClanSelect;
	[SerializeField] GameObject m_ClanDataObjs;
	[SerializeField] GameObject m_LoadingDataObjs;
	[SerializeField] UISimpleSprite m_spriteSelector;
	[SerializeField] UISimpleSprite m_spriteBackground;

	/// <summary>
	/// The spawned icon that replaces the placeholder sprite; it is despawned before a new one is
	/// made.
	/// </summary>
	ClanIcon m_pClanIcon;
	int m_iClanId;
	int m_iMinimumSugar;
	GameObject m_pIconRef;
	public bool m_bHalfIcon = true;

	public void OnSpawn() { }
	public void OnDespawn() { }
	public void OnDespawnIn(float fTime) { }
	public IPool PoolOwner { get; set; }
    private void Start()
    {


    }
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void SetClanName(string sClanName)
	{
		m_lblClanName.Text = sClanName;
	}

	public void SetClanRanking(int iRank)
	{
		m_lblClanRanking.Text = UtilityScript.ThousandFormat(iRank);
	}

	public void SetInputDelegate(EZInputDelegate delOnAction, EZInputDelegate delOnItemSelect)
	{
		m_btnAction.Data = this;
		m_btnClanSelect.Data = this;
		m_btnAction.SetInputDelegate (delOnAction);
		m_btnClanSelect.SetInputDelegate (delOnItemSelect);	
	}

	public void SetClanId(int iId)
	{
		m_iClanId = iId;
	}

	public int GetClanId()
	{
		return m_iClanId;
	}

	public void SetLoadingItem()
	{
		m_ClanDataObjs.SetActive (false);
		m_LoadingDataObjs.SetActive (true);
	}

	/// <summary>
	/// Resets the row to data mode with the action button visible, undoing SetLoadingItem and
	/// SetRequestSent on a reused row.
	/// </summary>
	public void SetClanData()
	{
		m_ClanDataObjs.SetActive (true);
		m_btnAction.gameObject.SetActive (true);
		m_lblRequestInfo.gameObject.SetActive (false);
		m_LoadingDataObjs.SetActive (false);
	}

	/// <summary>
	/// E.g. a required value of 500 against 400 trophies disables and grays the button; 400 against
	/// 400 keeps it enabled and purple.
	/// </summary>
	public void SetRequiredSugar(int iSugar)
	{
		m_iMinimumSugar = iSugar;
        m_lblClanMinumSugarValue.Text = UtilityScript.ThousandFormat(iSugar);

		
		if (m_iMinimumSugar > Player.GetInstance ().GetData ().GetTrophies ()) 
		{
			m_btnAction.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			m_btnAction.Color = Color.gray;
		} 
		else 
		{
			m_btnAction.SetControlState(UIButton.CONTROL_STATE.NORMAL);
			m_btnAction.Color = Defs.GUI_BUTTON_PURPLE;
		}
	}

	public void SetClanSugar(int iSugar)
	{
        m_lblClanSugarValue.Text = UtilityScript.ThousandFormat(iSugar);
	}

	public void SetActionButtonText(string sText)
	{
		m_lblAction.Text = sText;
	}

	/// <summary>
	/// Hides the action button and shows the request label; SetRequestButton reverses it.
	/// </summary>
	public void SetRequestSent()
	{
		m_btnAction.gameObject.SetActive (false);
		m_lblRequestInfo.gameObject.SetActive (true);
	}
	
	public void SetRequestButton()
	{
		m_btnAction.gameObject.SetActive (true);
		m_lblRequestInfo.gameObject.SetActive (false);
	}

	public void SetSelected(bool bSelected)
	{
		m_spriteSelector.gameObject.SetActive (bSelected);
	}

	public void SetFrameColor(Color pColor)
	{
		m_spriteBackground.SetColor (pColor);
	}

	/// <summary>
	/// The new icon takes the placeholder's parent, position and size, and the placeholder is
	/// hidden; if the factory returns null nothing is placed.
	/// </summary>
	public void SetClanIcon(string sPath)
	{
		if (m_pClanIcon != null)
			m_pClanIcon.Despawn ();
        
		m_pClanIcon = ClanIconFactory.GetInstance ().SpawnClanIcon (1, sPath);
		if (m_pClanIcon != null) 
		{
			m_pClanIcon.Start ();
			m_pClanIcon.transform.parent = m_spriteClanIcon.transform.parent;
			m_pClanIcon.transform.localScale = Vector3.one;
			m_pClanIcon.transform.localPosition = m_spriteClanIcon.transform.localPosition;
			m_pClanIcon.SetSize (m_spriteClanIcon.GetSize());
			m_spriteClanIcon.gameObject.SetActive(false);
			MakeChild(m_pClanIcon.gameObject);
		}
	}

    public int GetMinimumSugar()
    {
        return m_iMinimumSugar;
    }

    public void SetItem(JsonObjectHelper jsonObj)
    {
        // SetClanData runs first so the row leaves loading mode; each getter is given -1 or null
        // as its default.
        SetClanData();
        SetClanRanking(jsonObj.GetInt("rank", -1));
        SetClanName(jsonObj.GetString("name", null));
        SetClanId(jsonObj.GetInt("id", -1));
        SetClanSugar(jsonObj.GetInt("total_trophies", -1));
        SetRequiredSugar(jsonObj.GetInt("required_trophy", -1));
        SetClanIcon (jsonObj.GetString("logo_path", null));
        SetSelected (false);
    }
	//Called item on enable, use for auto Load more function
	CommonDefs.SimpleCommand m_delOnEnable;
	public void SetOnEnable(CommonDefs.SimpleCommand delOnEnable)
	{
		m_delOnEnable = delOnEnable;
	}

	/// <summary>
	/// The callback is cleared after one call, so enabling the row again does not run it twice.
	/// </summary>
	void OnEnable()
	{
		if(m_delOnEnable != null)
		{
			m_delOnEnable();
			m_delOnEnable = null;
		}
    }
}
