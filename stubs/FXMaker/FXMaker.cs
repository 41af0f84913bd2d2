// Stand-in for the FXMaker effect components (`NcCurveAnimation`, `NcParticleSystem`). Particles and
// curves draw nothing; the components hold what is set.
using UnityEngine;

/// <summary>Animates its object along curves over time (nothing is drawn here).</summary>
public class NcCurveAnimation : MonoBehaviour
{
	private float m_fStartTime;

	/// <summary>Restarts the curves from their beginning.</summary>
	public void ResetAnimation()
	{
		m_fStartTime = Time.time;
	}
}

/// <summary>Emits particles for m_fEmitTime seconds (nothing is drawn here).</summary>
public class NcParticleSystem : MonoBehaviour
{
	public float m_fEmitTime;
}
