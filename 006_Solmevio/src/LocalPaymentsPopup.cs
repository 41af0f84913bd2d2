/*
 * Popup whose buy action runs the delegate from SetBuyDelegate at most once and then closes, with
 * or without one.
 */
using UnityEngine;

public class LocalPaymentsPopup : DorvenexPopupBase
{	
	[SerializeField]
	private UIButton m_pBuy;
    private CommonDefs.SimpleCommand m_delOnBuy;

    public void SetBuyDelegate( CommonDefs.SimpleCommand delBuy = null)
    {
        m_delOnBuy = delBuy;
    }

    public void OnBuy()
    {
        if (m_delOnBuy != null)
        {
            m_delOnBuy();
            m_delOnBuy = null;
        }
        Close();
    }
	
}
