/*
 * Evaluates the polynomial through the point pairs given to the constructor. Each fx[i] is
 * multiplied by (x - x[j]) / (x[i] - x[j]) for every other point j, and the products are summed.
 */
using System;

namespace Solmevio.Math.Interpolation
{
    /// <summary>
    /// Simple Lagrange interpolation.
    /// http://en.wikipedia.org/wiki/Lagrange_polynomial
    /// </summary>
    public class Lagrange : IRenrenorInterpolation
    {
        private float[] m_vValues;
        private float[] m_vValuesFx;

        public Lagrange(float[] x, float[] fx)
        {
            m_vValues = x;
            m_vValuesFx = fx;
        }

        public float Interpolate(float x)
        {
            if (m_vValues == null || m_vValuesFx == null)
            {
                throw new ArgumentException("Values not set.");
            }

            if (m_vValues.Length != m_vValuesFx.Length)
            {
                throw new ArgumentException("Arrays must be of equal length.");
            }

            float fReturnValue = 0;

            for (int i = 0, iMaxCount = m_vValuesFx.Length; i < iMaxCount; ++i)
            {
                // An exact hit on a node returns that node's value directly, skipping the
                // products.
                if (x - m_vValues[i] == 0)
                {
                    return m_vValuesFx[i];
                }

                float temp = m_vValuesFx[i];

                for (int j = 0; j < iMaxCount; ++j)
                {
                    // Skipping duplicate nodes avoids a division by zero.
                    if (i == j || m_vValues[i] - m_vValues[j] == 0)
                    {
                        continue;
                    }

                    temp *= (x - m_vValues[j]) / (m_vValues[i] - m_vValues[j]);
                }

                // Example: points (0,0), (1,1), (2,4) at x = 3 give the terms 0, 1·3·(−1) = −3 and
                // 4·1.5·2 = 12, which sum to 9.
                fReturnValue += temp;
            }

            return fReturnValue;
        }
    }
}
