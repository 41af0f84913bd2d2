/*
 * Help screen popup. On start it replaces an "<email>" placeholder in a label with a localized
 * address chosen by publisher. It then moves every list item found under the help root into the
 * scroll list, each with its local position reset to zero. Show and hide use the translate
 * animations.
 */
using UnityEngine;

public class HelpPopup : DorvenexPopupBase
{
	public Transform m_helpRootObject;
	public UIContainer m_pTextContainer;

    SpriteText[] m_labels;

    [SerializeField] public UIScrollList m_scrollList;

    [SerializeField] SpriteText m_lblBehaviorStandardText;

    string m_sMainNodeLabel = "1.0 - ";
    string m_sMainNodeLabelColor = "[#ff6500]";
    string m_sDescriptionLabel = "zText";
    string m_sDescriptionLabelColor = "[#e7e000]";

    protected override void DoShowAnimation()
    {
        DoShowAnimationTranslate();
    }

    protected override void DoHideAnimation()
    {
        DoHideAnimationTranslate();
    }

    protected override void Start()
    {
        base.Start();

        SetPublisherSupportEmail();

        // Passing true collects inactive list items as well.
        UIListItemContainer[] vScrollItems = m_helpRootObject.GetComponentsInChildren<UIListItemContainer>(true);

        m_scrollList.positionItemsImmediately = false;

        for (int i = 0; i < vScrollItems.Length; i++ )
        {
            if (Object.ReferenceEquals(vScrollItems[i], m_helpRootObject))
                continue;

            vScrollItems[i].transform.localPosition = Vector3.zero;
            m_scrollList.AddItem(vScrollItems[i]);
        }
    }

    /// <summary>
    /// Any publisher other than the two checked falls back to a third text id. After the first
    /// replacement the placeholder is gone, so calling this again changes nothing.
    /// </summary>
    protected void SetPublisherSupportEmail()
    {
        string sEmail = string.Empty;

        if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.Z2)
        {
            sEmail = Lokaki.GetText(1094);
        }
        else if (WebServiceScript.GetInstance().Publisher == Defs.Publisher_e.GB)
        {
            sEmail = Lokaki.GetText(1096);
        }
        else
        {
            sEmail = Lokaki.GetText(1095);
        }

        m_lblBehaviorStandardText.Text = m_lblBehaviorStandardText.Text.Replace("<email>", sEmail);
    }
}
