/*
 * Tracks which units a bouncing attack has already hit and picks the next target that has not been
 * hit. m_vHitUnits has one slot per allowed hit, and m_iHitCount counts the filled slots.
 * GetNextHit asks the owner for enemies around a position, ordered by the sorter, and by default
 * records its pick through Bounce. Reset clears the record so the controller can be reused.
 */
using UnityEngine;

public class ChainController
{
    protected BaseUnity m_pOwner;
    protected int m_iMaxHitCount;
    protected bool m_bOnlyAllies;
    protected BaseUnitySorter m_pSorter;

    protected EncodedInt m_iHitCount;
    protected BaseUnity[] m_vHitUnits;

    public ChainController(BaseUnity m_pOwner, int iMaxHitCount, bool bOnlyAllies = false)
    {
        this.m_pOwner = m_pOwner;
        this.m_bOnlyAllies = bOnlyAllies;
        this.m_iMaxHitCount = iMaxHitCount;
        Reset();
    }

    public void SetSorter(BaseUnitySorter pSorter)
    {
        m_pSorter = pSorter;
    }

    public bool MayBounceNext()
    {
        // True while a slot is free; once m_iHitCount reaches the array length, no further bounce
        // is recorded.
        return m_iHitCount >= 0 && m_iHitCount < m_vHitUnits.Length;
    }

    public BaseUnity GetNextHit(float fRadius, Vector3? vPosition = null, bool bIgnoreBounce = false)
    {
        // construct a sorted array to be used later...
        BaseUnity[] vPossibleTargets = null;
        if (m_bOnlyAllies)
        {
        }
        else
        {
            vPossibleTargets = m_pOwner.GetEnemiesAtArea(fRadius, vPosition, m_pSorter);
        }
        if (vPossibleTargets == null) return null;
        if (vPossibleTargets.Length == 0) return null;

        BaseUnity pNextTarget = null;
        // With nothing recorded, the first candidate in sorter order is taken.
        if (m_iHitCount == 0) // have no target
        {
            pNextTarget = vPossibleTargets[0];
        }
        else if (m_iHitCount == m_vHitUnits.Length)
        {
            pNextTarget = null;
        }
        else
        {
            int i = 0;
            // Takes the first candidate not already recorded, compared by reference; recorded [A,
            // B] and candidates [A, C, B] give C. If every candidate was already hit, the result
            // is null.
            for (; i < vPossibleTargets.Length; i++)
            {
                pNextTarget = vPossibleTargets[i];
                bool bIsAValidTarget = true;
                for (int j = 0; j < m_iHitCount; j++)
                {
                    BaseUnity pAlreadyHittedUnit = m_vHitUnits[j];
                    if (pAlreadyHittedUnit != null && object.ReferenceEquals(pNextTarget, pAlreadyHittedUnit))
                    {
                        bIsAValidTarget = false;
                        break;
                    }
                }
                if (bIsAValidTarget) break;
                pNextTarget = null;
            }
        }

        if (pNextTarget != null && !bIgnoreBounce)
        {
            Bounce(pNextTarget);
        }
        return pNextTarget;
    }

    public void Bounce(BaseUnity pUnit)
    {
        if (!MayBounceNext()) return;
        m_vHitUnits[m_iHitCount++] = pUnit;
    }

    /// <summary>
    /// A positive argument replaces the max hit count. The array is reallocated only when its
    /// length differs; otherwise it is cleared in place.
    /// </summary>
    public void Reset(int iNewMaxHitCount = -1)
    {
        m_iHitCount = 0;
        if (iNewMaxHitCount > 0) m_iMaxHitCount = iNewMaxHitCount;
        if (m_vHitUnits == null || m_vHitUnits.Length != m_iMaxHitCount)
        {
            m_vHitUnits = new BaseUnity[m_iMaxHitCount];
        }
        else
        {
            for (int i = 0; i < m_vHitUnits.Length; i++)
            {
                m_vHitUnits[i] = null;
            }
        }
    }

    public int GetHitCount()
    {
        return m_iHitCount;
    }
}
