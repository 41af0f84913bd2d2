/*
 * Holds the skill passed to Initialize; both trigger callbacks return early while no skill has
 * been set.
 */
using UnityEngine;


public class PassiveSkillTrigger : BaseMonoBehaviour
{
	private BaseSkill m_receiver;
    public void Initialize(BaseSkill pReceiver, float m_radius)
	{
		m_receiver = pReceiver;
	}

	public void OnTriggerEnter(Collider pOther)
	{
		if(m_receiver == null)
      {
         return;
      }
	}

	public void OnTriggerExit(Collider pOther)
	{
      if(m_receiver == null)
      {
         return;
      }

	}
}
