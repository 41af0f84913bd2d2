using System;
using System.Diagnostics;
using System.Xml;

/// <summary>
/// Contains information about some Vip Level
/// </summary>
[DebuggerDisplay("Rank = {m_iRank}, MinPurchase = {m_fMinPurchase}, Cash Bonus = {m_fCashBonusFactor}")]
public class VipData : BaseXMLData
{
	protected int m_iRank;							//!< Self Explanatory
	protected float m_fMinPurchase;				//!< Self Explanatory
	protected float m_fCashBonusFactor;			//!< Self Explanatory
	protected int m_iWorkerEarn;				//!< Self Explanatory
	protected HeroType m_eUnlockHero;			//!< Self Explanatory
	protected bool m_bChatIcon;					//!< Self Explanatory
	protected bool m_bClanIcon;					//!< Self Explanatory
	protected EncodedFloat m_fBuildTimeReduction;	//!< Self Explanatory
	protected int		m_iLokakiName;
	protected float		m_fBarPosition;
	protected string	m_sData;

	protected XmlNode m_pNode;
	public override void SetXmlNode(XmlNode pNode)
	{
		base.SetXmlNode(pNode);
		if(pNode == null)
			return;
		XmlAttribute rank = pNode.Attributes["iRank"];
		if(rank != null)
		{
			int value;
			if(Int32.TryParse(rank.Value, out value))
			{} else
				value = -1;
			m_iRank = value;
		}
			
		
		m_fMinPurchase = GetFloat("fMinPurchase");
		m_fCashBonusFactor = GetFloat("fCashBonusFactor");


		m_iWorkerEarn = GetInt("iWorkerEarn");
		m_eUnlockHero = GetEnum<HeroType>("eUnlockHero", HeroType.NOT_DEFINED);
		m_bChatIcon = GetBool("bChatIcon");
		m_bClanIcon = GetBool("bClanIcon");
		m_fBuildTimeReduction = GetFloat("fBuildTimeReduction");
		m_iLokakiName = GetInt("iLokakiName");
		m_fBarPosition = GetFloat("fBarPosition");
		m_sData = GetString("data");
	}

	public int GetRank()
	{
		return m_iRank;
	}

	public float GetMinPurchase()
	{
		return m_fMinPurchase;
	}
	
	public float GetCashBonusFactor()
	{
		return m_fCashBonusFactor;
	}

	public int GetWorkerEarn()
	{
		return m_iWorkerEarn;
	}

	public HeroType GetUnlockHero()
	{
		return m_eUnlockHero;
	}

	public bool HasChatIcon()
	{
		return m_bChatIcon;
	}

	public bool HasClanIcon()
	{
		return m_bClanIcon;
	}

	public float GetBuildTimeReduction()
	{
		return m_fBuildTimeReduction;
	}

	public int GetLokakiName()
	{
		return m_iLokakiName;
	}

	public float GetBarPosition()
	{
		return m_fBarPosition;
	}

	public string GetData()
	{
		return m_sData;
	}

	/// <summary>
	/// Creates a merged vip data between this and another
	/// </summary>
	/// <returns>The merged vip data as a new vip data instance</returns>
	/// <param name="pAnother">Another vip data</param>
	public VipData CreateMergeData(VipData pAnother){
		// Merging takes the maximum of the number values and sums the worker earn. The display
		// fields come from the higher rank, and a tie takes them from the other data.
		VipData pMerged = new VipData();
		// CopyFrom copies the rank too, so with no other data the merged data keeps this rank.
		pMerged.CopyFrom(this);	// CopyCat (I DID IT!)
		if(pAnother != null){
			pMerged.m_iRank = UnityEngine.Mathf.Max(m_iRank,pAnother.m_iRank);
			pMerged.m_fMinPurchase = UnityEngine.Mathf.Max(m_fMinPurchase, pAnother.m_fMinPurchase);			//!< Self Explanatory
			pMerged.m_fCashBonusFactor = UnityEngine.Mathf.Max(m_fCashBonusFactor, pAnother.m_fCashBonusFactor);		//!< Self Explanatory

			// Worker earn is added, not maxed: 2 and 3 merge to 5.
			pMerged.m_iWorkerEarn = m_iWorkerEarn + pAnother.m_iWorkerEarn;			//!< Self Explanatory
			pMerged.m_bChatIcon = m_bChatIcon || pAnother.m_bChatIcon;				//!< Self Explanatory
			pMerged.m_bClanIcon = m_bClanIcon || pAnother.m_bClanIcon;				//!< Self Explanatory
			pMerged.m_fBuildTimeReduction = UnityEngine.Mathf.Max((float)m_fBuildTimeReduction, (float)pAnother.m_fBuildTimeReduction);	//!< Self Explanatory
			if( m_iRank > pAnother.m_iRank ){
				pMerged.m_iLokakiName = m_iLokakiName;
				pMerged.m_fBarPosition = m_fBarPosition;
				pMerged.m_sData = m_sData;
			}else{
				pMerged.m_iLokakiName = pAnother.m_iLokakiName;
				pMerged.m_fBarPosition = pAnother.m_fBarPosition;
				pMerged.m_sData = pAnother.m_sData;
			}
			// This data's unlock hero wins whenever it is defined, whatever the rank.
			if(m_eUnlockHero != HeroType.NOT_DEFINED){
				pMerged.m_eUnlockHero = m_eUnlockHero;
			}
			else{
				pMerged.m_eUnlockHero = pAnother.m_eUnlockHero;	//!< Self Explanatory
			}
		}
		return pMerged;
	}

	public void CopyFrom(VipData pAnother){
		m_iRank = pAnother.m_iRank;
		m_fMinPurchase = pAnother.m_fMinPurchase;			//!< Self Explanatory
		m_fCashBonusFactor = pAnother.m_fCashBonusFactor;		//!< Self Explanatory
		
		m_iWorkerEarn = pAnother.m_iWorkerEarn;			//!< Self Explanatory
		m_eUnlockHero = pAnother.m_eUnlockHero;			//!< Self Explanatory
		m_bChatIcon = pAnother.m_bChatIcon;				//!< Self Explanatory
		m_bClanIcon = pAnother.m_bClanIcon;				//!< Self Explanatory
		m_fBuildTimeReduction = pAnother.m_fBuildTimeReduction;	//!< Self Explanatory
		m_iLokakiName = pAnother.m_iLokakiName;
		m_fBarPosition = pAnother.m_fBarPosition;
		m_sData = pAnother.m_sData;
	}
}
