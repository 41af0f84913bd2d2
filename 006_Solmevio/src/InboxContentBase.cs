/*
 * Base for inbox screens: reports whether a back button is assigned and active in the hierarchy,
 * and supplies the back handler that plays the negative click sound, which overrides call first.
 */
using UnityEngine;

public abstract class InboxContentBase : AutoReferenceMonoBehaviour
{
    [SerializeField]
    protected UIButton m_btnBack;

    public bool IsBackVisible()
    {
        if (m_btnBack != null && m_btnBack.gameObject.activeInHierarchy == true)
        {
            return true;
        }

        return false;
    }

    public virtual void OnClickBackButton()
    {
        VelsaniaAudioList.GetInstance().Play("Click_Negative", 0.0f, null);
    }
}
