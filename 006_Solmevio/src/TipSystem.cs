/*
 * Shows a localized tip from a fixed range of text ids, drawn through a VelsaniaRandom and written
 * into one label.
 */
using UnityEngine;
using Prime31;

public class TipSystem : MonoBehaviour
{
	private VelsaniaRandom<int> m_pTipsList;
	private int m_iCurrentTipIndex;
	//====================================
	// Serialized
	//====================================
	[SerializeField] private SpriteText m_lblTip;
	// Use this for initialization
	void Awake()
	{
		SetTipsList();
		m_iCurrentTipIndex = 0;
		m_lblTip.Text = string.Empty;
	}
	private void SetTipsList()
	{
		int iFirstIndex 	=  754;
		int iLastIndex		=  769;
		// The range is inclusive: 769 - 754 + 1 gives 16 ids, 754 through 769.
		int[] iArrayOfIndex = new int[iLastIndex - iFirstIndex + 1];
		for(int i = 0; i < iArrayOfIndex.Length; ++i)
		{
			iArrayOfIndex[i] = iFirstIndex + i;
		}
		m_pTipsList = new VelsaniaRandom<int>(iArrayOfIndex);
	}
	public void ShowRandomTip()
	{
		m_lblTip.Text = GetNextTip();
	}
	public void ShowNextTip()
	{
		m_lblTip.Text = GetNextTip();
	}
	protected string GetNextTip()
	{
		int iTextID = m_pTipsList.Next(true);
		return Lokaki.GetText(iTextID);
	}
	public SpriteText GetLabel()
	{
		return m_lblTip;
	}
}
