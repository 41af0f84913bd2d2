/*
 * List row for one league. SetInfos copies a LeagueData's level icon, name, minimum sugar and clan
 * cap into the row's labels, and SetColor picks one of two background states so that rows can
 * alternate.
 */
using UnityEngine;

public class LeagueInfoItem : UIListItemContainer
{
    public enum BackgroundColor
    {
        LIGHT = 0,
        DARK = 1,
    };

    [SerializeField]
    private UITiledSprite m_imgBackground;
    [SerializeField]
    private UISimpleSprite m_imgLeagueIcon;
    [SerializeField]
    private SpriteText m_lblLeagueName;
    [SerializeField]
    private SpriteText m_lblMinSugar;
    [SerializeField]
    private SpriteText m_lblMaxClans;

    public void SetInfos (LeagueData data)
    {
        SetIcon(data.Level);
        SetName(data.Name);
        SetMinSugar(data.MinSugar);
        SetMaxClans(data.MaxClans);
    }

    public void SetName (string sName)
    {
        m_lblLeagueName.Text = sName;
    }

    public void SetMinSugar (int iMinSugar)
    {
        // Negative values are shown as 0.
        if (iMinSugar < 0)
            iMinSugar = 0;

        m_lblMinSugar.Text = UtilityScript.ThousandFormat (iMinSugar);
    }

    public void SetMaxClans (int iMaxClans)
    {
        if (iMaxClans < 0)
            iMaxClans = 0;

        m_lblMaxClans.Text = UtilityScript.ThousandFormat(iMaxClans);
    }

    public void SetIcon (int iLevel)
    {
        // A null icon name leaves the placeholder sprite as it is.
        string path = LeagueData.GetLeagueIconNameByLevel (iLevel);
        if (path != null)
        {
            // The spawned icon takes the placeholder's parent, local position and size at scale
            // one. The placeholder is active while its size is read and is hidden afterwards, so
            // only the icon shows.
            ClanIcon icon = ClanIconFactory.GetInstance ().SpawnLeagueIcon (1, path);
            if (icon != null)
            {
                icon.Start ();
                m_imgLeagueIcon.gameObject.SetActive (true);
                icon.transform.parent = m_imgLeagueIcon.transform.parent;
                icon.transform.localScale = Vector3.one;
                icon.transform.localPosition = m_imgLeagueIcon.transform.localPosition;
                icon.SetSize (m_imgLeagueIcon.GetSize ());
                m_imgLeagueIcon.gameObject.SetActive (false);
            }
            else
            {
                Debug.LogError ("[ClanWarLeague] The league icon path not found!");
            }
        }
    }

    public void SetColor(BackgroundColor eColor)
    {
        // DARK maps to sprite state 0 and LIGHT to state 1.
        if (eColor == BackgroundColor.DARK)
            m_imgBackground.SetState(0);
        else
            m_imgBackground.SetState(1);
    }

}
