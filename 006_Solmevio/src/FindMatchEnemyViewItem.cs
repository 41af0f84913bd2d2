/*
 * Pooled list row showing one opponent from FindMatchEnemyData. SetData stores the data on the
 * list item and fills the labels: stealable thorium, win trophies, a status text, and nano shown
 * raw for war targets and as the stealable share otherwise. Availability then switches the
 * background, icons and label styles. The remove button adds the enemy id to a per-player ignore
 * list in PlayerPrefsX and asks the open FindMatchPopup to drop this row. The pool and
 * auto-reference members only hand back the stored pool, name and game object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FindMatchEnemyViewItem : UIListItemContainer, IAutoReference, IPoolObject
{
	[SerializeField]
	protected UIContainer m_pAlignerPlayerName;

	[SerializeField]
	protected SpriteText m_labelPlayerName;

	[SerializeField]
	protected SpriteText m_labelPlayerLevel;

	[SerializeField]
	protected SpriteText m_labelGuildName;

	[SerializeField]
	protected SpriteText m_labelTrophyAmount;

	[SerializeField]
	protected SpriteText m_labelThoriumAmount;

	[SerializeField]
	protected SpriteText m_labelNanoAmount;

	[SerializeField]
	protected SpriteText m_labelPlayerStatus;

	[SerializeField]
	protected GameObject m_pWarIcon;

	[SerializeField]
	protected GameObject m_pClanContent;

	[SerializeField]
	protected SpriteRoot m_spriteEnabeldIcon;

	[SerializeField]
	protected SpriteRoot m_spriteDisabledIcon;

	[SerializeField]
	protected SpriteRoot m_spriteThoriumIcon;

	[SerializeField]
	protected SpriteRoot m_spriteOilIcon;

	[SerializeField]
	protected SpriteRoot m_spriteSugarIcon;

	[SerializeField]
	protected SpriteRoot m_spriteWarbadge;

	[SerializeField]
	protected UIButton m_btnRemoveEnemy;

	[SerializeField]
	protected GameObject m_pThoriumResource;

	public UISimpleSprite m_imgBackground;

	private IPool m_pool;

	public FindMatchEnemyViewItem()
	{
	}

	public void EditorOnScan(bool bInverse)
	{
	}

	public void EditorOnScanStart(bool bInverse)
	{
	}

	public FindMatchEnemyData GetData()
	{
		// Returns null when the item holds no data or data of another type.
		if (base.Data != null && base.Data is FindMatchEnemyData)
		{
			return (FindMatchEnemyData)base.Data;
		}
		return null;
	}

	public virtual void OnDespawn()
	{
	}

	public virtual void OnDespawnIn(float fTime)
	{
	}

	private void OnClickRemove()
	{
		if (this.GetData() != null)
		{
			// The key ends in the local player's id, so each account on the device keeps its own
			// ignore list.
			string sIgnoreListKey = string.Concat("EnemiesIgnoreList", Player.GetInstance().GetData().GetId());
			List<int> vIgnoredIds = new List<int>(PlayerPrefsX.GetIntArray(sIgnoreListKey));
			// An id is added only once, so repeated removes never duplicate it in the saved array.
			if (!vIgnoredIds.Contains(this.GetData().GetPlayerId()))
			{
				vIgnoredIds.Add(this.GetData().GetPlayerId());
			}
			PlayerPrefsX.SetIntArray(sIgnoreListKey, vIgnoredIds.ToArray());
			// The popup removes the row; if no popup is found, the id is still saved.
			FindMatchPopup popup = UIPopupManager.GetPopup<FindMatchPopup>(true);
			if (popup != null)
			{
				popup.RemoveEnemyItem(this);
			}
		}
	}

	public virtual void OnSpawn()
	{
	}

	public void SetClanVisible(bool bVisible)
	{
		this.m_pClanContent.SetActive(bVisible);
	}

	public void SetData(FindMatchEnemyData pData)
	{
		base.Data = pData;
		if (pData != null)
		{
			this.m_labelPlayerName.Text = pData.GetPlayerName();
			this.m_labelGuildName.Text = pData.GetClanName();
			if (this.m_labelPlayerLevel != null)
			{
				this.m_labelPlayerLevel.Text = Lokaki.GetText(0x6a0).Replace("<Value>", DorvenexUtility.ToLevelFormat(pData.GetPlayerLevel(), -1));
				if (this.m_pAlignerPlayerName != null)
				{
					this.m_pAlignerPlayerName.UpdatePosition();
				}
			}
			this.m_labelThoriumAmount.Text = UtilityScript.ThousandFormat((long)pData.GetStealableThorium(), false);
			this.m_labelTrophyAmount.Text = UtilityScript.ThousandFormat((long)pData.GetWinTrophy(), false);
			// A war target's nano is already the war reward set while parsing, so it is shown as
			// is instead of through the steal cap.
			if (pData.IsAtWar())
			{
				this.m_labelNanoAmount.Text = UtilityScript.ThousandFormat((long)pData.GetNanoAmount(), false);
			}
			else
			{
				this.m_labelNanoAmount.Text = UtilityScript.ThousandFormat((long)pData.GetStealableNano(), false);
			}
			this.m_labelPlayerStatus.Text = pData.StatusToString();
			SpriteText[] vLabels = new SpriteText[] { this.m_labelPlayerName, this.m_labelGuildName, this.m_labelTrophyAmount, this.m_labelThoriumAmount, this.m_labelNanoAmount, this.m_labelPlayerStatus };
			int iStyleIndex = 0;
			Color textColor = Color.white;
			// Available enemies get style 0, white and the enabled icon; unavailable ones get
			// style 1, gray and the disabled icon.
			if (pData.IsAvailable())
			{
				this.m_imgBackground.Color = Color.white;
				this.m_spriteDisabledIcon.gameObject.SetActive(false);
				this.m_spriteEnabeldIcon.gameObject.SetActive(true);
				iStyleIndex = 0;
				textColor = Color.white;
			}
			else
			{
				this.m_imgBackground.Color = Color.gray;
				this.m_spriteDisabledIcon.gameObject.SetActive(true);
				this.m_spriteEnabeldIcon.gameObject.SetActive(false);
				iStyleIndex = 1;
				textColor = Color.gray;
			}
			for (int i = 0; i < vLabels.Length; i++)
			{
				if (vLabels[i] != null)
				{
					// Styled labels switch style index; unstyled ones get the plain color, except
					// the trophy label, which turns light yellow while available.
					if (vLabels[i].HasStyleName())
					{
						vLabels[i].ApplyStyleIndex(iStyleIndex);
					}
					else if (vLabels[i] == this.m_labelTrophyAmount && iStyleIndex == 0)
					{
						this.m_labelTrophyAmount.Color = Defs.GUI_LIGHT_YELLOW_COLOR;
					}
					else
					{
						vLabels[i].Color = textColor;
					}
				}
			}
			if (pData.IsAtWar())
			{
				this.m_pWarIcon.SetActive(true);
			}
			else
			{
				this.m_pWarIcon.SetActive(false);
			}
		}
	}

	public void SetRemoveBtnVisible(bool bVisible)
	{
		if (this.m_btnRemoveEnemy != null)
		{
			this.m_btnRemoveEnemy.gameObject.SetActive(bVisible);
		}
	}

	public void SetThoriumVisible(bool bVisible)
	{
		this.m_pThoriumResource.SetActive(bVisible);
	}

	public void SetWarBadgeVisible(bool bVisible)
	{
		this.m_pWarIcon.gameObject.SetActive(bVisible);
	}

	/// <summary>
	/// Set by the pool that owns this row and only stored here.
	/// </summary>
	public IPool PoolOwner
	{
		get
		{
			return this.m_pool;
		}
		set
		{
			this.m_pool = value;
		}
	}

	string IAutoReference.name
	{
		get
		{
			return base.name;
		}
	}

	GameObject IAutoReference.gameObject
	{
		get
		{
			return base.gameObject;
		}
	}
}
