/*
 * Shows an enemy's damage percentage as text and a copper, silver or gold medal that animates in
 * with particle effects. SetMedal builds up the medals in order: asking for silver first sets
 * copper, and asking for gold first sets silver, so each lower medal plays its own entrance before
 * the higher one. SetMedal and OnDamageLevelChange share m_DmgLevel, which records the last medal
 * shown. OnDamageLevelChange also looks up a shield time from the server definitions for that
 * medal, choosing the war table during war battles. Passing None hides every medal and resets its
 * effects.
 */
using UnityEngine;

public class EnemyDamageItemData : MonoBehaviour
{
    /// <summary>
    /// The numeric values matter: SetMedal subtracts one to index the effect arrays, and
    /// OnDamageLevelChange passes the value to the shield-time lookups.
    /// </summary>
    public enum EnemyDamageLevel
    {
        None    = 0,
        Copper  = 1,
        Silver  = 2,
        Gold    = 3,
    }

    [SerializeField]
    private SpriteText m_lblDmg;
    [SerializeField]
    private UISimpleSprite  m_spriteCopperMedal;
    [SerializeField]
    private UISimpleSprite  m_spriteGoldMedal;
    [SerializeField]
    private UISimpleSprite  m_spriteSilverMedal;

    /// <summary>
    /// Indexed by medal level minus one, so copper is 0, silver 1 and gold 2. The cleanup in
    /// SetMedal indexes it by the same counter as m_vMedalTrailFX, so it must be at least as long.
    /// </summary>
    [SerializeField]
    private ParticleSystem[]    m_pMedalFX;
    [SerializeField]
    private ParticleSystem[]    m_vMedalTrailFX;

    /// <summary>
    /// Once this reaches Gold, OnDamageLevelChange ignores further calls. Only SetMedal(None) sets
    /// it back.
    /// </summary>
    private EnemyDamageLevel    m_DmgLevel    = EnemyDamageLevel.None;

    public void OnDamageLevelChange(EnemyDamageLevel eDmg)
    {
        // Gold is the top level, so later, lower reports cannot overwrite it.
        if (m_DmgLevel != EnemyDamageLevel.Gold)
        {
            m_DmgLevel = eDmg;

            int cooldown = 0;
            // The enum value is the key for the shield-time tables, for example Silver gives 2.
            int iMedal = (int)eDmg;
            if ((WebServiceHandler.GetInstance() != null && WebServiceHandler.GetInstance().m_ServerDefs != null))
            {
                if (BattleInspector.GetInstance().IsWarBattle())
                {
                    cooldown = WebServiceHandler.GetInstance().m_ServerDefs.GetWarShieldTime(iMedal);
                }
                else
                {
                    cooldown = WebServiceHandler.GetInstance().m_ServerDefs.GetShieldTime(iMedal);
                }
            }
        }
    }

    public void SetMedal(EnemyDamageLevel eDmg)
    {
        SpriteRoot  pSprite     = null;
        ParticleSystem  pFX     = null;
        ParticleSystem  pTrailFX= null;

        if (eDmg == EnemyDamageLevel.None)
        {
            // Each sprite is checked separately, so a prefab may leave any medal unassigned.
            if (m_spriteCopperMedal != null) m_spriteCopperMedal.gameObject.SetActive(false);
            if (m_spriteSilverMedal != null) m_spriteSilverMedal.gameObject.SetActive(false);
            if (m_spriteGoldMedal != null)   m_spriteGoldMedal.gameObject.SetActive(false);
            m_DmgLevel = EnemyDamageLevel.None;
            // Cleanup
            for (int i = 0; i < m_vMedalTrailFX.Length; ++i)
            {
                ParticleSystem objTrailFX = m_vMedalTrailFX[i];
                if (objTrailFX != null)
                {
                    // Handles the trail effect and the burst effect at the same index together.
                    // Both are skipped when the trail slot is empty.
                    foreach (ParticleSystem objFX in new ParticleSystem[] {objTrailFX, m_pMedalFX[i]})
                    {
                        if (objFX == null) continue;
                    
                        // Unparenting and zeroing local x and y puts the effect back at a neutral
                        // spot. This removes whatever position AnimatePosition gave it.
                        objFX.transform.parent  = null;
                        Vector3 vPos = objFX.transform.localPosition;
                        vPos.x = 0;
                        vPos.y = 0;
                        objFX.transform.localPosition = vPos;
                        // The true argument clears and stops child particle systems as well.
                        objFX.Clear(true);
                        objFX.Stop(true);
                    }
                }
            }
        }

        // Skips the animation when the level is unchanged. None has reset m_DmgLevel above, even
        // from gold, so it returns here after the cleanup.
        if (m_DmgLevel == eDmg) return;

        int index = 0;
        if (eDmg == EnemyDamageLevel.Copper && m_spriteCopperMedal != null && 
            !m_spriteCopperMedal.gameObject.activeInHierarchy)
        {
            pSprite = m_spriteCopperMedal;
            // Copper maps to effect slot 0.
            index    = (int)EnemyDamageLevel.Copper - 1;
            pFX      = m_pMedalFX[index];
            pTrailFX = m_vMedalTrailFX[index];

            OnDamageLevelChange(eDmg);
        }

        if (eDmg == EnemyDamageLevel.Silver)
        {
            // Shows copper first, if it is not already showing. The nested call returns early when
            // m_DmgLevel is already Copper, and silver still continues below. Tracing
            // SetMedal(Gold) from None: the Gold call calls Silver, which calls Copper. Each call
            // shows its own medal, and m_DmgLevel ends as Gold.
            SetMedal(EnemyDamageLevel.Copper);

            if (m_spriteSilverMedal != null && 
                !m_spriteSilverMedal.gameObject.activeInHierarchy)
            {               
                pSprite = m_spriteSilverMedal;
                index    = (int)EnemyDamageLevel.Silver - 1;
                pFX      = m_pMedalFX[index];
                pTrailFX = m_vMedalTrailFX[index];

                OnDamageLevelChange(eDmg);
            }
        }

        if (eDmg == EnemyDamageLevel.Gold && 
            !m_spriteGoldMedal.gameObject.activeInHierarchy)
        { 
            SetMedal(EnemyDamageLevel.Silver);
            
            if (m_spriteGoldMedal != null) 
            {
                pSprite = m_spriteGoldMedal;
                index    = (int)EnemyDamageLevel.Gold - 1;
                pFX      = m_pMedalFX[index];
                pTrailFX = m_vMedalTrailFX[index];

                OnDamageLevelChange(eDmg);
            }
        }  
        
        // Perform animate in effect
        if (pSprite != null)
        {
            // The sprite starts fully transparent so the fade to white has a start point. The
            // scale animation shrinks it from twice its size to normal.
            pSprite.Color   = new Color(1, 1, 1, 0);
            pSprite.gameObject.SetActive(true);

            VelsaniaFade.Do(pSprite, EZAnimation.ANIM_MODE.To, Color.white, EZAnimation.linear, 1f, 0.1f);
            AnimateScale.Do(pSprite.gameObject, EZAnimation.ANIM_MODE.FromTo, new Vector3(2, 2), new Vector3(1, 1), EZAnimation.linear, 1.0f, 0.1f);

            if (pFX != null)
            {
                pFX.Play(true);

                if (pTrailFX != null)
                {
                    pTrailFX.Play(true);

                    // The trail flies from its current spot to the medal's world position.
                    Vector3 vEndPos = pSprite.transform.position;
                    AnimatePosition.Do(pTrailFX.gameObject, EZAnimation.ANIM_MODE.To, vEndPos, EZAnimation.linear, 0.2f, -0.0f);
                }
            }
        }
    }

    public void SetDamage(float fPercentage)
    {
        // The "0%" format multiplies by 100 and rounds, so 0.456 shows as "46%".
        if (m_lblDmg != null)       m_lblDmg.Text = fPercentage.ToString("0%");
    }
}
