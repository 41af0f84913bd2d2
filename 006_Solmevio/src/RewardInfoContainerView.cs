/*
 * Turns an array of LoginRewardInfo into a row of RewardInfoView clones made from a hidden
 * template, lays them out in a UIContainer and moves a separator bar to the left of that row. The
 * array is kept so that GetRewardInfo can hand it to space checks. After collection,
 * AnimateRewards uses the same array to play per-reward effects, matching each array index to the
 * container item at that index, and then pops the collected stamp.
 */
using UnityEngine;

public class RewardInfoContainerView : AutoReferenceMonoBehaviour {

    [SerializeField]
    protected UISimpleSprite m_spriteCollected;
    [SerializeField]
    protected RewardInfoView m_pSampleRewardInfoView;
    [SerializeField]
    protected Transform m_tRewardsSeparator;
    [SerializeField]
    protected UIContainer m_pRewards;

    protected UIListItemContainer m_pListItemContainer;
    protected ResourceEmitter m_pResourcEmitter;
    protected LoginRewardInfo[] m_vRewardInfo;

    protected void Awake()
    {
        if (m_pSampleRewardInfoView != null)
        {
            // The template is only cloned and is never shown itself.
            m_pSampleRewardInfoView.gameObject.SetActive(false);
        }
        if (m_pListItemContainer == null)
        {
            m_pListItemContainer = gameObject.GetComponent<UIListItemContainer>();
        }
    }

    public void SetRewards(LoginRewardInfo[] vRewardInfo)
    {
        // Stored before the early returns, so GetRewardInfo and AnimateRewards still see the array
        // when the template or container is missing.
        m_vRewardInfo = vRewardInfo;

        if (m_pSampleRewardInfoView == null)
        {
            return;
        }

        if (m_pRewards == null)
        {
            return;
        }
		// Clearing first makes each call replace the previous rewards instead of appending to
		// them; a null array leaves the container empty.
		m_pRewards.Clear (true);
        if (vRewardInfo != null)
        {
            for (int i = 0; i < vRewardInfo.Length; ++i)
            {
                LoginRewardInfo pData = vRewardInfo[i];

                GameObject pContainerObject = (GameObject)Instantiate(m_pSampleRewardInfoView.gameObject);
                RewardInfoView pElementView = pContainerObject.GetComponent<RewardInfoView>();
                m_pRewards.AddItem(pElementView);
                Transform trans = pElementView.transform;
                trans.localScale = Vector3.one;
                // Each clone starts at unit scale at the template's position and is then placed by
                // UpdatePosition below.
                trans.localPosition = m_pSampleRewardInfoView.transform.localPosition;

                pElementView.SetRewardData(pData);
                pContainerObject.SetActive(true);
            }

            if (m_pListItemContainer != null)
            {
                m_pListItemContainer.ScanChildren();
            }
        }

        m_pRewards.UpdatePosition();

        if (m_tRewardsSeparator != null)
        {
            Vector3 vSeparatorPos = m_tRewardsSeparator.localPosition;
            // The separator sits to the left of the row by the row's width plus twice the
            // horizontal spacing. Example: a container at x 100 with width 60 and spacing 5 puts
            // the separator at 100 - (60 + 10) = 30.
            vSeparatorPos.x = m_pRewards.transform.localPosition.x;
            float fGap = m_pRewards.m_AlignSettings.alignX.spacing * 2; // Make the bar a little longer than the content

            vSeparatorPos.x -= (m_pRewards.GetSize().x + fGap);

            m_tRewardsSeparator.localPosition = vSeparatorPos;
        }
    }

    public void AnimateRewards()
    {
        if (m_pRewards == null)
        {
            return;
        }

        VelsaniaAudioList.GetInstance().Play("UI_Collect_Reward");

        if (m_vRewardInfo != null)
        {
            for (int i = 0; i < m_vRewardInfo.Length; ++i)
            {
                LoginRewardInfo pData = m_vRewardInfo[i];
                string pSoundPath = null;
                if (pData.IsRewardType<RESOURCE_TYPE>())
                {
                    // Relies on SetRewards having added items in array order, so index i is the
                    // view of reward i.
                    IContainerItem pItem = m_pRewards.GetItem(i);
                    if (pItem != null)
                    {
                        RESOURCE_TYPE eType = pData.GetRewardEnum<RESOURCE_TYPE>();
                        int iAmount = pData.GetAmount();
                        ResourceEmitter pResEmit = GetResourceEmitter();
                        pResEmit.StartEmitterDefault(pItem.gameObject, eType);
                        // Each resource reward gets its own emitter child, which is destroyed 10
                        // seconds later.
                        Destroy(pResEmit.gameObject, 10);
                    }
                }
                else if (pData.IsRewardType<EnemyType>())
                {
                    EnemyType eValue = pData.GetRewardEnum<EnemyType>();
                    // The enum name is lowercased and its enemy_ prefix dropped. ENEMY_WORKER
                    // gives worker-command1; every other enemy type uses the born sound with
                    // suffix 1.
                    pSoundPath += eValue.ToString().ToLower().Replace("enemy_", string.Empty);
                    ENEMIES_SOUND_LIST eSoundType = eValue == EnemyType.ENEMY_WORKER ? ENEMIES_SOUND_LIST.COMMAND : ENEMIES_SOUND_LIST.BORN;
                    pSoundPath += "-" + eSoundType.ToString().ToLower() + "1";
                }
                else if (pData.IsRewardType<HeroType>())
                {
                    HeroType eValue = pData.GetRewardEnum<HeroType>();
                    ENEMIES_SOUND_LIST eSoundType = ENEMIES_SOUND_LIST.BORN;
                    // Heroes follow the pattern name-hero-born1, with the hero_ prefix removed.
                    pSoundPath = eValue.ToString().ToLower().Replace("hero_", string.Empty) + "-hero-" + eSoundType.ToString().ToLower() + "1";
                }

                if (pSoundPath != null)
                {
                    // The sound is loaded through BaseEnemy before it is played; rewards of other
                    // types play no sound.
                    BaseEnemy.LoadSound(pSoundPath);
                    VelsaniaAudioList.GetInstance().Play(pSoundPath);
                }
            }
        }

        if (m_spriteCollected != null && m_spriteCollected.gameObject.activeInHierarchy)
        {
            // The collected stamp is animated only while visible. It shrinks from 2.5 times its
            // start size to its start size over half a second on a back-out curve, while its alpha
            // goes from 0 to 1.
            Vector2 vSizeStart = m_spriteCollected.GetStartSizeScale() * 2.5f;
            Vector2 vSizeEnd = m_spriteCollected.GetStartSizeScale();
            float fTime = 0.5f;
            
            AnimateSpriteSizeScale.Do(m_spriteCollected, EZAnimation.ANIM_MODE.By, vSizeStart, vSizeEnd, new EZAnimation.Interpolator(EZAnimation.backOut), fTime, 0f, null, null);
            VelsaniaFade.DoAlpha(m_spriteCollected, EZAnimation.ANIM_MODE.By, 0f, 1f, new EZAnimation.Interpolator(EZAnimation.quarticOut), fTime, 0f, null, null);
        }
    }

    protected ResourceEmitter GetResourceEmitter()
    {
        // Each call creates a new emitter object parented to this view, and the caller decides its
        // lifetime.
        GameObject pGo = new GameObject(name + ".m_pResourceEmitter");
        ResourceEmitter pEmitter = pGo.AddComponent<ResourceEmitter>();
        pEmitter.transform.parent = transform;
        return pEmitter;
    }

    public LoginRewardInfo[] GetRewardInfo()
    {
        return m_vRewardInfo;
    }



}
