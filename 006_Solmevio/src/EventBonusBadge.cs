/*
 * Shows one event bonus: a title, a base value and a bonus value, each written with a leading plus
 * sign, plus a resource icon picked by bonus type. Activate only turns the object on, while
 * Deactivate turns it off and resets the title to empty and both values to zero, so a reused badge
 * reads "+0" until set again. The labels are used without null checks, so all of them must be
 * assigned.
 */
using UnityEngine;
public class EventBonusBadge : MonoBehaviour
{
    public enum BONUS_TYPE
    {
        THORIUM,
        OIL,
        EXP
    }
    [SerializeField]
    private SpriteText m_labelTitle;
    [SerializeField]
    private SpriteText m_labelValue;
    [SerializeField]
    private SpriteText m_labelBonusValue;
    [SerializeField]
    private UISimpleSprite m_imgResource;
    private int m_iValue;
    private int m_iBonusValue;
    public void Activate()
    {
        base.gameObject.SetActive(true);
    }
    public void Deactivate()
    {
        base.gameObject.SetActive(false);
        this.SetTitle(string.Empty);
        this.SetValue(0);
        this.SetBonusValue(0);
    }
    public void SetTitle(string sTitle)
    {
        this.m_labelTitle.Text = sTitle;
    }
    public void SetValue(int iValue)
    {
        this.m_iValue = iValue;
        this.m_labelValue.Text = "+" + UtilityScript.ThousandFormat((long)this.m_iValue, false);
    }
    public void SetBonusValue(int iBonusValue)
    {
        this.m_iBonusValue = iBonusValue;
        this.m_labelBonusValue.Text = "+" + UtilityScript.ThousandFormat((long)this.m_iBonusValue, false);
    }
    public void SetBonusImage(EventBonusBadge.BONUS_TYPE eBonusType)
    {
        this.m_imgResource.SetState(this.GetBonusTypeIndex(eBonusType));
    }
    /// <summary>
    /// OIL maps to sprite state 1, EXP to 2, and THORIUM or any value other than those two to 0.
    /// </summary>
    private int GetBonusTypeIndex(EventBonusBadge.BONUS_TYPE eBonusType)
    {
        if (eBonusType == EventBonusBadge.BONUS_TYPE.OIL)
        {
            return 1;
        }
        if (eBonusType != EventBonusBadge.BONUS_TYPE.EXP)
        {
            return 0;
        }
        return 2;
    }
}
