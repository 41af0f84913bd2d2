/*
 * Shows one pooled achievement popup: it sets the name label and group icon, fades in, then slides
 * left while fading out, and finally deactivates itself. Show starts the fade-in, whose completion
 * callback OnShow starts the hide animations, and the fade-out's callback OnHide restores the
 * position and raises the done flag. A caller polls IsDone to learn when the item can be reused,
 * and pausing the application also raises the flag.
 */
using UnityEngine;

internal class AchievementUnlockItem : MonoBehaviour
{
    [SerializeField]
    SimpleSprite m_spriteAchievementIcon;
    [SerializeField]
    SpriteText m_lblAchievementName;
    [SerializeField]
    protected UIContainer m_pAligner;

    private Vector3 m_vInitPos;

    private float m_fDelayTime = 0.2f;
    private float m_fHeight = 80f;
    
    private float ACHIEVEMENT_SHOW_TIME = 1.0f;
    private float ANIM_DURATION = 1.0f;
    private float FADE_DURATION = 1.0f;

    private bool bDone = false;

    /// <summary>
    /// Cached on first call to GetSprites and reused on later shows of the same pooled item.
    /// </summary>
    protected IColorable[] m_vSprites;

    void Start()
    {
    }


    /// <summary>
    /// Hides the icon object when the texture cannot be loaded, so no stale texture from an earlier
    /// use stays visible.
    /// </summary>
    public void SetGroupType(string sGroup)
    {
        AchievementDefs.GROUP_TYPE nGroupType = ConvertToEnumGroup(sGroup);
        string sIconPath = DorvenexUtility.GetAchievementIconPath(nGroupType, true);
        Texture2D pIcon = Resources.Load(sIconPath) as Texture2D;
        if (pIcon != null)
        {
            m_spriteAchievementIcon.gameObject.SetActive(true);
            m_spriteAchievementIcon.SetTexture(pIcon);
        }
        else
        {
            m_spriteAchievementIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Matching ignores case, so "Army" and "ARMY" both map to Army. The spelling "defence" maps to
    /// Defense, and any unlisted string gives None. sGroup must not be null, since ToLower is
    /// called on it.
    /// </summary>
    AchievementDefs.GROUP_TYPE ConvertToEnumGroup(string sGroup)
    {
        switch (sGroup.ToLower())
        {
            case "army":
            return AchievementDefs.GROUP_TYPE.Army;

            case "production":
            return AchievementDefs.GROUP_TYPE.Production;

            case "evolution":
            return AchievementDefs.GROUP_TYPE.Evolution;

            case "clan":
            return AchievementDefs.GROUP_TYPE.Clan;

            case "defence":
            return AchievementDefs.GROUP_TYPE.Defense;

            case "technology":
            return AchievementDefs.GROUP_TYPE.Tech;

            case "hero":
            return AchievementDefs.GROUP_TYPE.Hero;

            case "battle":
            return AchievementDefs.GROUP_TYPE.Battle;

            default:
            return AchievementDefs.GROUP_TYPE.None;
        }
    }

    /// <summary>
    /// m_fDelayTime becomes the wait before the fade-in starts. The aligner is refreshed after the
    /// label text changes, so that layout follows the new text width.
    /// </summary>
    public void Show(float fDelay, string sIconPath, string sName, Vector3 vPosition)
    {
        bDone = false;
        transform.localPosition = vPosition;
        m_vInitPos = vPosition;
        m_fDelayTime = fDelay;

        if(m_lblAchievementName)
        {
            m_lblAchievementName.Text = sName;
        }

        if (m_pAligner)
        {
            m_pAligner.UpdatePosition(true);
        }

        DoShowAnim();
    }

    void DoShowAnim()
    {
        m_vInitPos = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);

        // Fades all sprites and text from alpha 0 to 1 over FADE_DURATION. OnShow then chains
        // straight into the hide step.
        VelsaniaFade.DoAlpha(GetSprites(), EZAnimation.ANIM_MODE.To, 0.0f, 1.0f, EZAnimation.linear, FADE_DURATION, m_fDelayTime, null, OnShow);
    }

    void DoHideAnim()
    {
        // Slides left by 800 plus the label width over 1.5 after a delay of ACHIEVEMENT_SHOW_TIME.
        // With a label 200 wide, the target x is the start x minus 1000.
        AnimatePosition.Do(gameObject, EZAnimation.ANIM_MODE.To, m_vInitPos, m_vInitPos - new Vector3(800 + m_lblAchievementName.GetSize().x, 0.0f, 0.0f), EZAnimation.linear, 1.5f, ACHIEVEMENT_SHOW_TIME);

        // The fade-out uses twice the duration and twice the delay of the slide, so alpha reaches
        // 0 after the slide has ended. Its OnHide callback ends the cycle.
        VelsaniaFade.DoAlpha(GetSprites(), EZAnimation.ANIM_MODE.To, 1.0f, 0.0f, EZAnimation.linear, FADE_DURATION * 2, ACHIEVEMENT_SHOW_TIME * 2, null, OnHide);
    }


    void OnShow(EZAnimation pAnim)
    {
        DoHideAnim();
    }

    void OnHide(EZAnimation pAnim)
    {
        // Resets the position so a respawned item starts from where it was shown.
        transform.localPosition = m_vInitPos;
        bDone = true;
        gameObject.SetActive(false);
    }

    public bool IsDone()
    {
        return bDone;
    }

    void OnApplicationPause(bool paused)
    {
        // Ends the wait on this item when the application pauses mid-display.
        if (paused && gameObject.activeInHierarchy)
        {
            bDone = true;
        }
    }

    void OnDestroy()
    {
        m_spriteAchievementIcon = null;
        m_lblAchievementName = null;
    }

    protected IColorable[] GetSprites()
    {
        if (m_vSprites == null)
        {
            // Sprites are collected including inactive children, while text components are
            // collected only when active. Because the result is cached, text objects activated
            // later are not faded.
            IColorable[] vSpriteComponents = GetComponentsInChildren<SpriteRoot>(true);
            IColorable[] vTextComponents = GetComponentsInChildren<SpriteText>(false);            
            m_vSprites = UtilityScript.Merge(vSpriteComponents, vTextComponents);
        }
        return m_vSprites;
    }

}
