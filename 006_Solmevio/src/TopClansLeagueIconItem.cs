/*
 * Shows one league entry in a list. SetIcon records the league level and spawns a league icon from
 * ClanIconFactory over the placeholder sprite, copying its parent, position and size. SetSelected
 * toggles a highlight, which Awake hides so items start unselected.
 */
using UnityEngine;

public class TopClansLeagueIconItem : UIListItemContainer 
{
	/// <summary>
	/// 联赛图标
	/// </summary>
	[SerializeField] UISimpleSprite			m_imgLeagueIcon;
	/// <summary>
	/// 选择图标
	/// </summary>
	[SerializeField] UITiledSprite          m_imgSelected;
	/// <summary>
	/// 当前盟会联赛等级
	/// </summary>
	private int m_iLeagueLevel;
	
	/// <summary>
	/// 当前联赛等级
	/// </summary>
	public int LeagueLevel {
		get { return m_iLeagueLevel; }
	}

	private void Awake() 
	{
		SetSelected(false);
	}
	
	public void SetIcon( string sIconName ,int iLeagueLevel)
	{
        //初始化当前盟会联赛id
        m_iLeagueLevel = iLeagueLevel;
		
		//取得当前icon
		ClanIcon pIcon = ClanIconFactory.GetInstance().SpawnLeagueIcon(1, sIconName);
		
		//根据prefab创建联赛图标
		if(pIcon != null)
		{
			pIcon.Start();
			m_imgLeagueIcon.gameObject.SetActive(true);
			pIcon.transform.parent = m_imgLeagueIcon.transform.parent;
			pIcon.transform.localScale = Vector3.one ;
			pIcon.transform.localPosition = m_imgLeagueIcon.transform.localPosition;
			pIcon.SetSize(m_imgLeagueIcon.GetSize());
			// The placeholder is active while its size is copied and hidden afterwards, leaving
			// the spawned icon in its place.
			m_imgLeagueIcon.gameObject.SetActive(false);
		}
		else
		{
			// If the factory returns nothing, the league level is still stored and the placeholder
			// is left as it was.
			Debug.LogError("[TopClansLeagueIconItem] The league icon path not found!");
		}
	}
	
    /// <summary>
    /// 设置选中icon
    /// </summary>
    /// <param name="isSelected"></param>
	public void SetSelected(bool isSelected)
	{
		m_imgSelected.gameObject.SetActive(isSelected);
	}
}
