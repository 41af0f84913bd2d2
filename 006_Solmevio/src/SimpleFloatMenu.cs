/*
 * A small popup menu of three buttons addressed by indices 1 to 3, plus an object slot. Callers
 * fill that slot with the item the menu acts on and read it back in button handlers. The
 * index-based setters ignore any other index without error. Open shows the menu at a point in x
 * and y while keeping its own z, and Close and IsOpen work through the game object's active state.
 */
using UnityEngine;

public class SimpleFloatMenu : MonoBehaviour
{
	//=====================================
	// Serialized
	//=====================================
	[SerializeField] private UIButton m_btn01;
	[SerializeField] private UIButton m_btn02;
	[SerializeField] private UIButton m_btn03;
	//====================================
	// Private vars
	//====================================
	private Object	m_pData;

	// Use this for initialization
	void Start()
	{
	
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}
	//=====================================
	// Setters
	//=====================================
	public void SetData(Object pData)
	{
		m_pData = pData;
	}
	public Object GetData()
	{
		return m_pData;
	}
	public void SetInputDelegates(EZInputDelegate delButton01, EZInputDelegate delButton02, EZInputDelegate delButton03 = null)
	{
		m_btn01.SetInputDelegate(delButton01);
		m_btn02.SetInputDelegate(delButton02);
		// The third delegate defaults to null, so callers passing two delegates still overwrite
		// the third button's delegate.
		m_btn03.SetInputDelegate(delButton03);
	}
	/// <summary>
	/// Labels are set for all three buttons even when a button is hidden; the third button stays
	/// hidden unless bThirdEnable is true.
	/// </summary>
	public void Init(string sFirstBtnLbl, string sSecondBtnLbl, string sThirdBtnLbl, bool bFirstEnable, bool bSecondEnable, bool bThirdEnable = false)
	{
		SetButtonLabel(1, sFirstBtnLbl);
		SetButtonLabel(2, sSecondBtnLbl);
		SetButtonLabel(3, sThirdBtnLbl);
		m_btn01.gameObject.SetActive(bFirstEnable);
		m_btn02.gameObject.SetActive(bSecondEnable);
		m_btn03.gameObject.SetActive(bThirdEnable);
	}
	public void SetButtonColor(int iBtnIndex, Color pColor)
	{
		switch(iBtnIndex)
		{
			case 1: m_btn01.Color = pColor;break;
			case 2: m_btn02.Color = pColor;break;
			case 3: m_btn03.Color = pColor;break;
		}
	}
	/// <summary>
	/// Applies a named style to the button.
	/// </summary>
	public void SetButtonStyle(int iBtnIndex, string sStyle)
	{
		switch(iBtnIndex)
		{
			case 1: m_btn01.SetStyle(sStyle);break;
			case 2: m_btn02.SetStyle(sStyle);break;
			case 3: m_btn03.SetStyle(sStyle);break;
		}
	}
	public void SetButtonLabel(int iBtnIndex, string sLbl)
	{
		switch(iBtnIndex)
		{
			case 1: m_btn01.Text = sLbl;break;
			case 2: m_btn02.Text = sLbl;break;
			case 3: m_btn03.Text = sLbl;break;
		}
	}
	public void SetButtonDelegate(int iBtnIndex, EZInputDelegate delInput)
	{
		switch(iBtnIndex)
		{
			case 1: m_btn01.SetInputDelegate(delInput);break;
			case 2: m_btn02.SetInputDelegate(delInput);break;
			case 3: m_btn03.SetInputDelegate(delInput);break;
		}
	}
	public void SetButtonVisible(int iBtnIndex, bool bVisible)
	{
		switch(iBtnIndex)
		{
			case 1: m_btn01.gameObject.SetActive(bVisible);break;
			case 2: m_btn02.gameObject.SetActive(bVisible);break;
			case 3: m_btn03.gameObject.SetActive(bVisible);break;
		}
	}
	public void Open(Vector3 vPos)
	{
		gameObject.SetActive(true);
		// Only x and y follow vPos, so the menu keeps its depth.
		transform.position = new Vector3(vPos.x, vPos.y, transform.position.z);
	}
	public void Close()
	{
		gameObject.SetActive(false);
	}
	public bool IsOpen()
	{
		// activeInHierarchy is false while any parent is inactive, so the menu then reads as
		// closed even if its own object is active.
		return gameObject.activeInHierarchy;
	}
}
