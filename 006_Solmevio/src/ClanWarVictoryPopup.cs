/*
 * Runs the victory screen for a clan war: it hides and enlarges its elements, then reveals them
 * one after another through a chain of animation callbacks. Start filters the resource cards,
 * resets the layout, plays the victory sound, creates and scales the hero, starts the war progress
 * timer, and then begins the chain. Each step's completion callback starts the next one: victory
 * title, title, title move, war progress, resource cards with the medal, and finally the buttons.
 * Callers must fill in the progress data, medal and damage text before the chain reaches the step
 * that shows them.
 */
using System;
using UnityEngine;

public class ClanWarVictoryPopup : SummaryPopup {

    /// <summary>
    /// Local Y where the buttons container starts; ShowButtons later slides it to -140.
    /// </summary>
    private const float BUTTON_INITIAL_POS_Y = -180.0f;
    private const float VICTORY_TITLE_INITIAL_POS_Y = -12.0f;
    /// <summary>
    /// MoveUpVictoryTitle animates the victory title to this local Y, starting from -12.
    /// </summary>
    private const float VICTORY_TITLE_FINAL_POS_Y = 50.37263f;
    /// <summary>
    /// SetAnimationToInitialState multiplies every animated element's scale by this factor, and
    /// each element is later animated back to a scale of exactly one, so an element that starts at
    /// (1,1,1) shrinks from (3,3,3).
    /// </summary>
    private const float INITIAL_SCALE_SIZE = 3.0f;

    [SerializeField]
    private ClanWarProgress m_pWarProgress;

    [SerializeField]
    private ParticleSystem m_pParticleEffects;

    [SerializeField]
    private GameObject m_gVictoryTitle;

    [SerializeField]
    private GameObject[] m_vResources;

    [SerializeField]
    private GameObject m_gTitle;

    [SerializeField]
    private UIContainer m_pButtonsContainer;

    [SerializeField]
    private UISimpleSprite m_imgMedal;

    [SerializeField]
    private SpriteText m_lblDamagePercentage;

    [SerializeField]
    private SpriteText m_lblVictoryType;

    /// <summary>
    /// Index of the next resource card to activate. ShowResourcesBox resets it and each
    /// PlayCardPopSound call advances it.
    /// </summary>
    protected int m_iAnimResourceIndex;
    /// <summary>
    /// Sprite state for the medal, where 0 is the empty slot. It only reaches the sprite when
    /// ShowResourcesBox runs.
    /// </summary>
    protected int m_iMedalState;

    protected override void Awake() {
        base.Awake();

        // The event points box is shown only while the current game event is WARLORD.
        SetEventPointsBoxVisible(SingletonClass<GameEventsManager>.GetInstance().GetCurrentEventType() == GameEventsManager.EVENT_TYPE.WARLORD);
    }

    protected override void Start() {
        base.Start();

        // Inactive cards must be dropped here, before SetAnimationToInitialState deactivates all
        // of them; filtering afterwards would empty the array.
        m_vResources = UtilityScript.RemoveInactiveObjects(m_vResources);

        SetAnimationToInitialState();
        MusicPlayer.StopSound(1);
        VelsaniaAudioList.GetInstance().Play("BattleVictory");
        InstantiateHero(Player.GetInstance().GetHeroInfo().GetHeroType());

        // The hero has to be instantiated first, because this scales the instance that
        // InstantiateHero produced.
        SetHeroScale();

        m_pWarProgress.RunTime();

        DoAnimation();
    }

    public void SetWarProgress(ClanWarProgressDatas datas) {
        m_pWarProgress.SetDatas(datas);
    }

    protected void SetHeroScale() {
        // Multiplies the current scale, so repeated calls compound: the charger grows 9 times and
        // every other hero type 7 times.
        if (m_eHeroType == HeroType.HERO_CHARGER) {
            m_pHeroInstance.transform.localScale *= 9;
        }else if (m_eHeroType == HeroType.HERO_IRONLADY) {
            m_pHeroInstance.transform.localScale *= 7;
        }else if (m_eHeroType == HeroType.HERO_MAXIMUS) {
            m_pHeroInstance.transform.localScale *= 7;
        }else if (m_eHeroType == HeroType.HERO_TESLA) {
            m_pHeroInstance.transform.localScale *= 7;
        }else if (m_eHeroType == HeroType.HERO_STICKS) {
            m_pHeroInstance.transform.localScale *= 7;
        }
        else {
            m_pHeroInstance.transform.localScale *= 7;
        }
    }

    protected override void DoHideAnimation() {
        m_pWarProgress.Destroy();

        ClearAnimator();

        DoHideAnimationFade();
    }
        
    protected override void OnClickContinue() {
        base.OnClickContinue();
        HideParticleEffects();
        DoHideAnimation();

        // Leaving the popup returns the player to their own base.
        GameModeChanger.GetInstance().LoadMyBase();
        Close();
    }

    protected override void OnClickWatchReplay()
    {
        Debug.Log("[ClanWarVictoryPopup] Watch replay button clicked!");
        base.OnClickWatchReplay();
    }

    public void SetDamagePercentage(float fPercentage) {
        // The "0%" format multiplies by 100 and rounds, so 0.856 shows as "86%".
        m_lblDamagePercentage.Text = Lokaki.GetText(739).Replace("<Percentage>", fPercentage.ToString("0%"));
    }

    public void SetVictoryMedal(MEDAL eMedal)
    {
        // Medal must start in 1 as state 0 is empty medal slot.
        if (eMedal == MEDAL.Bronze) m_iMedalState = 1;
        else if (eMedal == MEDAL.Silver) m_iMedalState = 2;
        else if (eMedal == MEDAL.Gold) m_iMedalState = 3;

        // MEDAL.None leaves both the medal state (0 unless set before) and the label text
        // unchanged.
        if (eMedal != MEDAL.None)
        {
            m_lblVictoryType.Text = UtilityScript.GetEnumLokakiText(eMedal);
        }
    }

    private void SetAnimationToInitialState() {
        HideParticleEffects();
        m_gVictoryTitle.SetActive(false);
        m_gTitle.SetActive(false);
        m_pWarProgress.gameObject.SetActive(false);
        m_pButtonsContainer.gameObject.SetActive(false);

        for (int i = 0; i < m_vResources.Length; i++) {
            m_vResources[i].SetActive(false);
            // The cards stay inactive until their start callbacks in PlayCardPopSound switch them
            // on.
            m_vResources[i].transform.localScale *= INITIAL_SCALE_SIZE;
        }

        UtilityScript.SetLocalPositionY(m_pButtonsContainer.gameObject, BUTTON_INITIAL_POS_Y);
        UtilityScript.SetLocalPositionY(m_gVictoryTitle, VICTORY_TITLE_INITIAL_POS_Y);
        m_gVictoryTitle.transform.localScale *= INITIAL_SCALE_SIZE;

        m_pWarProgress.gameObject.transform.localScale *= INITIAL_SCALE_SIZE;
        m_gTitle.transform.localScale *= INITIAL_SCALE_SIZE;
    }

    private void DoAnimation() {
        m_gVictoryTitle.SetActive(true);
        // In EZ GUI's Do the last two arguments are the start and completion callbacks; completion
        // here hands off to ShowTitle.
        AnimateScale.Do(m_gVictoryTitle, EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.backIn, 0.4f, 0.0f, null, ShowTitle);
    }

    private void ShowTitle(EZAnimation anim) {
        // Starts after a 1.1 s delay. The start callback activates the title, which is still
        // inactive, and completion moves the victory title up.
        AnimateScale.Do(m_gTitle, EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.backIn, 0.1f, 1.1f, SetTitleVisible, MoveUpVictoryTitle);

        ShowParticleEffects();
        PlayHeroAnimation("Victory");
    }

    private void ShowParticleEffects() {
        m_pParticleEffects.gameObject.SetActive(true);
        m_pParticleEffects.Play(true);
    }

    private void HideParticleEffects() {
        m_pParticleEffects.gameObject.SetActive(false);
        m_pParticleEffects.Stop(true);
    }

    private void SetTitleVisible(EZAnimation anim) {
        m_gTitle.SetActive(true);
    }
 
    private void MoveUpVictoryTitle(EZAnimation anim) {
        Vector3 dest = m_gVictoryTitle.transform.localPosition;
        dest.y = VICTORY_TITLE_FINAL_POS_Y;
        AnimatePosition.Do(m_gVictoryTitle, EZAnimation.ANIM_MODE.To, dest, EZAnimation.backIn, 0.2f, 0.7f, null, ShowWarProgress);
    }
        
    private void ShowWarProgress(EZAnimation anim) {
        AnimateScale.Do(m_pWarProgress.gameObject, EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.backOut, 0.4f, 0.1f, SetWarProgressVisible, ShowResourcesBox);
    }

    private void SetWarProgressVisible(EZAnimation anim) {
        m_pWarProgress.gameObject.SetActive(true);
    }

    private void ShowResourcesBox(EZAnimation anim) {
        m_iAnimResourceIndex = 0;
        for (int i = 0; i < m_vResources.Length; i++) {
            // Card i waits 0.1 s times i, so card 2 starts at 0.2 s. Start callbacks therefore
            // fire in index order, which keeps m_iAnimResourceIndex in step with i.
            AnimateScale.Do(m_vResources[i], EZAnimation.ANIM_MODE.To, Vector3.one, EZAnimation.backOut, 0.2f, 0.1f * i, PlayCardPopSound, null);
        }

        m_imgMedal.SetState(m_iMedalState);

        ShowButtons();
    }

    private void PlayCardPopSound(EZAnimation anim) {
        m_vResources[m_iAnimResourceIndex].SetActive(true);
        m_iAnimResourceIndex++;
        VelsaniaAudioList.GetInstance().Play("UI_FlipCards");
    }
        
    private void ShowButtons() {
        m_pButtonsContainer.gameObject.SetActive(true);

        float showDelay = 0.6f;
        AnimatePosition.Do(m_pButtonsContainer.gameObject, EZAnimation.ANIM_MODE.To, new Vector3(0, -140, -1), EZAnimation.linear, 0.3f, 0.6f, null, null);

        // The spent army box appears after showDelay, the same 0.6 s at which the button slide
        // begins.
        Scheduler.Execute(() => { SetSpentArmyVisible(true, true); }, showDelay);
    }

    /// <summary>
    /// Builds new datas, replacing any set through SetWarProgress. The end time is read from the
    /// clan controller's war timer at the moment of this call.
    /// </summary>
    public void SetClansInfo(string sMyClanName, string sEnemyClanName, int iMyClanPoints, int iEnemyPoints, string sMyClanIconPath, string sEnemyClanIconPath) {
        ClanWarProgressDatas data = new ClanWarProgressDatas();
        data.PlayerClanName = sMyClanName;
        data.EnemyClanName = sEnemyClanName;
        data.PlayerWarSugarAmount = iMyClanPoints;
        data.EnemyWarSugarAmount = iEnemyPoints;
        data.PlayerClanIconPath = sMyClanIconPath;
        data.EnemyClanIconPath = sEnemyClanIconPath;
        data.WarEndTime = ClanInfoController.Instance.WarTimer;
        m_pWarProgress.SetDatas(data);
    }
}
