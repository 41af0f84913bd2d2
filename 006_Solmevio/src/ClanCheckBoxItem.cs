/*
 * A checkbox whose checked state is the visibility of a sprite, with taps received through a proxy
 * button.
 */
using UnityEngine;

public class ClanCheckBoxItem : MonoBehaviour
{
    [SerializeField]
    UISimpleSprite m_spriteChecked;

    [SerializeField]
    UIButton m_CheckInputProxy;

    private EZInputDelegate m_delInput;

    private int m_iIndex;

    public void SetIndex(int iIndex)
    {
        m_iIndex = iIndex;
        // The index is also stored in the proxy button's Data, where a shared delegate can read
        // which box was tapped.
        m_CheckInputProxy.Data = iIndex;
    }

    public void SetChecked(bool bValue)
    {
        m_spriteChecked.gameObject.SetActive(bValue);
    }

    public bool GetChecked()
    {
        // Reads activeInHierarchy, so it reports false while any parent is inactive, even after
        // SetChecked(true).
        return m_spriteChecked.gameObject.activeInHierarchy;
    }

    public void SetInputDelegate(EZInputDelegate delInput)
    {
        m_delInput = delInput;
        m_CheckInputProxy.SetInputDelegate(delInput);
    }

    void OnDestroy()
    {
        m_CheckInputProxy.RemoveInputDelegate(m_delInput);
    }
}
