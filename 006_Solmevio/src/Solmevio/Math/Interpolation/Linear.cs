/*
 * Piecewise linear interpolation over points whose x values are expected in ascending order. It
 * picks the last x at or below the input and the point after it.
 */
using System;

namespace Solmevio.Math.Interpolation
{
    public class Linear : IRenrenorInterpolation
    {
        private float[] m_vValues;
        private float[] m_vValuesFx;

        public Linear(float[] x, float[] fx)
        {
            m_vValues = x;
            m_vValuesFx = fx;
        }

        public float Interpolate(float x)
        {
            int iIndex0 = 0;

            for (int i = 0; i < m_vValues.Length; ++i)
            {
                if (x >= m_vValues[i])
                {
                    // Inputs below the first x keep index 0 and are extrapolated along the first
                    // segment.
                    iIndex0 = i;
                }
            }

            if (iIndex0 + 1 >= m_vValues.Length)
            {
                // Inputs at or past the last x return the last value.
                return m_vValuesFx[m_vValues.Length - 1];
            }

            float v = m_vValues[iIndex0];
            float v2 = m_vValues[iIndex0 + 1];

            float fx = m_vValuesFx[iIndex0];
            float fx2 = m_vValuesFx[iIndex0 + 1];

            if (v - v2 == 0)
            {
                // Two equal x values would divide by zero, so the average of their values is
                // returned instead.
                return (fx2 + fx) / 2f;
            }

            // Example: points (0,0) and (10,100) at x = 5 give 100 + (−5)(−100)/(−10) = 50.
            return fx2 + (x - v2) * (fx - fx2) / (v - v2);
        }
    }
}
