/*
 * Shows the player's Thorium, Nano and Cash amounts in three resource bars. Change delegates keep
 * the bars current; OnWake adds them to the player data and OnSleep removes them. Amounts shown on
 * wake are set without animation, while later Thorium and Nano changes animate.
 */
using UnityEngine;


public class DorvenexResourcesPopup : DorvenexPopupBase {
    [SerializeField]
    protected UIResourcesBar m_pThoriumView;
    [SerializeField]
    protected UIResourcesBar m_pNanoView;
    [SerializeField]
    protected UIResourcesBar m_pCashView;
    /// <summary>
    /// Subscriptions and initial values are set before base.OnWake runs. With no player data,
    /// nothing is subscribed or shown.
    /// </summary>
    protected override void OnWake() {

        // Subscribe resource change
        PlayerInfo pInfo = Player.GetInstance().GetData();
        if(pInfo != null) {
            pInfo.AddThoriumChangeDel(OnChangeThorium);
            pInfo.AddNanoChangeDel(OnChangeNano);
            pInfo.AddCashChangeDel(OnChangeCash);

            // Update max value
            if(m_pThoriumView != null) {
                // Only Thorium and Nano get maximums; the Cash bar is given none.
                m_pThoriumView.SetMax(pInfo.GetMaximumThorium());
            }
            if(m_pNanoView != null) {
                m_pNanoView.SetMax(pInfo.GetMaximumNano());
            }

            // Set amount
            SetThoriumAmount(pInfo.GetThorium());
            SetNanoAmount(pInfo.GetNano());
            SetCashAmount(pInfo.GetCash());
        }

        base.OnWake();
    }

    protected override void AfterWake() {
        base.AfterWake();
    }

    protected override void OnClose() {
        base.OnClose();
    }

    /// <summary>
    /// Unsubscribes the handlers added on wake so a sleeping popup gets no updates. Like wake,
    /// this does nothing when there is no player data.
    /// </summary>
    protected override void OnSleep() {
        base.OnSleep();

        // Unsubscribe resource change
        PlayerInfo pInfo = Player.GetInstance().GetData();
        if(pInfo != null) {
            pInfo.RemoveThoriumChangeDel(OnChangeThorium);
            pInfo.RemoveNanoChangeDel(OnChangeNano);
            pInfo.RemoveCashChangeDel(OnChangeCash);
        }
    }

    protected void SetThoriumAmount(int iAmount, bool bAnimate = false) {
        if(m_pThoriumView != null) {
            m_pThoriumView.SetAmount(iAmount, bAnimate);
        }
    }

    protected void SetNanoAmount(int iAmount, bool bAnimate = false) {
        if(m_pNanoView != null) {
            m_pNanoView.SetAmount(iAmount, bAnimate);
        }
    }

    protected void SetCashAmount(int iAmount) {
        if(m_pCashView != null) {
            m_pCashView.SetAmount(iAmount);
        }
    }

    /// <summary>
    /// Thorium and Nano changes after wake animate, unlike the initial values.
    /// </summary>
    protected void OnChangeThorium(int iNewValue) {
        SetThoriumAmount(iNewValue, true);
    }

    protected void OnChangeNano(int iNewValue) {
        SetNanoAmount(iNewValue, true);
    }

    /// <summary>
    /// Cash updates use the one-argument SetAmount, without the animation flag passed for the other
    /// two bars.
    /// </summary>
    protected void OnChangeCash(int iNewValue) {
        SetCashAmount(iNewValue);
    }
}
