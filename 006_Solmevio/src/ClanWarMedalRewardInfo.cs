/*
 * Fills a reward info popup with five percentage lines. The values are read from game data in
 * Awake, and each fraction is written into a localized template at its <value> marker.
 */
using System;
using UnityEngine;

public class ClanWarMedalRewardInfo : BaseInfoPopup
{
    [SerializeField]
    private SpriteText[] m_Labels;

    protected override void Awake()
    {
        base.Awake();
        this.m_lblTitle.Text = Lokaki.GetText(10);
        // The source array is read at indices 0, 1, 2, 4 and 3 in that order, so index 4 feeds the
        // sugar line and index 3 the target line. The array needs at least five entries.
        float[] endWarRewards = GameDataReader.GetEndWarRewards();
        if (endWarRewards != null)
        {
            this.SetTexts(endWarRewards[0], endWarRewards[1], endWarRewards[2], endWarRewards[4], endWarRewards[3]);
        }
    }

    /// <summary>
    /// Labels 0 to 4 show aggressive, fort, strat, target and sugar, so m_Labels needs five slots.
    /// A fraction is scaled by 100 and rounded with Math.Round's default to-even rule, so 0.125
    /// gives 12.5, which shows as 12%.
    /// </summary>
    public void SetTexts(float fAgrressive = 0f, float fFort = 0f, float fStrat = 0f, float fSugar = 0f, float fTarget = 0f)
    {
        if (this.m_Labels != null)
        {
            if (this.m_Labels[0] != null)
            {
                this.m_Labels[0].Text = Lokaki.GetText(434).Replace("<value>", Math.Round((double) (fAgrressive * 100f), 0) + "%");
            }
            if (this.m_Labels[1] != null)
            {
                this.m_Labels[1].Text = Lokaki.GetText(436).Replace("<value>", Math.Round((double) (fFort * 100f), 0) + "%");
            }
            if (this.m_Labels[2] != null)
            {
                this.m_Labels[2].Text = Lokaki.GetText(435).Replace("<value>", Math.Round((double) (fStrat * 100f), 0) + "%");
            }
            if (this.m_Labels[3] != null)
            {
                this.m_Labels[3].Text = Lokaki.GetText(437).Replace("<value>", Math.Round((double) (fTarget * 100f), 0) + "%");
            }
            if (this.m_Labels[4] != null)
            {
                this.m_Labels[4].Text = Lokaki.GetText(438).Replace("<value>", Math.Round((double) (fSugar * 100f), 0) + "%");
            }
        }
    }
}
