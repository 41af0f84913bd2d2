/*
 * Sets the balloon's bar to the share of free army space when it targets a DefensorFactory: 30
 * free of 60 capacity fills it to 0.5; other buildings leave the bar untouched.
 */
using UnityEngine;

public class DefensorFactoryBalloon : BuildNotifyIcon
{
    [SerializeField] private UnitsProgressBar m_barOverallState = null;

    public override void SetTarget(BaseUnity pBuilding)
    {
        base.SetTarget(pBuilding);

        if (pBuilding is DefensorFactory)
        {
            DefensorFactory pBase = (DefensorFactory)pBuilding;
            int iAvailableSpace = pBase.GetAvailableArmyData().GetTotalSpace();
            int iMax = pBase.GetContentCapacity();
            float fPercentage = (float)iAvailableSpace / iMax;
            m_barOverallState.Value = fPercentage;
        }
    }
}
