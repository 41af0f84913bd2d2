using UnityEngine;

/// <summary>
/// A web page shown inside the game (events, promotions, inbox messages, privacy policy, web
/// checkout) under a title, in a frame of the given size (a fraction of the screen, 1 is the whole
/// screen). The page is drawn by the device's web view over the frame; the popup keeps the address
/// and the place, and the close button ends it.
/// </summary>
public class WebViewPopup : DorvenexPopupBase
{
    [SerializeField]
    protected SpriteText m_labelTitle;

    /// <summary>
    /// The frame around the page; its scale follows the size.
    /// </summary>
    [SerializeField]
    protected Transform m_tFrame;

    protected string m_sUrl = string.Empty;
    protected string m_sTitle = string.Empty;
    protected Vector2 m_vSize = Vector2.one;

    /// <summary>
    /// Opens the page sUrl under sTitle, vSize of the screen.
    /// </summary>
    public static void OpenUrl(string sUrl, string sTitle, Vector2 vSize)
    {
        WebViewPopup pPopup = UIPopupManager.GetPopup<WebViewPopup>();
        if (pPopup != null)
        {
            pPopup.SetUrl(sUrl);
            pPopup.SetTitle(sTitle);
            pPopup.SetSize(vSize);
            pPopup.Open();
        }
    }

    public void SetUrl(string sUrl)
    {
        m_sUrl = sUrl ?? string.Empty;
    }

    public void SetTitle(string sTitle)
    {
        m_sTitle = sTitle ?? string.Empty;
        if (m_labelTitle != null)
        {
            m_labelTitle.Text = m_sTitle;
        }
    }

    /// <summary>
    /// The page's width and height as fractions of the screen.
    /// </summary>
    public void SetSize(Vector2 vSize)
    {
        m_vSize = new Vector2(Mathf.Clamp01(vSize.x), Mathf.Clamp01(vSize.y));
        if (m_tFrame != null)
        {
            m_tFrame.localScale = new Vector3(m_vSize.x, m_vSize.y, 1f);
        }
    }

    protected override void OnWake()
    {
        base.OnWake();

        SetTitle(m_sTitle);
        SetSize(m_vSize);

        Debug.Log("WebViewPopup: " + m_sUrl + " in " + GetPageRect());
    }

    /// <summary>
    /// Where the page goes on the screen, in pixels, centered.
    /// </summary>
    protected Rect GetPageRect()
    {
        float fWidth = UniWebViewHelper.screenWidth * m_vSize.x;
        float fHeight = UniWebViewHelper.screenHeight * m_vSize.y;
        return new Rect((UniWebViewHelper.screenWidth - fWidth) * 0.5f, (UniWebViewHelper.screenHeight - fHeight) * 0.5f, fWidth, fHeight);
    }
}
