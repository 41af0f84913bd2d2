/*
 * Represents one row of the top-clans leaderboard list: its labels, a clan icon spawned from
 * ClanIconFactory over a placeholder sprite, a selection highlight and war markers. The list
 * screen fills the row through the setters and reads the public rank and id fields back for paging
 * and menus. The pool hooks return the spawned icon when the row is despawned. OnEnable runs a
 * one-shot delegate that the screen registers on the first and last rows.
 */
using UnityEngine;

namespace Dorvenex.GUI.Leaderboards
{
	public class TopClansListItem : UIListItemContainer, IPoolObject
	{
		///////////////////////////////////////Inspector///////////////////////////////////////
		[SerializeField] private SpriteText 		m_lblRanking;
		[SerializeField] private SpriteText			m_lblName;
		[SerializeField] private SpriteText			m_lblSugar;
		[SerializeField] private SimpleSprite 		m_spriteClanIcon;
		[SerializeField] private AutoSpriteBase 	m_spriteSelector;
		[SerializeField] private AutoSpriteBase 	m_spriteWarSelector;
		[SerializeField] private UISimpleSprite 	m_spriteWarBadge;
		[SerializeField] private AutoSpriteControlBase m_spriteBackground;
		/////////////////////////////////////End Inspector/////////////////////////////////////
		
		//Delegates/////////////////////////////////////////
		private CommonDefs.SimpleCommand m_delOnEnable;
		//End Delegates/////////////////////////////////////
		//Component Data
		public int m_iId;
		/// <summary>
		/// Rank as parsed from the server row. The screen reads it on the first and last rows to
		/// choose the base ranking of the next page request.
		/// </summary>
		public int m_iRank;
		public int m_iRequiredSugar;
		/// <summary>
		/// Set by SetOnWar; SetSelected reads it to decide whether the war selector is toggled too.
		/// </summary>
		private bool bIsAtWar;
		private ClanIcon m_pClanIcon;
		
		//Pool//
		public void OnSpawn()
		{
		}
		
		/// <summary>
		/// Releases the icon spawned by SetClanIcon, so a reused row starts without one. Clearing
		/// the field keeps a later SetClanIcon from despawning the same icon a second time.
		/// </summary>
		public void OnDespawn()
		{
			if(m_pClanIcon != null)
			{
				m_pClanIcon.Despawn();
				m_pClanIcon = null;
			}
		}
		
		public void OnDespawnIn(float fTime)
		{
		}
		
		private IPool m_pool = null;
		public IPool PoolOwner
		{
			get
			{
				return m_pool;
			}
			set
			{
				m_pool = value;
			}
		}
		//End Pool//
		
		void Start()
		{
		}
		
		public void Init()
		{
			if(m_spriteSelector != null)
				m_spriteSelector.gameObject.SetActive(false);
			
			if(m_spriteWarSelector != null)
				m_spriteWarSelector.gameObject.SetActive(false);
			
			if(m_spriteWarBadge != null)
				m_spriteWarBadge.gameObject.SetActive(false);
		}
		
		public override void OnEnable()
		{
			// One-shot: the delegate is cleared right after it runs, so each registration fires on
			// only one enable. A delegate registered from inside the call is discarded by the
			// clearing line.
			if(m_delOnEnable != null)
			{
				m_delOnEnable();
				m_delOnEnable = null;
			}
		}
		
		public void SetClanSugar(int iValue)
		{
			m_lblSugar.Text = UtilityScript.ThousandFormat(iValue, false);
		}
		
		public void SetClanIcon(string sPath)
		{
			// Any earlier icon is despawned before a new one is spawned, so repeated calls leave
			// one icon per row. The placeholder is activated while the new icon copies its parent,
			// position and size, then hidden so the spawned icon takes its place. MakeChild then
			// adds the icon to this container.
			if(m_spriteClanIcon != null)
			{
				if(m_pClanIcon != null)
				{
					m_pClanIcon.Despawn();
				}
				
				m_pClanIcon = ClanIconFactory.GetInstance().SpawnClanIcon(1, sPath);
				if(m_pClanIcon != null)
				{
					m_pClanIcon.Start();
					m_spriteClanIcon.gameObject.SetActive(true);
					m_pClanIcon.transform.parent = m_spriteClanIcon.transform.parent;
					m_pClanIcon.transform.localScale = Vector3.one ;
					m_pClanIcon.transform.localPosition = m_spriteClanIcon.transform.localPosition ;
					m_pClanIcon.SetSize(m_spriteClanIcon.GetSize());
					m_spriteClanIcon.gameObject.SetActive(false);
					MakeChild(m_pClanIcon.gameObject);
				}
			}
		}
		
		public void SetOnWar(bool bEnable)
		{
			bIsAtWar = bEnable;
			m_spriteWarSelector.gameObject.SetActive(bEnable);
			m_spriteWarBadge.gameObject.SetActive(bEnable);
		}
		
		public void SetOnEnableDel(CommonDefs.SimpleCommand delOnEnable)
		{
			m_delOnEnable = delOnEnable;
		}
		
		public void SetInpuDelegate(EZInputDelegate delOnCliItem)
		{
			// Storing the row as the background's Data lets the screen's shared click handler
			// recover which row was tapped.
			m_spriteBackground.Data = this ;
			m_spriteBackground.SetInputDelegate (delOnCliItem);
		}
		
		public void SetRanking(int iValue)
		{
			m_lblRanking.Text = UtilityScript.ThousandFormat(iValue, false);
		}
		
		public void SetName(string sName)
		{
			m_lblName.Text = sName;
		}
		
		public void SetBackgroundColor(Color pColor)
		{
			m_spriteBackground.Color = pColor;
		}
		
		public void SetSelected(bool bSelected)
		{
			m_spriteSelector.gameObject.SetActive(bSelected);
			// For a clan at war the two selectors swap: selected shows the normal selector and
			// hides the war one, and deselected shows the war selector again.
			if(bIsAtWar)
			{
				m_spriteWarSelector.gameObject.SetActive(!bSelected);
			}
		}
	}
}
