/*
 * Glue trap that slows every non-TEAM_2 unit inside its box trigger. LoadAttributes takes the glue
 * lifetime from the data's stun duration, the slow from GetSlow and the radius from the range. The
 * first unit to enter shows the glue, plays its animations and starts a countdown that ends in
 * Kill. Each entering unit gets a SlowEffect. Leaving the area removes that unit's effect, and
 * Kill removes every remaining one and hides the glue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrapGlue : BaseTrap
{
    private List<SlowEffect> m_pSlowEffects;
    public float m_slowPercentage;
    private bool m_isEnable;
    private float m_glueDuration;
    public GameObject m_glueRender;
    private BoxCollider m_boxTrigger;

    //************************
    // Sets 
    //************************ 

    public override void LoadAttributes(UnitData pData)
    {
        base.LoadAttributes(pData);

        // The glue's lifetime comes from the stun-duration field of the unit data.
        m_glueDuration = pData.GetStunDuration();
        m_slowPercentage = pData.GetSlow();
        m_triggerRadius = pData.GetRange();
    }
    public override void Initialize(bool bSkipAnimation)
    {
        base.Initialize(bSkipAnimation);
        m_pSlowEffects = new List<SlowEffect>();
        // Stopping coroutines cancels any pending FinishGlue from an earlier use, so it cannot
        // kill the reinitialized trap.
        StopAllCoroutines();
        m_isEnable = false;

        // The box trigger is added only while the game is in fighting mode.
        if (GameModeChanger.IsFighting())
            AddTrigger();
    }

    private void OnTriggerEnter(Collider pOther)
    {
        BaseUnity pUnity = pOther.GetComponent<BaseUnity>();

        if (pUnity != null && pUnity.GetUnityTeam() != TeamType.TEAM_2)
        {
            // m_isEnable makes the countdown start only once per activation; units that arrive
            // later are only slowed.
            if (!m_isEnable)
            {
                EnableRender(true);
                m_isEnable = true;
                PlayGlueAnimation();
                StartCoroutine(FinishGlue());
            }

            // The effect is given the speed factor that remains, so an m_slowPercentage of 0.3
            // gives 0.7.
            m_pSlowEffects.Add(new SlowEffect(pUnity, 1 - m_slowPercentage, true, null));
        }
    }

    /// <summary>
    /// Shows or hides the glue.
    /// </summary>
    private void EnableRender(bool bEnable)
    {
        m_glueRender.SetActive(bEnable);
    }

    public void PlayGlueAnimation()
    {
        for (int i = 0; i < m_objectAnimation.Length; i++)
        {
            m_objectAnimation[i].Play();
        }
    }

    public IEnumerator FinishGlue()
    {
        // The lifetime is counted from the first unit's entry, not renewed for each newcomer.
        yield return new WaitForSeconds(m_glueDuration);
        Kill(null);
    }

    //************************
    // Unset  
    //************************

    public void RemoveSlow()
    {
        // The null check covers a RemoveSlow call made before Initialize has created the list.
        if (m_pSlowEffects != null)
        {
            for (int i = 0; i < m_pSlowEffects.Count; i++)
            {
                m_pSlowEffects[i].Destroy();
            }
            m_pSlowEffects.Clear();
        }
        EnableRender(false);
    }

    private void OnTriggerExit(Collider pOther)
    {
        BaseUnity pUnity = pOther.GetComponent<BaseUnity>();
        if (pUnity != null && pUnity.GetUnityTeam() != TeamType.TEAM_2)
        {
            if (m_pSlowEffects != null)
            {
                for (int i = 0; i < m_pSlowEffects.Count; i++)
                {
                    if (m_pSlowEffects[i].m_pTarget == pUnity)
                    {
                        m_pSlowEffects[i].Destroy();
                        // Breaking right after RemoveAt ends the loop, so indexes never shift
                        // under it, and only the first effect on that unit is removed.
                        m_pSlowEffects.RemoveAt(i);
                        break;
                    }
                }
            }
        }
    }

    //************************
    // Gets 
    //************************ 

    public override void Kill(Transform pDamageCauser)
    {
        // Slows are removed before the base Kill, so none outlives the trap.
        RemoveSlow();
        base.Kill(pDamageCauser);
    }

    #region MISCELLANEUS

    public virtual void AddTrigger()
    {
        // An existing BoxCollider is reused, and one is added only if none is present.
        m_boxTrigger = GetGameObject().GetComponent<BoxCollider>();
        if (m_boxTrigger == null)
            m_boxTrigger = GetGameObject().AddComponent<BoxCollider>();

        // As a trigger the box detects units without blocking them; with a trigger radius of 2.5
        // the box is 5 units wide.
        m_boxTrigger.isTrigger = true;
        // Size covers the trigger radius on every side.
        m_boxTrigger.size = Vector3.one * (m_triggerRadius * 2f);
    }

    #endregion
}
