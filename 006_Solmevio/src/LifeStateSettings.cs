/*
 * Maps a unit's health fraction to a particle name. m_vLifeRanges holds thresholds paired by index
 * with m_vRangeParticles, and GetParticle divides health by current max health before the lookup.
 */
using System;
using UnityEngine;

[Serializable]
public class LifeStateSettings
{
    public float[] m_vLifeRanges;
    public string[] m_vRangeParticles;

    public LifeStateSettings()
    {
    }

    public string GetParticle(BaseUnity pUnit)
    {
        float fLifePercentage = pUnit.GetHealth() / pUnit.GetCurrentMaxHealth();
        return GetParticleAtLife(fLifePercentage);
    }

    public string GetParticleAtLife(float fLifePercentage)
    {
        string strParticleName = null;
        if (m_vLifeRanges == null || m_vRangeParticles == null ||
            m_vLifeRanges.Length == 0 || m_vRangeParticles.Length == 0)
        {
            return null;
        }

        if (fLifePercentage > m_vLifeRanges[0])
        {
            strParticleName = null; // no particle at hight HP
        }
        else
        {
            // Scans from the last threshold down and takes the first one the life is at or below.
            // With ranges [0.6, 0.3], life 0.5 picks index 0 and life 0.2 picks index 1.
            for (int i = m_vLifeRanges.Length - 1; i >= 0; i--)
            {
                if (fLifePercentage <= m_vLifeRanges[i])
                {
                    strParticleName = m_vRangeParticles[i];
                    break;
                }
            }
        }

        return strParticleName;
    }

    /// <summary>
    /// Copies into new arrays, pairing entries by index over the length of the other object's
    /// ranges.
    /// </summary>
    public void CopyFrom(LifeStateSettings another)
    {
        m_vLifeRanges = new float[another.m_vLifeRanges.Length];
        m_vRangeParticles = new string[another.m_vRangeParticles.Length];
        for (int i = 0; i < m_vLifeRanges.Length; ++i)
        {
            m_vLifeRanges[i] = another.m_vLifeRanges[i];
            m_vRangeParticles[i] = another.m_vRangeParticles[i];
        }
    }
}
