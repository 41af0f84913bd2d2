/*
 * Shows a notice whose title and text come from localization keys chosen by publisher. The last
 * shown text is saved, so HasChangedNoticeDescription reports true only when the notice has never
 * been seen or its text has changed, and waking the popup to sleep marks the current text as read.
 * Queue always uses this popup's own open callback and priority 3.
 */
using UnityEngine;
using System.Collections;

public class NoticePopup : GenericPopup
{
    

    public override void Queue(UIPopupManager.DelegateCommand delegateOnCall = null, int iPriority = 0)
    {
        // The caller's delegate and priority are ignored.
        base.Queue(OnOpenQueuedNoticePopup, 3);
    }
    protected override void OnSleep()
    {
        base.OnSleep();
        m_labelDescription.Text = string.Empty;
        // The text saved as read comes from GetDescription, not from the cleared label.
        SetRead(true);
    }

    /// <summary>
    /// No saved text means never seen, so true. Placeholder-like text (empty, starting and ending
    /// with '-', or ending in "invalid" or "translate please") returns false so no blank notice
    /// shows. Otherwise saved "A" against current "B" returns true.
    /// </summary>
    public static bool HasChangedNoticeDescription()
    {
        string sSeenDescription = DorvenexGameSaver.GetNoticePopupAlreadySeen();
        if (sSeenDescription == null)
            return true;


        string sCurrentDescription = GetDescription();

        if (string.IsNullOrEmpty(sCurrentDescription) || (
                 (sCurrentDescription[0] == '-' && sCurrentDescription[sCurrentDescription.Length - 1] == '-') ||
                 sCurrentDescription.EndsWith("invalid") || sCurrentDescription.EndsWith("translate please")
            ))
            // Empty Text가 뜨는 경우 수정함.
            return false;

        if (sSeenDescription != sCurrentDescription)
            return true;
        return false;
    }

    public void Show()
    {
        string sTitle = GetTitle();
        string sDescription = GetDescription();
        ShowConfirm(sTitle, sDescription);
        AutoResize();
    }

    protected void OnOpenQueuedNoticePopup(UIPopup popup)
    {
        // The queue may hand over another popup type, which is closed instead of shown.
        if (popup == null)
            return;
        if (popup is NoticePopup)
        {
            this.Show();
        }
        else
        {
            popup.Close();
        }
    }

    /// <summary>
    /// Marking unread saves null, so the next change check returns true unless the current text
    /// looks like a placeholder.
    /// </summary>
    public static void SetRead(bool bDidRead)
    {
        if (bDidRead)
        {
            DorvenexGameSaver.SetNoticePopupAlreadySeen(GetDescription());
        }
        else
        {
            DorvenexGameSaver.SetNoticePopupAlreadySeen(null);
        }
    }

    protected static string GetTitle()
    {
        Defs.Publisher_e ePublisher = WebServiceScript.GetInstance().Publisher;
        // Publishers without their own key use the default title key.
        switch (ePublisher)
        {
            case Defs.Publisher_e.RENRENOR:
                return Lokaki.GetText("%Notice_Popup_Title");
            case Defs.Publisher_e.GB:
                return Lokaki.GetText("%Notice_Popup_Title(Miridor)");
            case Defs.Publisher_e.Z2:
                return Lokaki.GetText("%Notice_Popup_Title(Z2)");
        }
        return Lokaki.GetText("%Notice_Popup_Title");
    }

    protected static string GetDescription()
    {
        Defs.Publisher_e ePublisher = WebServiceScript.GetInstance().Publisher;
        // Same publisher mapping as GetTitle, so title and text always come from the same
        // publisher's keys.
        switch (ePublisher)
        {
            case Defs.Publisher_e.RENRENOR:
                return Lokaki.GetText("%Notice_Popup_Description");
            case Defs.Publisher_e.GB:
                return Lokaki.GetText("%Notice_Popup_Description(Miridor)");
            case Defs.Publisher_e.Z2:
                return Lokaki.GetText("%Notice_Popup_Description(Z2)");
        }
        return Lokaki.GetText("%Notice_Popup_Description");
    }
}
