/*
 * Fills an informational popup for a running game event. SetEventType chooses, per event type, the
 * banner texture, whether the crown is shown, the banner scale and depth, and the localized title
 * and two message lines. SetTimeLeft formats a separate remaining-time label. The show and hide
 * animations hand off to the base popup's custom animations. Pressing OK closes the popup, plays a
 * click sound and records in GameEventsManager that the banner popup has been shown. An event type
 * that matches no branch leaves every label and the banner as they were.
 */
using UnityEngine;

public class BannerEventPopup : DorvenexPopupBase
{
    /// <summary>
    /// Banner-style event images are named by appending a suffix directly to the trailing
    /// underscore of this prefix. Boss and warlord images come from the event reward folder
    /// instead.
    /// </summary>
    protected const string BANNER_EVENTS_PATH = "Textures/GUI/LoginReward/GameEventsBanner_";
    protected const string SCORE_EVENTS_PATH = "Textures/GUI/EventReward/";

    // gui
    [SerializeField]
    protected SpriteText m_lblTitle;

    [SerializeField]
    protected SimpleSprite m_imgEventBanner;

    [SerializeField]
    protected SpriteText m_lblMessageOne;

    [SerializeField]
    protected SpriteText m_lblMessageTwo;

    [SerializeField]
    protected SpriteText m_lblTimeLeftAmount;

    [SerializeField]
    protected GameObject m_gCrownObject;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void DoShowAnimation()
    {
        DoShowAnimationCustom();
    }

    protected override void DoHideAnimation()
    {
        DoHideAnimationCustom();
    }

    /// <summary>
    /// The shown flag is set on every OK press, whichever event the popup displayed.
    /// </summary>
    protected void OnClickOk()
    {
        Close();
        VelsaniaAudioList.GetInstance().Play("Click_Positive", 0f, null);
        SingletonClass<GameEventsManager>.GetInstance().SetBannerEventPopupShowed(true);
        Debug.Log("ok button clicked!");
    }

    /// <summary>
    /// lEventTotalDuration is in ticks. TicksToDays turns it into whole days, which replace the
    /// &lt;Day&gt; token in the first message for every branch except WORKER_OFF, whose first
    /// message has no substitution. Any type not handled below leaves the popup unchanged.
    /// </summary>
    public void SetEventType(GameEventsManager.EVENT_TYPE eEventType, long lEventTotalDuration)
    {
        Debug.Log(lEventTotalDuration);
        if (eEventType == GameEventsManager.EVENT_TYPE.DOUBLE_XP)
        {
            // 2x Event
            m_gCrownObject.SetActive(true);
            // Crown-style events show the banner at normal scale and at z = -1, in front of the z
            // = 0 used by the boss and warlord branches. Every branch sets the crown, scale and z
            // together, so the layout from an earlier call does not carry over.
            m_imgEventBanner.SetSizeScale(1f, 1f);
            Vector3 vLocalPos = m_imgEventBanner.transform.localPosition;
            vLocalPos.z = -1f;
            m_imgEventBanner.transform.localPosition = vLocalPos;

            SetEventBanner(BANNER_EVENTS_PATH + "sprite_2xXP");
            SetTitle(Lokaki.GetText(1155));
            SetMessageOne(Lokaki.GetText(1156).Replace("<Day>", DorvenexUtility.TicksToDays(lEventTotalDuration).ToString()));
            SetMessageTwo(Lokaki.GetText(1157));
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.WORKER_OFF)
        {
            // Eliminate All Workers
            m_gCrownObject.SetActive(true);
            m_imgEventBanner.SetSizeScale(1f, 1f);
            Vector3 vLocalPos = m_imgEventBanner.transform.localPosition;
            vLocalPos.z = -1f;
            m_imgEventBanner.transform.localPosition = vLocalPos;

            SetEventBanner(BANNER_EVENTS_PATH + "sprite_WorkerOff");
            SetTitle(Lokaki.GetText(1158));
            SetMessageOne(Lokaki.GetText(1159));
            SetMessageTwo(Lokaki.GetText(1160));
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.BOSS)
        {
            // Boss Fight
            m_gCrownObject.SetActive(false);
            // The boss banner is enlarged to 1.25x and the crown is hidden.
            m_imgEventBanner.SetSizeScale(1.25f, 1.25f);
            Vector3 vLocalPos = m_imgEventBanner.transform.localPosition;
            vLocalPos.z = 0f;
            m_imgEventBanner.transform.localPosition = vLocalPos;

            SetEventBanner(SCORE_EVENTS_PATH + "Sprite_Queen");
            SetTitle(Lokaki.GetText(1151));
            SetMessageOne(Lokaki.GetText(1169).Replace("<Day>", DorvenexUtility.TicksToDays(lEventTotalDuration).ToString()));
            SetMessageTwo(Lokaki.GetText(1170));
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.WARLORD)
        {
            // Warlord Event
            m_gCrownObject.SetActive(false);
            // The warlord banner is enlarged to 1.1x, also without the crown.
            m_imgEventBanner.SetSizeScale(1.1f, 1.1f);
            Vector3 vLocalPos = m_imgEventBanner.transform.localPosition;
            vLocalPos.z = 0f;
            m_imgEventBanner.transform.localPosition = vLocalPos;

            SetEventBanner(SCORE_EVENTS_PATH + "Sprite_Trophy");
            SetTitle(Lokaki.GetText(1150));
            SetMessageOne(Lokaki.GetText(1171).Replace("<Day>", DorvenexUtility.TicksToDays(lEventTotalDuration).ToString()));
            SetMessageTwo(Lokaki.GetText(1172));
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.COFFEE)
        {
            // Coffee Event
            m_gCrownObject.SetActive(true);
            m_imgEventBanner.SetSizeScale(1f, 1f);
            Vector3 vLocalPos = m_imgEventBanner.transform.localPosition;
            vLocalPos.z = -1f;
            m_imgEventBanner.transform.localPosition = vLocalPos;

            SetEventBanner(BANNER_EVENTS_PATH + "sprite_coffee");
            SetTitle(Lokaki.GetText(1922));
            // Starts empty, so if GetCoffeeHeroes returns null the <HeroesNames> token is replaced
            // with nothing.
            string sRewardedHeroes = string.Empty;
            HeroType[] vRewardedHeroes = SingletonClass<GameEventsManager>.GetInstance().GetCoffeeHeroes();
            if (vRewardedHeroes != null)
            {
                string[] vRewardedHeroesList = new string[vRewardedHeroes.Length];
                for (int i = 0; i < vRewardedHeroes.Length; i++)
                {
                    // Each hero's localized name is placed between the light-yellow color prefix
                    // and the "[#]" suffix.
                    vRewardedHeroesList[i] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.GetEnumLokakiText(vRewardedHeroes[i]) + "[#]";
                }

                // UtilityScript.Join combines the colored names into one string, using two
                // localized texts.
                sRewardedHeroes = UtilityScript.Join(Lokaki.GetText(1924), Lokaki.GetText(1925), vRewardedHeroesList);
            }
            string sFormattedText = Lokaki.GetText(1923).Replace("<Day>", DorvenexUtility.TicksToDays(lEventTotalDuration).ToString()).Replace("<HeroesNames>", sRewardedHeroes);
            SetMessageOne(sFormattedText);
            // The coffee event reuses the same second message text as the boss event.
            SetMessageTwo(Lokaki.GetText(1170));
        }
        else if (eEventType == GameEventsManager.EVENT_TYPE.TRY_HERO)
        {
            // Premium Party
            m_gCrownObject.SetActive(true);
            m_imgEventBanner.SetSizeScale(1f, 1f);
            Vector3 vLocalPos = m_imgEventBanner.transform.localPosition;
            vLocalPos.z = -1f;
            m_imgEventBanner.transform.localPosition = vLocalPos;

            SetEventBanner(BANNER_EVENTS_PATH + "sprite_premium");
            SetTitle(Lokaki.GetText(1926));
            string sRewardedHeroes = string.Empty;
            // Formatted the same way as the coffee branch, but the hero list comes from
            // GetEventHeroes and different text ids are used.
            HeroType[] vRewardedHeroes = SingletonClass<GameEventsManager>.GetInstance().GetEventHeroes();
            if (vRewardedHeroes != null)
            {
                string[] vRewardedHeroesList = new string[vRewardedHeroes.Length];
                for (int i = 0; i < vRewardedHeroes.Length; i++)
                {
                    vRewardedHeroesList[i] = Defs.GUI_LIGHT_YELLOW_COLOR + UtilityScript.GetEnumLokakiText(vRewardedHeroes[i]) + "[#]";
                }

                sRewardedHeroes = UtilityScript.Join(Lokaki.GetText(1924), Lokaki.GetText(1925), vRewardedHeroesList);
            }
            string sFormattedText = Lokaki.GetText(1927).Replace("<Day>", DorvenexUtility.TicksToDays(lEventTotalDuration).ToString()).Replace("<HeroesNames>", sRewardedHeroes);
            SetMessageOne(sFormattedText);
            SetMessageTwo(Lokaki.GetText(1928));
        }
    }

    protected void SetTitle(string sTitle)
    {
        m_lblTitle.Text = sTitle;
    }

    protected void SetMessageOne(string sMessage)
    {
        m_lblMessageOne.Text = sMessage;
    }

    protected void SetMessageTwo(string sMessage)
    {
        m_lblMessageTwo.Text = sMessage;
    }

    protected void SetEventBanner(string sPath)
    {
        // If the texture fails to load, the banner object is hidden so it cannot show a texture
        // left over from an earlier call.
        Texture2D vEventTexture = DorvenexBundles.Load<Texture2D>(sPath);
        if (vEventTexture != null)
        {
            m_imgEventBanner.SetTexture(vEventTexture);
            m_imgEventBanner.gameObject.SetActive(true);
        }
        else
        {
            m_imgEventBanner.gameObject.SetActive(false);
        }
    }

    public void SetTimeLeft(long lSeconds)
    {
        // The seconds are converted to ticks, formatted as a date-style duration with 2 passed as
        // the group count, and spaced out for display.
        m_lblTimeLeftAmount.Text = DorvenexUtility.PutSpaceBetweenDate(DorvenexUtility.GroupsTimeFormat(DorvenexUtility.ToDateFormat(DorvenexUtility.SecondsToTick(lSeconds)), 2));
    }
}
