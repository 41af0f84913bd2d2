/*
 * Routes game events to offers: each public handler passes a trigger type and a string parameter
 * to TriggerPass, which scans the OffersManager list and opens the offer popup for the first offer
 * whose trigger check passes. Numeric and enum parameters travel as strings and are parsed back
 * inside the switch. OnOfferIconClick takes a separate path through ContainsTrigger and the
 * manager's current trigger offer, and opens it without an odds roll. Every popup opening goes
 * through OnTriggerPass, which suppresses it during fights and the tutorial.
 */
using UnityEngine;

public static class OfferTriggerEvents
{
    private static void OnTriggerPass( OfferTriggerDefs eTrigger, OfferItemData pOffer )
    {
        if (GameModeChanger.IsFighting() || GameModeChanger.IsTutorial()) return;

        OffersManager.OpenGui(eTrigger, pOffer);
    }

    /// <summary>
    /// Only the offer returned by GetTriggerOffer is considered, and an activated time offer never
    /// counts.
    /// </summary>
    private static bool ContainsTrigger( OfferTriggerDefs eType )
    {
        if (OffersManager.GetInstance().IsAvailable())
        {
            OfferItemData pOffer = OffersManager.GetInstance().GetTriggerOffer();

            if (pOffer == null) return false;

            if (pOffer.IsActivated() && pOffer.IsTimeOffer()) return false;

            return pOffer.ContainsOfferTrigger(eType);
        }
        return false;
    }

    private static OfferTriggerDataClass GetTriggerData(OfferTriggerDefs eType)
    {
        if ( ContainsTrigger (eType ))
        {
            return OffersManager.GetInstance().GetTriggerOffer().GetTriggerData(eType);
        }
        return null;
    }
    /// <summary>
    /// Returns early unless the manager is enabled and no running time offer has time left.
    /// IsAvailable only becomes true once Initialize has stored a non-empty list, so Offers is
    /// non-null in the loop.
    /// </summary>
    private static void TriggerPass(OfferTriggerDefs eTrigger, string sParam1 = "")
    {
        if (!OffersManager.GetInstance().IsAvailable()) return;
        if (OffersManager.GetInstance().GetFirstAvailableRunningTimeOffer() != null) return;

        OfferItemData pRunningOffer = OffersManager.GetInstance().GetFirstAvailableRunningTimeOffer();

        foreach (OfferItemData pOffer in OffersManager.GetInstance().Offers)
        {
            if (pRunningOffer != null)
            {
                if (pOffer != pRunningOffer) return;
            }
            // Skips offers that are not activated, whose product is unavailable, that lack this
            // trigger, that frequency rules block, or that are running time offers.
            if (!pOffer.IsActivated() || !pOffer.IsProductAvailable() || !pOffer.ContainsOfferTrigger(eTrigger) || !pOffer.IsAvailableByFrequency() || (pOffer.IsRunning() && pOffer.IsTimeOffer()))
            {
                continue;
            }

            OfferTriggerDataClass pTrigger = pOffer.GetTriggerData(eTrigger);

            if (pTrigger == null)
            {
                continue;
            }

            int iOfferid = pOffer.GetId();

            bool bCheckPassed = false;

            // The odds are rolled inside each Check method, so one event can still pass for a
            // later offer after an earlier offer with the same trigger lost its roll.
            switch (eTrigger)
            {
                case OfferTriggerDefs.OnBattleFinish:
                    if (pTrigger.CheckBattleFinish(sParam1))
                    {
                        bCheckPassed = true;
                    }
                    break;
                case OfferTriggerDefs.OnHeroLevelUp:
                    if (pTrigger.CheckHeroLevelUp())
                    {
                        bCheckPassed = true;
                    }
                    break;
                case OfferTriggerDefs.OnWarFinish:
                    if (pTrigger.CheckWarFinish(sParam1))
                    {
                        bCheckPassed = true;
                    }
                    break;
                case OfferTriggerDefs.OnLogin:
                    if (pTrigger.CheckLogin())
                    {
                        bCheckPassed = true;
                    }
                    break; ;
                case OfferTriggerDefs.OnIAPCancel:
                    if (pTrigger.CheckIAPCancel())
                    {
                        bCheckPassed = true;
                    }
                    break; ;
                case OfferTriggerDefs.OnCancelPurchase:
                    if (pTrigger.CheckCancelPurchase(sParam1.ToInt()))
                    {
                        bCheckPassed = true;
                    }
                    break;
                case OfferTriggerDefs.OnBalanceChange:
                    // Reads the current balances; sParam1 holds the enum name produced by
                    // OnBalanceChanged and is converted back to RESOURCE_TYPE.
                    int m_iOil = Player.GetInstance().GetData().GetNano();
                    int m_iThorium = Player.GetInstance().GetData().GetThorium();
                    int m_iCrystal = Player.GetInstance().GetData().GetCash();
                    RESOURCE_TYPE eType = UtilityScript.ConvertEnum<RESOURCE_TYPE>(sParam1);

                    if (pTrigger.CheckBalanceChange(m_iOil, m_iThorium, m_iCrystal, eType))
                    {
                        bCheckPassed = true;
                    }
                    break; ;
                case OfferTriggerDefs.OnClosePopup:
                    if (pTrigger.CheckByPopupName(sParam1))
                    {
                        bCheckPassed = true;
                    }
                    break; ;
                case OfferTriggerDefs.OnColonyAttacked:
                    if (pTrigger.CheckColonyAttacked())
                    {
                        bCheckPassed = true;
                    }
                    break; ;
                case OfferTriggerDefs.OnCancelSpeedup:
                    if (pTrigger.CheckCancelSpeedup(sParam1.ToInt()))
                    {
                        bCheckPassed = true;
                    }
                    break; ;
            }

            // The first passing offer wins and later offers are not checked for this event.
            if (bCheckPassed)
            {
                OnTriggerPass(eTrigger, pOffer);
                return;
            }
        }
    }

    /// <summary>
    /// Treats the trigger type as bit flags; only the battle-finish and login bits are handled, in
    /// that order, and only OnBattleFinish receives param.
    /// </summary>
    public static void OnQueuedTriggerPass(OfferTriggerDefs eTriggers, string param)
    {
        if ( ( eTriggers & OfferTriggerDefs.OnBattleFinish) > 0)
        {
            OnBattleFinish( param);
        }

        if ( ( eTriggers & OfferTriggerDefs.OnLogin) > 0)
        {
            OnLoginFinish();
        }
    }
    public static void OnPopupClose(string sPopupName)
    {
        TriggerPass(OfferTriggerDefs.OnClosePopup, sPopupName);
    }

    /// <summary>
    /// The amounts are not forwarded, because CheckBalanceChange reads the current balances itself;
    /// fights are filtered here as well as in OnTriggerPass.
    /// </summary>
    public static void OnBalanceChanged (RESOURCE_TYPE eType, int iOldAmount, int iNewAmount)
    {
        if (GameModeChanger.IsFighting()) return;
        TriggerPass(OfferTriggerDefs.OnBalanceChange, eType.ToString());
    }

    public static void OnHeroLevelUp()
    {
        TriggerPass(OfferTriggerDefs.OnHeroLevelUp, string.Empty);
    }

    public static void OnLoginFinish()
    {
        TriggerPass(OfferTriggerDefs.OnLogin, string.Empty);
    }

    public static void OnIAPCancel()
    {
        TriggerPass(OfferTriggerDefs.OnIAPCancel , string.Empty);
    }

    public static void OnCancelPurchase(int iCrystalAmount)
    {
        TriggerPass(OfferTriggerDefs.OnCancelPurchase, iCrystalAmount.ToString());
    }

    public static void OnBattleFinish(string sParam)
    {
        TriggerPass(OfferTriggerDefs.OnBattleFinish, sParam);
    }

    /// <summary>
    /// "lose" and "won" are matched against the trigger's raw option string by substring.
    /// </summary>
    public static void OnWarLost()
    {
        TriggerPass(OfferTriggerDefs.OnWarFinish, "lose");
    }

    public static void OnWarWon()
    {
        TriggerPass(OfferTriggerDefs.OnWarFinish, "won");
    }

    public static void OnColonyAttacked()
    {
        TriggerPass(OfferTriggerDefs.OnColonyAttacked, string.Empty);
    }

    public static void OnCancelSpeedup(int iCrystalAmount)
    {
        TriggerPass(OfferTriggerDefs.OnCancelSpeedup, iCrystalAmount.ToString());
    }

    /// <summary>
    /// Uses the login trigger of the current trigger offer and opens it without the odds roll and
    /// without the per-offer filters of TriggerPass.
    /// </summary>
    public static void OnOfferIconClick()
    {
        if (ContainsTrigger ( OfferTriggerDefs.OnLogin))
        {
            OnTriggerPass(OfferTriggerDefs.OnLogin, OffersManager.GetInstance().GetTriggerOffer());
        }
    }
}
